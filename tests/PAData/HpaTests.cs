/*
 * Builds an analysis from written test data and result files, saves it to an .hpa archive, opens
 * it again and checks that nothing changed. ReadNew writes front and back test data and one step
 * file per sheet, then reads them into a MainData with lot groups, one period and worked-out
 * statistics. Describe flattens what the pages show into one string, so a single equality check
 * compares everything before saving with everything after opening. Open repeats the main window's
 * order: close, unpack, read the project, open the result buffers, then recalculate the
 * statistics. Further tests reload changed results, refuse damaged archives, keep extra sheet
 * files, delete work folders, open the shipped sample and read model files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PAData;
using PAData.Common;
using PAData.Reader;
using Xunit;

namespace Tests.PAData
{
    /// <summary>
    /// Saving an analysis to an .hpa and opening it again the way the main window does.
    /// </summary>
    public class HpaTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test-class instance keeps each test's files in a folder of its own, and
        /// Dispose deletes it.
        /// </summary>
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "PADataHpa_" + Guid.NewGuid().ToString("N"));
        private readonly AppConfig Config;
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 8, 0, 0);

        public HpaTests()
        {
            Directory.CreateDirectory(Dir);
            // The config's temp root lies inside the test folder, so work folders made under it go
            // when Dispose deletes the folder.
            Config = new AppConfig { TmpRootDir = Path.Combine(Dir, "tmp") };
        }

        public void Dispose()
        {
            // The recursive delete also removes the result folders, archives and temp root made
            // inside.
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// One block of two pieces (groups G1, G2) of two steps each, front and back points.
        /// </summary>
        private string WriteTestData(string Name)
        {
            // One sheet outline with a single block, followed by the points and steps of that
            // block.
            var sb = new StringBuilder("[Sheet]\nLeft=0\nRight=100000\nTop=100000\nBottom=0\nThickness=16000\n[Block]\nBlock,Rotate\n1,UpRight\n");
            sb.AppendLine("[Point]\nPoint,Block,Surface,X,Y,PadX,PadY,Via,Net");
            for (int n = 1; n <= 4; n++)
            {
                // Points 1 and 2 lie at y 50000 and points 3 and 4 at y 0, so the two groups lie
                // one above the other; x grows by 10000 per point.
                sb.AppendLine($"{n},1,Front,{n * 10000},{(n > 2 ? 0 : 50000)},500,500,0,{n}");
            }
            sb.AppendLine("[Step]\nStep,Block,Group,Module,Name,Category,Mode,Range,Ref,Act,Low,Upp,Jump,HPoint,LPoint");
            for (int n = 1; n <= 4; n++)
            {
                // The integer division (n+1)/2 gives groups G1, G1, G2 and G2 for n = 1 to 4. Step
                // n has high point n, low point 0 and limits 90 to 110 around a reference of 100.
                // Each step is also its own module M1 to M4.
                sb.AppendLine($"{n},1,G{(n + 1) / 2},M{n},R{n},Cont,Resistance,1,100,,90,110,0,{n},0");
            }
            var path = Path.Combine(Dir, Name);
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        private static void WriteResult(string Folder, string Sheet, DateTime Start, string Lot, int NGStep)
        {
            Directory.CreateDirectory(Folder);
            // Each value is 100 + step + start hour / 10, written with one decimal. For a start
            // hour of 9 and step 2 that gives 102.9. Only the row equal to NGStep is NG, with
            // output judgment 2; passing 0 fails none, because n runs from 1 to 4.
            var rows = Enumerable.Range(1, 4).Select(n => $"{n},{100 + n + Start.Hour / 10.0:0.0},{(n == NGStep ? "NG" : "Pass")},Pass,{(n == NGStep ? 2 : 0)},");
            // The header gives output judgment 2 the label "Short", which SaveAndOpen checks after
            // the round trip.
            File.WriteAllText(Path.Combine(Folder, Sheet + "_step.csv"),
                $"Kind=Step\nSheet={Sheet}\nStart={Start:yyyy-MM-dd HH:mm:ss}\nEnd={Start.AddMinutes(2):yyyy-MM-dd HH:mm:ss}\nLot={Lot}\nOJudgment.2=Short\n"
                + "Num,Value,Judgment,StatJudgment,OJudgment\n" + string.Join("\n", rows));
        }

        /// <summary>
        /// Front and back read from three sheets in two lots, grouped by lots, with a period holding S1 and S2, and
        /// the statistics worked out; sheet S2 fails step 2 on the front.
        /// </summary>
        private MainData ReadNew()
        {
            // The same content is written twice, so front and back have matching test data.
            string front = WriteTestData("board.xyf"), back = WriteTestData("board_b.xyf");
            for (int i = 1; i <= 3; i++)
            {
                // Sheets start an hour apart. S1 and S2 belong to lot L1 and S3 to lot L2. Only S2
                // fails, at step 2 on the front.
                WriteResult(Path.Combine(Dir, "F"), "S" + i, T0.AddHours(i), i < 3 ? "L1" : "L2", i == 2 ? 2 : 0);
                WriteResult(Path.Combine(Dir, "B"), "S" + i, T0.AddHours(i), i < 3 ? "L1" : "L2", 0);
            }
            var main = new MainData();
            main.InitializeAll(Config);
            // A piece unit set beforehand is the one read (and keeps the UI callbacks out).
            main.DataSet_Front.AnalyzingConfig.PieceUnit = main.DataSet_Back.AnalyzingConfig.PieceUnit = TestDataReaderXyFly.ePieceUnit.Module;
            // All three progress reporters are null. The call reads the test data and the result
            // folder of both surfaces.
            Assert.True(main.LoadNewDataSet(null, null, null, CancellationToken.None, Config,
                new MainData.LoadNewDataSetParam { TestDataPath = front, ResultFileFolder = new List<string> { Path.Combine(Dir, "F") } },
                new MainData.LoadNewDataSetParam { TestDataPath = back, ResultFileFolder = new List<string> { Path.Combine(Dir, "B") } }));
            Assert.True(main.DataSet_Front.AutoSetPieceLocation());
            // Setting AllLots before adding the default lot sets leaves the range at Lot. The
            // reload test depends on that.
            main.DataConfig.StatRange = eStatRange.AllLots;
            main.AddRangeSheetSet_Lot(main.GetDefaultSheetSet_Lot());
            // The period runs two and a half hours from T0. It holds S1 (T0+1h) and S2 (T0+2h) but
            // not S3 (T0+3h).
            main.AddRangeSheetSet_Period(new[] { new SheetSet_Period { From = T0, To = T0.AddHours(2.5) } });
            // The statistics are worked out after the lots and period exist, so they include those
            // ranges.
            Assert.True(main.CalcStatData(null, CancellationToken.None, Config));
            return main;
        }

        /// <summary>
        /// The main window's open path: unpack, read the project (and with it the test data), open the result buffers.
        /// </summary>
        internal static bool Open(MainData Main, AppConfig Config, string HPAPath)
        {
            // Closing first clears any analysis already loaded. The || short-circuits, so the
            // project is not read when unpacking fails.
            Main.CloseData(Config);
            if (!Main.HPAData.Extract(Config.TmpHPADir, HPAPath) || !Main.LoadHPMData(Main.HPAData.GetHPMPath()))
            {
                return false;
            }
            // The open path reads the test data from the project, so the project must have it
            // saved.
            Assert.True(Main.HPMData.TestDataSaved);
            Main.DataSet_Front.OpenResultBuffer(Main.HPAData.GetHPRPath(eSurface.Front), false);
            if (Main.HasBack)
            {
                // A back buffer is only opened when the project has a back surface.
                Main.DataSet_Back.OpenResultBuffer(Main.HPAData.GetHPRPath(eSurface.Back), false);
            }
            // The statistics are cleared and worked out again from the opened buffers, so the test
            // compares recomputed values rather than kept ones.
            Main.ClearStatData();
            return Main.CalcStatData(null, CancellationToken.None, Config);
        }

        /// <summary>
        /// What the pages show of the analysis, as text.
        /// </summary>
        private static string Describe(MainData Main)
        {
            // HasBack and the data config as XML come first. Any setting that changes in the round
            // trip then makes the strings differ.
            var sb = new StringBuilder($"{Main.HasBack}\n{Main.DataConfig.ConvertToXmlString()}\n");
            foreach (var group in Main.GetSheetSetAll_Period().Concat(Main.GetSheetSetAll_Lot()))
            {
                // A period is named by its two timestamps in round-trip ("o") form and a lot by
                // its name. Each line reads range, set ID, name and result IDs.
                var name = group is SheetSet_Period p ? $"{p.From:o}-{p.To:o}" : ((SheetSet_Lot)group).LotName;
                sb.AppendLine($"{group.StatRange}{group.SheetSetID}:{name}:{string.Join(",", group.GetResultID(eSurface.All, Main.AllowedResultID))}");
            }
            foreach (var set in new[] { Main.DataSet_Front, Main.DataSet_Back })
            {
                sb.AppendLine(set.AnalyzingConfig.ConvertToXmlString());
                // For each piece: absolute number, first and last absolute step, and piece class.
                sb.AppendLine(string.Join(";", set.GetPieceDataAll().Select(e => $"{e.PieceNum_Abs},{e.TopStepNum_AllAbs},{e.LastStepNum_AllAbs},{e.PieceClassNum}")));
                sb.AppendLine(string.Join(";", set.GetStepDataAll().Select(e => $"{e.StepName},{e.StepNum_TestData},{e.LowLimAbs},{e.UppLimAbs}")));
                foreach (var id in Main.GetResultIDAll(set.Surface))
                {
                    var d = set.GetResultDetail(id);
                    // For each result: number, sheet, start, lot, its files and the sheet
                    // judgment.
                    sb.AppendLine($"{id},{d.ResultNum},{d.SheetName},{d.TestStart:o},{d.LotName},{string.Join("|", d.ResultFile.GetAllFileList())},{set.GetSheetResult(id).Judgment}");
                    sb.AppendLine(string.Join(";", set.GetPieceResult(id, set.GetPieceDataAll().Select(e => e.PieceNum_Abs)).Select(e => $"{e.Judgment},{e.OJudgmentID}")));
                    // The "R" format writes each float in full, so even a last-bit change in a
                    // measured value shows up.
                    sb.AppendLine(string.Join(";", set.GetStepResult(id, set.GetStepDataAll().Select(e => e.StepNum_AllAbs)).Select(e => $"{e.MeasValue_NotFiltered:R},{e.JudgmentCode},{e.OJudgmentID}")));
                }
                // For each statistic range and ID: sheet count, NG count, and mean and variance of
                // every step.
                foreach (var range in new[] { eStatRange.All, eStatRange.Period, eStatRange.Lot })
                {
                    foreach (var id in Main.GetStatRangeIDAll(set.Surface, range))
                    {
                        var sheet = set.GetSheetStat_UnitSheet(range, id);
                        sb.Append($"{range}{id}:{sheet.TotalCount},{sheet.GetJudgmentCount(eJudge.NG)}:");
                        sb.AppendLine(string.Join(";", set.GetStepDataAll().Select(e => set.GetStepMeasStat_UnitSheet(range, id, e.StepNum_AllAbs)).Select(e => $"{e.Mean:R},{e.Var:R}")));
                    }
                }
            }
            return sb.ToString();
        }

        [Fact]
        public void SaveAndOpen_GivesBackTheAnalysis()
        {
            var main = ReadNew();
            // ReadNew has not written the project yet; SaveHPMData writes it below.
            Assert.False(File.Exists(main.HPMData.HPMFilePath));
            var before = Describe(main);

            var hpa = Path.Combine(Dir, "saved.hpa");
            main.SaveHPMData(main.HPMData.HPMFilePath, null);
            // The result buffers of both surfaces are closed before the archive is made.
            main.DataSet_Front.CloseResultBuffer();
            main.DataSet_Back.CloseResultBuffer();
            Assert.True(main.HPAData.Create(hpa));
            // Create records the path of the archive it wrote.
            Assert.Equal(hpa, main.HPAData.HPAFilePath);

            Assert.True(Open(main, Config, hpa));
            // The whole analysis, as Describe shows it, must come back unchanged.
            Assert.Equal(before, Describe(main));
            // Lot set 2 is named L2 and holds only result 3, the sheet S3.
            Assert.Contains("Lot2:L2:3", before);
            Assert.Contains("Period1:", before);
            Assert.Equal(hpa, main.HPAData.HPAFilePath);
            // Opening unpacks the project into the work folder, so its file exists again.
            Assert.True(File.Exists(main.HPMData.HPMFilePath));
            // The label from the result file header survives in the saved data config.
            Assert.Contains("Short", main.DataConfig.OJudgementID.StepOutputJudgmentID.GetElement(2));
        }

        [Fact]
        public void ReloadResults_GivesFreshResultsLotsAndStatistics()
        {
            var main = ReadNew();
            // Before the reload, only S2 is NG over the whole range on the front.
            Assert.Equal(1u, main.DataSet_Front.GetSheetStat_UnitSheet(eStatRange.All, 0).GetJudgmentCount(eJudge.NG));
            // Since the first read S2 was tested again and passed, and S3 (lot L2) was taken away.
            WriteResult(Path.Combine(Dir, "F"), "S2", T0.AddHours(2), "L1", 0);
            File.Delete(Path.Combine(Dir, "F", "S3_step.csv"));
            File.Delete(Path.Combine(Dir, "B", "S3_step.csv"));

            // The reload as the main window runs it: the folders the analysis was read from, grouping by lots as the
            // analysis is grouped.
            var groupingByLots = main.DataConfig.StatRange == eStatRange.Lot;
            // The results and statistics go, but the analyzing config keeps the test data path and
            // result folders used next.
            main.DeleteResultsAndClearStatic();
            foreach (var set in new[] { main.DataSet_Front, main.DataSet_Back })
            {
                // Each surface is read again from the same original test data path and result
                // folders.
                var param = new MainData.LoadNewDataSetParam { TestDataPath_Original = set.AnalyzingConfig.TestDataPath, ResultFileFolder = set.AnalyzingConfig.ResultFileFolder.ToList() };
                Assert.True(main.LoadNewResultData(null, CancellationToken.None, Config, set.Surface, param));
            }
            // Periods are updated in place, while lot sets are cleared and built again from the
            // reloaded lot names.
            main.UpdateSheetSet_Period();
            main.ClearSheetSet_Lot();
            if (groupingByLots)
            {
                main.DataConfig.StatRange = eStatRange.AllLots;
                main.AddRangeSheetSet_Lot(main.GetDefaultSheetSet_Lot());
            }
            Assert.True(main.CalcStatData(null, CancellationToken.None, Config));

            // The rebuilt lot grouping again ends at the Lot range. With S3 gone, only lot L1
            // remains.
            Assert.Equal(eStatRange.Lot, main.DataConfig.StatRange);
            Assert.Equal(new[] { "L1" }, main.GetSheetSetAll_Lot().Cast<SheetSet_Lot>().Select(e => e.LotName));
            var sheets = main.DataSet_Front.GetSheetStat_UnitSheet(eStatRange.All, 0);
            // Two sheets are left, and the passing rewrite of S2 leaves none NG.
            Assert.Equal((2u, 0u), (sheets.TotalCount, sheets.GetJudgmentCount(eJudge.NG)));
        }

        [Fact]
        public void Open_DamagedOrForeignFile_IsRefused()
        {
            var main = new MainData();
            var garbage = Path.Combine(Dir, "garbage.hpa");
            File.WriteAllText(garbage, "not a zip");
            // Plain text is not a zip archive, so unpacking fails.
            Assert.False(main.HPAData.Extract(Config.TmpHPADir, garbage));

            // A zip without a project, and one whose project is something else.
            var other = new MainData();
            // A second MainData with its own temp root, used to build the archives that main then
            // tries to open.
            other.InitializeAll(new AppConfig { TmpRootDir = Path.Combine(Dir, "other") });
            // A text file beside the project path gives an archive that has content but no
            // project.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(other.HPAData.GetHPMPath()), "readme.txt"), "");
            var foreign = Path.Combine(Dir, "foreign.hpa");
            Assert.True(other.HPAData.Create(foreign));
            Assert.False(Open(main, Config, foreign));
            // After the failed open, no project file is left in main's work folder.
            Assert.False(File.Exists(main.HPMData.HPMFilePath));
            // XML whose root element is not the project element.
            File.WriteAllText(other.HPAData.GetHPMPath(), "<Settings/>");
            Assert.True(other.HPAData.Create(foreign));
            Assert.False(Open(main, Config, foreign));
            // Even the header-only read refuses that file.
            Assert.False(new HPMFileData().ReadHPMHeaderOnly(main.HPAData.GetHPMPath()));

            // A project of a later format: refused, but its header tells who wrote it.
            File.WriteAllText(main.HPAData.GetHPMPath(), "<HPM Format=\"99\" PCVer=\"9.1.0.0\"><HasBack>true</HasBack></HPM>");
            // The Format attribute names a later format than LoadHPMData accepts.
            // ReadHPMHeaderOnly still reads the header and reports the writer's version from
            // PCVer.
            Assert.False(main.LoadHPMData(main.HPAData.GetHPMPath()));
            var header = new HPMFileData();
            Assert.True(header.ReadHPMHeaderOnly(main.HPAData.GetHPMPath()));
            Assert.Equal(new Version(9, 1, 0, 0), header.UpdatedPCVer);

            // A result buffer that doesn't fit the test data.
            var saved = ReadNew();
            // An analysis that opens correctly is saved first.
            saved.SaveHPMData(saved.HPMData.HPMFilePath, null);
            // The front result buffer is then replaced by one whose piece and step counts do not
            // fit the test data, and Open must refuse the archive.
            File.WriteAllText(saved.HPAData.GetHPRPath(eSurface.Front), "<HPR Format=\"1\" Pieces=\"1\" Steps=\"1\"/>");
            Assert.True(saved.HPAData.Create(foreign));
            Assert.False(Open(main, Config, foreign));
        }

        [Fact]
        public void SheetInfo_FVAndSPDFiles_AreKeptInTheAnalysis()
        {
            var main = ReadNew();
            var fv = Path.Combine(Dir, "class1.wdf");
            var spd = Path.Combine(Dir, "front.spd");
            File.WriteAllText(fv, "fv");
            // The SPD lists original numbers for points 1 and 3 only.
            File.WriteAllText(spd, "; point,original\n1,101\n3,103\n");
            // The FV file is copied into the analysis under number 1, and its original path is
            // kept in the data config.
            main.HPAData.CopyFVData(fv, main, 1);
            // The SPD of the surface named eSurface.Surface is removed before the new one is
            // copied in. An empty path leaves the back without any SPD.
            main.HPAData.RemoveSPD(main, eSurface.Surface);
            main.HPAData.CopySPD(spd, main, eSurface.Surface);
            main.HPAData.CopySPD("", main, eSurface.Back);
            main.ReadOriginalPointNum();
            // Points 2 and 4 are not in the SPD, so they get 0.
            Assert.Equal(new uint[] { 101, 0, 103, 0 }, main.DataSet_Front.GetPointDataAll().Select(e => e.OriginalPointNum));

            var hpa = Path.Combine(Dir, "fv.hpa");
            main.SaveHPMData(main.HPMData.HPMFilePath, null);
            Assert.True(main.HPAData.Create(hpa));
            Assert.True(Open(main, Config, hpa));
            // After the round trip, the copied FV content and both original paths are still there,
            // the back still has no SPD, and the point numbers are read again.
            Assert.Equal("fv", File.ReadAllText(main.HPAData.GetFVPath(1)));
            Assert.Equal(fv, main.DataConfig.GetOriginalFVDataPath(1));
            Assert.Equal(spd, main.DataConfig.OriginalSPD_F_Path);
            Assert.Equal("", main.HPAData.GetSPDPath(eSurface.Back));
            Assert.Equal(new uint[] { 101, 0, 103, 0 }, main.DataSet_Front.GetPointDataAll().Select(e => e.OriginalPointNum));

            main.HPAData.RemoveFVData(main, 1);
            // Removing the FV data clears both the copy's path and the original path.
            Assert.Equal("", main.HPAData.GetFVPath(1));
            Assert.Equal("", main.DataConfig.GetOriginalFVDataPath(1));
        }

        [Fact]
        public void CloseAndExit_EmptyTheAnalysisAndDeleteTheWorkFolders()
        {
            var main = ReadNew();
            main.SaveHPMData(main.HPMData.HPMFilePath, null);
            // The work folder is the folder that holds the project file.
            var work = Path.GetDirectoryName(main.HPMData.HPMFilePath);

            // Close: the main window counts the analysis open while its project file exists.
            main.CloseData(Config);
            // Closing deletes the project file and empties the results.
            Assert.False(File.Exists(main.HPMData.HPMFilePath));
            Assert.Empty(main.GetResultIDAll(eSurface.Front));

            // Start-up clears what ended instances left; exit clears this instance's own.
            var left = Path.Combine(Config.TmpRootDir, "Work_999999");
            Directory.CreateDirectory(left);
            // The start-up cleanup removes that folder but keeps this instance's work folder,
            // which the exit cleanup then deletes.
            Library.DeleteWorkDirAllUnused(Config);
            Assert.False(Directory.Exists(left));
            Assert.True(Directory.Exists(work));
            Library.DeleteWorkDir(Config, main);
            Assert.False(Directory.Exists(work));
        }

        [Fact]
        public void SampleAnalysis_ShipsAndOpens()
        {
            var main = new MainData();
            // Opens the first .hpa found in the sample data folder.
            Assert.True(Open(main, Config, Directory.GetFiles(Library.SampleDataDir, "*.hpa").First()));
            // The sample holds eight front results in two lots, and all eight are counted over the
            // whole range.
            Assert.Equal(8, main.GetResultIDAll(eSurface.Front).Count());
            Assert.Equal(2, main.GetSheetSetAll_Lot().Count());
            Assert.Equal(8u, main.DataSet_Front.GetSheetStat_UnitSheet(eStatRange.All, 0).TotalCount);
        }

        [Fact]
        public void ReadHPS_MakesTheModelsOfTheFile()
        {
            var path = Path.Combine(Dir, "model.hps");
            // A comment line, a [Model 3] section, a Steps list (2 and 5) and four rows of two
            // values; NaN is accepted as a value.
            File.WriteAllText(path, "; two steps\n[Model 3]\nSteps=2,5\n1.0,10\n1.1,11\n0.9,9.5\n1.0,NaN\n");
            var models = new Dictionary<int, global::PAData.SerializeModel.IModel>();
            new HPSFileData().ReadHPS(ref models, path);
            // The section number 3 becomes the dictionary key, and this section gives a
            // PiecePCAModel.
            var model = Assert.IsType<PiecePCAModel>(models[3]);
            // The Steps list maps element index 0 to step 2 and index 1 to step 5.
            Assert.Equal(new Dictionary<int, uint> { { 0, 2 }, { 1, 5 } }, model.GetDict_ElemIndex());

            // A file without a model section header must fail with FormatException.
            File.WriteAllText(path, "Steps=1\n1.0\n");
            Assert.Throws<FormatException>(() => new HPSFileData().ReadHPS(ref models, path));
        }
    }
}
