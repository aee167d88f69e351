/*
 * Reads new analyses from test data and result files written into a temp folder, and checks the
 * resulting counts, numbering, values, limits and judgments. WriteTestData builds two blocks whose
 * steps are listed interleaved, and WriteResult writes one result file per sheet. The static
 * reader callbacks are reset in the constructor and in Dispose, so a callback set by one test
 * never reaches the next. Further tests cover bad result files, cancelling, blocks that do not
 * match, piece placement and step placement inside a piece.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PAData;
using PAData.Reader;
using Xunit;

namespace Tests.PAData
{
    /// <summary>
    /// Reading a new analysis: test data and result folders made in a temp folder. One class, so that the static
    /// reader callbacks are never used by two tests at once.
    /// </summary>
    public class ReadDataTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "PADataRead_" + Guid.NewGuid().ToString("N"));

        public ReadDataTests()
        {
            Directory.CreateDirectory(Dir);
            // Null callbacks at the start, so each test sets only those it needs.
            TestDataReaderXyFly.GetPieceUnitFunc = null;
            TestDataReaderXyFly.MatchToBlock1Func = null;
        }

        public void Dispose()
        {
            TestDataReaderXyFly.GetPieceUnitFunc = null;
            TestDataReaderXyFly.MatchToBlock1Func = null;
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Calls the handler on the reporting thread at once, where Progress&lt;T&gt; would post it
        /// to a captured context. This lets a handler cancel the read while it is still running.
        /// </summary>
        private class SyncProgress : IProgress<double>
        {
            public Action<double> Handler;
            public void Report(double value) => Handler?.Invoke(value);
        }

        /// <summary>
        /// Two blocks of two pieces (groups G1, G2) of two steps; the steps of a block are listed interleaved
        /// (G1, G2, G1, G2). Test-data step n has points 2n-1 (high) and 2n (low); block b lies at x = (b-1)·100000,
        /// group g at y = -(g-1)·50000. Block 2 gets one step more when Mismatch is set.
        /// </summary>
        private string WriteTestData(string Name, bool Mismatch = false)
        {
            var sb = new StringBuilder();
            sb.AppendLine("[Sheet]\nLeft=0\nRight=200000\nTop=100000\nBottom=-100000\nThickness=16000");
            sb.AppendLine("[Block]\nBlock,Rotate\n1,UpRight\n2,UpRight");
            var points = new StringBuilder("[Point]\nPoint,Block,Surface,X,Y,PadX,PadY,Via,Net\n");
            sb.AppendLine("[Step]\nStep,Block,Group,Module,Name,Category,Mode,Range,Ref,Act,Low,Upp,Jump,HPoint,LPoint");
            int n = 0;
            for (int b = 1; b <= 2; b++)
            {
                // Pieces are (group, step) pairs listed G1, G2, G1, G2. With Mismatch set, block 2
                // gets a fifth step (G2, third step), for nine steps in all.
                foreach (var (g, s) in new[] { (1, 1), (2, 1), (1, 2), (2, 2) }.Concat(Mismatch && b == 2 ? new[] { (2, 3) } : new (int, int)[0]))
                {
                    n++;
                    // The low limit "-10%" is relative to the reference and the upper limit 110 is
                    // absolute. Step n's high and low points are 2n-1 and 2n.
                    sb.AppendLine($"{n},{b},G{g},M{s},R{s},Cont,Resistance,1,100,,-10%,110,0,{2 * n - 1},{2 * n}");
                    // Example: block 1, pair (2, 1) is n = 2, with points 3 and 4 at x 1000 and y
                    // -50000 and -52000.
                    int x = (b - 1) * 100000 + s * 1000, y = -(g - 1) * 50000;
                    points.AppendLine($"{2 * n - 1},{b},Front,{x},{y},500,500,0,{n}");
                    points.AppendLine($"{2 * n},{b},Front,{x},{y - 2000},500,500,0,{n}");
                }
            }
            sb.Append(points);
            var path = Path.Combine(Dir, Name);
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        /// <summary>
        /// A result file of one sheet: header lines, a title line and the rows.
        /// </summary>
        private static void WriteResult(string Folder, string FileName, string Kind, string Sheet, string TestData, DateTime Start, IEnumerable<string> Rows, string MoreHeader = "")
        {
            Directory.CreateDirectory(Folder);
            var sb = new StringBuilder();
            // MoreHeader starts with its own line break, so extra header lines follow the Lot
            // line.
            sb.AppendLine($"Kind={Kind}\nTestData={TestData}\nSheet={Sheet}\nStart={Start:yyyy-MM-dd HH:mm:ss}\nEnd={Start.AddMinutes(2):yyyy-MM-dd HH:mm:ss}\nMachine=T1\nLot=LOT1" + MoreHeader);
            sb.AppendLine("Num,Value,Judgment,StatJudgment,OJudgment,ACPhase");
            foreach (var row in Rows)
            {
                sb.AppendLine(row);
            }
            File.WriteAllText(Path.Combine(Folder, FileName), sb.ToString());
        }

        private static IEnumerable<string> StepRows(int Sheet, int NGStep = 0)
        {
            // Eight rows, one per test-data step. The value is 100 + step + sheet / 10, so sheet 1
            // step 3 gives 103.1. The NG row gets output judgment 3.
            return Enumerable.Range(1, 8).Select(n => $"{n},{100 + n + Sheet / 10.0:0.0},{(n == NGStep ? "NG" : "Pass")},Pass,{(n == NGStep ? 3 : 0)},");
        }

        private MainData.LoadNewDataSetParam Param(string TestData, string Folder)
        {
            return new MainData.LoadNewDataSetParam { TestDataPath = TestData, ResultFileFolder = new List<string> { Folder } };
        }

        private bool ReadTestData(MainData Main, bool Mismatch = false)
        {
            return Main.LoadNewTestData(null, CancellationToken.None, null, Param(WriteTestData("board.xyf", Mismatch), Dir), null);
        }

        [Fact]
        public void LoadNewDataSet_TwoSheetsFrontAndBack_GivesCountsValuesLimitsAndJudgments()
        {
            var front = WriteTestData("board.xyf");
            var back = WriteTestData("board_b.xyf");
            var t0 = new DateTime(2024, 1, 2, 10, 0, 0);
            string folderF = Path.Combine(Dir, "F"), folderB = Path.Combine(Dir, "B");
            // Sheet S2 is tested first; its step 3 (block 1, group 1, second step) fails on the front.
            WriteResult(folderF, "S1_step.csv", "Step", "S1", "board_f", t0.AddHours(1), StepRows(1));
            // The TestData header differs from file to file ("board_f", "board_F", "board"), yet
            // every file is read, as the empty unread list below shows.
            WriteResult(folderF, "S2_step.csv", "Step", "S2", "board_F", t0, StepRows(2, 3), "\nOJudgment.3=Maverick");
            // The group file of S2 carries the sheet judgment NG and sheet location 2.
            WriteResult(folderF, "S2_group.csv", "Group", "S2", "board", t0, new string[0], "\nJudgment=NG\nSheetLocation=2");
            WriteResult(folderF, "S1_group.csv", "Group", "S1", "board", t0.AddHours(1), new string[0], "\nOJudgment=7");
            WriteResult(folderB, "S1_step.csv", "Step", "S1", "board_b", t0.AddHours(1), StepRows(1));
            WriteResult(folderB, "S2_step.csv", "Step", "S2", "board_b", t0, StepRows(2));

            var main = new MainData();
            var reported = new List<double>();
            var progress = new SyncProgress { Handler = reported.Add };
            // One progress object serves all three reporters, and the last value reported is 100.
            Assert.True(main.LoadNewDataSet(progress, progress, progress, CancellationToken.None, null, Param(front, folderF), Param(back, folderB)));

            Assert.True(main.HasBack);
            Assert.Equal(100d, reported.Last());
            var f = main.DataSet_Front;
            // 2 blocks, 4 pieces, 8 steps, 1 piece class, 2 pieces per block and 4 steps per
            // block.
            Assert.Equal(new uint[] { 2, 4, 8, 1, 2, 4 }, new[] { f.MaxBlockNum, f.MaxPieceNum, f.MaxStepNum_All, f.MaxPieceClassNum, f.PieceNumInBlock, f.StepNumInBlock_All });
            Assert.Equal(2, main.GetResultIDAll(eSurface.Front).Count());
            Assert.Equal(2, main.GetResultIDAll(eSurface.Back).Count());
            Assert.Empty(f.AnalyzingConfig.UnreadResultFiles);

            // Steps are renumbered piece after piece: test-data step 3 (G1, R2) is the 2nd step of piece 1.
            var step = f.GetStepData(2);
            // Piece 1 is group G1 of block 1, so its steps are test-data steps 1 and 3.
            Assert.Equal(("R2", 1u, 2u, 2u, 1u), (step.StepName, step.AssignedPieceNum_Abs, step.StepNum_AllPcRel, step.StepNum_AllRel, step.AssignedBlockNum));
            Assert.Equal(StepData.eAbsPer.Per, step.LowAbsPer);
            // "-10%" of the reference 100 gives an absolute low limit of 90. The absolute upper
            // limit of 110 equals +10%.
            Assert.Equal(90f, step.LowLimAbs, 3);
            Assert.Equal(StepData.eAbsPer.Abs, step.UppAbsPer);
            Assert.Equal(110f, step.UppLimAbs, 3);
            Assert.Equal(10f, step.UppLimPer, 3);
            var piece2 = f.GetPieceData(f.GetPieceNum_Abs(2, 1));
            // Block 2's first piece is absolute piece 3 and holds absolute steps 5 and 6.
            Assert.Equal((3u, 5u, 6u), (piece2.PieceNum_Abs, piece2.TopStepNum_AllAbs, piece2.LastStepNum_AllAbs));

            // S2 started first, so it is result number 1; one ID names the same sheet on both surfaces.
            uint s2 = f.GetResultID(1), s1 = f.GetResultID(2);
            Assert.Equal("S2", f.GetResultDetail(s2).SheetName);
            // The back's result number 1 has the same ID as the front's S2.
            Assert.Equal(s2, main.DataSet_Back.GetResultID(1));
            Assert.Equal(2u, f.GetResultDetail(s2).SheetLocationID);
            Assert.Equal(2, f.GetResultDetail(s2).ResultFile.GetAllFileList().Count());

            var values = f.GetStepResult(s1, new uint[] { 1, 2 }).Select(e => e.MeasValue_NotFiltered).ToList();
            // Absolute steps 1 and 2 are test-data steps 1 and 3, so S1's rows give 101.1 and
            // 103.1.
            Assert.Equal(new[] { 101.1f, 103.1f }, values);
            // S2 failed test-data step 3, which is absolute step 2. Its output judgment 3 has the
            // label "Maverick" from the header.
            var failed = f.GetStepResult(new[] { s2 }, 2).Single();
            Assert.Equal((eJudgmentCodeStep.NG, 3u, "Maverick"), (failed.JudgmentCode, failed.OJudgmentID, main.DataConfig.OJudgementID.StepOutputJudgmentID.GetElement(3)));
            // Only piece 1, which holds the failed step, fails, and so does its block 1.
            Assert.Equal(new[] { eJudge.FAIL, eJudge.PASS, eJudge.PASS, eJudge.PASS }, f.GetPieceResult(s2, new uint[] { 1, 2, 3, 4 }).Select(e => e.Judgment).ToArray());
            Assert.Equal(eJudge.NG, f.GetSheetResult(s2).Judgment);
            // S1's group file gives an output judgment without a judgment: the judgment comes from the pieces.
            Assert.Equal((eJudge.OK, 7u), (f.GetSheetResult(s1).Judgment, f.GetSheetResult(s1).OJudgmentID));
            // On the back, S2 passes every step and the sheet is OK.
            Assert.Equal(eJudge.OK, main.DataSet_Back.GetSheetResult(s2).Judgment);
            Assert.Equal(new[] { eJudge.FAIL, eJudge.PASS }, f.GetBlockResult(s2, new uint[] { 1, 2 }).Select(e => e.Judgment).ToArray());
            Assert.Contains(eJudgmentCodeStep.NG, f.ExistJudgments.StepJudgmentCode);
            Assert.DoesNotContain(eJudgmentCodeStep.NG, main.DataSet_Back.ExistJudgments.StepJudgmentCode);
        }

        [Fact]
        public void LoadNewResultData_BadFiles_AreListedAsUnreadNotThrown()
        {
            var param = Param(WriteTestData("board.xyf"), Path.Combine(Dir, "F"));
            var t0 = new DateTime(2024, 1, 2, 10, 0, 0);
            WriteResult(param.ResultFileFolder[0], "good_step.csv", "Step", "S1", "board", t0, StepRows(1));
            // The TestData header names other test data.
            WriteResult(param.ResultFileFolder[0], "other_step.csv", "Step", "S2", "other", t0, StepRows(2));
            // Step 99 does not exist in the test data.
            WriteResult(param.ResultFileFolder[0], "unknown_step.csv", "Step", "S3", "board", t0, new[] { "99,1.0,Pass,Pass,0," });
            // The value "abc" is not a number.
            WriteResult(param.ResultFileFolder[0], "bad_step.csv", "Step", "S4", "board", t0, new[] { "1,abc,Pass,Pass,0," });
            // Trailing commas on the header lines mark the file as edited by Excel, and it is not
            // read.
            File.WriteAllText(Path.Combine(param.ResultFileFolder[0], "excel_step.csv"), "Kind=Step,,,,\nSheet=S5,,,,\nNum,Value,Judgment,StatJudgment,OJudgment\n1,1.0,Pass,Pass,0\n");
            // A file without the result header.
            File.WriteAllText(Path.Combine(param.ResultFileFolder[0], "notes.csv"), "just,some,cells\n");

            var main = new MainData();
            var metadata = main.GetResultFileMetadata(param, null).ToDictionary(e => Path.GetFileName(e.ResultFilePath));
            Assert.True(metadata["excel_step.csv"].IsEditedByExcel);
            Assert.False(metadata["good_step.csv"].IsEditedByExcel);
            Assert.Equal("other", metadata["other_step.csv"].RelatedTestDataName);
            // Null parameters give no metadata.
            Assert.Empty(main.GetResultFileMetadata(null, null));

            Assert.True(main.LoadNewTestData(null, CancellationToken.None, null, param, null));
            Assert.True(main.LoadNewResultData(null, CancellationToken.None, null, eSurface.Front, param));

            Assert.Equal(new[] { "bad_step.csv", "excel_step.csv", "notes.csv", "other_step.csv", "unknown_step.csv" },
                main.DataSet_Front.AnalyzingConfig.UnreadResultFiles.Select(Path.GetFileName).OrderBy(e => e));
            // Of all the files, only the good one, sheet S1, becomes a result.
            Assert.Equal(new[] { "S1" }, main.DataSet_Front.GetResultDetail(main.GetResultIDAll(eSurface.Front)).Select(e => e.SheetName));
        }

        [Fact]
        public void LoadNewDataSet_Cancelled_ThrowsAndKeepsNoData()
        {
            var param = Param(WriteTestData("board.xyf"), Path.Combine(Dir, "F"));
            WriteResult(param.ResultFileFolder[0], "S1_step.csv", "Step", "S1", "board", DateTime.Now, StepRows(1));
            var main = new MainData();
            using (var cts = new CancellationTokenSource())
            {
                // The handler cancels once progress reaches 50.
                var progress = new SyncProgress { Handler = v => { if (v >= 50) cts.Cancel(); } };
                Assert.Throws<OperationCanceledException>(() => main.LoadNewDataSet(progress, progress, progress, cts.Token, null, param, null));
            }
            // After the cancel, neither steps nor results are kept.
            Assert.Equal(0u, main.DataSet_Front.MaxStepNum_All);
            Assert.Empty(main.GetResultIDAll(eSurface.Front));
        }

        [Fact]
        public void XyFly_BlocksNotMatching_AskMatchToBlock1AndPieceUnit()
        {
            var main = new MainData();
            TestDataReaderXyFly.MatchToBlock1Func = () => false;
            // Block 2 has five steps against block 1's four. Declining the match to block 1 fails
            // the read.
            Assert.False(ReadTestData(main, true));

            TestDataReaderXyFly.MatchToBlock1Func = () => true;
            TestDataReaderXyFly.GetPieceUnitFunc = () => TestDataReaderXyFly.ePieceUnit.Module;
            // Accepting the match and choosing modules as pieces makes the read succeed.
            Assert.True(ReadTestData(main, true));
            var f = main.DataSet_Front;
            // One block of all nine steps; the pieces are the modules M1 (4 steps), M2 (4) and M3 (1).
            Assert.Equal((1u, 3u, 9u, 3u), (f.MaxBlockNum, f.MaxPieceNum, f.MaxStepNum_All, f.MaxPieceClassNum));
            // Module M1 has step 1 of each group in both blocks (4), M2 likewise (4), and M3 only
            // the extra step (1).
            Assert.Equal(new uint[] { 4, 4, 1 }, f.GetPieceDataAll().Select(e => e.TotalStepNum));
            Assert.Equal(TestDataReaderXyFly.ePieceUnit.Module, f.AnalyzingConfig.PieceUnit);
        }

        [Fact]
        public void AutoSetPieceLocation_PlacesPiecesByTheirPoints_FailsWhenTheyMeet()
        {
            var main = new MainData();
            Assert.True(ReadTestData(main));
            var f = main.DataSet_Front;
            Assert.True(f.AutoSetPieceLocation());
            // Block 1 left of block 2; group 1 above group 2.
            Assert.Equal(new[] { (0, 0), (0, 1), (1, 0), (1, 1) }, f.GetPieceDataAll().Select(e => f.GetPieceLocation_Abs(e)).Select(e => (e.X, e.Y)));

            // By pin, the two pieces of a group lie 0.1 mm apart and fall on one place.
            main.InitializeAll(null);
            // The pin piece unit uses the callback, since the previous read set none.
            TestDataReaderXyFly.GetPieceUnitFunc = () => TestDataReaderXyFly.ePieceUnit.Pin;
            Assert.True(ReadTestData(main));
            Assert.False(main.DataSet_Front.AutoSetPieceLocation());
            // After the failed placement, piece 1 has the location -1.
            Assert.Equal(-1, main.DataSet_Front.GetPieceLocation_Abs(main.DataSet_Front.GetPieceData(1)).X);
        }

        [Fact]
        public void GetStepLocationInPiece_ByPointsOrByHand()
        {
            var main = new MainData();
            Assert.True(ReadTestData(main));
            var f = main.DataSet_Front;
            // Steps 1 and 2 of piece 1 have their high points side by side (x 1000 and 2000).
            Assert.Equal(new uint[,] { { 1, 2 } }, f.GetStepLocationInPiece(1, new uint[] { 1, 2 }, null, false, false));

            // A manual layout puts step 1 at (0, 1) and step 2 at (0, 0).
            f.AnalyzingConfig.UseManualStepLocation = true;
            f.AnalyzingConfig.ManualStepLocation_Abs = new Dictionary<uint, global::PAData.Common.IntPoint> { { 1, new global::PAData.Common.IntPoint(0, 1) }, { 2, new global::PAData.Common.IntPoint(0, 0) } };
            var grid = f.GetStepLocationInPiece(1, new uint[] { 1, 2 }, null, false, false);
            // The first index is the row, so the grid has 2 rows and 1 column, with step 2 on top
            // and step 1 below.
            Assert.Equal((2, 1, 2u, 1u), (grid.GetLength(0), grid.GetLength(1), grid[0, 0], grid[1, 0]));
        }
    }
}
