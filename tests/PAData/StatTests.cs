using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using PAData;
using Xunit;

namespace Tests.PAData
{
    /// <summary>
    /// Statistics, periods, lots and singularity degrees over test data and result files made in a temp folder.
    /// </summary>
    public class StatTests : IDisposable
    {
        private readonly string Dir = Path.Combine(Path.GetTempPath(), "PADataStat_" + Guid.NewGuid().ToString("N"));
        private static readonly DateTime Day1 = new DateTime(2024, 3, 1);

        public StatTests()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Two blocks of two pieces (groups) of three steps (Cont, Cont, Visual), listed piece after piece, so test-data
        /// step n is step n and every piece is of class 1. Group, module and high point agree, so the pieces are the same
        /// whatever piece unit the reader's callback (set by other tests) picks. Sheet s (1..Count) is tested on day (s-1)/3 + 1 at
        /// 10 + (s-1)%3 o'clock, in lot LOT_A (s ≤ 2) or LOT_B, at place s%2 + 1 of the panel. Row(s, n) gives
        /// "value,judgment,stat judgment,output judgment" of step n; output judgment 3 is named Maverick.
        /// </summary>
        private MainData Load(int Count, Func<int, int, string> Row, AppConfig AppConfig)
        {
            var td = new StringBuilder("[Sheet]\nLeft=0\nRight=200000\nTop=100000\nBottom=-100000\nThickness=16000\n[Block]\nBlock,Rotate\n1,UpRight\n2,UpRight\n");
            td.AppendLine("[Step]\nStep,Block,Group,Module,Name,Category,Mode,Range,Ref,Act,Low,Upp,Jump,HPoint,LPoint");
            for (int n = 1; n <= 12; n++)
            {
                int s = (n - 1) % 3 + 1;
                td.AppendLine($"{n},{(n - 1) / 6 + 1},G{(n - 1) / 3 % 2 + 1},M{(n - 1) / 3 % 2 + 1},R{s},{(s == 3 ? "Visual" : "Cont")},Resistance,1,100,,90,110,0,{(n - 1) / 3 + 1},0");
            }
            var testData = Path.Combine(Dir, "board.xyf");
            File.WriteAllText(testData, td.ToString());

            var folder = Path.Combine(Dir, "R");
            Directory.CreateDirectory(folder);
            for (int s = 1; s <= Count; s++)
            {
                var start = Day1.AddDays((s - 1) / 3).AddHours(10 + (s - 1) % 3);
                var rd = new StringBuilder($"Kind=Step\nSheet=S{s}\nStart={start:yyyy-MM-dd HH:mm:ss}\nEnd={start.AddMinutes(2):yyyy-MM-dd HH:mm:ss}\n");
                rd.AppendLine($"Lot={(s <= 2 ? "LOT_A" : "LOT_B")}\nSheetLocation={s % 2 + 1}\nOJudgment.3=Maverick\nNum,Value,Judgment,StatJudgment,OJudgment,ACPhase");
                for (int n = 1; n <= 12; n++)
                {
                    rd.AppendLine($"{n},{Row(s, n)},");
                }
                File.WriteAllText(Path.Combine(folder, $"S{s}_step.csv"), rd.ToString());
            }

            var main = new MainData();
            var param = new MainData.LoadNewDataSetParam { TestDataPath = testData, ResultFileFolder = new List<string> { folder } };
            Assert.True(main.LoadNewDataSet(null, null, null, CancellationToken.None, AppConfig, param, null));
            Assert.True(main.CalcStatData(null, CancellationToken.None, AppConfig));
            return main;
        }

        /// <summary>
        /// Step n of sheet s measures 10·n + 2·(s-1): step 1 gives 10, 12 ... 20 over six sheets. Step 2 of sheet 3 is
        /// NG (so piece 1 fails and sheet 3 is NG); step 2 of sheet 6 has output judgment 3 (Maverick).
        /// </summary>
        private static string Simple(int s, int n)
        {
            return $"{10 * n + 2 * (s - 1)},{(s == 3 && n == 2 ? "NG" : "Pass")},Pass,{(s == 6 && n == 2 ? 3 : 0)}";
        }

        private static uint ID(MainData Main, int Sheet) => Main.DataSet_Front.GetResultDetail(Main.GetResultIDAll(eSurface.Front)).Single(e => e.SheetName == "S" + Sheet).ResultID;

        [Fact]
        public void CalcStatData_AllResults_GivesHandWorkedStatistics()
        {
            var main = Load(6, Simple, new AppConfig());
            var f = main.DataSet_Front;

            // Step 1: 10, 12 ... 20: mean 15, sample variance 70 / 5, median 15, deviations 5 3 1 1 3 5 → MAD 3.
            var meas = f.GetStepMeasStat_UnitSheet(eStatRange.All, 0, 1);
            Assert.Equal(new[] { 10d, 20d, 15d, 14d, 15d, 3d }, new[] { meas.Min, meas.Max, meas.Mean, meas.Var, meas.Median, meas.MAD });
            // Block unit pools step 1 of block 1 (10..20) with step 7 of block 2 (70..80); piece class 1 pools the
            // first steps of its four pieces (10, 40, 70, 100 plus 0..10).
            Assert.Equal(45d, f.GetStepMeasStat_UnitBlock(eStatRange.All, 0, 1).Mean, 6);
            var pieceClass = f.GetStepMeasStat_UnitPieceClass(eStatRange.All, 0, 1, 1);
            Assert.Equal((10d, 110d, 60d), (pieceClass.Min, pieceClass.Max, pieceClass.Mean));

            var step = f.GetStepStat_UnitSheet(eStatRange.All, 0, 2);
            Assert.Equal((6u, 5u, 1u, 1u), (step.TotalCount, step.GetJudgmentCodeCount(eJudgmentCodeStep.Pass), step.GetJudgmentCodeCount(eJudgmentCodeStep.NG), step.GetOJudgmentIDCount(3)));
            var piece = f.GetPieceStat_UnitSheet(eStatRange.All, 0, 1);
            Assert.Equal((6u, 5u, 1u), (piece.TotalCount, piece.GetJudgmentCount(eJudge.PASS), piece.GetJudgmentCount(eJudge.FAIL)));
            var pieces = f.GetPieceStat_UnitPieceClass(eStatRange.All, 0, 1);
            Assert.Equal((24u, 23u), (pieces.TotalCount, pieces.GetJudgmentCount(eJudge.PASS)));
            var sheet = f.GetSheetStat_UnitSheet(eStatRange.All, 0);
            Assert.Equal((6u, 5u, 1u), (sheet.TotalCount, sheet.GetJudgmentCount(eJudge.OK), sheet.GetJudgmentCount(eJudge.NG)));
            // Panel place 1 holds sheets 2, 4 and 6: step 1 gives 12, 16, 20.
            Assert.Equal(16d, f.GetStepMeasStat_UnitPanel(eStatRange.All, 0, 1, 1).Mean, 6);
            Assert.Equal(0u, f.GetStepStat_UnitSheet(eStatRange.Period, 1, 1).TotalCount);

            // Cp = 20 / (6·2); Cpk = min(110 - 104, 104 - 90) / (3·2); with one limit only that limit counts.
            Assert.Equal(20f / 12, MathLibrary.Cp(110, 90, 2), 5);
            Assert.Equal(1f, MathLibrary.Cpk(110, 90, 104, 2), 5);
            Assert.Equal(14f / 6, MathLibrary.Cpk(float.NaN, 90, 104, 2), 5);
        }

        [Fact]
        public void PeriodsAndLots_GiveTheirOwnFigures()
        {
            var main = Load(6, Simple, new AppConfig());
            var f = main.DataSet_Front;
            var day1 = new SheetSet_Period { From = Day1, To = Day1.AddDays(1) };
            var empty = new SheetSet_Period { From = Day1.AddDays(5), To = Day1.AddDays(6) };
            Assert.True(main.HasResultIDsInPeriod(day1));
            Assert.False(main.HasResultIDsInPeriod(empty));
            main.AddRangeSheetSet_Period(new[] { empty, day1 });
            main.UpdateSheetSet_Period();
            main.AddRangeSheetSet_Lot(main.GetDefaultSheetSet_Lot());

            // The empty period is dropped and day 1 becomes period 1: sheets 1..3.
            Assert.Equal(new uint[] { 1 }, main.GetStatRangeIDAll(eSurface.Front, eStatRange.Period));
            Assert.Equal(new[] { ID(main, 1), ID(main, 2), ID(main, 3) }, main.GetResultID(eSurface.Front, eStatRange.Period, 1).OrderBy(e => e));
            Assert.Equal((1u, 0u), (f.GetStatRangeID(eStatRange.Period, main, ID(main, 2)), f.GetStatRangeID(eStatRange.Period, main, ID(main, 5))));
            var period = f.GetStepMeasStat_UnitSheet(eStatRange.Period, 1, 1);
            Assert.Equal((10d, 14d, 12d), (period.Min, period.Max, period.Mean));

            // Lots in order of first test: LOT_A (sheets 1, 2), LOT_B (sheets 3..6, with the NG sheet).
            Assert.Equal(new[] { "LOT_A", "LOT_B" }, main.GetSheetSetAll_Lot().Cast<SheetSet_Lot>().Select(e => e.LotName));
            Assert.Equal(2u, f.GetStatRangeID(eStatRange.Lot, main, ID(main, 4)));
            Assert.Equal(17d, f.GetStepMeasStat_UnitSheet(eStatRange.Lot, 2, 1).Mean, 6);
            var lot = f.GetSheetStat_UnitSheet(eStatRange.Lot, 2);
            Assert.Equal((4u, 1u), (lot.TotalCount, lot.GetJudgmentCount(eJudge.NG)));
            Assert.Equal(2u, f.GetSheetStat_UnitSheet(eStatRange.Lot, 1).GetJudgmentCount(eJudge.OK));
        }

        [Fact]
        public void StepFilter_LeavesOutTheNamedJudgmentAndOutputJudgment()
        {
            // Step 2 measures 20, 22 ... 30; sheet 3 (24) is NG, sheet 6 (30) is Maverick.
            var app = new AppConfig();
            app.StepMeasStatFilter.UseStepMeasStatJudgFilter = true;
            Assert.Equal(25.2, Load(6, Simple, app).DataSet_Front.GetStepMeasStat_UnitSheet(eStatRange.All, 0, 2).Mean, 6);

            app.StepMeasStatFilter.UseStepMeasStatOJudgFilter = true;
            app.StepMeasStatFilter.OmitOJudgment.Clear();
            app.StepMeasStatFilter.OmitOJudgment.Add("Maverick");
            var main = Load(6, Simple, app);
            var meas = main.DataSet_Front.GetStepMeasStat_UnitSheet(eStatRange.All, 0, 2);
            Assert.Equal((20d, 28d, 24d), (meas.Min, meas.Max, meas.Mean));
            // The counts still hold every result.
            Assert.Equal(6u, main.DataSet_Front.GetStepStat_UnitSheet(eStatRange.All, 0, 2).TotalCount);
        }

        [Fact]
        public void ClearStatData_OfOneKind_RecomputesThatKindOnly()
        {
            var app = new AppConfig();
            var main = Load(6, Simple, app);
            var f = main.DataSet_Front;
            main.AddRangeSheetSet_Period(new[] { new SheetSet_Period { From = Day1, To = Day1.AddDays(10) } });
            Assert.Equal(25d, f.GetStepMeasStat_UnitSheet(eStatRange.Period, 1, 2).Mean, 6);
            Assert.Equal(25d, f.GetStepMeasStat_UnitSheet(eStatRange.All, 0, 2).Mean, 6);

            // With the NG value now left out, only the cleared kind is worked out again.
            app.StepMeasStatFilter.UseStepMeasStatJudgFilter = true;
            main.ClearStatData(eStatRange.Period);
            Assert.Equal(25.2, f.GetStepMeasStat_UnitSheet(eStatRange.Period, 1, 2).Mean, 6);
            Assert.Equal(25d, f.GetStepMeasStat_UnitSheet(eStatRange.All, 0, 2).Mean, 6);
            main.ClearStatData();
            Assert.Equal(25.2, f.GetStepMeasStat_UnitSheet(eStatRange.All, 0, 2).Mean, 6);
        }

        [Fact]
        public void SingularityDegree_NoneWhileTheLicenceIsRefused()
        {
            var main = Load(6, Simple, new AppConfig());
            Assert.Null(main.DataSet_Front.GetResultIDStat_UnitSheet(eStatRange.All, 0).Get(ID(main, 3), 2));
        }

        [Fact]
        public void SingularityDegree_DebugPageTest_GivesThePlantedOutlierTheLargestDegree()
        {
            // As the Debug page's SD test runs it: SetData (non-public) on rows of a CSV, columns 1..n, then
            // CalcSingularityDegree of every row. Column k measures about 100·k; row 5, column 2 is 6 % high.
            var rows = Enumerable.Range(0, 10).Select(r => Enumerable.Range(1, 3)
                .Select(k => (float)(100 * k * (1 + 0.01 * ((r * 7 % 11) - 5) / 5.0) * (r == 5 && k == 2 ? 1.06 : 1))).ToList()).ToList();
            var mat = MathNet.Numerics.LinearAlgebra.Matrix<float>.Build.DenseOfRows(rows);
            var model = new PiecePCAModel();
            model.GetType().GetMethod("SetData", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod)
                .Invoke(model, new object[] { mat.EnumerateRows().Select(r => r.ToList()).ToList(), Enumerable.Range(1, mat.ColumnCount).Select(e => (uint)e).ToList() });

            var degrees = mat.EnumerateRows().Select(r => model.CalcSingularityDegree(r)).ToList();
            var top = degrees.SelectMany((d, r) => d.Select((v, c) => new { r, c, v })).OrderByDescending(e => Math.Abs(e.v)).First();
            Assert.Equal((5, 1), (top.r, top.c));
            Assert.True(top.v > 0);
        }
    }
}
