/*
 * Shows the statistics of the selected step's piece, one grid row per statistics range ID of the
 * selected range kind, so one piece can be compared across, for example, days or lots. Selections
 * come through the nested VM's DataSelect subject to DataSelect_DataSelected. That method compares
 * them with the cloned NowSelected and with the last assigned piece number to decide on column,
 * judge-display and data refreshes. The PieceGridManager gets rows from GetPieceDataSet, the
 * expected count from GetNowSelectedData and the highlight from SelectNowSelectedData. Selecting a
 * row sends its range ID back as a Notify.
 */
using PAData;
using PAUIModule.Common;
using PAUIModule.DataBrowser.GridBrowserItem;
using PAUIModule.DataGrid;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// PieceStatGrid.xaml の相互作用ロジック
    /// </summary>
    public partial class PieceStatGrid : UserControl
    {
        /// <summary>
        /// Passes the base class's PA update callback on as an event and exposes the selection
        /// subject the control listens on.
        /// </summary>
        public class VM : ViewModelBase, IDataSelectable
        {
            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                PAUpdateEvent?.Invoke(Param);
            }

            public event System.Action<PAUpdateParam> PAUpdateEvent;
            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();
        }

        public PAUIModule.DataBrowser.PieceStatGrid.VM ViewModel => DataContext as PAUIModule.DataBrowser.PieceStatGrid.VM;
        public bool PieceJudgeCountDisp { get { return Manager.PieceJudgeCountDisp; } set { Manager.PieceJudgeCountDisp = value; Manager.UpdateDynamicColsVisible(); } }
        public bool PieceOJudgeCountDisp { get { return Manager.PieceOJudgeCountDisp; } set { Manager.PieceOJudgeCountDisp = value; Manager.UpdateDynamicColsVisible(); } }
        private readonly GridBrowserItem.PieceGridManager Manager;
        private DataSelectParameter.Select NowSelected = null;
        /// <summary>
        /// Absolute piece number of the step last shown. It starts at 0, so the first selection
        /// whose step has a nonzero piece forces a CheckLength reload.
        /// </summary>
        private uint m_PieceNum = 0;

        private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
        {
            bool ChangeData = false;
            bool ChangeOPer = false;
            bool ChangeColumn = false;
            ManagerBase.UpdateType UpdateData = ManagerBase.UpdateType.DataChanged;

            // First selection after none: columns, count displays and data are all rebuilt with
            // DataChanged.
            if (NowSelected == null && Parameter != null)
            {
                ChangeData = true;
                ChangeOPer = true;
                ChangeColumn = true;
            }

            if (NowSelected != null && Parameter != null)
            {
                if (NowSelected.Surface != Parameter.Surface)
                {
                    ChangeData = true;
                    UpdateData = ManagerBase.UpdateType.CheckLength;
                }
                if (NowSelected.StatRange != Parameter.StatRange)
                {
                    ChangeData = true;
                    UpdateData = ManagerBase.UpdateType.CheckLength;
                }
                if (NowSelected.StatRangeID != Parameter.StatRangeID)
                {
                    ChangeData = true;
                    UpdateData = ManagerBase.UpdateType.CheckLength;
                }
                if (NowSelected.StatUnit != Parameter.StatUnit)
                {
                    ChangeData = true;
                    UpdateData = ManagerBase.UpdateType.CheckLength;
                    ChangeColumn = true;
                }
                // In Panel units the stats depend on the sheet location of the selected result.
                AllDataSet DataSet = ViewModelBase.MainData.GetAllDataSet(Parameter.Surface);
                if (Parameter.StatUnit == eStatUnit.Panel && DataSet.GetSheetLocationID(NowSelected.ResultID) != DataSet.GetSheetLocationID(Parameter.ResultID))
                {
                    ChangeData = true;
                    UpdateData = ManagerBase.UpdateType.CheckLength;
                }
                if (NowSelected.PieceJudgmentType != Parameter.PieceJudgmentType)
                {
                    ChangeOPer = true;
                }
            }

            // A null selection clears NowSelected and returns before any refresh or highlight.
            NowSelected = Parameter?.Clone();
            if (NowSelected == null)
            {
                return;
            }
            // Expects the selected step to exist; its assigned piece decides which piece every row
            // describes.
            uint PieceNum = ViewModelBase.MainData.GetAllDataSet(NowSelected.Surface).GetStepData(NowSelected.StepNum_AllAbs).AssignedPieceNum_Abs;
            if (m_PieceNum != PieceNum)
            {//PieceNumは工程が異なる場合に、CheckLengthで使用する
                ChangeData = true;
                UpdateData = ManagerBase.UpdateType.CheckLength;
                m_PieceNum = PieceNum;
            }

            // The judge count columns follow the judgment type: Real shows PieceJudge counts, Over
            // shows PieceOJudge counts, and any other type hides both.
            if (ChangeOPer)
            {
                PieceJudgeCountDisp = Parameter.PieceJudgmentType == eJudgmentType.Real;
                PieceOJudgeCountDisp = Parameter.PieceJudgmentType == eJudgmentType.Over;
            }
            if (ChangeColumn)
            {
                UpdateColumn();
            }
            if (ChangeData)
            {
                Manager.UpdateData(UpdateData);
            }
            // Runs even when nothing was reloaded, for example when only ResultID changed in Sheet
            // units.
            SelectNowSelectedData();
        }

        public void PAUpdate(PAUpdateParam Param)
        {
            Manager.UpdateData(ManagerBase.GetUpdateTypeFromUpdateParam(Param));
        }

        public PieceStatGrid()
        {
            InitializeComponent();
            this.DataContext = new PieceStatGrid.VM();
            ViewModel.DataSelect.DataSelected += DataSelect_DataSelected;
            ViewModel.PAUpdateEvent += PAUpdate;
            // Ordered by StatRangeID, matching the one-row-per-range layout.
            Manager = new GridBrowserItem.PieceGridManager(GridDef.enOrderType.StatRangeID
                , GetPieceDataSet
                , GetNowSelectedData
                , SelectNowSelectedData
                );
            Manager.Initialize(grid);
            Manager.SelectedItemChanged += Manager_SelectedItemChanged;
        }

        void UpdateColumn()
        {
            // Falls back to the Sheet layout when nothing is selected.
            eStatUnit StatUnit = NowSelected?.StatUnit ?? eStatUnit.Sheet;
            Manager.SetColsVisibleAll(false);
            // PieceNum_Abs is hidden in Block and PieceClass units, where stats are keyed by
            // relative piece number or class; UnitNum and PieceClassNum show only in their own
            // unit.
            Manager.SetColsVisible(new Dictionary<int, bool>
            {
                { (int)PieceGridManager.eColID_Cla.StatRangeIDNum, true },
                { (int)PieceGridManager.eColID_Cla.PieceNum_Abs, !(StatUnit == eStatUnit.Block || StatUnit == eStatUnit.PieceClass) },
                { (int)PieceGridManager.eColID_Cla.UnitNum, StatUnit == eStatUnit.Block },
                { (int)PieceGridManager.eColID_Cla.PieceClassNum, StatUnit == eStatUnit.PieceClass },
            });
            Manager.UpdateDynamicColsVisible();
            Manager.SetColsAsHeaderAllFalse();
            Manager.SetColsAsHeader((int)PieceGridManager.eColID_Cla.StatRangeIDNum, true);
            Manager.SetColsOrder(new List<int>
            {
                (int)PieceGridManager.eColID_Cla.StatRangeIDNum,
                (int)PieceGridManager.eColID_Cla.PieceNum_Abs,
                (int)PieceGridManager.eColID_Cla.UnitNum,
                (int)PieceGridManager.eColID_Cla.PieceClassNum,
            });
            // Judge columns are moved to the end, PieceJudge first and then PieceOJudge.
            Manager.ChangeDynamicColsOrder_Last(PieceGridManager.eColID_DyJudge.PieceJudge);
            Manager.ChangeDynamicColsOrder_Last(PieceGridManager.eColID_DyJudge.PieceOJudge);
        }

        public NowSelectedData GetNowSelectedData()
        {
            if (NowSelected == null)
            {
                return null;
            }

            NowSelectedData Result = new NowSelectedData();
            // One row per range ID, so the length is the number of IDs for the selected surface
            // and range kind.
            int DataLength = ViewModelBase.MainData.GetStatRangeIDAll(NowSelected.Surface, NowSelected.StatRange).Count();
            Result.NowSelected = NowSelected?.Clone();
            Result.DataLength = DataLength;
            return Result;
        }

        public IEnumerable<PieceDataSet> GetPieceDataSet(DataSelectParameter.Select SelectParam)
        {
            MainData MainData = PAUIModule.Common.ViewModelBase.MainData;
            if (MainData == null || SelectParam == null)
            {
                return Enumerable.Empty<PieceDataSet>();
            }
            AllDataSet DataSet = MainData.GetAllDataSet(SelectParam.Surface);
            StepData SelectedStepD = DataSet.GetStepData(SelectParam.StepNum_AllAbs);
            PieceData SelectPiece = DataSet.GetPieceData(SelectedStepD.AssignedPieceNum_Abs);
            // The ID list comes from NowSelected, not SelectParam, so NowSelected must be set
            // before the manager asks for rows.
            List<uint> SelectStatRangeIDs = MainData.GetStatRangeIDAll(NowSelected.Surface, NowSelected.StatRange).ToList();
            // Rows come in ascending ID order and all describe the same piece. The projection is
            // deferred, so stats are fetched again on each enumeration.
            return SelectStatRangeIDs.OrderBy((e) => e).Select((StatRangeID) =>
            {
                PieceDataSet Result = new PieceDataSet();
                Result.PieceData = SelectPiece;
                switch (SelectParam.StatUnit)
                {
                    case eStatUnit.Panel:
                        ResultDetail RD = DataSet.GetResultDetail(SelectParam.ResultID);
                        Result.PieceStat = DataSet.GetPieceStat_UnitPanel(SelectParam.StatRange, StatRangeID, RD.SheetLocationID, SelectPiece.PieceNum_Abs);
                        break;
                    case eStatUnit.Sheet:
                        Result.PieceStat = DataSet.GetPieceStat_UnitSheet(SelectParam.StatRange, StatRangeID, SelectPiece.PieceNum_Abs);
                        break;
                    case eStatUnit.Block:
                        Result.PieceStat = DataSet.GetPieceStat_UnitBlock(SelectParam.StatRange, StatRangeID, SelectPiece.PieceNum_Rel);
                        break;
                    case eStatUnit.PieceClass:
                        Result.PieceStat = DataSet.GetPieceStat_UnitPieceClass(SelectParam.StatRange, StatRangeID, SelectPiece.PieceClassNum);
                        break;
                }
                Result.StatRange = SelectParam.StatRange;
                Result.StatRangeIDNum = StatRangeID;
                // Short label of the group behind each ID: Day uses the whole data set for every
                // row, Period, Lot and Panel look the group up by ID, and Sheet or any other kind
                // gets an empty string.
                switch (SelectParam.StatRange)
                {
                    case eStatRange.Day:
                        Result.StatRangeOutLine = UILibrary.GetString(DataSet as IResultGroup, UILibrary.ResultIDContainerNameType.Short);
                        break;
                    case eStatRange.Period:
                        Result.StatRangeOutLine = UILibrary.GetString(MainData.GetSheetSet_Period(StatRangeID) as IResultGroup, UILibrary.ResultIDContainerNameType.Short);
                        break;
                    case eStatRange.Lot:
                        Result.StatRangeOutLine = UILibrary.GetString(MainData.GetSheetSet_Lot(StatRangeID) as IResultGroup, UILibrary.ResultIDContainerNameType.Short);
                        break;
                    case eStatRange.Panel:
                        Result.StatRangeOutLine = UILibrary.GetString(MainData.GetPanel(StatRangeID) as IResultGroup, UILibrary.ResultIDContainerNameType.Short);
                        break;
                    case eStatRange.Sheet:
                    default:
                        Result.StatRangeOutLine = "";
                        break;
                }
                return Result;
            });
        }

        /// <summary>
        /// Sends the selected row's range ID back as the new StatRangeID; nothing is sent if the
        /// manager reports no selection.
        /// </summary>
        private void Manager_SelectedItemChanged(object sender, System.EventArgs e)
        {
            uint StatRangeID = 0;
            if (Manager.GetSelectedNum(ref StatRangeID))
            {
                DataSelectParameter.Notify Notify = new DataSelectParameter.Notify()
                {
                    IsStatRangeIDChanged = true,
                    ElementKind = DataSelectParameter.eElementKind.Piece,
                    StatRangeID = StatRangeID,
                };
                ViewModel.DataSelect.Notify(Notify, PAUIModule.Common.ViewModelBase.MainData);
            }
        }

        /// <summary>
        /// Highlights the row whose number equals the selected StatRangeID.
        /// </summary>
        void SelectNowSelectedData()
        {
            if (NowSelected != null)
            {
                Manager.SelectNum(NowSelected.StatRangeID, false);
            }
        }

        /// <summary>
        /// Resets filters and sort order; does nothing while Manager is null.
        /// </summary>
        private void ResetDispButton_Click(object sender, RoutedEventArgs e)
        {
            Manager?.UpdateFilterDefine(true);
            Manager?.ResetSort(true);
        }
    }
}
