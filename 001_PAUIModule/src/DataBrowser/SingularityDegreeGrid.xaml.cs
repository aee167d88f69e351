/*
 * Builds a grid of the result-and-step pairs with the largest absolute singularity degree for the
 * current data selection. When a selection arrives, DataSelect_DataSelected compares it with the
 * stored copy and decides whether columns must be reshaped and whether data must be reloaded.
 * StepGridManager_SD then calls back into GetStepDataSet, GetNowSelectedData and
 * SelectNowSelectedData. GetStepDataSet filters, cuts and sorts the pairs and rebuilds the two
 * index maps, and SelectNowSelectedData uses those maps to reselect the chosen row. Row clicks go
 * back out through DataSelect.Notify, and changes to the view-model's display settings trigger a
 * full data reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using PAUIModule.Common;
using PAUIModule.DataGrid;
using C1.WPF.FlexGrid;
using C1.WPF.FlexGrid.Primitives;
using static PAUIModule.DataSelectParameter;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using PAData;
using PAData.Extension.EnumerableEx;
using System.Windows.Interop;
using PAUIModule.DataBrowser.GridBrowserItem;
using C1.WPF.FlexGrid.Cells;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;

namespace PAUIModule.DataBrowser
{
    public partial class SingularityDegreeGrid : UserControl
    {
        #region < ViewModel Class >

        /// <summary>
        /// Holds the three settings that shape the list, the CSV button flag and the selection
        /// subject. Each setting raises GridUpdateEvent only when its value actually changes.
        /// </summary>
        public class VM : ViewModelBase, IDataSelectable
        {
            /// <summary>
            /// A percentage rather than a fraction, because GetStepDataSet divides it by 100, so
            /// the default 0.5 keeps half a percent of the pairs.
            /// </summary>
            private float _DisplayRange = 0.5f;

            /// <summary>
            /// When true, GetStepDataSet keeps only the strongest pairs of each result, piece and
            /// net group, and SameNetNarrowDownTop sets how many.
            /// </summary>
            private bool _EnableSameNetNarrowDown = false;
            private int _SameNetNarrowDownTop = 1;
            public float DisplayRange
            {
                get
                {
                    return _DisplayRange;
                }
                set
                {
                    // The equality check stops a reload when the bound value is written back
                    // unchanged.
                    if (_DisplayRange != value)
                    {
                        SetProperty(ref _DisplayRange, value);
                        GridUpdateEvent?.Invoke();
                    }
                }
            }

            public bool EnableSameNetNarrowDown
            {
                get
                {
                    return _EnableSameNetNarrowDown;
                }
                set
                {
                    if (_EnableSameNetNarrowDown != value)
                    {
                        SetProperty(ref _EnableSameNetNarrowDown, value);
                        GridUpdateEvent?.Invoke();
                    }
                }
            }

            public int SameNetNarrowDownTop
            {
                get
                {
                    return _SameNetNarrowDownTop;
                }
                set
                {
                    if (_SameNetNarrowDownTop != value)
                    {
                        // Values below 1 are stored as 1, so each group in the narrowing keeps at
                        // least one pair.
                        SetProperty(ref _SameNetNarrowDownTop, Math.Max(1, value));
                        GridUpdateEvent?.Invoke();
                    }
                }
            }


            private bool _ShowCSVButton = false;

            /// <summary>
            /// Recomputed by OnPAUpdated only when the license changes, from
            /// MainData.CanUseProFunc.
            /// </summary>
            public bool ShowCSVButton
            {
                get { return _ShowCSVButton; }
                set { SetProperty(ref _ShowCSVButton, value); }
            }


            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();

            public event Action<PAUpdateParam> PAUpdateEvent;
            /// <summary>
            /// Raised by the three setting properties; the control handles it with
            /// ViewModel_GridUpdateEvent.
            /// </summary>
            public event Action GridUpdateEvent;


            /// <summary>
            /// Every update is forwarded to PAUpdateEvent, which the control wires to PAUpdate,
            /// before the license check. Updates without IsLicenseUpdated leave ShowCSVButton as it
            /// was.
            /// </summary>
            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                PAUpdateEvent?.Invoke(Param);

                if (Param.IsLicenseUpdated == true)
                {
                    if (MainData.CanUseProFunc() == true)
                    {
                        ShowCSVButton = true;
                    }
                    else
                    {
                        ShowCSVButton = false;
                    }
                }
            }
        }
        #endregion


        #region < Property >

        /// <summary>
        /// Evaluates to null if DataContext is ever replaced by something other than a VM.
        /// </summary>
        public VM ViewModel
        {
            get
            {
                return DataContext as VM;
            }
        }

        /// <summary>
        /// A private copy of the last selection, compared field by field against each new one. It
        /// stays null until the first non-null selection arrives.
        /// </summary>
        private DataSelectParameter.Select NowSelected = null;

        private readonly GridBrowserItem.StepGridManager Manager;

        /// <summary>
        /// The setter writes the flag and then calls UpdateDynamicColsVisible, so the count
        /// column's visibility follows the flag at once.
        /// </summary>
        public bool StepJudgeCountDisp
        {
            get
            {
                return Manager.StepJudgeCountDisp;
            }
            set
            {
                Manager.StepJudgeCountDisp = value;
                Manager.UpdateDynamicColsVisible();
            }
        }

        public bool StepOJudgeCountDisp
        {
            get
            {
                return Manager.StepOJudgeCountDisp;
            }
            set
            {
                Manager.StepOJudgeCountDisp = value;
                Manager.UpdateDynamicColsVisible();
            }
        }

        #endregion


        #region < Constructor >

        /// <summary>
        /// The order matters here. DataContext must be set before the ViewModel property is read,
        /// and the grid element from InitializeComponent must exist before Manager.Initialize.
        /// </summary>
        public SingularityDegreeGrid()
        {
            InitializeComponent();

            DataContext = new VM();
            ViewModel.DataSelect.DataSelected += DataSelect_DataSelected;

            ViewModel.PAUpdateEvent += PAUpdate;
            ViewModel.GridUpdateEvent += ViewModel_GridUpdateEvent;

            // The manager receives this control's three methods as callbacks: one to load rows,
            // one to report the current selection, and one to reselect a row after a reload.
            Manager = new StepGridManager_SD(GridDef.enOrderType.Custom, GetStepDataSet, GetNowSelectedData, SelectNowSelectedData);
            Manager.Initialize(grid);
            Manager.SelectedItemChanged += Manager_SelectedItemChanged;
        }


        #endregion



        #region < Event >

        /// <summary>
        /// Decides how much work a new selection needs. Any change in surface, range, range ID or
        /// unit reloads with CheckLength; a unit change also reshapes the columns; a change of only
        /// result or step just moves the row selection.
        /// </summary>
        private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
        {
            var UpdateRequired = false;
            var ColumnUpdate = false;

            var UpdateType = DataGrid.ManagerBase.UpdateType.DataChanged;

            // For the first real selection, UpdateType stays DataChanged and the columns are built
            // for its unit.
            if (NowSelected == null && Parameter != null)
            {
                UpdateRequired = true;
                ColumnUpdate = true;
            }

            // For example, going from Sheet to Block with the same range sets all three flags, so
            // the Block row and column become visible before reloading.
            if (NowSelected != null && Parameter != null)
            {
                if (NowSelected.Surface != Parameter.Surface)
                {
                    UpdateRequired = true;
                    UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
                }
                if (NowSelected.StatRange != Parameter.StatRange)
                {
                    UpdateRequired = true;
                    UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
                }
                if (NowSelected.StatRangeID != Parameter.StatRangeID)
                {
                    UpdateRequired = true;
                    UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
                }
                if (NowSelected.StatUnit != Parameter.StatUnit)
                {
                    UpdateRequired = true;
                    UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
                    ColumnUpdate = true;
                }
            }

            // The selection is copied so that later changes to the caller's object do not hide
            // differences on the next comparison. A null selection clears the stored selection.
            NowSelected = Parameter?.Clone();

            // Both judgment count columns are switched off on every selection, even one that
            // reloads nothing.
            StepJudgeCountDisp = false;
            StepOJudgeCountDisp = false;

            // 列情報更新が必要な場合
            if (ColumnUpdate == true)
            {
                // The columns are set for the new unit before the data update is requested.
                UpdateColumn();
            }

            if (UpdateRequired == true)
            {
                Manager.UpdateData(UpdateType);
            }

            // This runs even when nothing was reloaded, so picking another result or step
            // elsewhere moves the highlighted row here.
            SelectNowSelectedData();
        }

        public void PAUpdate(PAUpdateParam Param)
        {
            // The kind of update is chosen from the parameter by ManagerBase, not by this control.
            this.Manager.UpdateData(DataGrid.ManagerBase.GetUpdateTypeFromUpdateParam(Param));
        }

        /// <summary>
        /// Row position in the last list, mapped to its result ID and step number. The step number
        /// is stored in stID_Num's second field, which is read back as ElementNum.
        /// </summary>
        private Dictionary<int, stID_Num> DispDataIdx = new Dictionary<int, stID_Num>();
        /// <summary>
        /// The reverse of DispDataIdx, keyed by result ID and then by step number, giving the row
        /// position. SelectNowSelectedData and CustomDataNum both read it.
        /// </summary>
        private Dictionary<uint, Dictionary<uint, int>> DispDataIdx_Rev = new Dictionary<uint, Dictionary<uint, int>>();

        #endregion



        #region < Method >

        /// <summary>
        /// 統計単位に応じてGridの列に対して変更を加える
        /// 列の表示非表示などを変更
        /// </summary>
        private void UpdateColumn()
        {
            // With no selection, the column layout for Sheet is used.
            var Unit = NowSelected?.StatUnit ?? eStatUnit.Sheet;

            // Every column is hidden first, so any column not named in the dictionary below stays
            // hidden.
            Manager.SetColsVisibleAll(false);
            // Only the location columns depend on the unit. Block shows RowNum_Block and
            // ColNum_Block, PieceClass shows its two columns, and Sheet or Panel shows none of the
            // four.
            Manager.SetColsVisible(new Dictionary<int, bool>()
            {
                { (int)StepGridManager_SD.ColType.S_D, true },
                { (int)StepGridManager_SD.ColType.StepNum, true },
                { (int)StepGridManager_SD.ColType.RowNum_Block, Unit == eStatUnit.Block },
                { (int)StepGridManager_SD.ColType.ColNum_Block, Unit == eStatUnit.Block },
                { (int)StepGridManager_SD.ColType.RowNum_PieceClass, Unit == eStatUnit.PieceClass },
                { (int)StepGridManager_SD.ColType.ElementNumInPieceClass, Unit == eStatUnit.PieceClass },
                { (int)StepGridManager_SD.ColType.ElementName, true },
                { (int)StepGridManager_SD.ColType.ElementCount, true },
                { (int)StepGridManager_SD.ColType.PNum, true },
                { (int)StepGridManager_SD.ColType.TLPNum, true },
                { (int)StepGridManager_SD.ColType.BLPNum, true },
                { (int)StepGridManager_SD.ColType.PFNum, true },
                { (int)StepGridManager_SD.ColType.PFMeasNum, true },
                { (int)StepGridManager_SD.ColType.PFMaxPointNum, true },
                { (int)StepGridManager_SD.ColType.HNum, true },
                { (int)StepGridManager_SD.ColType.HMeasNum, true },
                { (int)StepGridManager_SD.ColType.HMaxPointNum, true },
                { (int)StepGridManager_SD.ColType.JudgeCount, true },
                { (int)StepGridManager_SD.ColType.OJudgeCount, true },
                { (int)StepGridManager_SD.ColType.P_MaxPointNum, true },
                { (int)StepGridManager_SD.ColType.H_MaxPointNum, true },
                { (int)StepGridManager_SD.ColType.Ps, true },
                { (int)StepGridManager_SD.ColType.NMH, true },
                { (int)StepGridManager_SD.ColType.NMX, true },
                { (int)StepGridManager_SD.ColType.NMY, true },
                { (int)StepGridManager_SD.ColType.NMXY, true },
                { (int)StepGridManager_SD.ColType.V, true },
                { (int)StepGridManager_SD.ColType.H, true },
                { (int)StepGridManager_SD.ColType.Ave, true },
                { (int)StepGridManager_SD.ColType.Sigma, true },
                { (int)StepGridManager_SD.ColType.Max, true },
                { (int)StepGridManager_SD.ColType.Min, true },
                { (int)StepGridManager_SD.ColType.Range, true },
                { (int)StepGridManager_SD.ColType.Cp, true },
            });

            // All header flags are cleared first, so only StepNum and ElementName end up as header
            // columns.
            Manager.SetColsAsHeaderAllFalse();
            Manager.SetColsAsHeader((int)StepGridManager_SD.ColType.StepNum, true);
            Manager.SetColsAsHeader((int)StepGridManager_SD.ColType.ElementName, true);

            Manager.SetColsOrder(new List<int>()
            {
                (int)StepGridManager_SD.ColType.S_D,
                (int)StepGridManager_SD.ColType.StepNum,
                (int)StepGridManager_SD.ColType.RowNum_Block,
                (int)StepGridManager_SD.ColType.ColNum_Block,
                (int)StepGridManager_SD.ColType.RowNum_PieceClass,
                (int)StepGridManager_SD.ColType.ElementNumInPieceClass,
                (int)StepGridManager_SD.ColType.ElementName,
                (int)StepGridManager_SD.ColType.ElementCount,
                (int)StepGridManager_SD.ColType.PNum,
                (int)StepGridManager_SD.ColType.TLPNum,
                (int)StepGridManager_SD.ColType.BLPNum,
                (int)StepGridManager_SD.ColType.PFNum,
                (int)StepGridManager_SD.ColType.PFMeasNum,
                (int)StepGridManager_SD.ColType.PFMaxPointNum,
                (int)StepGridManager_SD.ColType.HNum,
                (int)StepGridManager_SD.ColType.HMeasNum,
                (int)StepGridManager_SD.ColType.HMaxPointNum,
                (int)StepGridManager_SD.ColType.JudgeCount,
                (int)StepGridManager_SD.ColType.OJudgeCount,
                (int)StepGridManager_SD.ColType.P_MaxPointNum,
                (int)StepGridManager_SD.ColType.H_MaxPointNum,
                (int)StepGridManager_SD.ColType.Ps,
                (int)StepGridManager_SD.ColType.NMH,
                (int)StepGridManager_SD.ColType.NMX,
                (int)StepGridManager_SD.ColType.NMY,
                (int)StepGridManager_SD.ColType.NMXY,
                (int)StepGridManager_SD.ColType.V,
                (int)StepGridManager_SD.ColType.H,
                (int)StepGridManager_SD.ColType.Ave,
                (int)StepGridManager_SD.ColType.Sigma,
                (int)StepGridManager_SD.ColType.Max,
                (int)StepGridManager_SD.ColType.Min,
                (int)StepGridManager_SD.ColType.Range,
                (int)StepGridManager_SD.ColType.Cp,
            });
        }

        /// <summary>
        /// 現在選択範囲情報取出し
        /// </summary>
        /// <returns></returns>
        public NowSelectedData GetNowSelectedData()
        {
            // Returns null until a selection exists. Otherwise it returns a fresh copy so the
            // manager cannot alter NowSelected.
            if (this.NowSelected == null)
            {
                return null;
            }

            // DataLength is the number of distinct result IDs in the last list, not the number of
            // rows.
            return new NowSelectedData()
            {
                NowSelected = NowSelected?.Clone(),
                DataLength = DispDataIdx_Rev.Count
            };
        }

        /// <summary>
        /// Builds the rows in four steps: pair every result ID with every step, keep finite
        /// singularity degrees, cut to DisplayRange percent by absolute value, optionally narrow
        /// per group. It then sorts by signed value and rebuilds both index maps before returning
        /// the rows.
        /// </summary>
        public IEnumerable<StepDataSet> GetStepDataSet(DataSelectParameter.Select SelectParam)
        {
            var MainData = ViewModelBase.MainData;
            // Clearing the reverse map here means SelectNowSelectedData finds no row and
            // GetNowSelectedData reports a length of 0.
            if (MainData == null || SelectParam == null)
            {
                DispDataIdx_Rev.Clear();
                return Enumerable.Empty<StepDataSet>();
            }

            var DataSet = MainData.GetAllDataSet(SelectParam.Surface);

            var StatRange = SelectParam.StatRange;
            var StatRangeID = SelectParam.StatRangeID;

            ResultIDStatBuffer ResultIDStat = null;

            // Panel shares the per-sheet result statistics with Sheet. Only the step statistics
            // further down differ for Panel.
            switch (SelectParam.StatUnit)
            {
                case eStatUnit.Panel:
                case eStatUnit.Sheet:
                    ResultIDStat = DataSet.GetResultIDStat_UnitSheet(StatRange, StatRangeID);
                    break;
                case eStatUnit.Block:
                    ResultIDStat = DataSet.GetResultIDStat_UnitBlock(StatRange, StatRangeID);
                    break;
                case eStatUnit.PieceClass:
                    ResultIDStat = DataSet.GetResultIDStat_UnitPieceClass(StatRange, StatRangeID);
                    break;
            }


            var ResultIDList = MainData.GetResultID(SelectParam.Surface, StatRange, StatRangeID).ToList();
            // These are the candidate step numbers, generated from 1 with MaxStepNum_All as the
            // second argument to EnumerableEx.Range.
            var AllStepNum = PAData.Extension.EnumerableEx.EnumerableEx.Range(1u, DataSet.MaxStepNum_All).ToList();

            // Placeholders only; Dispatcher.Invoke below overwrites all three before use.
            float DisplayRange = 1;
            bool EnableSameNetNarrowDown = false;
            int SameNetNarrowDownTop = 1;
            // Dispatcher.Invoke runs the delegate on the control's thread and waits for it. This
            // lets the method read the view-model even when the manager calls it from another
            // thread.
            Dispatcher.Invoke(() =>
            {
                DisplayRange = ViewModel.DisplayRange;
                EnableSameNetNarrowDown = ViewModel.EnableSameNetNarrowDown;
                SameNetNarrowDownTop = ViewModel.SameNetNarrowDownTop;
            });

            // Pairs without statistics, and pairs whose singularity degree is NaN or infinite, are
            // dropped before counting. As a result they neither count toward the percentage nor
            // appear in the grid.
            var DispDateItem = ResultIDList.SelectMany(r => AllStepNum.Select(s => new { ResultID = r, StepNum = s, ResultIDStat = ResultIDStat.Get(r, s) }))
                .Where(e => e.ResultIDStat != null)
                .Where(e => !float.IsNaN(e.ResultIDStat.SingularityDegree) && !float.IsInfinity(e.ResultIDStat.SingularityDegree))
                .ToList();

            // The count is truncated, so small lists can show nothing. For example, 1000 pairs at
            // 50 give 500 rows, 3 pairs at 50 give 1, and 150 pairs at the default 0.5 give 0.
            // Math.Max keeps negative settings at 0.
            var DispCount = Math.Max(0, (int)(DispDateItem.Count() * (DisplayRange / 100)));

            // Ranking uses the absolute value, so strong negative degrees compete equally with
            // positive ones for the cut.
            DispDateItem = DispDateItem.OrderByDescending(e => Math.Abs(e.ResultIDStat.SingularityDegree)).Take(DispCount).ToList();

            // Narrowing runs after the percentage cut, so it can only shorten the list, never
            // refill it.
            if (EnableSameNetNarrowDown)
            {
                // Pairs are grouped by result ID, assigned piece and the net of the step's H
                // point, using net 0 when that point has no data. With SameNetNarrowDownTop 1,
                // three steps of one result on the same piece and net shrink to the one with the
                // largest absolute degree.
                DispDateItem = DispDateItem
                    .GroupBy(e => new { e.ResultID, HPNum = (DataSet.GetStepData(e.StepNum).AssignedPieceNum_Abs), NetNum = (DataSet.GetPointData(DataSet.GetStepData(e.StepNum).HPointNum_Abs)?.NetNum ?? 0u) })
                    .SelectMany(e => e.OrderByDescending(f => Math.Abs(f.ResultIDStat.SingularityDegree)).Take(SameNetNarrowDownTop))
                    .ToList();
            }

            // The final order is by signed value, unlike the cut. Degrees 5, -8 and 3 are cut in
            // the order -8, 5, 3 but listed as 5, 3, -8.
            var DispList = DispDateItem.OrderByDescending(e => e.ResultIDStat.SingularityDegree).Select(e => new stID_Num(e.ResultID, e.StepNum)).ToList();

            // Both maps are replaced, not updated, on each call, so they always describe exactly
            // the rows just built.
            DispDataIdx = DispList.Select((e, i) => new { Elem = e, Idx = i }).ToDictionary(e => e.Idx, e => e.Elem);
            DispDataIdx_Rev = DispDataIdx.GroupBy(e => e.Value.ResultID).ToDictionary(e => e.Key, e => e.ToDictionary(e1 => e1.Value.ElementNum, e1 => e1.Key));

            var ResultList = DataSet.GetStepResult(DispList).ToList();

            // This projection is lazy, so the statistic lookups run when the manager enumerates
            // the result. By that time both maps are already rebuilt.
            return ResultList.Select(e =>
            {
                StepDataSet Item = new StepDataSet();
                Item.Surface = SelectParam.Surface;
                Item.StepData = DataSet.GetStepData(e.StepNum_AllAbs);
                Item.StepResult = e;
                // This carries the pair's position in DispList, the same number
                // SelectNowSelectedData passes to Manager.SelectNum.
                Item.CustomDataNum = (uint)DispDataIdx_Rev[e.ResultID][e.StepNum_AllAbs];

                switch (SelectParam.StatUnit)
                {
                    // Panel statistics are looked up by the result's sheet location, while the
                    // per-result statistic comes from the sheet buffer.
                    case eStatUnit.Panel:
                        var ResultDetail = DataSet.GetResultDetail(e.ResultID);
                        Item.StepStat = DataSet.GetStepStat_UnitPanel(StatRange, StatRangeID, ResultDetail.SheetLocationID, e.StepNum_AllAbs);
                        Item.StepMeasStat = DataSet.GetStepMeasStat_UnitPanel(StatRange, StatRangeID, ResultDetail.SheetLocationID, e.StepNum_AllAbs);
                        Item.StepResultIDStat = DataSet.GetResultIDStat_UnitSheet(StatRange, StatRangeID)?.Get(e.ResultID, e.StepNum_AllAbs);
                        break;
                    case eStatUnit.Sheet:
                        Item.StepStat = DataSet.GetStepStat_UnitSheet(StatRange, StatRangeID, e.StepNum_AllAbs);
                        Item.StepMeasStat = DataSet.GetStepMeasStat_UnitSheet(StatRange, StatRangeID, e.StepNum_AllAbs);
                        Item.StepResultIDStat = DataSet.GetResultIDStat_UnitSheet(StatRange, StatRangeID)?.Get(e.ResultID, e.StepNum_AllAbs);
                        break;
                    // Block and piece-class statistics are keyed by relative step numbers from the
                    // step data. The per-result statistic still uses the absolute step number.
                    case eStatUnit.Block:
                        Item.StepStat = DataSet.GetStepStat_UnitBlock(StatRange, StatRangeID, Item.StepData.StepNum_AllRel);
                        Item.StepMeasStat = DataSet.GetStepMeasStat_UnitBlock(StatRange, StatRangeID, Item.StepData.StepNum_AllRel);
                        Item.StepResultIDStat = DataSet.GetResultIDStat_UnitBlock(StatRange, StatRangeID)?.Get(e.ResultID, e.StepNum_AllAbs);
                        break;
                    case eStatUnit.PieceClass:
                        Item.StepStat = DataSet.GetStepStat_UnitPieceClass(StatRange, StatRangeID, Item.StepData.AssignedPieceClassNum, Item.StepData.StepNum_AllPcRel);
                        Item.StepMeasStat = DataSet.GetStepMeasStat_UnitPieceClass(StatRange, StatRangeID, Item.StepData.AssignedPieceClassNum, Item.StepData.StepNum_AllPcRel);
                        Item.StepResultIDStat = DataSet.GetResultIDStat_UnitPieceClass(StatRange, StatRangeID)?.Get(e.ResultID, e.StepNum_AllAbs);
                        break;
                }

                return Item;
            });
        }

        /// <summary>
        /// GridManager の選択前後の処理を記述するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Manager_SelectedItemChanged(object sender, EventArgs e)
        {
            // Rows that are not StepGridData, and the absence of any selected row, send no
            // notification.
            var Item = Manager.GetSelectedData() as StepGridData;

            if (Item != null)
            {
                // This reports both the step and the result ID as changed, which lets other views
                // follow the clicked row.
                ViewModel.DataSelect.Notify(
                new DataSelectParameter.Notify()
                {
                    IsElementNumChanged = true,
                    ElementKind = DataSelectParameter.eElementKind.Step,
                    ElementNum = Item.StepNum_AllAbs,
                    IsResultIDChanged = true,
                    ResultID = Item.ResultID
                },
                ViewModelBase.MainData);

            }
        }

        /// <summary>
        /// Reselects the row for the stored result and step by looking it up in DispDataIdx_Rev.
        /// With no stored selection, it does nothing.
        /// </summary>
        private void SelectNowSelectedData()
        {
            if (NowSelected != null)
            {
                if (!DispDataIdx_Rev.ContainsKey(NowSelected.ResultID))
                {
                    // uint.MaxValue is passed when the pair is not listed, a value no row position
                    // can equal because positions come from int indices.
                    Manager.SelectNum(uint.MaxValue, false);
                    return;
                }
                if (!DispDataIdx_Rev[NowSelected.ResultID].ContainsKey(NowSelected.StepNum_AllAbs))
                {
                    Manager.SelectNum(uint.MaxValue, false);
                    return;
                }

                Manager.SelectNum((uint)DispDataIdx_Rev[NowSelected.ResultID][NowSelected.StepNum_AllAbs], false);
            }
        }

        /// <summary>
        /// リセットボタンを押した時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResetDispButton_Click(object sender, RoutedEventArgs e)
        {
            // Filters are redefined first and then the sort is reset, both through the manager.
            Manager?.UpdateFilterDefine(true);
            Manager?.ResetSort(true);
        }

        private void SaveCSVButton_Click(object sender, RoutedEventArgs e)
        {
            // Saves the grid with formatted values and both column and row headers, proposing
            // SD.csv as the file name.
            PAUIModule.Common.UILibrary.SaveCSV(grid.c1Grid, "SD.csv", C1.WPF.FlexGrid.SaveOptions.Formatted | C1.WPF.FlexGrid.SaveOptions.IncludeColumnHeaders | C1.WPF.FlexGrid.SaveOptions.IncludeRowHeaders);
        }

        #endregion

        #region < GridManager CustomClass >

        /// <summary>
        /// Adds this grid's own columns to the step grid manager and names the inherited columns it
        /// uses.
        /// </summary>
        public class StepGridManager_SD : StepGridManager
        {
            /// <summary>
            /// The column IDs as this grid names them. Most are StepGridManager.eColID columns; the
            /// ones from SDColBase on are columns of this grid only, made in InitializeColData.
            /// </summary>
            public enum ColType
            {
                /// <summary>
                /// The entries above RowNum_Block reuse StepGridManager column IDs, so their
                /// definitions come from the base manager.
                /// </summary>
                S_D = (int)eColID.SingularityDegree,
                StepNum = (int)eColID.StepNum_AllAbs,
                RowNum_PieceClass = (int)eColID.AssignedPieceClassNum,
                ElementNumInPieceClass = (int)eColID.StepNum_AllPcRel,
                ElementName = (int)eColID.StepName,
                H = (int)eColID.HPointNum_Rel,
                HNum = (int)eColID.HNetNum,
                V = (int)eColID.MeasValue,
                Ave = (int)eColID.Mean,
                Sigma = (int)eColID.StDev,
                Max = (int)eColID.Max,
                Min = (int)eColID.Min,
                Range = (int)eColID.StepMeasRange,
                Cp = (int)eColID.Cp,
                /// <summary>
                /// The later entries count up from SDColBase: ColNum_Block is 10001, ElementCount
                /// is 10002, and so on through NMXY.
                /// </summary>
                RowNum_Block = SDColBase,
                ColNum_Block,
                ElementCount,
                PNum,
                TLPNum,
                BLPNum,
                JudgeCount,
                OJudgeCount,
                HMeasNum,
                HMaxPointNum,
                H_MaxPointNum,
                PFNum,
                PFMeasNum,
                PFMaxPointNum,
                P_MaxPointNum,
                Ps,
                NMH,
                NMX,
                NMY,
                NMXY,
            }

            /// <summary>
            /// Above every StepGridManager column ID, the fixed ones and the generated ones.
            /// </summary>
            const int SDColBase = 10000;

            /// <summary>
            /// Registers every ColType value at or above SDColBase in ColIDList. The base column
            /// IDs are left to the base manager.
            /// </summary>
            public StepGridManager_SD(GridDef.enOrderType OrderType, Func<DataSelectParameter.Select, IEnumerable<StepDataSet>> funcSetStepDataSet, Func<NowSelectedData> funcSetNowSelectData, Action funcSelectDataNum) : base(OrderType, funcSetStepDataSet, funcSetNowSelectData, funcSelectDataNum)
            {
                foreach (ColType Col in Enum.GetValues(typeof(ColType)))
                {
                    if ((int)Col >= SDColBase) ColIDList.Add((int)Col);
                }
            }

            protected override void InitializeColData()
            {
                // The base columns are defined first, because the next line changes the
                // ElementName definition in ColDefDict.
                base.InitializeColData();
                this.ColDefDict[(int)ColType.ElementName].IsHeaderCol = true;

                // The place of the step's piece in the sheet matrix, and counts of the step's
                // values, judgments and points.
                AddColData(ColType.RowNum_Block, nameof(StepGridData.PieceRow), "Row");
                AddColData(ColType.ColNum_Block, nameof(StepGridData.PieceColumn), "Col");
                AddColData(ColType.ElementCount, nameof(StepGridData.ElementCount), "Count");
                AddColData(ColType.PNum, nameof(StepGridData.PointCount), "P");
                AddColData(ColType.TLPNum, nameof(StepGridData.TopPointCount), "TLP");
                AddColData(ColType.BLPNum, nameof(StepGridData.BottomPointCount), "BLP");
                AddColData(ColType.JudgeCount, nameof(StepGridData.JudgeCount), Properties.Resources.StepDataGrid_Header_JudgmentCode);
                AddColData(ColType.OJudgeCount, nameof(StepGridData.OJudgeCount), Properties.Resources.StepDataGrid_Header_OJudgment);
                // Figures the data model has no value for: shown as "----".
                foreach (var Col in new[] { ColType.HMeasNum, ColType.HMaxPointNum, ColType.H_MaxPointNum, ColType.PFNum, ColType.PFMeasNum, ColType.PFMaxPointNum, ColType.P_MaxPointNum, ColType.Ps, ColType.NMH, ColType.NMX, ColType.NMY, ColType.NMXY })
                {
                    // The header is the enum name itself, such as NMH or PFNum.
                    AddColData(Col, nameof(StepGridData.NoValue), Col.ToString());
                }
            }

            private void AddColData(ColType Col, string BindName, string Header)
            {
                // Every column added here is right-aligned, uses the values-and-numeric-condition
                // filter window, and has its width set through SetWidth_Num with 6.
                AddColInfo((int)Col, BindName, Header, HorizontalAlignment.Right, enFilterWindowType.ValuesAndConditionNum).SetWidth_Num(6);
            }
        }


        #endregion

        /// <summary>
        /// Handles changes to DisplayRange and the two narrowing settings by requesting a
        /// DataChanged update from the manager.
        /// </summary>
        private void ViewModel_GridUpdateEvent()
        {
            Manager.UpdateData(DataGrid.ManagerBase.UpdateType.DataChanged);
        }
    }
}
