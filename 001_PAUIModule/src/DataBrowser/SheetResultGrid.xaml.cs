/*
 * Shows the sheet results for the current selection in a grid, one row per result, ordered by
 * ResultNum. Selections arrive through the view model's DataSelect subject.
 * DataSelect_DataSelected compares each selection with the stored NowSelected copy and decides
 * whether to rebuild columns, switch the judge-count columns and reload data. The SheetGridManager
 * gets GetSheetDataSet, GetNowSelectedData and SelectNowSelectedData as callbacks. When the user
 * picks a row, its ResultID is sent back through the same subject. PA updates raised on the view
 * model are forwarded to the manager.
 */
using static PAUIModule.DataSelectParameter;
using PAUIModule.DataGrid;
using PAData;
using PAUIModule.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using C1.WPF.FlexGrid;
using C1.WPF.FlexGrid.Util.Collections;
using System.Data;
using PAUIModule.DataBrowser.GridBrowserItem;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// SheetResultGrid.xaml の相互作用ロジック
    /// </summary>
    public partial class SheetResultGrid : UserControl
    {
        public SheetResultGrid.VM ViewModel
        {
            get { return this.DataContext as SheetResultGrid.VM; }
        }

        /// <summary>
        /// Created in the constructor and bound to the XAML grid there. Every column, data and
        /// selection call in this control goes through it.
        /// </summary>
        private readonly SheetGridManager Manager;

        /// <summary>
        /// Piece判定数の表示有無
        /// </summary>
        public bool PieceJudgeCountDisp
        {
            get
            {
                return this.Manager.PieceJudgeCountDisp;
            }
            set
            {
                this.Manager.PieceJudgeCountDisp = value;
                // The stored flag has no visible effect until the dynamic columns are refreshed,
                // so every change is followed by this call.
                this.Manager.UpdateDynamicColsVisible();
            }
        }

        /// <summary>
        /// PieceO判定数の表示有無
        /// </summary>
        public bool PieceOJudgeCountDisp
        {
            get
            {
                return this.Manager.PieceOJudgeCountDisp;
            }
            set
            {
                this.Manager.PieceOJudgeCountDisp = value;
                this.Manager.UpdateDynamicColsVisible();
            }
        }

        /// <summary>
        /// Copy of the last selection parameter. It is null until the first non-null selection
        /// arrives, and GetNowSelectedData and SelectNowSelectedData read it.
        /// </summary>
        private Select NowSelected;

        /// <summary>
        /// The first non-null selection sets all three flags with UpdateType DataChanged. After
        /// that, a change of surface, stat range or range ID reloads with CheckLength. A change of
        /// stat unit also rebuilds the columns. A null Parameter sets nothing and clears
        /// NowSelected.
        /// </summary>
        private void DataSelect_DataSelected(Select Parameter)
        {
            bool IsUpdateData = false;
            bool JudgeChanged = false;
            bool ColChanged = false;
            ManagerBase.UpdateType UpdateType = ManagerBase.UpdateType.DataChanged;
            if (this.NowSelected == null && Parameter != null)
            {
                IsUpdateData = true;
                JudgeChanged = true;
                ColChanged = true;
            }
            if (this.NowSelected != null && Parameter != null)
            {
                // 面指定が異なる場合は更新
                if (this.NowSelected.Surface != Parameter.Surface)
                {
                    IsUpdateData = true;

                    UpdateType = ManagerBase.UpdateType.CheckLength;
                }

                // 統計単位が異なる場合は更新
                if (this.NowSelected.StatUnit != Parameter.StatUnit)
                {
                    IsUpdateData = true;

                    UpdateType = ManagerBase.UpdateType.CheckLength;
                    ColChanged = true;
                }

                // 統計対象範囲が異なる場合は更新
                if (this.NowSelected.StatRange != Parameter.StatRange)
                {
                    IsUpdateData = true;

                    UpdateType = ManagerBase.UpdateType.CheckLength;
                }

                // 統計IDが異なる場合は更新
                if (this.NowSelected.StatRangeID != Parameter.StatRangeID)
                {
                    IsUpdateData = true;
                    UpdateType = ManagerBase.UpdateType.CheckLength;
                }

                // Piece判定方法が異なる場合は判定数の表示を更新
                if (this.NowSelected.PieceJudgmentType != Parameter.PieceJudgmentType)
                {
                    // A new judgment type changes only which judge-count columns are visible. It
                    // does not reload data.
                    JudgeChanged = true;
                }
            }

            // Stored before the columns and data are refreshed, so the callbacks held by the
            // manager read the new selection.
            this.NowSelected = Parameter?.Clone();
            if (JudgeChanged) // 判定数の表示状態を更新
            {
                // JudgeChanged is only set when Parameter is non-null. SpecDefine shows the Piece
                // count, OffsetCorrection shows the PieceO count, and any other type hides both.
                this.PieceJudgeCountDisp = Parameter.PieceJudgmentType == eJudgmentType.SpecDefine;
                this.PieceOJudgeCountDisp = Parameter.PieceJudgmentType == eJudgmentType.OffsetCorrection;
            }

            if (ColChanged)
            {
                this.UpdateColumn();
            }

            if (IsUpdateData)
            {
                this.Manager.UpdateData(UpdateType);
            }

            // Runs even when nothing was reloaded, so the row for the selected ResultID is
            // selected again.
            this.SelectNowSelectedData();
        }

        public SheetResultGrid()
        {
            InitializeComponent();
            // Must come before the subscriptions, because ViewModel is read from DataContext.
            this.DataContext = new VM();
            this.ViewModel.DataSelect.DataSelected += this.DataSelect_DataSelected;
            this.ViewModel.PAUpdateEvent += this.PAUpdate;

            // Rows are keyed by ResultID, the value that SelectNum and GetSelectedNum work with
            // here.
            this.Manager = new SheetGridManager(GridDef.enOrderType.ResultID, this.GetSheetDataSet, this.GetNowSelectedData, this.SelectNowSelectedData);
            this.Manager.Initialize(this.grid);
            this.Manager.SelectedItemChanged += this.Manager_SelectedItemChanged;

            // Sheet-level judge counts never apply to this result list. Only the Piece counts are
            // toggled by the selection.
            this.Manager.SheetJudgeCountDisp = false;
            this.Manager.SheetOJudgeCountDisp = false;
        }

        public void PAUpdate(PAUpdateParam Param)
        {
            this.Manager.UpdateData(ManagerBase.GetUpdateTypeFromUpdateParam(Param));
        }

        /// <summary>
        /// Hides every column, shows six fixed columns, and then reapplies the judge-count
        /// visibility flags. ResultID is the only header column. The fixed order is set first.
        /// PieceJudge and then PieceOJudge are moved to the end, so PieceOJudge ends up last.
        /// </summary>
        private void UpdateColumn()
        {
            Manager.SetColsVisibleAll(false);
            Manager.SetColsVisible(new Dictionary<int, bool>()
            {
                { SheetGridManager.eColID.ResultID.GetHashCode(), true },
                { SheetGridManager.eColID.Stage.GetHashCode(), true },
                { SheetGridManager.eColID.Shot.GetHashCode(), true },
                { SheetGridManager.eColID.ResultNum.GetHashCode(), true },
                { SheetGridManager.eColID.ElapsedTime.GetHashCode(), true },
                { SheetGridManager.eColID.UseDevice.GetHashCode(), true },
            });

            this.Manager.UpdateDynamicColsVisible();

            Manager.SetColsAsHeaderAllFalse();
            Manager.SetColsAsHeader(SheetGridManager.eColID.ResultID.GetHashCode(), true);

            Manager.SetColsOrder(new List<int>()
            {
                SheetGridManager.eColID.ResultID.GetHashCode(),
                SheetGridManager.eColID.Stage.GetHashCode(),
                SheetGridManager.eColID.Shot.GetHashCode(),
                SheetGridManager.eColID.ResultNum.GetHashCode(),
                SheetGridManager.eColID.ElapsedTime.GetHashCode(),
                SheetGridManager.eColID.UseDevice.GetHashCode(),
            });

            this.Manager.ChangeDynamicColsOrder_Last(SheetGridManager.eColID_DyJudge.PieceJudge);
            this.Manager.ChangeDynamicColsOrder_Last(SheetGridManager.eColID_DyJudge.PieceOJudge);
        }

        /// <summary>
        /// Returns null while nothing is selected. Otherwise DataLength is the number of sheet
        /// results for the ResultID resolved from the stored surface, stat range and range ID.
        /// </summary>
        public NowSelectedData GetNowSelectedData()
        {
            if (NowSelected == null)
            {
                return null;
            }
            var MainData = ViewModelBase.MainData;
            var DataSet = MainData.GetAllDataSet(NowSelected.Surface);

            var ResultID = MainData.GetResultID(NowSelected.Surface, NowSelected.StatRange, NowSelected.StatRangeID);
            var SheetResults = DataSet.GetSheetResult(ResultID);
            return new NowSelectedData() {
                NowSelected = NowSelected?.Clone(),
                DataLength = SheetResults.Count()
            };
        }

        /// <summary>
        /// Returns an empty sequence when there is no main data or no parameter. Each result
        /// becomes one SheetDataSet, built lazily each time the returned sequence is enumerated.
        /// </summary>
        public IEnumerable<SheetDataSet> GetSheetDataSet(Select SelectParam)
        {
            var db = ViewModelBase.MainData;
            if (db == null || SelectParam == null)
            {
                return Enumerable.Empty<SheetDataSet>();
            }
            var DataSet = db.GetAllDataSet(SelectParam.Surface);
            uint StatRangeID = SelectParam.StatRangeID;
            StepData Step = DataSet.GetStepData(SelectParam.StepNum_AllAbs);
            var ResultID = db.GetResultID(SelectParam.Surface, SelectParam.StatRange, SelectParam.StatRangeID);

            var SheetResults = DataSet.GetSheetResult(ResultID);
            return SheetResults.OrderBy(e => e.ResultNum).Select(e =>
            {
                SheetDataSet view = new SheetDataSet();
                view.SheetData = DataSet.GetSheetData();
                view.Surface = SelectParam.Surface;
                view.SheetResult = e;
                // Collects this result's piece results for every piece number in the data set.
                view.PieceResults = DataSet.GetPieceResult(e.ResultID, DataSet.GetPieceDataAll().Select(pi => pi.PieceNum_Abs));

                // In Panel units the statistics come from the sheet location of this result. In
                // Sheet units they come from the whole stat range. For PieceSet and PieceSheet,
                // SheetStat is left unset.
                switch (SelectParam.StatUnit)
                {
                    case eStatUnit.Panel:
                    {
                        var detail = DataSet.GetResultDetail(e.ResultID);
                        view.SheetStat = DataSet.GetSheetStat_UnitPanel(SelectParam.StatRange, StatRangeID, detail.SheetLocationID);
                        break;
                    }
                    case eStatUnit.Sheet:
                    {
                        view.SheetStat = DataSet.GetSheetStat_UnitSheet(SelectParam.StatRange, StatRangeID);
                        break;
                    }
                    case eStatUnit.PieceSet:
                    case eStatUnit.PieceSheet:
                        break;
                }
                view.StatRange = SelectParam.StatRange;
                view.StatRangeIDNum = SelectParam.StatRangeID;
                view.ResultDetail = DataSet.GetResultDetail(e.ResultID);

                return view;
            });
        }

        /// <summary>
        /// Nothing is sent unless the manager reports a selected number. The number is sent as the
        /// new ResultID.
        /// </summary>
        private void Manager_SelectedItemChanged(object sender, EventArgs e)
        {
            uint Num = 0;
            if (Manager.GetSelectedNum(ref Num))
            {
                var DataNotify = new DataSelectParameter.Notify()
                {
                    IsResultIDChanged = true,
                    ElementKind = eElementKind.Piece,
                    ResultID = Num,
                };
                this.ViewModel.DataSelect.Notify(DataNotify, ViewModelBase.MainData);
            }
        }

        private void SelectNowSelectedData()
        {
            if (this.NowSelected != null)
            {
                Manager.SelectNum(this.NowSelected.ResultID, false);
            }
        }

        /// <summary>
        /// Restores the filter definition first, then the sort order.
        /// </summary>
        private void ResetDispButton_Click(object sender, RoutedEventArgs e)
        {
            this.Manager?.UpdateFilterDefine(true);
            this.Manager?.ResetSort(true);
        }

        /// <summary>
        /// Sheet結果表示画面のViewModel
        /// </summary>
        public class VM : ViewModelBase, IDataSelectable
        {
            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();
            /// <summary>
            /// Re-raises the base update as PAUpdateEvent, which the constructor connects to
            /// PAUpdate.
            /// </summary>
            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                this.PAUpdateEvent?.Invoke(Param);
            }
            public event Action<PAUpdateParam> PAUpdateEvent;
        }
    }
}
