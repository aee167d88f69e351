/*
 * Shows sheet statistics for the current surface and stat range in a grid, one row per stat range
 * ID in ascending order. It reacts to selections the same way as the result grid, with two
 * differences. A change of range ID causes no reload, because every ID is already a row. In Panel
 * units, moving to a result at another sheet location does cause a reload. It also sets
 * ShowStatUnitSheet on the view model when the unit is PieceSet or PieceSheet. When the user picks
 * a row, its StatRangeID is sent back through the DataSelect subject.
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
using System.Windows.Threading;
using System.Data;
using PAUIModule.DataBrowser.GridBrowserItem;
using C1.WPF.FlexGrid;
using System.Windows.Media.Animation;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// Sheet統計表示画面
    /// </summary>
    public partial class SheetStatGrid : UserControl
    {
        /// <summary>
        /// ViewModel
        /// </summary>
        public SheetStatGrid.VM ViewModel
        {
            get { return this.DataContext as SheetStatGrid.VM; }
        }

        /// <summary>
        /// Created and bound to the XAML grid in the constructor. It is keyed by stat range ID.
        /// </summary>
        private readonly SheetGridManager Manager;

        /// <summary>
        /// Sheet判定数の表示有無
        /// </summary>
        public bool SheetJudgeCountDisp
        {
            get
            {
                return this.Manager.SheetJudgeCountDisp;
            }
            set
            {
                this.Manager.SheetJudgeCountDisp = value;
                // Setting the flag alone does not change the grid; the dynamic-column refresh
                // applies it.
                this.Manager.UpdateDynamicColsVisible();
            }
        }

        /// <summary>
        /// SheetO判定数の表示有無
        /// </summary>
        public bool SheetOJudgeCountDisp
        {
            get
            {
                return this.Manager.SheetOJudgeCountDisp;
            }
            set
            {
                this.Manager.SheetOJudgeCountDisp = value;
                this.Manager.UpdateDynamicColsVisible();
            }
        }

        /// <summary>
        /// Copy of the last selection parameter, or null before any selection. GetSheetDataSet
        /// reads it as well as the parameter it is given.
        /// </summary>
        private Select NowSelected;

        /// <summary>
        /// The flags are derived as in the result grid, but a change of StatRangeID is not checked.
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

                // パネル単位で選択結果のシート位置が異なる場合は更新
                var DataSet = ViewModelBase.MainData.GetAllDataSet(Parameter.Surface);
                // In Panel units, each row's statistics depend on the sheet location of the
                // selected result. For example, going from a result at location 1 to one at
                // location 2 reloads the grid, while a result at the same location does not.
                if (Parameter.StatUnit == eStatUnit.Panel && DataSet.GetSheetLocationID(this.NowSelected.ResultID) != DataSet.GetSheetLocationID(Parameter.ResultID))
                {
                    IsUpdateData = true;

                    UpdateType = ManagerBase.UpdateType.CheckLength;
                }

                // Sheet判定方法が異なる場合は判定数の表示を更新
                if (this.NowSelected.SheetJudgmentType != Parameter.SheetJudgmentType)
                {
                    // Changes only which judge-count columns are visible. It causes no reload.
                    JudgeChanged = true;
                }
            }

            // Must be stored before UpdateData, because GetSheetDataSet takes the ID list from
            // this field.
            this.NowSelected = Parameter?.Clone();
            if (JudgeChanged) // 判定数の表示状態を更新
            {
                // Reached only with a non-null Parameter. SpecDefine shows the Sheet count,
                // OffsetCorrection shows the SheetO count, and any other type hides both.
                this.SheetJudgeCountDisp = Parameter.SheetJudgmentType == eJudgmentType.SpecDefine;
                this.SheetOJudgeCountDisp = Parameter.SheetJudgmentType == eJudgmentType.OffsetCorrection;
            }

            if (ColChanged)
            {
                this.UpdateColumn();
            }
            
            if (IsUpdateData)
            {
                this.Manager.UpdateData(UpdateType);
            }

            this.SelectNowSelectedData();

            // A null Parameter gives a null switch value, which falls to default and clears the
            // flag.
            switch (Parameter?.StatUnit)
            {
                case eStatUnit.PieceSet:
                case eStatUnit.PieceSheet:
                    this.ViewModel.ShowStatUnitSheet = true;
                    break;

                default:
                    this.ViewModel.ShowStatUnitSheet = false;
                    break;
            }
        }
        
        public SheetStatGrid()
        {
            InitializeComponent();
            this.DataContext = new VM();
            this.ViewModel.DataSelect.DataSelected += this.DataSelect_DataSelected;
            this.ViewModel.PAUpdateEvent += this.PAUpdate;

            this.Manager = new SheetGridManager(GridDef.enOrderType.StatRangeID, this.GetSheetDataSet, this.GetNowSelectedData, this.SelectNowSelectedData);
            this.Manager.Initialize(this.grid);
            this.Manager.SelectedItemChanged += this.Manager_SelectedItemChanged;

            // Piece-level judge counts never apply to this statistics view.
            this.Manager.PieceJudgeCountDisp = false;
            this.Manager.PieceOJudgeCountDisp = false;
        }

        public void PAUpdate(PAUpdateParam Param)
        {
            this.Manager.UpdateData(ManagerBase.GetUpdateTypeFromUpdateParam(Param));

        }

        /// <summary>
        /// Only StatRangeID and Layer stay visible, with StatRangeID as the sole header. SheetJudge
        /// and then SheetOJudge are moved to the end.
        /// </summary>
        private void UpdateColumn()
        {
            Manager.SetColsVisibleAll(false);
            Manager.SetColsVisible(new Dictionary<int, bool>()
            {
                { (int)SheetGridManager.eColID.StatRangeID, true },
                { (int)SheetGridManager.eColID.Layer, true},
            });

            this.Manager.UpdateDynamicColsVisible();

            Manager.SetColsAsHeaderAllFalse();
            Manager.SetColsAsHeader((int)SheetGridManager.eColID.StatRangeID, true);

            Manager.SetColsOrder(new List<int>()
            {
                (int)SheetGridManager.eColID.StatRangeID,
                 (int)SheetGridManager.eColID.Layer,
            });

            this.Manager.ChangeDynamicColsOrder_Last(SheetGridManager.eColID_DyJudge.SheetJudge);
            this.Manager.ChangeDynamicColsOrder_Last(SheetGridManager.eColID_DyJudge.SheetOJudge);
        }

        /// <summary>
        /// DataLength is the number of stat range IDs for the stored surface and stat range, which
        /// matches the row count GetSheetDataSet produces.
        /// </summary>
        public NowSelectedData GetNowSelectedData()
        {
            if (NowSelected == null)
            {
                return null;
            }

            int DataLength = ViewModelBase.MainData.GetStatRangeIDAll(NowSelected.Surface, NowSelected.StatRange).Count();

            return new NowSelectedData()
            {
                NowSelected = NowSelected?.Clone(),
                DataLength = DataLength
            };
        }

        /// <summary>
        /// The ID list uses NowSelected's surface and range, not SelectParam's, so NowSelected has
        /// to be set before this runs. ToList fixes the ID list at call time. The per-row
        /// projection stays lazy.
        /// </summary>
        public IEnumerable<SheetDataSet> GetSheetDataSet(Select SelectParam)
        {
            var MainData = ViewModelBase.MainData;
            if (MainData == null || SelectParam == null)
            {
                return Enumerable.Empty<SheetDataSet>();
            }
            var DataSet = MainData.GetAllDataSet(SelectParam.Surface);
            var SelectSheet = DataSet.GetSheetData();
            // The detail of the selected result supplies the sheet location used for every row in
            // Panel units.
            var Detail = DataSet.GetResultDetail(SelectParam.ResultID);
            List<uint> IDAll = MainData.GetStatRangeIDAll(NowSelected.Surface, NowSelected.StatRange).ToList();

            return IDAll.OrderBy(e => e).Select(StatRangeID =>
            {
                SheetDataSet view = new SheetDataSet();
                view.SheetData = SelectSheet;
                view.Surface = SelectParam.Surface;

                // Panel uses the selected result's sheet location. Sheet, PieceSet and PieceSheet
                // all use statistics for the whole stat range.
                switch (SelectParam.StatUnit)
                {
                    case eStatUnit.Panel:
                    {
                        view.SheetStat = DataSet.GetSheetStat_UnitPanel(SelectParam.StatRange, StatRangeID, Detail.SheetLocationID);
                        break;
                    }
                    case eStatUnit.Sheet:
                    case eStatUnit.PieceSet:
                    case eStatUnit.PieceSheet:
                    {
                        view.SheetStat = DataSet.GetSheetStat_UnitSheet(SelectParam.StatRange, StatRangeID);
                        break;
                    }
                }
                view.StatRange = SelectParam.StatRange;
                view.StatRangeIDNum = StatRangeID;

                // Builds the short label for the row's range. NoClassification labels the whole
                // data set. Period, lot and panel look up their container by the row's ID. Any
                // other range gets an empty string.
                switch (SelectParam.StatRange)
                {
                    case eStatRange.NoClassification:
                        view.StatRangeOutLine = UILibrary.GetString(DataSet, UILibrary.ResultIDContainerNameType.Short);
                        break;
                    case eStatRange.SheetSet_Period:
                        view.StatRangeOutLine = UILibrary.GetString(MainData.GetSheetSet_Period(StatRangeID), UILibrary.ResultIDContainerNameType.Short);
                        break;
                    case eStatRange.SheetSet_Lot:
                        view.StatRangeOutLine = UILibrary.GetString(MainData.GetSheetSet_Lot(StatRangeID), UILibrary.ResultIDContainerNameType.Short);
                        break;
                    case eStatRange.Panel:
                        view.StatRangeOutLine = UILibrary.GetString(MainData.GetPanel(StatRangeID), UILibrary.ResultIDContainerNameType.Short);
                        break;
                    default:
                        view.StatRangeOutLine = "";
                        break;
                }
                view.ResultDetail = Detail;

                return view;
            });
        }

        /// <summary>
        /// The selected number is sent as the new StatRangeID, and only when the manager reports
        /// one.
        /// </summary>
        private void Manager_SelectedItemChanged(object sender, EventArgs e)
        {
            uint Num = 0;
            if (Manager.GetSelectedNum(ref Num))
            {
                var DataNotify = new DataSelectParameter.Notify()
                {
                    IsStatRangeIDChanged = true,
                    ElementKind = eElementKind.Piece,
                    StatRangeID = Num,
                };
                this.ViewModel.DataSelect.Notify(DataNotify, ViewModelBase.MainData);
            }
        }

        private void SelectNowSelectedData()
        {
            if (this.NowSelected != null)
            {
                // Selects the row whose key matches the stored StatRangeID.
                Manager.SelectNum(this.NowSelected.StatRangeID, false);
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
        /// Sheet統計表示画面のViewModel
        /// </summary>
        public class VM : ViewModelBase, IDataSelectable
        {
            /// <summary>
            /// Backing field set by DataSelect_DataSelected. It is true only while the stat unit is
            /// PieceSet or PieceSheet.
            /// </summary>
            private bool _ShowStatUnitSheet;
            public bool ShowStatUnitSheet
            {
                get { return this._ShowStatUnitSheet; }
                set { this.SetProperty(ref this._ShowStatUnitSheet, value); }
            }

            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();

            /// <summary>
            /// Re-raises the base update as PAUpdateEvent, which the constructor routes to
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
