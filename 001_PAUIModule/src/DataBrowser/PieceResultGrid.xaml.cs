/*
 * Shows one grid row per piece result for the step selected elsewhere in the browser, and the
 * statistics unit decides which results and pieces become rows. Selections come in through the
 * nested VM's DataSelect subject to DataSelect_DataSelected. That method compares each one with
 * the stored NowSelected to decide whether to refresh the columns, the judge-count displays or the
 * data. The PieceGridManager built in the constructor gets rows from GetPieceDataSet, the expected
 * row count from GetNowSelectedData and the highlight from SelectNowSelectedData, so all three
 * rely on NowSelected being current. Selecting a row goes the other way, as a Notify carrying the
 * result ID and absolute piece number.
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
    /// PieceResultGrid.xaml の相互作用ロジック
    /// </summary>
    public partial class PieceResultGrid : UserControl
    {
        /// <summary>
        /// Passes the base class's PA update callback on as a plain event the control can subscribe
        /// to, and exposes the selection subject the control listens on.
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

        /// <summary>
        /// Null until the constructor assigns DataContext, and null if DataContext is later
        /// replaced by another type.
        /// </summary>
        public PieceResultGrid.VM ViewModel => DataContext as PieceResultGrid.VM;
        /// <summary>
        /// Setting either count flag re-applies dynamic column visibility at once, whereas the
        /// constructor writes Manager's flags directly.
        /// </summary>
        public bool PieceJudgeCountDisp { get { return Manager.PieceJudgeCountDisp; } set { Manager.PieceJudgeCountDisp = value; Manager.UpdateDynamicColsVisible(); } }
        public bool PieceOJudgeCountDisp { get { return Manager.PieceOJudgeCountDisp; } set { Manager.PieceOJudgeCountDisp = value; Manager.UpdateDynamicColsVisible(); } }
        private readonly GridBrowserItem.PieceGridManager Manager;
        /// <summary>
        /// Private clone of the last selection, so later changes to the caller's parameter object
        /// do not leak in; null before the first selection and again after a null one.
        /// </summary>
        private DataSelectParameter.Select NowSelected = null;

        private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
        {
            bool ChangeData = false;
            bool ChangeOPer = false;
            bool ChangeColumn = false;
            // Stays DataChanged only on the first selection; every later change that triggers a
            // reload switches it to CheckLength.
            ManagerBase.UpdateType UpdateData = ManagerBase.UpdateType.DataChanged;

            // First selection after none: columns, count displays and data are all rebuilt.
            if (NowSelected == null && Parameter != null)
            {
                ChangeData = true;
                ChangeOPer = true;
                ChangeColumn = true;
            }

            if (NowSelected != null && Parameter != null)
            {
                AllDataSet DataSet = ViewModelBase.MainData.GetAllDataSet(Parameter.Surface);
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
                // In Panel units the rows depend on the sheet location of the selected result, so
                // a change of sheet location reloads.
                if (Parameter.StatUnit == eStatUnit.Panel && DataSet.GetSheetLocationID(NowSelected.ResultID) != DataSet.GetSheetLocationID(Parameter.ResultID))
                {
                    ChangeData = true;
                    UpdateData = ManagerBase.UpdateType.CheckLength;
                }
                // The step's assigned piece matters per unit: Panel and Sheet reload on any
                // change, Block only when the relative piece number differs, PieceClass only when
                // the class differs. For example, in Block units two pieces that both map to
                // relative number 3 produce the same rows, so moving between them reloads nothing.
                uint NowSelectedPieceNumA = DataSet.GetAssignedPieceNum(NowSelected.StepNum_AllAbs);
                uint SelectedPieceNumA = DataSet.GetAssignedPieceNum(Parameter.StepNum_AllAbs);
                if (NowSelectedPieceNumA != SelectedPieceNumA)
                {
                    switch (Parameter.StatUnit)
                    {
                        case eStatUnit.Panel:
                        case eStatUnit.Sheet:
                            ChangeData = true;
                            UpdateData = ManagerBase.UpdateType.CheckLength;
                            break;
                        case eStatUnit.Block:
                            if (DataSet.GetPieceNum_Rel(NowSelectedPieceNumA) != DataSet.GetPieceNum_Rel(SelectedPieceNumA))
                            {
                                ChangeData = true;
                                UpdateData = ManagerBase.UpdateType.CheckLength;
                            }
                            break;
                        case eStatUnit.PieceClass:
                            if (DataSet.GetPieceClassNum(NowSelectedPieceNumA) != DataSet.GetPieceClassNum(SelectedPieceNumA))
                            {
                                ChangeData = true;
                                UpdateData = ManagerBase.UpdateType.CheckLength;
                            }
                            break;
                    }
                }
                // A change of judgment type only resets the count displays; on its own it does not
                // reload rows.
                if (NowSelected.PieceJudgmentType != Parameter.PieceJudgmentType)
                {
                    ChangeOPer = true;
                }
            }
            // Must be stored before UpdateColumn and SelectNowSelectedData run, because they read
            // NowSelected, not Parameter. A null Parameter clears it and leaves every flag false,
            // so nothing is refreshed or highlighted.
            NowSelected = Parameter?.Clone();

            if (ChangeOPer)
            {
                // Both judge count columns are switched off on the first selection and whenever
                // the judgment type changes.
                PieceJudgeCountDisp = false;
                PieceOJudgeCountDisp = false;
            }
            if (ChangeColumn)
            {
                UpdateColumn();
            }
            if (ChangeData)
            {
                Manager.UpdateData(UpdateData);
            }
            // Runs on every selection, even when no flag was set, so moving between results
            // already in the grid only moves the highlighted row.
            SelectNowSelectedData();
        }

        /// <summary>
        /// Refresh driven by PA data updates rather than by selection; the update kind is derived
        /// from the parameter.
        /// </summary>
        public void PAUpdate(PAUpdateParam Param)
        {
            Manager.UpdateData(ManagerBase.GetUpdateTypeFromUpdateParam(Param));
        }

        public PieceResultGrid()
        {
            InitializeComponent();
            // DataContext is set first because the ViewModel property on the next lines is read
            // from it.
            this.DataContext = new PieceResultGrid.VM();
            ViewModel.DataSelect.DataSelected += DataSelect_DataSelected;
            ViewModel.PAUpdateEvent += PAUpdate;
            // The manager receives the row source, the selection and length query, and the
            // highlight routine as delegates, all reading this control's NowSelected.
            Manager = new GridBrowserItem.PieceGridManager(GridDef.enOrderType.Custom
                , GetPieceDataSet
                , GetNowSelectedData
                , SelectNowSelectedData
                );
            Manager.Initialize(grid);
            Manager.SelectedItemChanged += Manager_SelectedItemChanged;

            // Writes the manager fields directly, so dynamic column visibility is not re-applied
            // here; the first selection turns both off again through the properties.
            Manager.PieceJudgeCountDisp = false;
            Manager.PieceOJudgeCountDisp = false;
        }

        void UpdateColumn()
        {
            // With nothing selected the layout falls back to the Sheet layout.
            eStatUnit StatUnit = NowSelected?.StatUnit ?? eStatUnit.Sheet;
            // Everything is hidden first so only the columns listed below show; BlockNum and
            // UnitNum appear only in Block units, PieceClassNum only in PieceClass units.
            Manager.SetColsVisibleAll(false);
            Manager.SetColsVisible(new Dictionary<int, bool>
            {
                { (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceNum_Abs, true },
                { (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceClassNum, StatUnit == eStatUnit.PieceClass },
                { (int)GridBrowserItem.PieceGridManager.eColID_Cla.BlockNum, StatUnit == eStatUnit.Block },
                { (int)GridBrowserItem.PieceGridManager.eColID_Cla.UnitNum, StatUnit == eStatUnit.Block },
                { (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceNum_Rel, true },
                { (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceName, true },
                { (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceType, true },
                { (int)GridBrowserItem.PieceGridManager.eColID_Cla.CustomDataCount, true },
            });
            // Re-evaluates the dynamic judge columns after the fixed column set has changed.
            Manager.UpdateDynamicColsVisible();
            Manager.SetColsAsHeaderAllFalse();
            // PieceNum_Abs is always a header column; in Block units BlockNum is one as well.
            Manager.SetColsAsHeader((int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceNum_Abs, true);
            switch (StatUnit)
            {
                case eStatUnit.Block:
                    Manager.SetColsAsHeader((int)GridBrowserItem.PieceGridManager.eColID_Cla.BlockNum, true);
                    break;
                case eStatUnit.Panel:
                    break;
                case eStatUnit.Sheet:
                    break;
                case eStatUnit.PieceClass:
                    break;
                default:
                    break;
            }
            // CustomDataCount comes first, then the identifying numbers, then name and type.
            Manager.SetColsOrder(new List<int>
            {
                (int)GridBrowserItem.PieceGridManager.eColID_Cla.CustomDataCount,
                (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceNum_Abs,
                (int)GridBrowserItem.PieceGridManager.eColID_Cla.BlockNum,
                (int)GridBrowserItem.PieceGridManager.eColID_Cla.UnitNum,
                (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceClassNum,
                (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceNum_Rel,
                (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceName,
                (int)GridBrowserItem.PieceGridManager.eColID_Cla.PieceType,
            });
        }

        /// <summary>
        /// Tells the manager how many rows the current selection should produce; returns null with
        /// no selection.
        /// </summary>
        public NowSelectedData GetNowSelectedData()
        {
            if (NowSelected == null)
            {
                return null;
            }

            NowSelectedData Result = new NowSelectedData();
            MainData MainData = PAUIModule.Common.ViewModelBase.MainData;
            AllDataSet DataSet = MainData.GetAllDataSet(NowSelected.Surface);
            StepData SelectedStepData = DataSet.GetStepData(NowSelected.StepNum_AllAbs);
            IEnumerable<uint> SelectedResultIDs = MainData.GetResultID(NowSelected.Surface, NowSelected.StatRange, NowSelected.StatRangeID);
            // Row count per unit: Panel counts only results at the selected result's sheet
            // location, Sheet counts all results, Block multiplies by MaxBlockNum and PieceClass
            // by the number of pieces in the step's class. For example, 5 results with MaxBlockNum
            // 4 give 20.
            int DataLength = 0;
            switch(NowSelected.StatUnit)
            {
                case eStatUnit.Panel:
                    DataLength = SelectedResultIDs.Where((e) => DataSet.GetSheetLocationID(e) == DataSet.GetSheetLocationID(NowSelected.ResultID)).Count();
                    break;
                case eStatUnit.Sheet:
                    DataLength = SelectedResultIDs.Count();
                    break;
                case eStatUnit.Block:
                    DataLength = SelectedResultIDs.Count() * (int)DataSet.MaxBlockNum;
                    break;
                case eStatUnit.PieceClass:
                    DataLength = SelectedResultIDs.Count() * DataSet.GetPieceNumsInPieceClass(DataSet.GetAssignedPieceClassNum(NowSelected.StepNum_AllAbs)).Count;
                    break;
            }
            Result.NowSelected = NowSelected?.Clone();
            Result.DataLength = DataLength;
            return Result;
        }

        /// <summary>
        /// Builds the rows. StatUnit decides which result and piece pairs are fetched, and every
        /// row also gets the piece stat for that unit. Returns an empty sequence when MainData or
        /// SelectParam is null.
        /// </summary>
        public IEnumerable<PieceDataSet> GetPieceDataSet(DataSelectParameter.Select SelectParam)
        {
            MainData MainData = PAUIModule.Common.ViewModelBase.MainData;
            if (MainData == null || SelectParam == null)
            {
                return Enumerable.Empty<PieceDataSet>();
            }
            AllDataSet DataSet = MainData.GetAllDataSet(SelectParam.Surface);
            uint StatRangeID = SelectParam.StatRangeID;
            StepData SelectStep = DataSet.GetStepData(SelectParam.StepNum_AllAbs);
            List<uint> SelectResultNums = MainData.GetResultID(SelectParam.Surface, SelectParam.StatRange, SelectParam.StatRangeID).ToList();
            List<PieceResult> PieceResults = new List<PieceResult>();
            switch (SelectParam.StatUnit)
            {
                case eStatUnit.Panel:
                    // Keeps only results whose sheet location matches that of
                    // SelectParam.ResultID, then takes the step's piece in each.
                    SelectResultNums = SelectResultNums.Where((e) => DataSet.GetSheetLocationID(e) == DataSet.GetSheetLocationID(SelectParam.ResultID)).ToList();
                    PieceResults = DataSet.GetPieceResult( SelectResultNums, SelectStep.AssignedPieceNum_Abs).ToList();
                    break;
                case eStatUnit.Sheet:
                    PieceResults = DataSet.GetPieceResult(SelectResultNums, SelectStep.AssignedPieceNum_Abs).ToList();
                    break;
                case eStatUnit.Block:
                    // For every result, takes the piece with the same relative number in every
                    // block. For example, 4 results and 3 blocks give 12 pairs.
                    uint PieceNum_Rel = DataSet.GetPieceNum_Rel(SelectStep.AssignedPieceNum_Abs);
                    PieceResults = DataSet.GetPieceResult(SelectResultNums.SelectMany((r) => DataSet.GetBlockDataAll()
                                                                                        .Select((b) => new stID_Num(r, DataSet.GetPieceNum_Abs(b.BlockNum, PieceNum_Rel))))
                                                            ).ToList();
                    break;
                case eStatUnit.PieceClass:
                    // For every result, takes every piece in the class assigned to the step.
                    PieceResults = DataSet.GetPieceResult(SelectResultNums.SelectMany((r) => DataSet.GetPieceNumsInPieceClass(SelectStep.AssignedPieceClassNum)
                                                                                        .Select((p) => new stID_Num(r, p)))
                                                            ).ToList();
                    break;
            }
            // Sorted by ResultNum, then by absolute piece number; this order sets the running
            // numbers below.
            IOrderedEnumerable<PieceResult> PRL = PieceResults.OrderBy((e) => e.ResultNum).ThenBy((e) => e.PieceNum_Abs);
            // Running number per ResultID and PieceNum_Abs, counted from 1 in sorted order. For
            // example, two results with pieces 5 and 7 get 1, 2, 3, 4. A repeated pair makes Add
            // throw.
            Dictionary<uint, Dictionary<uint, uint>> IDPieceNumDict = new Dictionary<uint, Dictionary<uint, uint>>();
            uint i = 1;
            foreach (PieceResult PR in PRL)
            {
                if (!IDPieceNumDict.ContainsKey(PR.ResultID))
                {
                    IDPieceNumDict.Add(PR.ResultID, new Dictionary<uint, uint>());
                }
                IDPieceNumDict[PR.ResultID].Add(PR.PieceNum_Abs, i);
                i++;
            }
            // The projection is deferred: each enumeration re-sorts PieceResults and builds new
            // PieceDataSet objects, fetching stats and details again.
            return PRL.Select((e) =>
            {
                PieceDataSet Result = new PieceDataSet();
                PieceData PieceData = DataSet.GetPieceData(e.PieceNum_Abs);
                Result.PieceData = PieceData;
                Result.PieceResult = e;
                Result.CustomDataNum = IDPieceNumDict[e.ResultID][e.PieceNum_Abs];
                // Stats are looked up per unit key, not per row. In Block units rows sharing a
                // relative piece number get the same stat, and in PieceClass units rows of one
                // class do. Panel uses the selected result's sheet location for every row.
                switch (SelectParam.StatUnit)
                {
                    case eStatUnit.Panel:
                        ResultDetail RD = DataSet.GetResultDetail(SelectParam.ResultID);
                        Result.PieceStat = DataSet.GetPieceStat_UnitPanel(SelectParam.StatRange, StatRangeID, RD.SheetLocationID, PieceData.PieceNum_Abs);
                        break;
                    case eStatUnit.Sheet:
                        Result.PieceStat = DataSet.GetPieceStat_UnitSheet(SelectParam.StatRange, StatRangeID, PieceData.PieceNum_Abs);
                        break;
                    case eStatUnit.Block:
                        Result.PieceStat = DataSet.GetPieceStat_UnitBlock(SelectParam.StatRange, StatRangeID, PieceData.PieceNum_Rel);
                        break;
                    case eStatUnit.PieceClass:
                        Result.PieceStat = DataSet.GetPieceStat_UnitPieceClass(SelectParam.StatRange, StatRangeID, PieceData.PieceClassNum);
                        break;
                }
                ResultDetail rd = DataSet.GetResultDetail(e.ResultID);
                // MachineID is copied only when the detail has a nonzero ResultID; otherwise it
                // keeps its default.
                if (rd.ResultID != 0)
                {
                    Result.MachineID = rd.MachineID;
                }
                return Result;
            });
        }

        /// <summary>
        /// Sends a grid selection back to the shared selection as a Piece element with its result
        /// ID; a selection that is not PieceGridData is ignored.
        /// </summary>
        private void Manager_SelectedItemChanged(object sender, System.EventArgs e)
        {
            PieceGridData SelectedData = Manager.GetSelectedData() as PieceGridData;
            if (SelectedData != null)
            {
                DataSelectParameter.Notify Notify = new DataSelectParameter.Notify()
                {
                    IsResultIDChanged = true,
                    ResultID = SelectedData.ResultID,
                    IsElementNumChanged = true,
                    ElementKind = DataSelectParameter.eElementKind.Piece,
                    ElementNum = SelectedData.PieceNum_Abs,
                };
                ViewModel.DataSelect.Notify(Notify, PAUIModule.Common.ViewModelBase.MainData);
            }
        }

        /// <summary>
        /// Highlights the row of the selected result and the step's assigned piece; with no step
        /// data the piece number used is 0.
        /// </summary>
        void SelectNowSelectedData()
        {
            if (NowSelected != null)
            {
                AllDataSet DataSet = ViewModelBase.MainData.GetAllDataSet(NowSelected.Surface);
                StepData StepData = DataSet.GetStepData(NowSelected.StepNum_AllAbs);
                uint SelectedPieceNumA = (uint)(StepData?.AssignedPieceNum_Abs ?? 0);
                Manager.SelectData((e) =>
                {
                    PieceGridData PieceGridData = e as PieceGridData;
                    if (PieceGridData == null)
                    {
                        return(false);
                    }
                    // NowSelected is read each time the predicate runs, not when it was created.
                    return PieceGridData.ResultID == NowSelected.ResultID && PieceGridData.PieceNum_Abs == SelectedPieceNumA;
                }, false);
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
