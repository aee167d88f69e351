namespace PAData
{
    /// <summary>
    /// The outline of the sheet (board) of one surface, in 0.1 µm with Y growing upward.
    /// </summary>
    public class SheetData
    {
        public int SheetLeft { get; internal set; }
        public int SheetRight { get; internal set; }
        public int SheetTop { get; internal set; }
        public int SheetBottom { get; internal set; }
        public uint SheetThickness { get; internal set; }

        public uint SheetWidth => (uint)System.Math.Abs(SheetRight - SheetLeft);
        public uint SheetHeight => (uint)System.Math.Abs(SheetTop - SheetBottom);
    }

    /// <summary>
    /// A block of the sheet: a repeated group of pieces.
    /// </summary>
    public class BlockData
    {
        public uint BlockNum { get; internal set; }
        public eRotation Rotate { get; internal set; }
    }

    /// <summary>
    /// A piece class: the pieces that have the same steps.
    /// </summary>
    public class PieceClassData
    {
        public uint PieceClassNum { get; internal set; }

        /// <summary>
        /// The steps of each piece of the class.
        /// </summary>
        public uint TotalStepsCount { get; internal set; }
    }

    /// <summary>
    /// A piece (product unit) of a block. An empty one (PieceNum_Abs 0) stands for a piece that does not exist.
    /// </summary>
    public class PieceData
    {
        public uint PieceNum_Abs { get; internal set; }

        /// <summary>
        /// The number inside its block.
        /// </summary>
        public uint PieceNum_Rel { get; internal set; }
        public uint AssignedBlockNum { get; internal set; }
        public uint PieceClassNum { get; internal set; }
        public uint TopStepNum_AllAbs { get; internal set; }
        public uint LastStepNum_AllAbs { get; internal set; }
        public uint TotalStepNum => PieceNum_Abs == 0 ? 0 : LastStepNum_AllAbs - TopStepNum_AllAbs + 1;
    }

    /// <summary>
    /// A probe point (pad) on a surface, in 0.1 µm.
    /// </summary>
    public class PointData
    {
        public uint PointNum_Abs { get; internal set; }

        /// <summary>
        /// The number inside its block.
        /// </summary>
        public uint PointNum_Rel { get; internal set; }
        public uint AssignedBlockNum { get; internal set; }
        public eSurface Surface { get; internal set; }
        public int X_Abs { get; internal set; }
        public int Y_Abs { get; internal set; }
        public uint PadDimX { get; internal set; }
        public uint PadDimY { get; internal set; }
        public uint ViaDim { get; internal set; }

        /// <summary>
        /// 0 for a point on no net.
        /// </summary>
        public uint NetNum { get; internal set; }

        /// <summary>
        /// The number of the point in the SPD file of its surface; 0 for none (see MainData.ReadOriginalPointNum).
        /// </summary>
        public uint OriginalPointNum { get; internal set; }
    }
}
