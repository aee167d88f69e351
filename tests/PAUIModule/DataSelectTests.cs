using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PAData;
using PAData.Common;
using PAUIModule;
using Xunit;

namespace Tests.PAUIModule
{
    /// <summary>
    /// The Analyze page's selection: a pane (the selector bar or a grid row click) notifies the DataSelectObserver,
    /// which works out the whole selection and hands the same Select to every pane. On the shipped sample: 8 results
    /// (result n is the n-th tested), lots 1 (results 1-4) and 2 (5-8), 4 pieces of 3 steps; statistics by lot.
    /// </summary>
    public class DataSelectTests : IDisposable
    {
        private readonly AppConfig Config = new AppConfig { TmpRootDir = Path.Combine(Path.GetTempPath(), "PASelect_" + Guid.NewGuid().ToString("N")) };
        private readonly MainData Main = new MainData();
        private readonly DataSelectObserver Observer = new DataSelectObserver();
        private readonly Pane Selector = new Pane(), Grid = new Pane();

        private class Pane : IDataSelectable
        {
            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();
            public List<DataSelectParameter.Select> Received { get; } = new List<DataSelectParameter.Select>();
            public Pane() { DataSelect.DataSelected += e => Received.Add(e); }
        }

        public DataSelectTests()
        {
            Assert.True(Tests.PAData.HpaTests.Open(Main, Config, Directory.GetFiles(Library.SampleDataDir, "*.hpa").First()));
            Observer.Add(Selector);
            Observer.Add(Grid);
            // What the selector sends once new data is read.
            Selector.DataSelect.Notify(new DataSelectParameter.Notify { IsStatRangeChanged = true, IsStatUnitChanged = true, IsSurfaceChanged = true }, Main);
        }

        public void Dispose()
        {
            Main.DataSet_Front.CloseResultBuffer();
            Directory.Delete(Config.TmpRootDir, true);
        }

        [Fact]
        public void Notify_ReachesEveryPaneAsOneSelect()
        {
            // New data: the range kind of the data config, the oldest result and its lot, the first step.
            var first = Grid.Received.Last();
            Assert.Equal(new object[] { eStatRange.Lot, 1u, 1u, 1u }, new object[] { first.StatRange, first.StatRangeID, first.ResultID, first.StepNum_AllAbs });

            // The selector picks step 2; a row click on result 6, piece 4 keeps the place in the piece and follows the lot.
            // The selector's echo from inside the delivery is dropped.
            Selector.DataSelect.Notify(new DataSelectParameter.Notify { IsElementNumChanged = true, ElementNum = 2 }, Main);
            Selector.DataSelect.DataSelected += e => Selector.DataSelect.Notify(new DataSelectParameter.Notify { IsResultIDChanged = true, ResultID = 3 }, Main);
            Grid.DataSelect.Notify(new DataSelectParameter.Notify { IsResultIDChanged = true, ResultID = 6, IsElementNumChanged = true, ElementKind = DataSelectParameter.eElementKind.Piece, ElementNum = 4 }, Main);
            var last = Grid.Received.Last();
            Assert.Equal(new object[] { 2u, 6u, 11u }, new object[] { last.StatRangeID, last.ResultID, last.StepNum_AllAbs });
            Assert.Equal(4, Grid.Received.Count);
            Assert.Equal(Grid.Received.Select(e => e.ResultID), Selector.Received.Select(e => e.ResultID));
        }

        [Fact]
        public void Notify_UnknownResultOrOtherGroup_FallsBack()
        {
            // An ID that doesn't exist gives the result with the smallest number; the second result, 0 at first, too.
            Grid.DataSelect.Notify(new DataSelectParameter.Notify { IsResultIDChanged = true, ResultID = 99 }, Main);
            Assert.Equal(new[] { 1u, 1u, 1u }, new[] { Grid.Received.Last().ResultID, Grid.Received.Last().ResultID2nd, Grid.Received.Last().StatRangeID });

            // Another lot that doesn't hold the result: its oldest result; one that holds it: the result stays.
            Selector.DataSelect.Notify(new DataSelectParameter.Notify { IsStatRangeIDChanged = true, StatRangeID = 2 }, Main);
            Assert.Equal(5u, Grid.Received.Last().ResultID);
            Grid.DataSelect.Notify(new DataSelectParameter.Notify { IsResultIDChanged = true, ResultID = 7 }, Main);
            Selector.DataSelect.Notify(new DataSelectParameter.Notify { IsStatRangeIDChanged = true, StatRangeID = 2 }, Main);
            Assert.Equal(new[] { 7u, 2u }, new[] { Grid.Received.Last().ResultID, Grid.Received.Last().StatRangeID });
        }

        [Fact]
        public void SurfaceChange_ToABackWithoutThePiece_SelectsPiece1OfTheBack()
        {
            // Front: four pieces (groups) of one step; back: two. Step 3 (piece 3) and second step 2 (piece 2) are selected when the back is shown.
            var dir = Path.Combine(Config.TmpRootDir, "FB");
            Func<string, int, MainData.LoadNewDataSetParam> write = (Name, Pieces) =>
            {
                var folder = Path.Combine(dir, Name);
                Directory.CreateDirectory(folder);
                var steps = Enumerable.Range(1, Pieces);
                File.WriteAllText(Path.Combine(dir, Name + ".xyf"), "[Sheet]\nLeft=0\nRight=100000\nTop=100000\nBottom=0\nThickness=16000\n[Block]\nBlock,Rotate\n1,UpRight\n"
                    + "[Step]\nStep,Block,Group,Module,Name,Category,Mode,Range,Ref,Act,Low,Upp,Jump,HPoint,LPoint\n" + string.Concat(steps.Select(n => $"{n},1,G{n},M{n},R{n},Cont,Resistance,1,100,,90,110,0,{n},0\n")));
                File.WriteAllText(Path.Combine(folder, "S1_step.csv"), "Kind=Step\nSheet=S1\nStart=2024-01-02 10:00:00\nNum,Value,Judgment,StatJudgment,OJudgment\n" + string.Concat(steps.Select(n => $"{n},100,Pass,Pass,0\n")));
                return new MainData.LoadNewDataSetParam { TestDataPath = Path.Combine(dir, Name + ".xyf"), ResultFileFolder = new List<string> { folder } };
            };
            var main = new MainData();
            Assert.True(main.LoadNewDataSet(null, null, null, System.Threading.CancellationToken.None, Config, write("board", 4), write("board_b", 2)));
            var observer = new DataSelectObserver();
            var pane = new Pane();
            observer.Add(pane);
            pane.DataSelect.Notify(new DataSelectParameter.Notify { IsStatRangeChanged = true, IsStatUnitChanged = true, IsSurfaceChanged = true }, main);
            pane.DataSelect.Notify(new DataSelectParameter.Notify { IsElementNumChanged = true, ElementNum = 3 }, main);
            pane.DataSelect.Notify(new DataSelectParameter.Notify { IsElement2ndNumChanged = true, Element2ndNum = 2 }, main);
            Assert.Equal(3u, pane.Received.Last().StepNum_AllAbs);

            pane.DataSelect.Notify(new DataSelectParameter.Notify { IsSurfaceChanged = true, Surface = eSurface.Back }, main);
            var last = pane.Received.Last();
            Assert.Equal(eSurface.Back, last.Surface);
            Assert.Equal(1u, main.DataSet_Back.GetStepData(last.StepNum_AllAbs).AssignedPieceNum_Abs);
            Assert.Equal(2u, main.DataSet_Back.GetStepData(last.StepNum_AllAbs_2nd).AssignedPieceNum_Abs);
            main.DataSet_Front.CloseResultBuffer();
            main.DataSet_Back.CloseResultBuffer();
        }
    }
}
