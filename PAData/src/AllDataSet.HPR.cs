using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PAData
{
    /// <summary>
    /// The result buffer (.hpr): the results of one surface, kept in the analysis file. The results are held in
    /// memory; the buffer is written when it is created and read when it is opened, and no file stays open, so the
    /// archive can be packed and the work folder deleted at any time.
    ///
    /// Format: XML.
    ///   &lt;HPR Format="1" Pieces="4" Steps="8"&gt;     the piece and step counts of the test data the results fit
    ///     &lt;Result ID="1" Sheet="S2" Start="2024-01-02T10:00:00.0000000" End="…" Machine="T1" Lot="LOT1"
    ///             SheetLocation="2" Judgment="2" OJudgment="0"&gt;        sheet judgment as an eJudge number
    ///       &lt;File Kind="Group"&gt;path&lt;/File&gt;            the result files read, by kind (Group, Module, Net, Piece, Step)
    ///       &lt;Pieces&gt;judgment,output judgment,from file (1/0) — one line per piece&lt;/Pieces&gt;
    ///       &lt;Steps&gt;value,judgment,statistical judgment,output judgment,AC phase — one line per step&lt;/Steps&gt;
    ///     &lt;/Result&gt;
    ///   &lt;/HPR&gt;
    /// Judgments are numbers, values "R" floats ("NaN" when not measured), all with '.' as the decimal point.
    /// </summary>
    public partial class AllDataSet
    {
        //==============================================================================================================
        #region Result buffer
        //==============================================================================================================

        private const int HPR_FORMAT = 1;

        private bool ResultBufferOpened;

        /// <summary>
        /// The buffer last opened or created.
        /// </summary>
        public string HPRFilePath { get; private set; } = "";

        public bool IsResultBufferOpened() => ResultBufferOpened;

        /// <summary>
        /// Opens a result buffer: Create writes the results held now into a new buffer at Path; otherwise the results
        /// are read from it, in place of those held, unless it is open already. A buffer that is unreadable or doesn't
        /// fit the test data throws InvalidDataException and leaves the results as they were.
        /// </summary>
        public void OpenResultBuffer(string Path, bool Create)
        {
            if (!Create && ResultBufferOpened && Path == HPRFilePath)
            {
                return;
            }
            if (Create)
            {
                WriteResultBuffer(Path);
            }
            else
            {
                ReadResultBuffer(Path);
            }
            HPRFilePath = Path;
            ResultBufferOpened = true;
        }

        /// <summary>
        /// Closes the buffer; the results stay.
        /// </summary>
        public void CloseResultBuffer()
        {
            ResultBufferOpened = false;
        }

        private static string ToText(float Value) => Value.ToString("R", CultureInfo.InvariantCulture);

        private void WriteResultBuffer(string Path)
        {
            var root = new XElement("HPR", new XAttribute("Format", HPR_FORMAT), new XAttribute("Pieces", Pieces.Count), new XAttribute("Steps", Steps.Count));
            foreach (var set in Results.Values.OrderBy(e => e.Detail.ResultID))
            {
                var detail = set.Detail;
                var files = detail.ResultFile ?? new ResultFile();
                root.Add(new XElement("Result",
                    new XAttribute("ID", detail.ResultID),
                    new XAttribute("Sheet", detail.SheetName),
                    new XAttribute("Start", detail.TestStart.ToString("o", CultureInfo.InvariantCulture)),
                    new XAttribute("End", detail.TestEnd.ToString("o", CultureInfo.InvariantCulture)),
                    new XAttribute("Machine", detail.MachineID),
                    new XAttribute("Lot", detail.LotName),
                    new XAttribute("SheetLocation", detail.SheetLocationID),
                    new XAttribute("Judgment", (byte)set.Sheet.Judgment),
                    new XAttribute("OJudgment", set.Sheet.OJudgmentID),
                    GetFileLists(files).SelectMany(e => e.Value.Select(f => new XElement("File", new XAttribute("Kind", e.Key), f))),
                    new XElement("Pieces", string.Join("\n", set.Pieces.Select(e => $"{(byte)e.Judgment},{e.OJudgmentID},{(e.FromFile ? 1 : 0)}"))),
                    new XElement("Steps", string.Join("\n", set.Steps.Select(e =>
                        $"{ToText(e.MeasValue_NotFiltered)},{(byte)e.JudgmentCode},{(byte)e.StatJudgmentCode},{e.OJudgmentID},{ToText(e.ACPhase)}")))));
            }
            root.Save(Path);
        }

        private static Dictionary<string, List<string>> GetFileLists(ResultFile Files)
        {
            return new Dictionary<string, List<string>>
            {
                { "Group", Files.GroupFiles },
                { "Module", Files.ModuleFiles },
                { "Net", Files.NetFiles },
                { "Piece", Files.PieceFiles },
                { "Step", Files.StepFiles },
            };
        }

        private void ReadResultBuffer(string Path)
        {
            var results = new Dictionary<uint, ResultSet>();
            try
            {
                var root = XElement.Load(Path);
                if (root.Name != "HPR" || (int)root.Attribute("Format") > HPR_FORMAT || (int)root.Attribute("Pieces") != Pieces.Count || (int)root.Attribute("Steps") != Steps.Count)
                {
                    throw new InvalidDataException("The result buffer does not fit the test data: " + Path);
                }
                foreach (var e in root.Elements("Result"))
                {
                    var detail = new ResultDetail((uint)e.Attribute("ID"), (string)e.Attribute("Sheet"))
                    {
                        TestStart = DateTime.Parse((string)e.Attribute("Start"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                        TestEnd = DateTime.Parse((string)e.Attribute("End"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                        MachineID = (string)e.Attribute("Machine"),
                        LotName = (string)e.Attribute("Lot"),
                        SheetLocationID = (uint)e.Attribute("SheetLocation"),
                        ResultFile = new ResultFile(),
                    };
                    var lists = GetFileLists(detail.ResultFile);
                    foreach (var file in e.Elements("File"))
                    {
                        lists[(string)file.Attribute("Kind")].Add(file.Value);
                    }
                    var pieces = Rows(e.Element("Pieces"), Pieces.Count).Select((r, i) => new PieceResult(detail, (uint)i + 1)
                    {
                        Judgment = (eJudge)byte.Parse(r[0], CultureInfo.InvariantCulture),
                        OJudgmentID = uint.Parse(r[1], CultureInfo.InvariantCulture),
                        FromFile = r[2] == "1",
                    });
                    var steps = Rows(e.Element("Steps"), Steps.Count).Select((r, i) => new StepResult(detail, (uint)i + 1)
                    {
                        MeasValue_NotFiltered = float.Parse(r[0], CultureInfo.InvariantCulture),
                        JudgmentCode = (eJudgmentCodeStep)byte.Parse(r[1], CultureInfo.InvariantCulture),
                        StatJudgmentCode = (eJudgmentCodeStep)byte.Parse(r[2], CultureInfo.InvariantCulture),
                        OJudgmentID = uint.Parse(r[3], CultureInfo.InvariantCulture),
                        ACPhase = float.Parse(r[4], CultureInfo.InvariantCulture),
                    });
                    results.Add(detail.ResultID, new ResultSet
                    {
                        Detail = detail,
                        Sheet = new SheetResult(detail)
                        {
                            Judgment = (eJudge)byte.Parse((string)e.Attribute("Judgment"), CultureInfo.InvariantCulture),
                            OJudgmentID = (uint)e.Attribute("OJudgment"),
                        },
                        Pieces = pieces.ToArray(),
                        Steps = steps.ToArray(),
                    });
                }
            }
            catch (Exception e) when (e is System.Xml.XmlException || e is FormatException || e is OverflowException || e is ArgumentException
                || e is KeyNotFoundException || e is IndexOutOfRangeException)
            {
                throw new InvalidDataException("The result buffer is damaged: " + Path, e);
            }

            Results.Clear();
            foreach (var pair in results)
            {
                Results.Add(pair.Key, pair.Value);
            }
            NumberResults();
        }

        /// <summary>
        /// The comma-separated lines of an element, which must be Count.
        /// </summary>
        private static IEnumerable<string[]> Rows(XElement Element, int Count)
        {
            var lines = ((string)Element ?? "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length != Count)
            {
                throw new FormatException();
            }
            return lines.Select(e => e.Split(','));
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
