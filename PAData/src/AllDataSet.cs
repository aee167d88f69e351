/*
 * Holds the layout of one surface (sheet, blocks, piece classes, pieces, steps and points) and the
 * results read for it, keyed by result ID. SetTestData swaps in a whole new layout and builds the
 * lookup tables by point number and by test-data step number; the getters then turn 1-based
 * numbers into list indices and give null, an empty PieceData or 0 for numbers outside the lists.
 * The layout methods place pieces and steps in a grid: AutoSetPieceLocation averages the point
 * coordinates of each piece and GetStepLocationInPiece takes one point per step, and both hand
 * their coordinates to GetLocations, which ranks them into columns and rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAData.Common;

namespace PAData
{
    /// <summary>
    /// The test data and the results of one surface. The test data lays the sheet out in blocks, pieces, steps and
    /// points; every number counts from 1 and 0 means none.
    /// </summary>
    public partial class AllDataSet : IResultGroup
    {
        //==============================================================================================================
        #region Types
        //==============================================================================================================

        /// <summary>
        /// Everything read for one result.
        /// </summary>
        private class ResultSet
        {
            public ResultDetail Detail;
            public SheetResult Sheet;
            /// <summary>
            /// Index p matches the piece at index p of Pieces, as the statistics read r.Pieces[p]
            /// with p taken from that list.
            /// </summary>
            public PieceResult[] Pieces;
            /// <summary>
            /// Index i matches the step at index i of Steps, that is absolute step number i+1.
            /// </summary>
            public StepResult[] Steps;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        /// <summary>
        /// Distance (0.1 µm) up to which the centres of two pieces count as one column or row.
        /// </summary>
        private const double PieceLocationTolerance = 1000;

        private SheetData Sheet;
        private List<BlockData> Blocks = new List<BlockData>();
        private List<PieceClassData> PieceClasses = new List<PieceClassData>();
        /// <summary>
        /// GetPieceData reads piece number n at index n-1, so the list is expected in number order
        /// starting at 1.
        /// </summary>
        private List<PieceData> Pieces = new List<PieceData>();
        /// <summary>
        /// Read the same way as Pieces: step number n sits at index n-1.
        /// </summary>
        private List<StepData> Steps = new List<StepData>();
        private Dictionary<uint, PointData> Points = new Dictionary<uint, PointData>();
        /// <summary>
        /// Maps the step number used in the test data to the absolute step number.
        /// </summary>
        private Dictionary<uint, uint> StepNumOfTestData = new Dictionary<uint, uint>();

        /// <summary>
        /// CalcStatSet skips any requested result ID that is not a key here.
        /// </summary>
        private readonly Dictionary<uint, ResultSet> Results = new Dictionary<uint, ResultSet>();

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Constructor
        //==============================================================================================================

        internal AllDataSet(eSurface Surface)
        {
            this.Surface = Surface;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        public eSurface Surface { get; }

        /// <summary>
        /// Holds the piece places and the manual step places that the layout methods read and
        /// write.
        /// </summary>
        public AnalyzingConfig AnalyzingConfig { get; internal set; } = new AnalyzingConfig();

        public ExistJudgments ExistJudgments { get; private set; } = new ExistJudgments();

        /// <summary>
        /// The whole data set counts as the All range, whose ID is always 0.
        /// </summary>
        public eStatRange StatRange => eStatRange.All;
        public uint StatRangeID => 0;

        /// <summary>
        /// Each count is also the largest valid 1-based number of its kind.
        /// </summary>
        public uint MaxStepNum_All => (uint)Steps.Count;
        public uint MaxBlockNum => (uint)Blocks.Count;
        public uint MaxPieceNum => (uint)Pieces.Count;
        public uint MaxPieceClassNum => (uint)PieceClasses.Count;

        /// <summary>
        /// Pieces of block 1.
        /// </summary>
        public uint PieceNumInBlock => (uint)Pieces.Count(e => e.AssignedBlockNum == 1);

        /// <summary>
        /// Steps of block 1.
        /// </summary>
        public uint StepNumInBlock_All => (uint)Steps.Count(e => e.AssignedBlockNum == 1);

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Test data
        //==============================================================================================================

        internal void SetTestData(SheetData Sheet, List<BlockData> Blocks, List<PieceClassData> PieceClasses, List<PieceData> Pieces, List<StepData> Steps, List<PointData> Points)
        {
            this.Sheet = Sheet;
            this.Blocks = Blocks;
            this.PieceClasses = PieceClasses;
            this.Pieces = Pieces;
            this.Steps = Steps;
            // ToDictionary throws on a duplicate PointNum_Abs, and the next line throws on a
            // duplicate StepNum_TestData, after the lists above have already been replaced.
            this.Points = Points.ToDictionary(e => e.PointNum_Abs);
            StepNumOfTestData = Steps.ToDictionary(e => e.StepNum_TestData, e => e.StepNum_AllAbs);
        }

        public SheetData GetSheetData() => Sheet;
        public IEnumerable<BlockData> GetBlockDataAll() => Blocks;
        public IEnumerable<PieceClassData> GetPieceClassDataAll() => PieceClasses;
        public IEnumerable<PieceData> GetPieceDataAll() => Pieces;
        public IEnumerable<StepData> GetStepDataAll() => Steps;
        public IEnumerable<PointData> GetPointDataAll() => Points.Values;

        public BlockData GetBlockData(uint BlockNum)
        {
            // Block n is at index n-1; for example, with 3 blocks, BlockNum 0 or 4 gives null.
            return 1 <= BlockNum && BlockNum <= Blocks.Count ? Blocks[(int)BlockNum - 1] : null;
        }

        /// <summary>
        /// The piece, or an empty one (PieceNum_Abs 0) when there is none.
        /// </summary>
        public PieceData GetPieceData(uint PieceNum_Abs)
        {
            // Unlike blocks and steps, a missing piece gives a new object, so callers such as
            // GetPieceNum_Rel can read its fields without a null check.
            return 1 <= PieceNum_Abs && PieceNum_Abs <= Pieces.Count ? Pieces[(int)PieceNum_Abs - 1] : new PieceData();
        }

        public StepData GetStepData(uint StepNum_AllAbs)
        {
            return 1 <= StepNum_AllAbs && StepNum_AllAbs <= Steps.Count ? Steps[(int)StepNum_AllAbs - 1] : null;
        }

        public bool TryGetStepData(uint StepNum_AllAbs, out StepData StepData)
        {
            StepData = GetStepData(StepNum_AllAbs);
            return StepData != null;
        }

        public PointData GetPointData(uint PointNum_Abs)
        {
            return Points.TryGetValue(PointNum_Abs, out var point) ? point : null;
        }

        public uint GetStepNum_AllAbs(uint BlockNum, uint StepNum_AllRel)
        {
            return Steps.FirstOrDefault(e => e.AssignedBlockNum == BlockNum && e.StepNum_AllRel == StepNum_AllRel)?.StepNum_AllAbs ?? 0;
        }

        public uint GetStepNum_AllAbs_Pc(uint PieceNum_Abs, uint StepNum_AllPcRel)
        {
            var piece = GetPieceData(PieceNum_Abs);
            // Worked example: a piece with TopStepNum_AllAbs 11 and TotalStepNum 4 maps relative
            // step 3 to 13, and maps 0 or 5 to 0.
            return 1 <= StepNum_AllPcRel && StepNum_AllPcRel <= piece.TotalStepNum ? piece.TopStepNum_AllAbs + StepNum_AllPcRel - 1 : 0;
        }

        /// <summary>
        /// These lookups give 0 when the step does not exist, because GetStepData returns null for
        /// it.
        /// </summary>
        public uint GetStepNum_AllRel(uint StepNum_AllAbs) => GetStepData(StepNum_AllAbs)?.StepNum_AllRel ?? 0;
        public uint GetStepNum_AllPcRel(uint StepNum_AllAbs) => GetStepData(StepNum_AllAbs)?.StepNum_AllPcRel ?? 0;
        public uint GetAssignedBlockNum(uint StepNum_AllAbs) => GetStepData(StepNum_AllAbs)?.AssignedBlockNum ?? 0;
        public uint GetAssignedPieceNum(uint StepNum_AllAbs) => GetStepData(StepNum_AllAbs)?.AssignedPieceNum_Abs ?? 0;
        public uint GetAssignedPieceClassNum(uint StepNum_AllAbs) => GetStepData(StepNum_AllAbs)?.AssignedPieceClassNum ?? 0;
        public uint GetPieceNum_Rel(uint PieceNum_Abs) => GetPieceData(PieceNum_Abs).PieceNum_Rel;
        public uint GetPieceClassNum(uint PieceNum_Abs) => GetPieceData(PieceNum_Abs).PieceClassNum;

        public uint GetPieceNum_Abs(uint BlockNum, uint PieceNum_Rel)
        {
            // The first piece in the block with that relative number wins; 0 when there is none.
            return Pieces.FirstOrDefault(e => e.AssignedBlockNum == BlockNum && e.PieceNum_Rel == PieceNum_Rel)?.PieceNum_Abs ?? 0;
        }

        public List<uint> GetPieceNumsInPieceClass(uint PieceClassNum)
        {
            return Pieces.Where(e => e.PieceClassNum == PieceClassNum).Select(e => e.PieceNum_Abs).ToList();
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Layout
        //==============================================================================================================

        /// <summary>
        /// (column, row) of the piece in the sheet matrix; (-1, -1) while it has no place.
        /// </summary>
        public IntPoint GetPieceLocation_Abs(PieceData Piece)
        {
            // Places are keyed by the absolute piece number.
            return AnalyzingConfig.PieceLocation_Abs.TryGetValue(Piece.PieceNum_Abs, out var location) ? location : new IntPoint(-1, -1);
        }

        /// <summary>
        /// Places the pieces in the sheet matrix by the centres of their points. False, leaving the layout as it
        /// was, when a piece has no point or two pieces fall on one place: the layout must then be edited by hand.
        /// </summary>
        public bool AutoSetPieceLocation()
        {
            var centres = new Dictionary<uint, Tuple<double, double>>();
            foreach (var piece in Pieces)
            {
                // Collects the points of every pot of every step of the piece; point numbers with
                // no PointData are dropped.
                var points = Steps.Where(e => e.AssignedPieceNum_Abs == piece.PieceNum_Abs)
                    .SelectMany(e => e.GetPointPotAll().Select(p => GetPointData(e.GetPointNum_Abs(p))))
                    .Where(e => e != null).ToList();
                if (!points.Any())
                {
                    // Stops at the first piece without a point, before AnalyzingConfig is touched.
                    return false;
                }
                // The centre of a piece is the mean X and the mean Y of its points.
                centres.Add(piece.PieceNum_Abs, Tuple.Create(points.Average(e => (double)e.X_Abs), points.Average(e => (double)e.Y_Abs)));
            }

            // A tolerance of 1000 means 100 µm, so centres this close share a column or a row.
            var locations = GetLocations(centres, PieceLocationTolerance);
            // Fewer distinct places than pieces means two pieces fell on one cell; for example, 4
            // pieces but 3 distinct places.
            if (locations.Values.Distinct().Count() != locations.Count)
            {
                return false;
            }
            // The whole table is replaced only on success.
            AnalyzingConfig.PieceLocation_Abs = locations;
            return true;
        }

        /// <summary>
        /// The steps of a piece laid out in a grid [row, column] holding their numbers inside the block (0 for an
        /// empty cell): by hand from AnalyzingConfig.ManualStepLocation_Abs, or else by the places of their points.
        /// The two flags mirror the grid left-right and upside-down.
        /// </summary>
        public uint[,] GetStepLocationInPiece(uint PieceNum_Abs, IEnumerable<uint> StepNums_AllRel, AppConfig AppConfig, bool FlipLeftRight, bool FlipUpsideDown)
        {
            var piece = GetPieceData(PieceNum_Abs);
            Dictionary<uint, IntPoint> locations;
            if (AnalyzingConfig.UseManualStepLocation)
            {
                // Step numbers missing from the manual table get no cell; duplicates in
                // StepNums_AllRel are folded.
                locations = StepNums_AllRel.Where(e => AnalyzingConfig.ManualStepLocation_Abs.ContainsKey(e)).Distinct()
                    .ToDictionary(e => e, e => AnalyzingConfig.ManualStepLocation_Abs[e]);
            }
            else
            {
                var places = new Dictionary<uint, Tuple<double, double>>();
                foreach (var rel in StepNums_AllRel.Distinct())
                {
                    // The relative step number is looked up in the block of the piece.
                    var step = GetStepData(GetStepNum_AllAbs(piece.AssignedBlockNum, rel));
                    // The first pot whose point exists gives the step its place; a step with no
                    // such point gets no cell.
                    var point = step?.GetPointPotAll().Select(p => GetPointData(step.GetPointNum_Abs(p))).FirstOrDefault(e => e != null);
                    if (point != null)
                    {
                        places.Add(rel, Tuple.Create((double)point.X_Abs, (double)point.Y_Abs));
                    }
                }
                // With tolerance 0, only exactly equal coordinates share a column or a row.
                locations = GetLocations(places, 0);
            }

            // The grid size is the largest index plus one; with no places the grid is 0 by 0.
            int rows = locations.Any() ? locations.Values.Max(e => e.Y) + 1 : 0;
            int columns = locations.Any() ? locations.Values.Max(e => e.X) + 1 : 0;
            var grid = new uint[rows, columns];
            // Steps go in ascending number, so the lowest step number keeps a shared cell.
            foreach (var pair in locations.OrderBy(e => e.Key))
            {
                // Flipping mirrors within the grid; for example, with 3 rows, Y 0 becomes row 2.
                int row = FlipUpsideDown ? rows - 1 - pair.Value.Y : pair.Value.Y;
                int column = FlipLeftRight ? columns - 1 - pair.Value.X : pair.Value.X;
                // A later step that lands on an occupied cell is dropped.
                if (grid[row, column] == 0)
                {
                    grid[row, column] = pair.Key;
                }
            }
            return grid;
        }

        /// <summary>
        /// Turns coordinates into (column, row): coordinates no farther apart than Tolerance share a column or row,
        /// columns run left to right and rows top (largest Y) to bottom.
        /// </summary>
        private static Dictionary<uint, IntPoint> GetLocations(Dictionary<uint, Tuple<double, double>> Places, double Tolerance)
        {
            // Builds a function that gives the band index of a value, counting bands from 0.
            Func<IEnumerable<double>, Func<double, int>> ranks = values =>
            {
                var starts = new List<double>();
                double last = double.NaN;
                foreach (var v in values.OrderBy(e => e))
                {
                    // The first value always opens a band, because comparing with NaN is false.
                    // After that, a band breaks only when the gap to the previous sorted value
                    // exceeds Tolerance, so with tolerance 1000 the values 0, 800 and 1600 form
                    // one band.
                    if (!(v - last <= Tolerance))
                    {
                        starts.Add(v);
                    }
                    last = v;
                }
                // Worked example: for X values 0, 500 and 3000 with tolerance 1000, the band
                // starts are 0 and 3000, so 500 gives 1-1 = 0 and 3000 gives 2-1 = 1.
                return v => starts.Count(s => s <= v) - 1;
            };
            var column = ranks(Places.Values.Select(e => e.Item1));
            // Y is negated so that the largest Y ranks first and becomes row 0.
            var row = ranks(Places.Values.Select(e => -e.Item2));
            return Places.ToDictionary(e => e.Key, e => new IntPoint(column(e.Value.Item1), row(-e.Value.Item2)));
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
