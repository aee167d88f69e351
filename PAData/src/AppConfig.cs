using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using PAData.Common;
using PAData.VersionUp;

namespace PAData
{
    /// <summary>
    /// The application settings. The file PA_App.conf holds the XML of ConvertToXmlString:
    /// an &lt;AppConfig PCVer="..."&gt; root with one element per setting (enums by name, the NaN
    /// colour as "#AARRGGBB"), then History (Item per file), StepMeasStatFilter,
    /// PieceMeasStatFilter and JudgmentColorTable. A setting the file lacks keeps its default.
    /// </summary>
    public class AppConfig
    {
        public enum eCanUseAsTmpRootDir
        {
            OK,
            notLocalDrive,
            notWritable,
        }

        /// <summary>True when this instance owns the single-instance mutex.</summary>
        public static bool HasMutex { get; set; }

        #region Settings

        public eLocalize Localize { get; set; }
        public eSecurityLevel SecurityLevel { get; set; }
        public bool KeepSecurityLevel { get; set; }
        public bool KeepDebugLevel { get; set; }
        public eDateOrder DateOrder { get; set; }
        public eDateDelimiter DateDelimiter { get; set; }
        public eThreading Threading { get; set; }
        public eColorMapType ColorMapType { get; set; }
        /// <summary>The colour of NaN cells.</summary>
        public System.Windows.Media.Color NaNColor
        {
            get => System.Windows.Media.Color.FromArgb((byte)(NaNColorArgb >> 24), (byte)(NaNColorArgb >> 16), (byte)(NaNColorArgb >> 8), (byte)NaNColorArgb);
            set => NaNColorArgb = ((uint)value.A << 24) | ((uint)value.R << 16) | ((uint)value.G << 8) | value.B;
        }
        internal uint NaNColorArgb { get; set; }
        /// <summary>The root of the temporary folders.</summary>
        public string TmpRootDir { get; set; }
        public bool AppAutoUpdate { get; set; }
        public eVersionUpServer VersionUpServer { get; set; }
        /// <summary>The licence text kept for the licence check at start-up.</summary>
        public string LicenseText { get; set; }
        public string DEBUG_LocalPADirectory { get; set; }
        public History History { get; private set; }
        public StepMeasStatFilter StepMeasStatFilter { get; private set; }
        public PieceMeasStatFilter PieceMeasStatFilter { get; private set; }
        public JudgmentColorTable JudgmentColorTable { get; private set; }
        /// <summary>The version of the program that last saved these settings.</summary>
        public Version UpdatedPCVer { get; private set; } = new Version(0, 0, 0, 0);

        #endregion

        public AppConfig()
        {
            SetDefault();
        }

        void SetDefault()
        {
            Localize = eLocalize.Eng;
            SecurityLevel = eSecurityLevel.User;
            KeepSecurityLevel = false;
            KeepDebugLevel = false;
            DateOrder = eDateOrder.YMD;
            DateDelimiter = eDateDelimiter.Slash;
            Threading = eThreading.Double;
            ColorMapType = eColorMapType.StandardColor;
            NaNColorArgb = 0xFF000000;
            TmpRootDir = DefaultTmpRootDir;
            AppAutoUpdate = false;
            VersionUpServer = eVersionUpServer.GoogleDrive;
            LicenseText = "";
            DEBUG_LocalPADirectory = "";
            History = new History();
            StepMeasStatFilter = new StepMeasStatFilter();
            PieceMeasStatFilter = new PieceMeasStatFilter();
            JudgmentColorTable = new JudgmentColorTable();
        }

        #region Temporary folders

        static string DefaultTmpRootDir => Path.Combine(Path.GetTempPath(), Library.APP_DIR_NAME);

        public void ResetTmpRootDir()
        {
            TmpRootDir = DefaultTmpRootDir;
        }

        /// <summary>This instance's work folder (removed by Library.DeleteWorkDirAllUnused once the instance ends).</summary>
        internal string TmpWorkDir => Path.Combine(TmpRootDir, Library.WORK_DIR_PREFIX + Process.GetCurrentProcess().Id);

        /// <summary>Where .hpa files are extracted.</summary>
        public string TmpHPADir => Path.Combine(TmpWorkDir, "HPA");

        /// <summary>Where version.json and the setup are downloaded.</summary>
        public string TmpInstallerDir => Path.Combine(TmpRootDir, "Installer");

        /// <summary>Whether a folder can hold the temporary folders: on a local drive and writable.</summary>
        public static eCanUseAsTmpRootDir CanUseAsTmpRootDir(string Dir)
        {
            try
            {
                var full = Path.GetFullPath(Dir);
                if (full.StartsWith(@"\\")) return eCanUseAsTmpRootDir.notLocalDrive;
                var root = Path.GetPathRoot(full);
                if (!string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType == DriveType.Network) return eCanUseAsTmpRootDir.notLocalDrive;
                var probe = Path.Combine(full, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return eCanUseAsTmpRootDir.OK;
            }
            catch
            {
                return eCanUseAsTmpRootDir.notWritable;
            }
        }

        #endregion

        #region Initialize and import

        /// <summary>Back to the default settings; KeepLicense keeps the licence text.</summary>
        public void Initialize(bool KeepLicense)
        {
            var license = LicenseText;
            SetDefault();
            if (KeepLicense) LicenseText = license;
        }

        /// <summary>
        /// Takes the settings of Src. AsPortable keeps this machine's temporary folder, KeepLicense
        /// this machine's licence text.
        /// </summary>
        public void Initialize(AppConfig Src, bool AsPortable, bool KeepLicense)
        {
            var tmpRootDir = TmpRootDir;
            var license = LicenseText;
            ReadXml(XElement.Parse(Src.ConvertToXmlString()));
            if (AsPortable) TmpRootDir = tmpRootDir;
            if (KeepLicense) LicenseText = license;
        }

        /// <summary>
        /// The portable settings live beside the program; the machine's own temporary folder and
        /// licence text come from the local settings.
        /// </summary>
        public void SetupAsPortable(AppConfig Local)
        {
            if (Local == null) return;
            TmpRootDir = Local.TmpRootDir;
            LicenseText = Local.LicenseText;
        }

        /// <summary>Stamps the running program's version before saving.</summary>
        public void SetPCVersion()
        {
            UpdatedPCVer = (Assembly.GetEntryAssembly() ?? typeof(AppConfig).Assembly).GetName().Version;
        }

        #endregion

        #region XML

        /// <summary>The settings of the XML; throws when the text is not the settings XML.</summary>
        public static AppConfig Create(string Xml)
        {
            var root = XElement.Parse(Xml);
            if (root.Name != nameof(AppConfig)) throw new FormatException("Not an application settings file.");
            var ret = new AppConfig();
            ret.ReadXml(root);
            return ret;
        }

        public string ConvertToXmlString()
        {
            return new XElement(nameof(AppConfig),
                new XAttribute("PCVer", UpdatedPCVer),
                new XElement(nameof(Localize), Localize),
                new XElement(nameof(SecurityLevel), SecurityLevel),
                new XElement(nameof(KeepSecurityLevel), KeepSecurityLevel),
                new XElement(nameof(KeepDebugLevel), KeepDebugLevel),
                new XElement(nameof(DateOrder), DateOrder),
                new XElement(nameof(DateDelimiter), DateDelimiter),
                new XElement(nameof(Threading), Threading),
                new XElement(nameof(ColorMapType), ColorMapType),
                new XElement(nameof(NaNColor), XmlHelper.ArgbToString(NaNColorArgb)),
                new XElement(nameof(TmpRootDir), TmpRootDir),
                new XElement(nameof(AppAutoUpdate), AppAutoUpdate),
                new XElement(nameof(VersionUpServer), VersionUpServer),
                new XElement(nameof(LicenseText), LicenseText),
                new XElement(nameof(DEBUG_LocalPADirectory), DEBUG_LocalPADirectory),
                History.ToXml(),
                StepMeasStatFilter.ToXml(),
                PieceMeasStatFilter.ToXml(),
                JudgmentColorTable.ToXml()).ToString();
        }

        void ReadXml(XElement Root)
        {
            SetDefault();
            UpdatedPCVer = Version.TryParse((string)Root.Attribute("PCVer"), out var ver) ? ver : new Version(0, 0, 0, 0);
            Localize = XmlHelper.ReadEnum(Root, nameof(Localize), Localize);
            SecurityLevel = XmlHelper.ReadEnum(Root, nameof(SecurityLevel), SecurityLevel);
            KeepSecurityLevel = XmlHelper.ReadBool(Root, nameof(KeepSecurityLevel), KeepSecurityLevel);
            KeepDebugLevel = XmlHelper.ReadBool(Root, nameof(KeepDebugLevel), KeepDebugLevel);
            DateOrder = XmlHelper.ReadEnum(Root, nameof(DateOrder), DateOrder);
            DateDelimiter = XmlHelper.ReadEnum(Root, nameof(DateDelimiter), DateDelimiter);
            Threading = XmlHelper.ReadEnum(Root, nameof(Threading), Threading);
            ColorMapType = XmlHelper.ReadEnum(Root, nameof(ColorMapType), ColorMapType);
            if (XmlHelper.TryParseArgb(XmlHelper.ReadString(Root, nameof(NaNColor), null), out var nan)) NaNColorArgb = nan;
            TmpRootDir = XmlHelper.ReadString(Root, nameof(TmpRootDir), TmpRootDir);
            AppAutoUpdate = XmlHelper.ReadBool(Root, nameof(AppAutoUpdate), AppAutoUpdate);
            VersionUpServer = XmlHelper.ReadEnum(Root, nameof(VersionUpServer), VersionUpServer);
            LicenseText = XmlHelper.ReadString(Root, nameof(LicenseText), LicenseText);
            DEBUG_LocalPADirectory = XmlHelper.ReadString(Root, nameof(DEBUG_LocalPADirectory), DEBUG_LocalPADirectory);
            History = History.FromXml(Root.Element(nameof(History)));
            StepMeasStatFilter = StepMeasStatFilter.FromXml(Root.Element(nameof(StepMeasStatFilter)));
            PieceMeasStatFilter = PieceMeasStatFilter.FromXml(Root.Element(nameof(PieceMeasStatFilter)));
            JudgmentColorTable = JudgmentColorTable.FromXml(Root.Element(nameof(JudgmentColorTable)));
        }

        #endregion
    }
}
