using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using PAData.Common;
using PAData.Reader;

namespace PAData
{
    /// <summary>
    /// The project file (.hpm) of an analysis: what was read and how, so that opening it gives the analysis back.
    ///
    /// Format: XML.
    ///   &lt;HPM Format="1" PCVer="1.0.0.0"&gt;       Format: the layout below; PCVer: the program that wrote the file
    ///     &lt;HasBack&gt;true&lt;/HasBack&gt;
    ///     &lt;DataConfig&gt;…&lt;/DataConfig&gt;            DataConfig.ConvertToXmlString
    ///     &lt;Front&gt;&lt;AnalyzingConfig&gt;…&lt;/AnalyzingConfig&gt;&lt;/Front&gt;   AnalyzingConfig.ConvertToXmlString of each surface
    ///     &lt;Back&gt;&lt;AnalyzingConfig&gt;…&lt;/AnalyzingConfig&gt;&lt;/Back&gt;
    ///   &lt;/HPM&gt;
    /// The test data is not kept here but as the file that was read, the results in the .hpr buffers (see
    /// HPAFileData). A file of a later Format is not read; its header still is.
    /// </summary>
    public class HPMFileData
    {
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        private const int FORMAT = 1;

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        /// <summary>
        /// The file this project is kept in.
        /// </summary>
        public string HPMFilePath { get; internal set; } = "";

        /// <summary>
        /// The version of the program that wrote the file.
        /// </summary>
        public Version UpdatedPCVer { get; private set; } = new Version(0, 0, 0, 0);

        public bool HasBack { get; private set; }

        /// <summary>
        /// True when MainData.LoadHPMData found the test data in the analysis and read it with the results; when
        /// false, the test data is still to be read (LoadNewDataSetParam.LoadTestDataFromHPA) and the result buffers
        /// to be opened.
        /// </summary>
        public bool TestDataSaved { get; internal set; }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Methods
        //==============================================================================================================

        /// <summary>
        /// Reads the root element only. False when the file is no project.
        /// </summary>
        public bool ReadHPMHeaderOnly(string Path)
        {
            try
            {
                using (var reader = XmlReader.Create(Path))
                {
                    reader.MoveToContent();
                    if (reader.Name != "HPM")
                    {
                        return false;
                    }
                    ReadHeader(Path, (string)reader.GetAttribute("PCVer"));
                    return true;
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException || e is ArgumentException)
            {
                return false;
            }
        }

        private void ReadHeader(string Path, string PCVer)
        {
            HPMFilePath = Path;
            UpdatedPCVer = Version.TryParse(PCVer, out var ver) ? ver : new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Reads the project. False when the file is no project, is of a later Format or is damaged.
        /// </summary>
        internal bool Read(string Path, out DataConfig DataConfig, out AnalyzingConfig Front, out AnalyzingConfig Back)
        {
            DataConfig = null;
            Front = Back = null;
            try
            {
                var root = XElement.Load(Path);
                if (root.Name != "HPM" || !int.TryParse((string)root.Attribute("Format"), out var format) || format > FORMAT)
                {
                    return false;
                }
                ReadHeader(Path, (string)root.Attribute("PCVer"));
                HasBack = XmlHelper.ReadBool(root, nameof(HasBack), false);
                DataConfig = ReadDataConfig(root.Element(nameof(DataConfig)));
                Front = ReadAnalyzingConfig(root.Element(nameof(Front))?.Element(nameof(AnalyzingConfig)));
                Back = ReadAnalyzingConfig(root.Element(nameof(Back))?.Element(nameof(AnalyzingConfig)));
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException || e is FormatException
                || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the project of MainData.
        /// </summary>
        internal void Write(string Path, MainData MainData)
        {
            HPMFilePath = Path;
            UpdatedPCVer = (Assembly.GetEntryAssembly() ?? typeof(HPMFileData).Assembly).GetName().Version;
            HasBack = MainData.HasBack;
            new XElement("HPM", new XAttribute("Format", FORMAT), new XAttribute("PCVer", UpdatedPCVer),
                new XElement(nameof(HasBack), HasBack),
                XElement.Parse(MainData.DataConfig.ConvertToXmlString()),
                new XElement("Front", XElement.Parse(MainData.DataSet_Front.AnalyzingConfig.ConvertToXmlString())),
                new XElement("Back", XElement.Parse(MainData.DataSet_Back.AnalyzingConfig.ConvertToXmlString()))).Save(Path);
        }

        private static DataConfig ReadDataConfig(XElement Element)
        {
            var ret = new DataConfig();
            if (Element == null)
            {
                return ret;
            }
            ret.StatRange = XmlHelper.ReadEnum(Element, nameof(ret.StatRange), ret.StatRange);
            ret.StatUnit = XmlHelper.ReadEnum(Element, nameof(ret.StatUnit), ret.StatUnit);
            ret.RevFlipDirection = XmlHelper.ReadEnum(Element, nameof(ret.RevFlipDirection), ret.RevFlipDirection);
            ret.OriginalSPD_F_Path = XmlHelper.ReadString(Element, nameof(ret.OriginalSPD_F_Path), "");
            ret.OriginalSPD_B_Path = XmlHelper.ReadString(Element, nameof(ret.OriginalSPD_B_Path), "");
            foreach (var e in Element.Element(nameof(ret.OriginalFVDataPath))?.Elements("FV") ?? Enumerable.Empty<XElement>())
            {
                ret.OriginalFVDataPath[(uint)e.Attribute("PieceClass")] = e.Value;
            }
            ReadOJudgments(Element.Element(nameof(DataConfig.OJudgementIDSet.StepOutputJudgmentID)), ret.OJudgementID.StepOutputJudgmentID);
            ReadOJudgments(Element.Element(nameof(DataConfig.OJudgementIDSet.PieceOutputJudgmentID)), ret.OJudgementID.PieceOutputJudgmentID);
            ReadOJudgments(Element.Element(nameof(DataConfig.OJudgementIDSet.SheetOutputJudgmentID)), ret.OJudgementID.SheetOutputJudgmentID);
            return ret;
        }

        private static void ReadOJudgments(XElement Element, DataConfig.OJudgmentIDTable Table)
        {
            foreach (var e in Element?.Elements("OJudgment") ?? Enumerable.Empty<XElement>())
            {
                Table.Names[(int)e.Attribute("ID")] = e.Value;
            }
        }

        private static AnalyzingConfig ReadAnalyzingConfig(XElement Element)
        {
            var ret = new AnalyzingConfig();
            if (Element == null)
            {
                return ret;
            }
            ret.TestDataPath = XmlHelper.ReadString(Element, nameof(ret.TestDataPath), "");
            ret.ResultFileFolder = Element.Element(nameof(ret.ResultFileFolder))?.Elements("Folder").Select(e => e.Value).ToList() ?? new List<string>();
            ret.IncludeSubdirectories = XmlHelper.ReadBool(Element, nameof(ret.IncludeSubdirectories), ret.IncludeSubdirectories);
            ret.UnreadResultFiles = Element.Element(nameof(ret.UnreadResultFiles))?.Elements("File").Select(e => e.Value).ToList() ?? new List<string>();
            var unit = XmlHelper.ReadString(Element, nameof(ret.PieceUnit), "");
            ret.PieceUnit = unit == "" ? (TestDataReaderXyFly.ePieceUnit?)null : XmlHelper.ParseEnum(unit, TestDataReaderXyFly.ePieceUnit.Group);
            ret.PieceLocation_Abs = ReadLocations(Element.Element(nameof(ret.PieceLocation_Abs)));
            ret.UseManualStepLocation = XmlHelper.ReadBool(Element, nameof(ret.UseManualStepLocation), false);
            ret.ManualStepLocation_Abs = ReadLocations(Element.Element(nameof(ret.ManualStepLocation_Abs)));
            return ret;
        }

        private static Dictionary<uint, IntPoint> ReadLocations(XElement Element)
        {
            return (Element?.Elements("Location") ?? Enumerable.Empty<XElement>())
                .ToDictionary(e => (uint)e.Attribute("Num"), e => new IntPoint((int)e.Attribute("X"), (int)e.Attribute("Y")));
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
