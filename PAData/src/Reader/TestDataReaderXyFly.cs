using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace PAData.Reader
{
    /// <summary>
    /// Reads XY-fly test data: the layout of a sheet and its measurement steps.
    ///
    /// Format: a text file of sections; blank lines and lines starting with ';' are skipped. Lengths are in 0.1 µm,
    /// but for the pad sizes PadX and PadY, in µm.
    ///   [Sheet]                     "Key=Value" lines: Left, Right, Top, Bottom, Thickness (Y grows upward) and,
    ///   Left=0                      optionally, RevFlip (None, LeftRight or UpsideDown: the mirror of the back side)
    ///   [Block]                     title line, then: Block, Rotate (an eRotation name), numbered 1 to n
    ///   Block,Rotate
    ///   1,UpRight
    ///   [Point]                     title line, then: Point, Block, Surface (Front/Back), X, Y, PadX, PadY, Via, Net
    ///   [Step]                      title line, then: Step, Block, Group, Module, Name, Category (eMeasCategory),
    ///                               Mode (eMeasMode), Range, Ref, Act, Low, Upp, Jump (1 = skipped), HPoint, LPoint
    /// Low and Upp are values, or percentages of Ref when they end with '%'; an empty limit is none. Step is the
    /// number the result files use. Numbers use '.' as the decimal point.
    ///
    /// A piece is the steps of one group, one module or one pin (the high point), as the user chooses through
    /// GetPieceUnitFunc. When the blocks don't agree with block 1, MatchToBlock1Func asks whether to read the whole
    /// sheet as block 1. Both are called from the reading thread.
    /// </summary>
    public class TestDataReaderXyFly
    {
        public enum ePieceUnit
        {
            Group,
            Module,
            Pin,
        }

        /// <summary>
        /// Asks the user for the piece unit; unset, pieces are groups.
        /// </summary>
        public static Func<ePieceUnit> GetPieceUnitFunc { get; set; }

        /// <summary>
        /// Asks the user whether to read data whose blocks don't agree as one block; unset, such data is not read.
        /// </summary>
        public static Func<bool> MatchToBlock1Func { get; set; }

        /// <summary>
        /// Reads the file into DataSet. False when it can't be read or the user declined to read it. The piece unit
        /// already in DataSet.AnalyzingConfig is kept, so that reading the data again gives the same pieces; such
        /// data was read before, as one block if need be, so it is read so again without asking.
        /// </summary>
        internal bool Read(AllDataSet DataSet, DataConfig DataConfig, string Path, CancellationToken Token)
        {
            try
            {
                var text = TestDataText.Read(Path);
                var unit = DataSet.AnalyzingConfig.PieceUnit ?? GetPieceUnitFunc?.Invoke() ?? ePieceUnit.Group;
                int column = unit == ePieceUnit.Group ? 2 : unit == ePieceUnit.Module ? 3 : 13;
                var matchToBlock1 = DataSet.AnalyzingConfig.PieceUnit == null ? MatchToBlock1Func : () => true;
                if (!text.Build(DataSet, DataConfig, e => e[column], matchToBlock1, Token))
                {
                    return false;
                }
                DataSet.AnalyzingConfig.PieceUnit = unit;
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }
    }
}
