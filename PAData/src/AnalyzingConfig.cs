using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PAData.Common;
using PAData.Reader;

namespace PAData
{
    /// <summary>
    /// How one surface was read and laid out: the files, the piece unit, the piece layout and the step layout.
    /// </summary>
    public class AnalyzingConfig
    {
        /// <summary>
        /// The test-data file as the user chose it.
        /// </summary>
        public string TestDataPath { get; set; } = "";

        public IEnumerable<string> ResultFileFolder { get; set; } = new List<string>();

        public bool IncludeSubdirectories { get; set; } = true;

        /// <summary>
        /// Result files found but left out: unreadable, saved by a spreadsheet program, naming another test data, or
        /// not fitting the test data.
        /// </summary>
        public IEnumerable<string> UnreadResultFiles { get; set; } = new List<string>();

        /// <summary>
        /// The piece unit chosen when the test data was first read; kept so that reading it again gives the same pieces.
        /// </summary>
        public TestDataReaderXyFly.ePieceUnit? PieceUnit { get; set; }

        /// <summary>
        /// Piece number to (column, row) in the sheet matrix, row 0 at the top.
        /// </summary>
        public Dictionary<uint, IntPoint> PieceLocation_Abs { get; set; } = new Dictionary<uint, IntPoint>();

        public bool UseManualStepLocation { get; set; }

        /// <summary>
        /// Step number inside the block to (column, row) in the piece, set by hand.
        /// </summary>
        public Dictionary<uint, IntPoint> ManualStepLocation_Abs { get; set; } = new Dictionary<uint, IntPoint>();

        public string ConvertToXmlString()
        {
            return new XElement("AnalyzingConfig",
                new XElement(nameof(TestDataPath), TestDataPath),
                new XElement(nameof(ResultFileFolder), ResultFileFolder.Select(e => new XElement("Folder", e))),
                new XElement(nameof(IncludeSubdirectories), IncludeSubdirectories),
                new XElement(nameof(UnreadResultFiles), UnreadResultFiles.Select(e => new XElement("File", e))),
                new XElement(nameof(PieceUnit), PieceUnit),
                LocationsToXml(nameof(PieceLocation_Abs), PieceLocation_Abs),
                new XElement(nameof(UseManualStepLocation), UseManualStepLocation),
                LocationsToXml(nameof(ManualStepLocation_Abs), ManualStepLocation_Abs)).ToString();
        }

        private static XElement LocationsToXml(string Name, Dictionary<uint, IntPoint> Locations)
        {
            return new XElement(Name, Locations.OrderBy(e => e.Key).Select(e =>
                new XElement("Location", new XAttribute("Num", e.Key), new XAttribute("X", e.Value.X), new XAttribute("Y", e.Value.Y))));
        }
    }
}
