using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace PAData
{
    /// <summary>
    /// The settings of the open file: statistics range and unit, the mirror of the back surface and the names of
    /// the output judgments.
    /// </summary>
    public class DataConfig
    {
        /// <summary>
        /// The names of the output judgments of each level.
        /// </summary>
        public class OJudgementIDSet
        {
            public OJudgmentIDTable StepOutputJudgmentID { get; } = new OJudgmentIDTable();
            public OJudgmentIDTable PieceOutputJudgmentID { get; } = new OJudgmentIDTable();
            public OJudgmentIDTable SheetOutputJudgmentID { get; } = new OJudgmentIDTable();
        }

        /// <summary>
        /// Output-judgment ID to name.
        /// </summary>
        public class OJudgmentIDTable
        {
            internal readonly SortedDictionary<int, string> Names = new SortedDictionary<int, string>();

            public IEnumerable<int> GetAllIndex() => Names.Keys;

            public string GetElement(int Index) => GetElement(Index, "");

            public string GetElement(int Index, string Default)
            {
                return Names.TryGetValue(Index, out var name) ? name : Default;
            }

            internal XElement ToXml(string Name)
            {
                return new XElement(Name, Names.Select(e => new XElement("OJudgment", new XAttribute("ID", e.Key), e.Value)));
            }
        }

        public eStatRange StatRange { get; set; } = eStatRange.All;
        public eStatUnit StatUnit { get; set; } = eStatUnit.Sheet;

        /// <summary>
        /// The mirror that turns the back surface's coordinates into the view from the front.
        /// </summary>
        public eFlipDirection RevFlipDirection { get; set; } = eFlipDirection.None;

        public OJudgementIDSet OJudgementID { get; } = new OJudgementIDSet();

        /// <summary>
        /// Where the SPD files copied into the analysis came from; empty for none.
        /// </summary>
        public string OriginalSPD_F_Path { get; internal set; } = "";
        public string OriginalSPD_B_Path { get; internal set; } = "";

        /// <summary>
        /// Where the fail-viewer file of each piece class copied into the analysis came from.
        /// </summary>
        internal readonly SortedDictionary<uint, string> OriginalFVDataPath = new SortedDictionary<uint, string>();

        public string GetOriginalFVDataPath(uint PieceClassNum)
        {
            return OriginalFVDataPath.TryGetValue(PieceClassNum, out var path) ? path : "";
        }

        public string ConvertToXmlString()
        {
            return new XElement("DataConfig",
                new XElement(nameof(StatRange), StatRange),
                new XElement(nameof(StatUnit), StatUnit),
                new XElement(nameof(RevFlipDirection), RevFlipDirection),
                new XElement(nameof(OriginalSPD_F_Path), OriginalSPD_F_Path),
                new XElement(nameof(OriginalSPD_B_Path), OriginalSPD_B_Path),
                new XElement(nameof(OriginalFVDataPath), OriginalFVDataPath.Select(e => new XElement("FV", new XAttribute("PieceClass", e.Key), e.Value))),
                OJudgementID.StepOutputJudgmentID.ToXml(nameof(OJudgementIDSet.StepOutputJudgmentID)),
                OJudgementID.PieceOutputJudgmentID.ToXml(nameof(OJudgementIDSet.PieceOutputJudgmentID)),
                OJudgementID.SheetOutputJudgmentID.ToXml(nameof(OJudgementIDSet.SheetOutputJudgmentID))).ToString();
        }
    }
}
