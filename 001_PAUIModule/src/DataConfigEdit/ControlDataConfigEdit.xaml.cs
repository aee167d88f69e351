/*
 * Snapshots the front and back analyzing configurations and the overall data configuration as XML
 * strings when the page is being selected. On deselection it serializes them again and broadcasts
 * a test-data update and/or a data-configuration update for whichever differ. The nested view
 * model reads and writes settings directly on the shared MainData and raises PieceLocationUpdated
 * or StepLocationUpdated after edits or data-configuration updates. The control answers those
 * events by redrawing four NumberGrid displays, a piece layout and a step-hole layout for each
 * surface. The snapshot has to be taken in OnPageSelecting before OnPageDeselecting compares, or
 * the comparison runs against the fields' initial values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PAUIModule.Common;
using PAData;

using static PAUIModule.Common.ViewModelBase;
using Microsoft.Win32;
using System.IO;
using PAData.Common;
using PAData.Extension.EnumerableEx;

namespace PAUIModule.DataConfigEdit
{
    /// <summary>
    /// ControlDataConfigEdit.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlDataConfigEdit : UserControl, IPageSelect
    {
        /// <summary>
        /// Snapshot strings compared on deselection. The null-conditional chain in SetAsideConfig
        /// stores null when MainData, the dataset or the configuration is missing.
        /// </summary>
        private string PrebDataConfig_string = "";
        private string PrebAnalyzingConfig_F_string = "";
        private string PrebAnalyzingConfig_B_string = "";
        /// <summary>
        /// Left unchanged when no data configuration exists at snapshot time, so it starts as
        /// Disposable until a configuration is first seen.
        /// </summary>
        private eStatUnit PrebStatUnit = eStatUnit.Disposable;

        public ControlDataConfigEditVM ViewModel => DataContext as ControlDataConfigEditVM;

        public ControlDataConfigEdit()
        {
            InitializeComponent();

            // The view model must be assigned before subscribing, because ViewModel casts
            // DataContext and would be null here otherwise.
            DataContext = new ControlDataConfigEditVM();
            ViewModel.PieceLocationUpdated += ViewModel_PieceLocationUpdated;
            ViewModel.StepLocationUpdated += ViewModel_StepLocationUpdated;

        }

        public bool OnPageDeselecting()
        {
            // Both surfaces are checked, and the data configuration is checked separately, so a
            // single deselection can raise both notifications. The method always returns true, so
            // leaving the page is never blocked.
            if (IsAnalyzingConfigChanged(eSurface.Front) || IsAnalyzingConfigChanged(eSurface.Back))
            {
                ViewModel.RaisePAUpdated(new PAUpdateParam() { IsTestDataUpdated = true });
            }

            if (IsDataConfigChanged())
            {
                ViewModel.RaisePAUpdated(new PAUpdateParam() { IsDataConfigUpdated = true });
            }

            return true;
        }

        public void OnPageSelected()
        {

        }

        public void OnPageSelecting()
        {
            SetAsideConfig();
        }

        private void SetAsideConfig()
        {
            // Serializing to XML gives a value snapshot that later edits to the live objects
            // cannot alter.
            var anac_f = ViewModelBase.MainData?.DataSet_Front?.AnalyzingConfig;
            var anac_b = ViewModelBase.MainData?.DataSet_Back?.AnalyzingConfig;
            PrebAnalyzingConfig_F_string = anac_f?.ConvertToXmlString();
            PrebAnalyzingConfig_B_string = anac_b?.ConvertToXmlString();

            var DataConfig = ViewModelBase.MainData?.DataConfig;
            PrebDataConfig_string = DataConfig?.ConvertToXmlString();
            PrebStatUnit = DataConfig?.StatUnit ?? PrebStatUnit;
        }

        private bool IsAnalyzingConfigChanged(eSurface Surf)
        {
            AnalyzingConfig anac = null;
            string PrevString = null;
            
            if (Surf == eSurface.Front)
            {
                anac = ViewModelBase.MainData?.DataSet_Front?.AnalyzingConfig;
                PrevString = PrebAnalyzingConfig_F_string;
            }
            else
            {
                anac = ViewModelBase.MainData?.DataSet_Back?.AnalyzingConfig;
                PrevString = PrebAnalyzingConfig_B_string;
            }

            // A missing configuration now and a missing one at snapshot time are both null and
            // compare equal, so that case counts as unchanged; otherwise the strings are compared
            // by value.
            return anac?.ConvertToXmlString() != PrevString;
        }

        private bool IsDataConfigChanged()
        {
            var DataConfig = ViewModelBase.MainData?.DataConfig;
            var DataConfigString = DataConfig?.ConvertToXmlString();
            return DataConfigString != PrebDataConfig_string;
        }

        private bool IsStatParamChanged()
        {
            return false;
        }

        private void UpdatePieceLocation()
        {
            if (ViewModelBase.MainData == null)
            {
                return;
            }

            // The back surface is redrawn only for double-sided data, so on single-sided data the
            // back grid keeps whatever it showed before.
            UpdatePieceLocation(eSurface.Front);
            if (ViewModelBase.MainData.HasBack)
            {
                UpdatePieceLocation(eSurface.Back);
            }
        }

        /// <summary>
        ///  <see cref="eSurface"/> に従って、個片配置表示の更新を行う
        /// </summary>
        private void UpdatePieceLocation(eSurface Surf)
        {
            var Data = ViewModelBase.MainData;
            if (Data == null)
            {
                // With no data, both grids are emptied whichever surface was requested.
                numGridFront.Initialize(0, 0);
                numGridBack.Initialize(0, 0);
                return;
            }

            NumberGrid Grid;
            AnalyzingConfig Config;
            if (Surf == eSurface.Front)
            {
                Grid = numGridFront;
                Config = Data.DataSet_Front.AnalyzingConfig;
            }
            else
            {
                Grid = numGridBack;
                Config = Data.DataSet_Back.AnalyzingConfig;
            }
            
            // The grid is sized from the largest X and Y. For example, pieces at (0,0) and (2,1)
            // give 2 rows by 3 columns, and positions with no piece stay blank.
            if (Config.PieceLocation_Abs.Any())
            {
                int PieceXMax = Config.PieceLocation_Abs.Max(e => e.Value.X);
                int PieceYMax = Config.PieceLocation_Abs.Max(e => e.Value.Y);
                Grid.Initialize(PieceYMax + 1, PieceXMax + 1);

                foreach (var pair in Config.PieceLocation_Abs)
                {
                    // Row is Y and column is X. If two pieces share a position, the later one in
                    // enumeration order overwrites the text.
                    Grid.SetNum(pair.Value.Y, pair.Value.X, (int)pair.Key);
                }
            }
            else
            {
                Grid.Initialize(0, 0);
            }
        }

        private void UpdateStepLocation()
        {
            if (ViewModelBase.MainData == null)
            {
                return;
            }

            UpdateStepLocation(eSurface.Front);
            if (ViewModelBase.MainData.HasBack)
            {
                UpdateStepLocation(eSurface.Back);
            }
        }

        /// <summary>
        ///  <see cref="eSurface"/> に従って、送り穴位置表示の更新を行う
        /// </summary>
        private void UpdateStepLocation(eSurface Surf)
        {
            var Data = ViewModelBase.MainData;
            var appconfig = ViewModelBase.AppConfig;
            if (Data == null)
            {
                stepNumGridFront.Initialize(0, 0);
                stepNumGridBack.Initialize(0, 0);
                return;
            }

            NumberGrid Grid;
            AllDataSet DataSet;
            if (Surf == eSurface.Front)
            {
                Grid = stepNumGridFront;
                DataSet = Data.DataSet_Front;
            }
            else
            {
                Grid = stepNumGridBack;
                DataSet = Data.DataSet_Back;
            }

            // Piece 1 is the reference. Its first and last steps are converted from all-absolute
            // to all-relative step numbers before building the range.
            var pdata = DataSet.GetPieceData(1);
            var stepTop = DataSet.GetStepNum_AllRel(pdata.TopStepNum_AllAbs);
            var stepLast = DataSet.GetStepNum_AllRel(pdata.LastStepNum_AllAbs);
            // A zero top step leaves the grid with its previous contents and does not clear it.
            if (stepTop == 0)
            {
                return;
            }

            // Dimension 0 of the returned array is the row and dimension 1 is the column.
            var steppos = DataSet.GetStepLocationInPiece(1, stepTop.RangeTopLast(stepLast), appconfig ,false, false);
            int rows = steppos.GetLength(0);
            int columns = steppos.GetLength(1);
            Grid.Initialize(rows, columns);
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    // Cells holding zero or a negative value stay blank.
                    if (steppos[row,column] > 0)
                    {
                        Grid.SetNum(row, column, (int)steppos[row, column]);
                    }
                }
            }
        }

        private void ViewModel_PieceLocationUpdated(object sender, EventArgs e)
        {
            UpdatePieceLocation();
        }

        private void ViewModel_StepLocationUpdated(object sender, EventArgs e)
        {
            UpdateStepLocation();
        }

        /// <summary>
        /// このコントロール用VM
        /// </summary>
        public class ControlDataConfigEditVM : ViewModelBase
        {
            /// <summary>
            /// 両面データの有無
            /// </summary>
            public bool HasBack
            {
                // Returns false instead of throwing when no data is loaded, so bindings can
                // evaluate before data exists.
                get
                {
                    var Data = MainData;
                    if (Data == null)
                    {
                        return false;
                    }
                    return Data.HasBack;
                }
            }

            /// <summary>
            /// PA全体設定：統計単位
            /// </summary>
            public eStatUnit StatUnit
            {
                // Reads and writes go straight to MainData.DataConfig; the view model keeps no
                // copy, so an edit is live at once and shows up in the deselection comparison.
                get => MainData.DataConfig.StatUnit;
                set
                {
                    MainData.DataConfig.StatUnit = value;
                    RaisePropertyChanged();
                }
            }

            /// <summary>
            /// PA全体設定：マニュアル送り穴位置を使用するか
            /// </summary>
            public bool IsStepLocationManual_F
            {
                get => MainData.DataSet_Front.AnalyzingConfig.UseManualStepLocation;
                set
                {
                    // Changing the flag raises StepLocationUpdated so the step grids redraw at
                    // once.
                    MainData.DataSet_Front.AnalyzingConfig.UseManualStepLocation = value;
                    RaisePropertyChanged();
                    StepLocationUpdated?.Invoke(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// PA全体設定：マニュアル送り穴位置を使用するか
            /// </summary>
            public bool IsStepLocationManual_B
            {
                get => MainData.DataSet_Back.AnalyzingConfig.UseManualStepLocation;
                set
                {
                    MainData.DataSet_Back.AnalyzingConfig.UseManualStepLocation = value;
                    RaisePropertyChanged();
                    StepLocationUpdated?.Invoke(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// マニュアル送り穴位置編集の表示を行うか
            /// </summary>
            public bool ShowManualStepLocation => AppConfig.SecurityLevel == PAData.eSecurityLevel.Maintenance;

            public event EventHandler PieceLocationUpdated;
            public event EventHandler StepLocationUpdated;

            /// <summary>
            /// Any of the three update kinds refreshes every binding, but only a data-configuration
            /// update also redraws the piece and step grids.
            /// </summary>
            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                if (Param.IsTestDataUpdated || Param.IsDataConfigUpdated || Param.IsAppConfigUpdated)
                {
                    RaisePropertyChangedAll();
                }
                if (Param.IsDataConfigUpdated)
                {
                    PieceLocationUpdated?.Invoke(this, EventArgs.Empty);
                    StepLocationUpdated?.Invoke(this, EventArgs.Empty);
                }
            }

            #region コマンド
            /// <summary>
            /// Each command is created on first access and cached in its backing field.
            /// </summary>
            private Prism.Commands.DelegateCommand _EditPieceLocationFrontCommand;
            public Prism.Commands.DelegateCommand EditPieceLocationFrontCommand =>
                _EditPieceLocationFrontCommand ?? (_EditPieceLocationFrontCommand = new Prism.Commands.DelegateCommand(ExecuteEditPieceLocationFrontCommand));

            void ExecuteEditPieceLocationFrontCommand()
            {
                // The layout is committed through UpdateLocationData only after the dialog returns
                // true; cancelling leaves the dataset's layout untouched and skips the redraw.
                var dlg = new DialogPieceLocationEdit(MainData.DataSet_Front);
                dlg.Owner = Main;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (dlg.ShowDialog() == true)
                {
                    dlg.UpdateLocationData();
                    PieceLocationUpdated?.Invoke(this, EventArgs.Empty);
                }
            }

            private Prism.Commands.DelegateCommand _EditPieceLocationBackCommand;
            public Prism.Commands.DelegateCommand EditPieceLocationBackCommand =>
                _EditPieceLocationBackCommand ?? (_EditPieceLocationBackCommand = new Prism.Commands.DelegateCommand(ExecuteEditPieceLocationBackCommand));

            void ExecuteEditPieceLocationBackCommand()
            {
                var dlg = new DialogPieceLocationEdit(MainData.DataSet_Back);
                dlg.Owner = Main;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (dlg.ShowDialog() == true)
                {
                    dlg.UpdateLocationData();
                    PieceLocationUpdated?.Invoke(this, EventArgs.Empty);
                }
            }

            private Prism.Commands.DelegateCommand _EditStepLocationFrontCommand;
            public Prism.Commands.DelegateCommand EditStepLocationFrontCommand =>
                _EditStepLocationFrontCommand ?? (_EditStepLocationFrontCommand = new Prism.Commands.DelegateCommand(ExecuteEditStepLocationFrontCommand));

            void ExecuteEditStepLocationFrontCommand()
            {
                // The result replaces the whole manual map; a cancelled file dialog or a failed
                // read keeps the current front manual step positions.
                var stepLocation = ReadStepLocationFile();
                if (stepLocation == null)
                {
                    return;
                }
                MainData.DataSet_Front.AnalyzingConfig.ManualStepLocation_Abs = stepLocation;
                StepLocationUpdated?.Invoke(this, EventArgs.Empty);
            }
            
            private Prism.Commands.DelegateCommand _EditStepLocationBackCommand;
            public Prism.Commands.DelegateCommand EditStepLocationBackCommand =>
                _EditStepLocationBackCommand ?? (_EditStepLocationBackCommand = new Prism.Commands.DelegateCommand(ExecuteEditStepLocationBackCommand));

            void ExecuteEditStepLocationBackCommand()
            {
                // The same replacement rule applies here: a cancelled or failed read keeps the
                // back manual map.
                var stepLocation = ReadStepLocationFile();
                if (stepLocation == null)
                {
                    return;
                }
                MainData.DataSet_Back.AnalyzingConfig.ManualStepLocation_Abs = stepLocation;
                StepLocationUpdated?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Reads a CSV where the line index is y and the field index is x, and maps each
            /// positive integer cell to its position. For example, lines "1,,2" and "3,1" give
            /// 1→(0,0), 2→(2,0), 3→(0,1); the second 1 is ignored because the first occurrence
            /// wins. Empty, non-numeric and zero cells are skipped.
            /// </summary>
            private Dictionary<uint, IntPoint> ReadStepLocationFile()
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "*.csv|*.csv";
                var ret = dialog.ShowDialog(Main);
                // ShowDialog returns bool?, so both false and null are treated as cancellation.
                if (ret != true)
                {
                    return null;
                }

                try
                {
                    var stepData = new Dictionary<uint, IntPoint>();
                    // The using declaration disposes the reader on every exit from the try block,
                    // including an exception.
                    using var sr = new StreamReader(dialog.FileName);
                    int y = 0;
                    while (!sr.EndOfStream)
                    {
                        var str = sr.ReadLine();
                        var strs = str.Split(',');
                        for (int x = 0; x < strs.Length; x++)
                        {
                            if (uint.TryParse(strs[x], out var stepno) && stepno > 0)
                            {
                                if (!stepData.ContainsKey(stepno))
                                {
                                    stepData.Add(stepno, new IntPoint(x, y));
                                }
                            }
                        }

                        // y advances for every line, blank ones included, so an empty line still
                        // counts as a row.
                        y++;
                    }

                    return stepData;
                }
                catch (Exception ex)
                {
                    // Any read or parse error is shown to the user, discards the entries already
                    // read and returns null, just as cancelling the file dialog does.
                    Common.MessageBox.Show(Main, ex.Message);
                    return null;
                }
            }
            #endregion コマンド
        }

    }
}
