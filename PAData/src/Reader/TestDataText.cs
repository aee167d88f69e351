/*
 * Parses a sectioned test-data text file and turns it into the layout objects of a data set. Read
 * splits the file into the key/value pairs of the sheet section and the comma-split rows of the
 * Block, Point and Step sections. Build then checks those rows, groups steps into pieces by a
 * caller-supplied key, numbers pieces, steps and points, and hands them to DataSet.SetTestData.
 * Read must come first, since Build works only from the collections Read fills. The parse helpers
 * are shared with ResultFileReader, and bad input shows up as FormatException or other parse
 * exceptions, which the readers turn into a false or null result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace PAData.Reader
{
    /// <summary>
    /// The sections of a test-data file (format: see TestDataReaderXyFly) and the layout built from them.
    /// </summary>
    internal class TestDataText
    {
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        private readonly Dictionary<string, string> Sheet = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Only these three table sections are accepted. A row in any other section, or before the
        /// first section, makes Read throw. Keys ignore case, so "[step]" fills the same list as
        /// "[Step]".
        /// </summary>
        private readonly Dictionary<string, List<string[]>> Rows = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Block", new List<string[]>() },
            { "Point", new List<string[]>() },
            { "Step", new List<string[]>() },
        };

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Methods
        //==============================================================================================================

        public static float ParseFloat(string Text)
        {
            // NumberStyles.Float allows a sign, an exponent and surrounding white space, but no
            // thousands separators. "NaN" parses to float.NaN under the invariant culture, which
            // is how an unmeasured value in a result row comes through.
            return float.Parse(Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static uint ParseUInt(string Text)
        {
            // A blank cell counts as 0, so a step with no low point gets LPointNum_Abs 0. A
            // negative or non-numeric cell throws.
            return Text.Trim().Length == 0 ? 0 : uint.Parse(Text.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value of T by its name (any case) or number.
        /// </summary>
        public static T ParseEnum<T>(string Text) where T : struct
        {
            // Names and numbers are matched after trimming and ignoring case. Enum.TryParse also
            // accepts a number that names no member, giving that raw value rather than failing.
            if (!Enum.TryParse(Text.Trim(), true, out T value))
            {
                throw new FormatException(Text);
            }
            return value;
        }

        /// <summary>
        /// Splits the file into its sections; the first line of a table section is its title and is skipped.
        /// </summary>
        public static TestDataText Read(string Path)
        {
            var ret = new TestDataText();
            string section = null;
            bool title = false;
            // Lines are trimmed before these checks, so indented comments and section headers
            // still count. A ';' starts a comment only at the start of a line.
            foreach (var line in File.ReadLines(Path).Select(e => e.Trim()).Where(e => e.Length != 0 && !e.StartsWith(";")))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The text between the brackets is not trimmed, so "[ Step ]" gives " Step ",
                    // which matches no table section.
                    section = line.Substring(1, line.Length - 2);
                    title = true;
                }
                else if ("Sheet".Equals(section, StringComparison.OrdinalIgnoreCase) && line.Contains("="))
                {
                    // Only the first '=' splits the line, so a value may itself contain '='. A
                    // repeated key keeps its last value.
                    ret.Sheet[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
                else if (title)
                {
                    // The first line after a section header is dropped whatever it holds, so a
                    // table without a title line loses its first row. In the sheet section, the
                    // first line without '=' is dropped this way, and a second such line throws.
                    title = false;
                }
                else if (section != null && ret.Rows.TryGetValue(section, out var rows))
                {
                    // Cells are split on every comma, with no quoting, and are not trimmed here.
                    // The parsers below trim each cell.
                    rows.Add(line.Split(','));
                }
                else
                {
                    throw new FormatException(line);
                }
            }
            return ret;
        }

        private int SheetValue(string Key)
        {
            // A missing key gives 0. A present one must be a whole number in int range, so "1.5"
            // throws FormatException.
            return Sheet.TryGetValue(Key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// Lays the sheet out into DataSet. The pieces of a block are the runs of steps with the same PieceKey, in
        /// the order they first appear; the steps are renumbered piece after piece. Pieces with the same step names
        /// and modes form a piece class. When a block has other step or piece counts than block 1, MatchToBlock1
        /// decides: true reads the whole sheet as block 1, false or none gives up (false).
        /// </summary>
        public bool Build(AllDataSet DataSet, DataConfig DataConfig, Func<string[], string> PieceKey, Func<bool> MatchToBlock1, CancellationToken Token)
        {
            var sheet = new SheetData
            {
                SheetLeft = SheetValue("Left"),
                SheetRight = SheetValue("Right"),
                SheetTop = SheetValue("Top"),
                SheetBottom = SheetValue("Bottom"),
                SheetThickness = (uint)SheetValue("Thickness"),
            };
            // RevFlip is written into the shared DataConfig before any check below, so it stays
            // changed even when Build later throws or returns false.
            if (Sheet.TryGetValue("RevFlip", out var flip))
            {
                DataConfig.RevFlipDirection = ParseEnum<eFlipDirection>(flip);
            }

            // Blocks are sorted by number before the check, so their file order doesn't matter,
            // only that they run 1 to n. For blocks 1 and 3, the second block's test 3 != 2 fails.
            var blocks = Rows["Block"].Select(e => new BlockData { BlockNum = ParseUInt(e[0]), Rotate = ParseEnum<eRotation>(e[1]) }).OrderBy(e => e.BlockNum).ToList();
            if (!blocks.Any() || blocks.Where((e, i) => e.BlockNum != i + 1).Any())
            {
                throw new FormatException("Blocks must be numbered 1 to n.");
            }
            // Column counts are checked before any cell is indexed, so the step and point parsing
            // below can read cells 0 to 14 and 0 to 8 safely by index.
            if (Rows["Step"].Any(e => e.Length < 15) || Rows["Point"].Any(e => e.Length < 9))
            {
                throw new FormatException("Too few columns.");
            }
            var stepRows = Rows["Step"].Select(e => new { Row = e, Block = ParseUInt(e[1]), Key = PieceKey(e).Trim() }).ToList();
            if (stepRows.Any(e => e.Block < 1 || e.Block > blocks.Count))
            {
                throw new FormatException("Unknown block.");
            }

            // A block's shape is "step count/piece count": 12 steps under 3 keys gives "12/3".
            // Blocks of equal shape are taken to line up with block 1.
            Func<uint, string> shape = b => stepRows.Count(e => e.Block == b) + "/" + stepRows.Where(e => e.Block == b).Select(e => e.Key).Distinct().Count();
            bool merge = blocks.Any(e => shape(e.BlockNum) != shape(1));
            if (merge)
            {
                if (MatchToBlock1?.Invoke() != true)
                {
                    return false;
                }
                // When merging, only block 1 remains, and the loop below puts every step row of
                // every block into it.
                blocks = blocks.Take(1).ToList();
            }

            var pieces = new List<PieceData>();
            var steps = new List<StepData>();
            var classes = new List<string>();
            foreach (var block in blocks)
            {
                Token.ThrowIfCancellationRequested();
                var rows = stepRows.Where(e => merge || e.Block == block.BlockNum).ToList();
                // rel counts the renumbered steps across the block and pcRel counts them within
                // the piece. The file's Step column is kept apart as StepNum_TestData.
                uint rel = 0;
                foreach (var key in rows.Select(e => e.Key).Distinct())
                {
                    // All rows with this key join one piece, even when rows of other keys lie
                    // between them.
                    var pieceRows = rows.Where(e => e.Key == key).Select(e => e.Row).ToList();
                    // The signature is the ordered list of step names and modes (cells 4 and 6).
                    // Two pieces share a class only with the same steps in the same order; limits,
                    // ranges and points don't count.
                    var signature = string.Join("\n", pieceRows.Select(e => e[4].Trim() + "|" + e[6].Trim()));
                    if (!classes.Contains(signature))
                    {
                        classes.Add(signature);
                    }
                    // Absolute numbers run over the whole sheet, while PieceNum_Rel restarts in
                    // each block. The step range is known before the steps are added: with 10
                    // steps already and 4 rows, the piece spans steps 11 to 14.
                    var piece = new PieceData
                    {
                        PieceNum_Abs = (uint)pieces.Count + 1,
                        PieceNum_Rel = (uint)pieces.Count(e => e.AssignedBlockNum == block.BlockNum) + 1,
                        AssignedBlockNum = block.BlockNum,
                        PieceClassNum = (uint)classes.IndexOf(signature) + 1,
                        TopStepNum_AllAbs = (uint)steps.Count + 1,
                        LastStepNum_AllAbs = (uint)(steps.Count + pieceRows.Count),
                    };
                    pieces.Add(piece);
                    uint pcRel = 0;
                    foreach (var row in pieceRows)
                    {
                        steps.Add(ParseStep(row, (uint)steps.Count + 1, ++rel, ++pcRel, piece));
                    }
                }
            }
            // GroupBy keeps the order of first appearance, so steps are numbered 1, 2, … within
            // each measurement category in overall step order.
            foreach (var category in steps.GroupBy(e => e.MeasCategory))
            {
                uint num = 0;
                foreach (var step in category)
                {
                    step.StepNum_CateAbs = ++num;
                }
            }
            // A class's step count is its number of signature lines, one per step.
            var pieceClasses = classes.Select((e, i) => new PieceClassData { PieceClassNum = (uint)i + 1, TotalStepsCount = (uint)e.Split('\n').Length }).ToList();

            // Point blocks are not checked against the block list. When merging, every point goes
            // to block 1.
            var points = Rows["Point"].Select(e => new PointData
            {
                PointNum_Abs = ParseUInt(e[0]),
                AssignedBlockNum = merge ? 1 : ParseUInt(e[1]),
                Surface = ParseEnum<eSurface>(e[2]),
                X_Abs = int.Parse(e[3], CultureInfo.InvariantCulture),
                Y_Abs = int.Parse(e[4], CultureInfo.InvariantCulture),
                PadDimX = ParseUInt(e[5]),
                PadDimY = ParseUInt(e[6]),
                ViaDim = ParseUInt(e[7]),
                NetNum = ParseUInt(e[8]),
            }).OrderBy(e => e.PointNum_Abs).ToList();
            // Points are already sorted by absolute number, so relative numbers follow that order
            // within each block.
            foreach (var block in points.GroupBy(e => e.AssignedBlockNum))
            {
                uint num = 0;
                foreach (var point in block)
                {
                    point.PointNum_Rel = ++num;
                }
            }

            // Everything is parsed and checked before this single call, so a throw above leaves
            // the data set untouched; only the RevFlip setting may have changed.
            DataSet.SetTestData(sheet, blocks, pieceClasses, pieces, steps, points);
            return true;
        }

        /// <summary>
        /// Step, Block, Group, Module, Name, Category, Mode, Range, Ref, Act, Low, Upp, Jump, HPoint, LPoint
        /// </summary>
        private static StepData ParseStep(string[] Row, uint Abs, uint Rel, uint PcRel, PieceData Piece)
        {
            // ActValue may be blank and becomes NaN, but RefValue must parse, because it is passed
            // to ParseLimit for the percentage limits.
            var step = new StepData
            {
                StepNum_TestData = ParseUInt(Row[0]),
                StepNum_AllAbs = Abs,
                StepNum_AllRel = Rel,
                StepNum_AllPcRel = PcRel,
                AssignedBlockNum = Piece.AssignedBlockNum,
                AssignedPieceNum_Abs = Piece.PieceNum_Abs,
                AssignedPieceClassNum = Piece.PieceClassNum,
                StepName = Row[4].Trim(),
                MeasCategory = ParseEnum<eMeasCategory>(Row[5]),
                MeasMode = ParseEnum<eMeasMode>(Row[6]),
                MeasRange = byte.Parse(Row[7].Trim(), CultureInfo.InvariantCulture),
                RefValue = ParseFloat(Row[8]),
                ActValue = Row[9].Trim().Length == 0 ? float.NaN : ParseFloat(Row[9]),
                Jump = Row[12].Trim() == "1",
                HPointNum_Abs = ParseUInt(Row[13]),
                LPointNum_Abs = ParseUInt(Row[14]),
            };
            // The out variables are reused for the upper limit, so the lower limit's values must
            // be stored before the second call.
            StepData.ParseLimit(Row[10], step.RefValue, out var absPer, out var abs, out var per);
            step.LowAbsPer = absPer;
            step.LowLimAbs = abs;
            step.LowLimPer = per;
            StepData.ParseLimit(Row[11], step.RefValue, out absPer, out abs, out per);
            step.UppAbsPer = absPer;
            step.UppLimAbs = abs;
            step.UppLimPer = per;
            return step;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
