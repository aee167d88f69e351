/*
 * Checks AppConfig from outside: the XML round trip through ConvertToXmlString and
 * AppConfig.Create, how Create treats foreign XML and missing or unreadable values, and what the
 * Initialize overloads and SetupAsPortable reset or keep. It also checks the recent-file history
 * and the judgment colour table. Changed gives each caller a fresh config moved off many defaults,
 * so no test sees another's changes.
 */
using System.Linq;
using PAData;
using PAData.VersionUp;
using Xunit;

namespace Tests.PAData
{
    public class AppConfigTests
    {
        static AppConfig Changed()
        {
            var config = new AppConfig
            {
                Localize = eLocalize.Jpn,
                SecurityLevel = eSecurityLevel.SE,
                KeepSecurityLevel = true,
                KeepDebugLevel = true,
                DateOrder = eDateOrder.DMY,
                DateDelimiter = eDateDelimiter.Dot,
                Threading = eThreading.Single,
                ColorMapType = eColorMapType.Rainbow2,
                TmpRootDir = "/tmp/pa_root",
                AppAutoUpdate = true,
                VersionUpServer = eVersionUpServer.github,
                LicenseText = "LICENSE-TEXT",
                DEBUG_LocalPADirectory = "/tmp/pa_debug",
            };
            config.NaNColorArgb = 0xFF102030;
            // Added a then b; the round trip expects b first, the latest at the front.
            config.History.Add("/data/a.hpa");
            config.History.Add("/data/b.hpa");
            config.StepMeasStatFilter.UseStepMeasStatOJudgFilter = true;
            config.StepMeasStatFilter.OmitJudgment.Add(eJudgmentCodeStep.Undefined);
            config.StepMeasStatFilter.OmitOJudgment.Add("Short");
            config.PieceMeasStatFilter.TargetCategory.Remove(eMeasCategory.Ins);
            config.JudgmentColorTable.StepOJudgColor.Add(JudgmentColorTable.JudgColor<string>.FromArgb("Short", 0xFF00FF00u));
            // Stamps UpdatedPCVer, which the round trip compares and Initialize(false) keeps.
            config.SetPCVersion();
            return config;
        }

        [Fact]
        public void SettingsSurviveXmlRoundTrip()
        {
            var config = Changed();
            var xml = config.ConvertToXmlString();

            var read = AppConfig.Create(xml);

            // Equal XML from the read config covers every written setting, not only those asserted
            // below.
            Assert.Equal(xml, read.ConvertToXmlString());
            Assert.Equal(eLocalize.Jpn, read.Localize);
            Assert.Equal(eSecurityLevel.SE, read.SecurityLevel);
            Assert.Equal(eThreading.Single, read.Threading);
            Assert.Equal(0xFF102030u, read.NaNColorArgb);
            Assert.Equal(new[] { "/data/b.hpa", "/data/a.hpa" }, read.History.HistItems);
            Assert.Contains("Short", read.StepMeasStatFilter.OmitOJudgment);
            Assert.DoesNotContain(eMeasCategory.Ins, read.PieceMeasStatFilter.TargetCategory);
            // Single fails the test if the read table holds the "Short" entry twice or not at all.
            var added = read.JudgmentColorTable.StepOJudgColor.Single(e => e.Judg == "Short");
            Assert.Equal(0xFF00FF00u, added.Argb);
            Assert.Equal(config.UpdatedPCVer, read.UpdatedPCVer);
        }

        [Fact]
        public void CreateRejectsOtherXmlAndKeepsDefaultsForMissingSettings()
        {
            // Any exception type passes: a root other than AppConfig and non-XML text are both
            // refused.
            Assert.ThrowsAny<System.Exception>(() => AppConfig.Create("<Other/>"));
            Assert.ThrowsAny<System.Exception>(() => AppConfig.Create("not xml"));

            // Only Localize and Threading are given, and Threading holds 7, which the test expects
            // to give way to the default.
            var read = AppConfig.Create("<AppConfig><Localize>Kor</Localize><Threading>7</Threading></AppConfig>");

            Assert.Equal(eLocalize.Kor, read.Localize);
            Assert.Equal(new AppConfig().Threading, read.Threading);
            // Without a PCVer in the XML the version reads as 0.0.0.0.
            Assert.Equal(new System.Version(0, 0, 0, 0), read.UpdatedPCVer);
            Assert.Contains(eJudgmentCodeStep.NG, read.StepMeasStatFilter.OmitJudgment);
        }

        [Fact]
        public void InitializeResetsSettings()
        {
            var fresh = new AppConfig().ConvertToXmlString();

            var config = Changed();
            var version = config.UpdatedPCVer;
            config.Initialize(false);
            // Every setting but the version stamp returns to its default: the expected text is the
            // fresh XML with PCVer set to the stamped version.
            Assert.Equal(fresh.Replace("PCVer=\"0.0.0.0\"", $"PCVer=\"{version}\""), config.ConvertToXmlString());

            config = Changed();
            // With true the licence text survives, while Localize and History still return to
            // their defaults.
            config.Initialize(true);
            Assert.Equal("LICENSE-TEXT", config.LicenseText);
            Assert.Equal(eLocalize.Eng, config.Localize);
            Assert.Empty(config.History.HistItems);
        }

        [Fact]
        public void ImportAndPortableKeepThisMachinesFolderAndLicence()
        {
            var own = new AppConfig { TmpRootDir = "/tmp/own", LicenseText = "OWN" };
            // Settings come from the given config (Localize Jpn) while TmpRootDir and LicenseText
            // stay as they were; with both flags false, below, those are copied too.
            own.Initialize(Changed(), true, true);
            Assert.Equal(eLocalize.Jpn, own.Localize);
            Assert.Equal("/tmp/own", own.TmpRootDir);
            Assert.Equal("OWN", own.LicenseText);

            var imported = new AppConfig { TmpRootDir = "/tmp/own", LicenseText = "OWN" };
            imported.Initialize(Changed(), false, false);
            Assert.Equal("/tmp/pa_root", imported.TmpRootDir);
            Assert.Equal("LICENSE-TEXT", imported.LicenseText);

            var portable = Changed();
            // The portable config keeps its own settings but takes the folder and licence of the
            // given local one.
            portable.SetupAsPortable(new AppConfig { TmpRootDir = "/tmp/local", LicenseText = "LOCAL" });
            Assert.Equal("/tmp/local", portable.TmpRootDir);
            Assert.Equal("LOCAL", portable.LicenseText);
            Assert.Equal(eLocalize.Jpn, portable.Localize);
        }

        [Fact]
        public void RecentFiles_LatestFirstOnceEach()
        {
            var history = new AppConfig().History;
            history.Add(@"C:\a.hpa");
            history.Add(@"C:\b.hpa");
            // Same path in other case: the earlier entry goes and the new spelling is put first,
            // giving c:\A.HPA, C:\b.hpa.
            history.Add(@"c:\A.HPA");
            Assert.Equal(new[] { @"c:\A.HPA", @"C:\b.hpa" }, history.HistItems);
            // A recent file that is gone is still an .hpa, so that opening it offers to take it off the list.
            Assert.True(DataDefine.IsHPAFile(history.HistItems.First()));
            // Removal also ignores case, so C:\B.hpa takes out C:\b.hpa.
            history.Remove(@"C:\B.hpa");
            Assert.False(history.Has(@"C:\b.hpa"));
            history.Clear();
            Assert.Empty(history.HistItems);
        }

        [Fact]
        public void JudgmentColorTableAnswersSetColourAndDefaultForUnnamedJudgment()
        {
            var xml = "<AppConfig><JudgmentColorTable>"
                    + "<SheetJudgColor><Item Judg=\"NG\" Color=\"#FF112233\" User=\"false\"/></SheetJudgColor>"
                    + "</JudgmentColorTable></AppConfig>";

            var table = AppConfig.Create(xml).JudgmentColorTable;

            Assert.Equal(0xFF112233u, table.SheetJudgColor.Single(e => e.Judg == eJudge.NG).Argb);
            var defaults = new JudgmentColorTable();
            Assert.Equal(defaults.SheetJudgColor.Single(e => e.Judg == eJudge.OK).Argb, table.SheetJudgColor.Single(e => e.Judg == eJudge.OK).Argb);
            // The NG colour set for sheets does not reach the piece table.
            Assert.NotEqual(0xFF112233u, table.PieceJudgColor.Single(e => e.Judg == eJudge.NG).Argb);
            // Equal on sequences checks order, so the absent step table keeps the default
            // judgments in their default order.
            Assert.Equal(defaults.StepOJudgColor.Select(e => e.Judg), table.StepOJudgColor.Select(e => e.Judg));

            table.SheetJudgColor.Clear();
            // Initialize refills the cleared list with the default colours, in the default order.
            table.Initialize();
            Assert.Equal(defaults.SheetJudgColor.Select(e => e.Argb), table.SheetJudgColor.Select(e => e.Argb));
        }
    }
}
