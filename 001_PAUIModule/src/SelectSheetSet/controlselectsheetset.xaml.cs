/*
 * Lets the user choose the statistics range (whole sheet, period or lot) and edit a list of
 * periods, holding the edits in a view model until they are written to MainData. SetConfigure
 * loads the range and periods from MainData each time the page is entered and snapshots them.
 * ResetConfigure restores that snapshot, and UpdateConfigure writes the range and period copies
 * back and rebuilds the lot set from defaults. Leaving the page first validates, then asks before
 * clearing period statistics if the periods differ from the snapshot, and finally commits and
 * raises an update. Saving and closing a file are also blocked by the same validation, and saving
 * commits.
 */
using C1.WPF;
using C1.WPF.DateTimeEditors;
using PAData;
using PAData.Common;
using PAUIModule.Common;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MessageBox = PAUIModule.Common.MessageBox;

namespace PAUIModule.SelectSheetSet
{
    /// <summary>
    /// ControlSelectSheetSet.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlSelectSheetSet : UserControl, IPageSelect
    {
        public ControlSelectSheetSet.ControlSelectSheetSetVM ViewModel => this.DataContext as ControlSelectSheetSetVM;

        /// <summary>
        /// Returning false keeps this page selected. Validation runs before the question so invalid
        /// input never clears statistics. Choosing Cancel leaves both MainData and the edits
        /// untouched.
        /// </summary>
        public bool OnPageDeselecting()
        {
            if (!ViewModel.CanUpdateConfigure())
            {
                return false;
            }
            if (ViewModel.IsPeriodChanged())
            {
                var result = MessageBox.Show(Properties.Resources.ControlSelectSheetSet_ExitPage, Properties.Resources._Question, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
                // Period statistics are dropped before the commit because they were computed for
                // the periods that are about to be replaced.
                ViewModel.ClearStatData(eStatRangeKind.Period);
            }
            ViewModel.UpdateConfigure();
            // If this reaches the view model's own OnPAUpdated, it does not reload, because that
            // handler reacts only to the test-data and result-data flags.
            ViewModel.RaisePAUpdated(new PAUpdateParam() { IsDataConfigUpdated = true });
            return true;
        }

        public void OnPageSelecting()
        {
            // Reloads on every entry so the snapshot used for reset and change detection matches
            // what is currently stored.
            ViewModel.SetConfigure();

            return;
        }

        public void OnPageSelected()
        {
            return;
        }

        public ControlSelectSheetSet()
        {
            this.InitializeComponent();
            // The formats are set on PeriodVM before it is handed to the child controls. The grid
            // and the selector share that one instance, so an edit made in either shows in both.
            this.DataContext = new ControlSelectSheetSetVM();
            this.ViewModel.PeriodVM.CustomDateFormat = Library.DateFormat_UI;
            this.ViewModel.PeriodVM.CustomTimeFormat = Library.ShortTimeFormat;
            // Assigning through the PeriodGrid-typed field goes through its hiding DataContext
            // setter, which subscribes to selection changes.
            this.periodGrid.DataContext = this.ViewModel.PeriodVM;
            this.periodSelector.DataContext = this.ViewModel.PeriodVM;

        }

        /// <summary>
        /// Holds the page's edits: the range kind plus the PeriodVM list. Period_Backup and
        /// StatRangeKind_Backup hold the snapshot taken at the last SetConfigure.
        /// </summary>
        public class ControlSelectSheetSetVM:ViewModelBase
        {
            private eStatRangeKind _StatRangeKind;
            public eStatRangeKind StatRangeKind
            {
                get
                {
                    return this._StatRangeKind;
                }
                set
                {
                    // Alignment and row heights are derived from this value, so they are
                    // re-announced on every set.
                    SetProperty(ref this._StatRangeKind, value);
                    RaisePropertyChanged(nameof(MainVAlign));
                    RaisePropertyChanged(nameof(MainHAlign));
                    RaisePropertyChanged(nameof(PeriodSettingHeight));
                    RaisePropertyChanged(nameof(LotSettingHeight));
                }
            }

            internal PeriodVM PeriodVM { get; }

            /// <summary>
            /// Period fills the page; All and Lot keep the content at the top. Any other enum value
            /// throws.
            /// </summary>
            public VerticalAlignment MainVAlign
            {
                get
                {
                    switch (this.StatRangeKind)
                    {
                        case eStatRangeKind.All:
                        case eStatRangeKind.Lot:
                            return VerticalAlignment.Top;
                        case eStatRangeKind.Period:
                            return VerticalAlignment.Stretch;
                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            public HorizontalAlignment MainHAlign
            {
                get
                {
                    switch (this.StatRangeKind)
                    {
                        case eStatRangeKind.All:
                        case eStatRangeKind.Lot:
                            return HorizontalAlignment.Left;
                        case eStatRangeKind.Period:
                            return HorizontalAlignment.Stretch;
                        default:
                            throw new NotImplementedException();
                    }
                }
            }

            /// <summary>
            /// Only the row for the selected kind takes the remaining space. For example, with Lot
            /// selected the period row is Auto and the lot row is 1*.
            /// </summary>
            public GridLength PeriodSettingHeight
            {
                get
                {
                    if (this.StatRangeKind != eStatRangeKind.Period)
                    {
                        return GridLength.Auto;
                    }
                    return new GridLength(1, GridUnitType.Star);
                }
            }

            public GridLength LotSettingHeight
            {
                get
                {
                    if (this.StatRangeKind != eStatRangeKind.Lot)
                    {
                        return GridLength.Auto;
                    }
                    return new GridLength(1, GridUnitType.Star);
                }
            }


            private DelegateCommand _ResetStateCommand;
            // コマンド
            public DelegateCommand ResetStateCommand => this._ResetStateCommand ?? (this._ResetStateCommand = new DelegateCommand(ExecuteResetState));

            public void ExecuteResetState()
            {
                this.ResetConfigure(true);
            }

            /// <summary>
            /// Clones of the period items as loaded. IsPeriodChanged compares against these, and
            /// ResetConfigure restores from them.
            /// </summary>
            private List<SheetSet_Period> Period_Backup { get; } = new List<SheetSet_Period>();

            public ControlSelectSheetSetVM()
            {
                this.PeriodVM = new PeriodVM();

                this.Add(this.PeriodVM);
            }

            private eStatRangeKind StatRangeKind_Backup { get; set; }

            private void MakeBackup()
            {
                this.StatRangeKind_Backup = this.StatRangeKind;

                this.Period_Backup.Clear();
                foreach (var p in this.PeriodVM.PeriodItems)
                {
                    // Cloned so that later edits to the live items do not change the snapshot.
                    this.Period_Backup.Add(p.Clone() as SheetSet_Period);
                }
            }
            public void SetConfigure()
            {
                if (MainData == null)
                {
                    return;
                }

                // An unrecognised stored range falls back to All. The notice appears only at
                // developer security level.
                switch (MainData.DataConfig.StatRange)
                {
                    case eStatRange.SheetALL:
                        this.StatRangeKind = eStatRangeKind.All;
                        break;
                    case eStatRange.Period:
                        this.StatRangeKind = eStatRangeKind.Period;
                        break;
                    case eStatRange.Lot:
                        this.StatRangeKind = eStatRangeKind.Lot;
                        break;
                    default:
                        this.StatRangeKind = eStatRangeKind.All;
                        if (AppConfig.SecurityLevel == eSecurityLevel.DevelopLevel)
                        {
                            MessageBox.Show("機能未実装");
                        }
                        break;
                }

                this.PeriodVM.PeriodItems.Clear();
                var set = MainData.GetSheetSetAll_Period().ToList(); // Copy
                if (set.Any())
                {
                    // Only the type of the first element decides whether the list is loaded as
                    // periods. Null entries are skipped.
                    if (set[0] is SheetSet_Period)
                    {
                        this.PeriodVM.PeriodItems.Clear();
                        foreach (var p in set.Cast<SheetSet_Period>())
                        {
                            if (p != null)
                            {
                                this.PeriodVM.PeriodItems.Add(p);
                            }
                        }
                    }
                    else
                    {
                        this.PeriodVM.PeriodItems.Clear();
                        if (AppConfig.SecurityLevel == eSecurityLevel.DevelopLevel)
                        {
                            MessageBox.Show("機能未実装");
                        }
                    }
                }
                else
                {
                    this.PeriodVM.PeriodItems.Clear();
                }

                // The snapshot is taken after loading, so an unedited page compares as unchanged.
                this.MakeBackup();
            }


            /// <summary>
            /// With Ask false, no question is shown. Any answer other than OK aborts. The restored
            /// state is committed to MainData at once.
            /// </summary>
            public void ResetConfigure(bool Ask = true)
            {
                if (MainData == null)
                {
                    return;
                }

                if (Ask)
                {
                    var result = MessageBox.Show(Properties.Resources.ControlSelectSheetSet_ResetState, Properties.Resources._Question, MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result != MessageBoxResult.OK)
                    {
                        return;
                    }
                }

                this.StatRangeKind = this.StatRangeKind_Backup;

                this.PeriodVM.PeriodItems.Clear();
                foreach (var p in this.Period_Backup)
                {
                    // Cloned again so the snapshot stays separate from the live list and can serve
                    // another reset.
                    this.PeriodVM.PeriodItems.Add(p.Clone() as SheetSet_Period);
                }

                this.UpdateConfigure();
            }

            /// <summary>
            /// Compares by position and by From/To only. The same periods in a different order
            /// count as changed: backup [A,B] against [B,A] returns true at index 0. With no
            /// MainData, this returns true.
            /// </summary>
            internal bool IsPeriodChanged()
            {
                if (MainData == null)
                {
                    return true;
                }

                var Pre = this.Period_Backup.ToList();
                var Now = this.PeriodVM.PeriodItems.ToList();
                if (Pre.Count != Now.Count)
                {
                    return true;
                }
                for (int i = 0; i < Pre.Count; i++)
                {
                    if (Pre[i].From != Now[i].From ||
                        Pre[i].To != Now[i].To)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Only the Period kind is checked; All and Lot always pass. Every period must be
            /// valid, and at least one must contain results. An empty list therefore fails with the
            /// no-period error.
            /// </summary>
            internal bool CanUpdateConfigure()
            {
                // 設定に齟齬はない
                if (this.StatRangeKind == eStatRangeKind.Period)
                {
                    if (this.PeriodVM.PeriodItems.Any(e => !e.IsValid))
                    {
                        MessageBox.Show(Properties.Resources.ControlSelectSheetSet_InvalidPeriod, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }

                    if (!this.PeriodVM.PeriodItems.Any(e => MainData.HasResultIDsInPeriod(e)))
                    {
                        MessageBox.Show(Properties.Resources.ControlSelectSheetSet_NoPeriodError, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }
                }
                return true;
            }

            internal void UpdateConfigure()
            {
                if (MainData == null)
                {
                    return;
                }

                // An unmapped kind throws before MainData's period and lot sets are touched.
                switch (this.StatRangeKind)
                {
                    case eStatRangeKind.All:
                        MainData.DataConfig.StatRange = eStatRange.SheetALL;
                        break;
                    case eStatRangeKind.Period:
                        MainData.DataConfig.StatRange = eStatRange.Period;
                        break;
                    case eStatRangeKind.Lot:
                        MainData.DataConfig.StatRange = eStatRange.Lot;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                MainData.ClearSheetSet_Period();
                // The stored set is replaced with new objects that carry only From and To.
                MainData.AddRangeSheetSet_Period(this.PeriodVM.PeriodItems.Select(e => { return new SheetSet_Period() { From = e.From, To = e.To }; }));

                MainData.ClearSheetSet_Lot();
                // The lot set is reset to its defaults on every commit, whatever kind is selected.
                MainData.AddRangeSheetSet_Lot(MainData.GetDefaultSheetSet_Lot());
            }

            internal void ClearStatData(eStatRangeKind Kind)
            {
                if (MainData == null)
                {
                    return;
                }

                // An unmapped kind clears nothing.
                switch (Kind)
                {
                    case eStatRangeKind.All:
                        MainData.ClearStatData(eStatRange.SheetALL);
                        break;
                    case eStatRangeKind.Period:
                        MainData.ClearStatData(eStatRange.Period);
                        break;
                    case eStatRangeKind.Lot:
                        MainData.ClearStatData(eStatRange.Lot);
                        break;
                    default:
                        break;
                }
            }



            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                if (Param.IsTestDataUpdated || Param.IsResultDataUpdated)
                {
                    // Reloading also retakes the snapshot, so any uncommitted edits on the page
                    // are discarded.
                    this.SetConfigure();
                }
            }

            /// <summary>
            /// Fails, and shows the validation error, when the period settings are invalid.
            /// </summary>
            protected override bool CanCloseFile => base.CanCloseFile && this.CanUpdateConfigure();

            protected override bool CanSaveFile =>  base.CanSaveFile && this.CanUpdateConfigure();

            protected override void OnFileSaving(bool SaveAs)
            {
                base.OnFileSaving(SaveAs);

                // Pending edits are written to MainData after the base handler runs.
                this.UpdateConfigure();
            }
        }
    }
}
