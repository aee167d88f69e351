/*
 * Debug view that lists the front-surface data held by the shared MainData in grids.
 * buttonUpdateGrid_Click fills the result ID list and the step, piece, block, sheet, point,
 * step-stat, result-detail and sheet-set grids. Selecting an ID in that list fills the per-result
 * grids, so the update button has to be pressed first. buttonUpdateEtcData_Click puts MainData and
 * both data sets into property grids. A nested view model, set as the DataContext, holds the
 * folder path and the read flags for binding.
 */
using PAData;
using PAUIModule.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.DebugTools
{
    /// <summary>
    /// ControlDebug_DataCheck.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlDebug_DataCheck : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// CanRead decides whether SelectFolderCommand can run.
        /// </summary>
        class ControlDebug_DataCheck_VM : ViewModelBase
        {
            #region Private変数

            private string _SelectedFolder = "";
            private bool _CanRead = true;
            private bool _ReadParallel = true;
            #endregion

            #region Commands

            /// <summary>
            /// Created on the first get and reused after that. The CanRead setter also reads the
            /// property, so it may be the call that creates it.
            /// </summary>
            private Prism.Commands.DelegateCommand _SelectFolderCommand;
            public Prism.Commands.DelegateCommand SelectFolderCommand
            {
                get
                {
                    return _SelectFolderCommand ?? (_SelectFolderCommand = new Prism.Commands.DelegateCommand(ExecuteSelectFolder, CanExecuteSelectFolder));
                }
            }

            /// <summary>
            /// The dialog opens at the current path. Only an explicit false result cancels; a true
            /// or null result copies the dialog's path back.
            /// </summary>
            void ExecuteSelectFolder()
            {
                PAUIModule.Common.FolderBrowserDialog dlg = new PAUIModule.Common.FolderBrowserDialog();
                dlg.SelectedPath = this.SelectedFolderPath;
                bool? result = dlg.ShowDialog();
                if (result == false)
                    return;
                this.SelectedFolderPath = dlg.SelectedPath;
            }
            bool CanExecuteSelectFolder()
            {
                if (!this.CanRead) return false;
                return true;
            }
            #endregion

            #region Properties

            public string SelectedFolderPath
            {
                get { return _SelectedFolder; }
                set
                {
                    SetProperty(ref _SelectedFolder, value);
                }
            }


            public bool CanRead
            {
                get { return _CanRead; }
                set
                {
                    SetProperty(ref _CanRead, value);
                    // The command's enabled state depends on CanRead, so WPF must be told to query
                    // it again, or a bound button keeps its old state.
                    SelectFolderCommand.RaiseCanExecuteChanged();
                }
            }

            public bool ReadParallel
            {
                get { return _ReadParallel; }
                set
                {
                    SetProperty(ref _ReadParallel, value);
                }
            }
            #endregion

        }


        public ControlDebug_DataCheck()
        {
            this.InitializeComponent();
            // Each control instance gets its own view model.
            this.DataContext = new ControlDebug_DataCheck_VM();
        }

        /// <summary>
        /// Returns without touching the grids when no front data set exists.
        /// </summary>
        private void buttonUpdateGrid_Click(object sender, RoutedEventArgs e)
        {
            PAData.MainData mainData = ViewModelBase.MainData;
            AllDataSet alldata = mainData.GetAllDataSet(PAData.eSurface.Front);
            if (alldata == null) return;

            // The list is cleared first so that repeated clicks do not add the same IDs twice.
            this.ResultIDListBox.Items.Clear();
            foreach (var id in alldata.GetResultID(eSurface.Front, mainData.AllowedResultID).OrderBy(i => i).ToArray())
            {
                this.ResultIDListBox.Items.Add(id);
            }

            // These OrderBy queries are deferred, so a grid runs the query against the data set
            // whenever it enumerates its ItemsSource.
            var stepGrid = alldata.GetStepDataAll().OrderBy((s) => s.StepNum_AllAbs);
            this.StepDataGrid.ItemsSource = stepGrid;

            var pieceGrid = alldata.GetPieceDataAll().OrderBy((p) => p.PieceNum_Abs);
            this.PieceDataGrid.ItemsSource = pieceGrid;

            var blockGrid = alldata.GetBlockDataAll().OrderBy((b) => b.BlockNum);
            this.BlockDataGrid.ItemsSource = blockGrid;

            // Wrapped in a one-element array because ItemsSource needs an enumerable, so the grid
            // shows a single row.
            PAData.SheetData[] sheetGrid = { alldata.GetSheetData()};
            this.SheetDataGrid.ItemsSource = sheetGrid;



            var pointGrid = alldata.GetPointDataAll().OrderBy((p) => p.PointNum_Abs);
            this.PointDataGrid.ItemsSource = pointGrid;

            var engStep = alldata.GetStepDataAll().OrderBy((s) => s.StepNum_AllAbs);
            // Builds one statistics row per step, in ascending step order, over all pieces.
            var statResult = engStep.Select((s) => alldata.GetStepStat_UnitSheet(PAData.eStatRange.AllPieces, 0, s.StepNum_AllAbs));
            this.StepStatGrid.ItemsSource = statResult;

            // Uses every front result ID from GetResultIDAll, not the AllowedResultID filter used
            // for the list box. ToList runs the query once.
            var resultDetail = alldata.GetResultDetail(mainData.GetResultIDAll(eSurface.Front)).OrderBy(d=>d.ResultID).ToList();
            this.ResultDetailGrid.ItemsSource = resultDetail;

            var sheetSet = mainData.GetSheetSetAll_Period().OrderBy(s => s.SheetSetID).ToList();
            this.SheetSetGrid.ItemsSource = sheetSet;
       }

        /// <summary>
        /// Clearing the list in the update handler resets the selection to null, and the guard
        /// below returns in that case.
        /// </summary>
        private void ResultIDListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PAData.MainData mainData = ViewModelBase.MainData;
            try
            {
                if (this.ResultIDListBox.SelectedItem == null) return;
                // The unboxing cast expects the list to hold uint values. Any exception in this
                // block, including a failed cast, is caught and ignored.
                uint selectedResultID = (uint)this.ResultIDListBox.SelectedItem;

                AllDataSet alldata = mainData.GetAllDataSet(PAData.eSurface.Front);
                if (alldata != null)
                {
                    // Step numbers are passed in ascending order, the same order the step grid
                    // uses.
                    var stepResult = alldata.GetStepResult(selectedResultID, alldata.GetStepDataAll().OrderBy((s) => s.StepNum_AllAbs).Select((s) => s.StepNum_AllAbs));
                    this.StepResultGrid.ItemsSource = stepResult;

                    var pieceResult = alldata.GetPieceResult(selectedResultID, alldata.GetPieceDataAll().OrderBy((p) => p.PieceNum_Abs).Select((p) => p.PieceNum_Abs));
                    this.PieceResultGrid.ItemsSource = pieceResult;

                    var blockResult = alldata.GetBlockResult(selectedResultID, alldata.GetBlockDataAll().OrderBy((b) => b.BlockNum).Select((b) => b.BlockNum));
                    this.BlockResultGrid.ItemsSource = blockResult;

                    // Wrapped in a one-element array so the grid shows one row for the selected
                    // result.
                    var sheetResult = new SheetResult[] { alldata.GetSheetResult(selectedResultID) };
                    this.SheetResultGrid.ItemsSource = sheetResult;

                }
            }
            catch { }
        }

        /// <summary>
        /// The property grids show the objects themselves, so they can be inspected and edited.
        /// </summary>
        private void buttonUpdateEtcData_Click(object sender, RoutedEventArgs e)
        {
            PAData.MainData md = ViewModelBase.MainData;
            this.propertyGridMain.SelectedObject = md;
            this.propertyGridAllDataSetF.SelectedObject = md.DataSet_Front;
            this.propertyGridAllDataSetB.SelectedObject = md.DataSet_Back;
        }


    }
}
