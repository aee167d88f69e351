using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PAData.Reader
{
    /// <summary>
    /// Reads a result (RD) file: a *.csv file the tester writes for one tested sheet. Each sheet gives up to five
    /// kinds of file (group, module, net, piece, step).
    ///
    /// Format: header lines "Key=Value" first, then one title line (skipped), then comma-separated rows.
    ///   Kind=Step                  Group, Module, Net, Piece or Step; must be the first line of an RD file
    ///   TestData=BOARD1_f          name of the test data the sheet was measured with (optional)
    ///   Sheet=S0001                name of the tested sheet: the files of one sheet share it (required)
    ///   Start=2024-01-02 10:00:00  test start and end (yyyy-MM-dd HH:mm:ss, optional)
    ///   End=2024-01-02 10:01:00
    ///   Machine=T1                 tester (optional)
    ///   Lot=LOT1                   lot (optional)
    ///   SheetLocation=1            place of the sheet in its panel (optional)
    ///   Judgment=NG                sheet judgment, an eJudge name or number (optional; the group file's wins)
    ///   OJudgment=2                sheet output-judgment ID (optional)
    ///   OJudgment.2=Maverick       name of an output-judgment ID of this file's level (group file: sheet)
    /// Rows by kind:
    ///   Step:  step number of the test data, value, judgment, statistical judgment, output-judgment ID[, AC phase]
    ///          (judgments are eJudgmentCodeStep names or numbers; "NaN" for an unmeasured value)
    ///   Piece: piece number, judgment (eJudge), output-judgment ID
    ///   Group, Module, Net: rows are not used; the files give the header.
    /// Numbers use '.' as the decimal point.
    ///
    /// A spreadsheet program that saves such a file pads every line to the width of the widest one, so a header
    /// line ending in ',' marks a file edited by one.
    /// </summary>
    internal class ResultFileReader
    {
        //==============================================================================================================
        #region Types
        //==============================================================================================================

        /// <summary>
        /// In the order their header values count.
        /// </summary>
        public enum eKind
        {
            Group,
            Module,
            Net,
            Piece,
            Step,
        }

        public class Row
        {
            public uint Num;
            public float Value = float.NaN;
            public float ACPhase = float.NaN;
            public eJudgmentCodeStep StepJudgment;
            public eJudgmentCodeStep StatJudgment;
            public eJudge Judgment;
            public uint OJudgmentID;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        public string Path { get; private set; }
        public eKind Kind { get; private set; }
        public bool IsEditedByExcel { get; private set; }
        public string TestDataName { get; private set; } = "";
        public string SheetName { get; private set; } = "";
        public DateTime? TestStart { get; private set; }
        public DateTime? TestEnd { get; private set; }
        public string MachineID { get; private set; } = "";
        public string LotName { get; private set; } = "";
        public uint? SheetLocationID { get; private set; }
        public eJudge? SheetJudgment { get; private set; }
        public uint SheetOJudgmentID { get; private set; }
        public Dictionary<int, string> OJudgmentNames { get; } = new Dictionary<int, string>();
        public List<Row> Rows { get; } = new List<Row>();

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Methods
        //==============================================================================================================

        /// <summary>
        /// The *.csv files of the folders, in the subfolders too when asked.
        /// </summary>
        public static IEnumerable<string> GetResultFilePaths(IEnumerable<string> Folders, bool IncludeSubdirectories)
        {
            return Folders.Where(Directory.Exists)
                .SelectMany(e => Directory.EnumerateFiles(e, "*.csv", IncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(e => e, StringComparer.Ordinal);
        }

        /// <summary>
        /// Reads the file, or its header only. Null when it can't be read or isn't a well-formed RD file.
        /// </summary>
        public static ResultFileReader Read(string Path, bool HeaderOnly = false)
        {
            var ret = new ResultFileReader { Path = Path };
            try
            {
                using (var sr = new StreamReader(Path))
                {
                    bool inHeader = true;
                    bool first = true;
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (inHeader && line.Contains("="))
                        {
                            if (line.EndsWith(","))
                            {
                                ret.IsEditedByExcel = true;
                            }
                            int eq = line.IndexOf('=');
                            ret.SetHeader(line.Substring(0, eq).Trim(), line.Substring(eq + 1).TrimEnd(',').Trim(), first);
                            first = false;
                        }
                        else if (first)
                        {
                            return null;
                        }
                        else if (inHeader)
                        {
                            inHeader = false;
                            if (HeaderOnly)
                            {
                                break;
                            }
                        }
                        else if (line.Trim(',', ' ').Length != 0 && (ret.Kind == eKind.Piece || ret.Kind == eKind.Step))
                        {
                            ret.Rows.Add(ret.ParseRow(line.Split(',')));
                        }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
                return null;
            }
            return ret.SheetName == "" ? null : ret;
        }

        private void SetHeader(string Key, string Value, bool First)
        {
            if (First != (Key == "Kind"))
            {
                throw new FormatException();
            }
            switch (Key)
            {
                case "Kind": Kind = (eKind)Enum.Parse(typeof(eKind), Value, true); break;
                case "TestData": TestDataName = Value; break;
                case "Sheet": SheetName = Value; break;
                case "Start": TestStart = DateTime.Parse(Value, CultureInfo.InvariantCulture); break;
                case "End": TestEnd = DateTime.Parse(Value, CultureInfo.InvariantCulture); break;
                case "Machine": MachineID = Value; break;
                case "Lot": LotName = Value; break;
                case "SheetLocation": SheetLocationID = uint.Parse(Value, CultureInfo.InvariantCulture); break;
                case "Judgment": SheetJudgment = TestDataText.ParseEnum<eJudge>(Value); break;
                case "OJudgment": SheetOJudgmentID = uint.Parse(Value, CultureInfo.InvariantCulture); break;
                default:
                    if (Key.StartsWith("OJudgment."))
                    {
                        OJudgmentNames[int.Parse(Key.Substring("OJudgment.".Length), CultureInfo.InvariantCulture)] = Value;
                    }
                    break;
            }
        }

        private Row ParseRow(string[] Cells)
        {
            if (Cells.Length < (Kind == eKind.Piece ? 3 : 5))
            {
                throw new FormatException();
            }
            var row = new Row { Num = uint.Parse(Cells[0], CultureInfo.InvariantCulture) };
            if (Kind == eKind.Piece)
            {
                row.Judgment = TestDataText.ParseEnum<eJudge>(Cells[1]);
                row.OJudgmentID = uint.Parse(Cells[2], CultureInfo.InvariantCulture);
            }
            else
            {
                row.Value = TestDataText.ParseFloat(Cells[1]);
                row.StepJudgment = TestDataText.ParseEnum<eJudgmentCodeStep>(Cells[2]);
                row.StatJudgment = TestDataText.ParseEnum<eJudgmentCodeStep>(Cells[3]);
                row.OJudgmentID = uint.Parse(Cells[4], CultureInfo.InvariantCulture);
                row.ACPhase = Cells.Length > 5 && Cells[5].Trim() != "" ? TestDataText.ParseFloat(Cells[5]) : float.NaN;
            }
            return row;
        }

        /// <summary>
        /// True when the file names no test data, or names the given one: its name, or its name with "_f"/"_F"
        /// (front) or "_b"/"_B" (back), with or without an extension.
        /// </summary>
        public bool IsRelatedTo(string TestDataPath, eSurface Surface)
        {
            if (string.IsNullOrEmpty(TestDataName) || string.IsNullOrEmpty(TestDataPath))
            {
                return true;
            }
            var name = System.IO.Path.GetFileNameWithoutExtension(TestDataPath);
            var suffix = Surface == eSurface.Back ? "_b" : "_f";
            return new[] { TestDataName, System.IO.Path.GetFileNameWithoutExtension(TestDataName) }
                .Any(e => e == name || e == name + suffix || e == name + suffix.ToUpperInvariant());
        }

        public void AddOJudgmentNames(DataConfig.OJudgmentIDTable Table)
        {
            foreach (var pair in OJudgmentNames)
            {
                Table.Names[pair.Key] = pair.Value;
            }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
