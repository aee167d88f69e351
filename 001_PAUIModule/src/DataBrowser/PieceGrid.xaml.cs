/*
 * Shows a per-piece table for the selected result: piece data, its result and piece statistics for
 * the chosen range and unit. Selection notifications reach DataSelect_DataSelected, which works
 * out whether the judgment count columns, the column layout or the rows must change, and passes
 * the needed update type to PieceGridManager. The manager receives three callbacks at
 * construction, GetPieceDataSet for rows, GetNowSelectedData for the selection and row count, and
 * SelectNowSelectedData to reselect, and each of them reads the NowSelected field. Row selection
 * in the grid is sent back out as a piece element number notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Data;

using PAUIModule.Common;

using Prism.Commands;
using PAData;
using SysCom = System.Windows.Controls;

using PAUIModule.DataGrid;
using PAUIModule.DataBrowser.GridBrowserItem;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// PieceGrid.xaml の相互作用ロジック
    /// </summary>
    public partial class PieceGrid : UserControl
    {
        public VM ViewModel { get { return DataContext as VM; } }
        /// <summary>
        /// Owns the grid's columns, data and selection; created in the constructor and bound to the
        /// XAML grid.
        /// </summary>
        readonly PieceGridManager Manager;
        /// <summary>
        /// Last selection seen; null until the first non-null notification, and read by every
        /// manager callback.
        /// </summary>
        DataSelectParameter.Select NowSelected = null;

        #region 計数ビジュアル設定
        /// <summary>
        /// The setter also recalculates dynamic column visibility, so the judgment count columns
        /// show or hide at once.
        /// </summary>
        public bool PieceJudgeCountDisp
        {
            get { return this.Manager.PieceJudgeCountDisp; }
            set 
            { 
                this.Manager.PieceJudgeCountDisp = value;
                this.Manager.UpdateDynamicColsVisible();
            }
        }

        public bool PieceOJudgeCountDisp
        {
            get { return this.Manager.PieceOJudgeCountDisp; }
            set 
            { 
                this.Manager.PieceOJudgeCountDisp = value;
                this.Manager.UpdateDynamicColsVisible();
            }
        }
        #endregion

        /// <summary>
        /// Decides what to refresh. The first selection refreshes everything; a change of surface,
        /// result, stat range, range ID or unit reloads data with CheckLength; a unit change also
        /// resets the columns; a judgment type change only switches the count columns. A null
        /// Parameter clears NowSelected and refreshes nothing.
        /// </summary>
        void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
        {
            bool IsDataUpdatedRequired = false;
            bool IsJudgUpdated = false;
            bool IsColumnUpdateRequired = false;
            // DataChanged survives only on the first selection; every other reload path overwrites
            // it with CheckLength.
            ManagerBase.UpdateType UpdateTypeVal = ManagerBase.UpdateType.DataChanged;

            if (this.NowSelected == null && Parameter != null)
            {
                IsDataUpdatedRequired = true;
                IsJudgUpdated = true;
                IsColumnUpdateRequired = true;
            }

            if (this.NowSelected != null && Parameter != null)
            {

                if (this.NowSelected.Surface != Parameter.Surface)
                {
                    IsDataUpdatedRequired = true;
                    UpdateTypeVal = ManagerBase.UpdateType.CheckLength;
                }

                if (this.NowSelected.ResultID != Parameter.ResultID)
                {
                    IsDataUpdatedRequired = true;
                    UpdateTypeVal = ManagerBase.UpdateType.CheckLength;
                }

                if (this.NowSelected.StatRange != Parameter.StatRange)
                {
                    IsDataUpdatedRequired = true;
                    UpdateTypeVal = ManagerBase.UpdateType.CheckLength;
                }
                if (this.NowSelected.StatRangeID != Parameter.StatRangeID)
                {
                    IsDataUpdatedRequired = true;
                    UpdateTypeVal = ManagerBase.UpdateType.CheckLength;
                }
                if (this.NowSelected.StatUnit != Parameter.StatUnit)
                {
                    IsDataUpdatedRequired = true;
                    UpdateTypeVal = ManagerBase.UpdateType.CheckLength;
                    IsColumnUpdateRequired = true;
                }
                if (this.NowSelected.PieceJudgmentType != Parameter.PieceJudgmentType)
                {
                    IsJudgUpdated = true;
                }
            }
            // Stored before the refresh calls below, so the manager callbacks read the new
            // selection.
            this.NowSelected = Parameter?.Clone();


            if (IsJudgUpdated)
            {
                // At most one set of count columns is shown, matching the piece judgment type;
                // other types hide both.
                this.PieceJudgeCountDisp = Parameter.PieceJudgmentType == eJudgmentType.Judgment;
                this.PieceOJudgeCountDisp = Parameter.PieceJudgmentType == eJudgmentType.OJudgment;
            }

            if (IsColumnUpdateRequired)
            {
                this.UpdateColumn();
            }

            if (IsDataUpdatedRequired)
            {
                Manager.UpdateData(UpdateTypeVal);
            }

            SelectNowSelectedData();
        }

        public void PAUpdate(PAUpdateParam Param)
        {
            // Maps the update flags to a manager update type and reloads whatever the current
            // selection is.
            Manager.UpdateData(ManagerBase.GetUpdateTypeFromUpdateParam(Param));
        }

        public PieceGrid()
        {
            InitializeComponent();

            //ViewModelのセットと、イベントの接続
            DataContext = new VM();
            ViewModel.DataSelect.DataSelected += DataSelect_DataSelected;
            ViewModel.PAUpdateEvent += PAUpdate;
            
            //コントロール初期化
            Manager = new PieceGridManager(GridDef.enOrderType.DataNum, this.GetPieceDataSet, this.GetNowSelectedData, this.SelectNowSelectedData);
            // Must follow InitializeComponent, since grid is created from XAML.
            Manager.Initialize(grid);

            Manager.SelectedItemChanged += Manager_SelectedItemChanged;
        }
        /// <summary>
        /// Resets the layout: shows only columns 0, 1, 2, 3, 4 and 9, makes column 0 the only
        /// header, orders them with 9 placed after 2, then moves both dynamic judgment count
        /// columns relative to the OJudgment column.
        /// </summary>
        void UpdateColumn()
        {
            Manager.SetColsVisibleAll(false);
            Manager.SetColsVisible(new Dictionary<int, bool>()
            {
                { 0, true }, { 1, true }, { 9, true }, { 2, true }, { 3, true }, { 4, true },
            });

            Manager.UpdateDynamicColsVisible();

            Manager.SetColsAsHeaderAllFalse();
            Manager.SetColsAsHeader(0, true);

            Manager.SetColsOrder(new List<int>()
            {
                0, 1, 2, 9, 3, 4
            });

            Manager.ChangeDynamicColsOrder(PieceGridManager.eColID.OJudgment, PieceGridManager.eColID_DyJudge.PieceJudge);
            Manager.ChangeDynamicColsOrder(PieceGridManager.eColID.OJudgment, PieceGridManager.eColID_DyJudge.PieceOJudge);
        }
        
        /// <summary>
        /// Returns null before any selection; otherwise a clone of the selection plus the piece
        /// count of its surface as DataLength.
        /// </summary>
        public NowSelectedData GetNowSelectedData()
        {
            if (NowSelected == null)
            {
                return null;
            }

            AllDataSet DataSet = ViewModelBase.MainData.GetAllDataSet(NowSelected.Surface);
            // A duplicate absolute piece number makes ToDictionary throw.
            Dictionary<uint, PieceData> PieceDataDict = DataSet.GetPieceDataAll().ToDictionary(e => e.PieceNum_Abs, e => e);

            return new NowSelectedData()
            {
                NowSelected = NowSelected?.Clone(),
                DataLength = PieceDataDict.Count()
            };
        }

        /// <summary>
        /// Builds one row per piece of the selected surface, sorted by absolute piece number. The
        /// Select is deferred, so the lookups in the lambda run only when the manager enumerates
        /// the result.
        /// </summary>
        public IEnumerable<PieceDataSet> GetPieceDataSet(DataSelectParameter.Select SelectParam)
        {
            MainData Data = ViewModelBase.MainData;
            if (Data == null || SelectParam == null)
            {
                return Enumerable.Empty<PieceDataSet>();
            }

            AllDataSet DataSet = Data.GetAllDataSet(SelectParam.Surface);
            uint StatRangeID = SelectParam.StatRangeID;

            Dictionary<uint, PieceData> PieceDataDict = DataSet.GetPieceDataAll().ToDictionary(e => e.PieceNum_Abs, e => e);
            // Null results and results with piece number 0 are dropped; pieces without a result
            // keep PieceResult unset.
            Dictionary<uint, PieceResult> PieceResult = DataSet.GetPieceResult(SelectParam.ResultID, PieceDataDict.Keys)
                                                               .Where(e => e != null && e.PieceNum_Abs != 0).ToDictionary(e => e.PieceNum_Abs, e => e);

            return PieceDataDict.Values.OrderBy(e => e.PieceNum_Abs).Select(e =>
            {
                PieceDataSet p = new PieceDataSet();
                p.PieceData = e;
                if (PieceResult.ContainsKey(e.PieceNum_Abs))
                {
                    p.PieceResult = PieceResult[e.PieceNum_Abs];
                }

                // The statistics key depends on the unit: Panel uses the result's sheet location
                // and the absolute piece number, Block the relative piece number, Class the piece
                // class number; any other unit leaves PieceStat unset.
                switch (SelectParam.StatUnit)
                {
                    case eStatUnit.Panel:
                        // Looked up again for every piece, since it sits inside the per-piece
                        // lambda.
                        ResultDetail Detail = DataSet.GetResultDetail(SelectParam.ResultID);
                        p.PieceStat = DataSet.GetPieceStat_UnitPanel(SelectParam.StatRange, StatRangeID, Detail.SheetLocationID, e.PieceNum_Abs);
                        break;
                    case eStatUnit.Sheet:
                        p.PieceStat = DataSet.GetPieceStat_UnitSheet(SelectParam.StatRange, StatRangeID, e.PieceNum_Abs);
                        break;
                    case eStatUnit.Block:
                        p.PieceStat = DataSet.GetPieceStat_UnitBlock(SelectParam.StatRange, StatRangeID, e.PieceNum_Rel);
                        break;
                    case eStatUnit.Class:
                        p.PieceStat = DataSet.GetPieceStat_UnitPieceClass(SelectParam.StatRange, StatRangeID, e.PieceClassNum);
                        break;
                }

                p.StatRange = SelectParam.StatRange;
                p.StatRangeIDNum = SelectParam.StatRangeID;
                return p;
            });
        }

        void Manager_SelectedItemChanged(object sender, EventArgs e)
        {
            uint dataNum = 0;
            // Notifies only when the manager reports a selected number.
            if (this.Manager.GetSelectedNum(ref dataNum))
            {
                DataSelectParameter.Notify notify = new DataSelectParameter.Notify()
                {
                    IsElementNumChanged = true,
                    ElementKind = DataSelectParameter.eElementKind.Piece,
                    ElementNum = dataNum,
                };
                this.ViewModel.DataSelect.Notify(notify, ViewModelBase.MainData);
            }
        }
        
        /// <summary>
        /// Selects the row of the piece assigned to the current step, so the grid follows step
        /// selection as well as result selection.
        /// </summary>
        private void SelectNowSelectedData()
        {
            if (NowSelected != null)
            {
                uint AssignedPieceNum = ViewModelBase.MainData.GetAllDataSet(NowSelected.Surface).GetStepData(NowSelected.StepNum_AllAbs).AssignedPieceNum_Abs;
                Manager.SelectNum(AssignedPieceNum, false);
            }
        }

        private void ResetDispButton_Click(object sender, RoutedEventArgs e)
        {
            // Resets the grid's filter and sort state; both calls are skipped while Manager is
            // null.
            this.Manager?.UpdateFilterDefine(true);
            this.Manager?.ResetSort();
        }

        /// <summary>
        /// Relays PAUpdated notifications to PieceGrid.PAUpdate through PAUpdateEvent and exposes
        /// the DataSelect subject.
        /// </summary>
        public class VM : ViewModelBase, IDataSelectable
        {
            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();
            public event Action<PAUpdateParam> PAUpdateEvent;

            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                PAUpdateEvent?.Invoke(Param);
            }
        }
    }
}
