/*
 * Modal progress window that loads data into the shared MainData on a background task and shows
 * each stage with a progress bar and a check mark. The nested view model holds the chosen eMode
 * and eResultSurf, which yield the per-stage flags. It also holds the eState that decides which
 * buttons are usable and whether the window may close. When the content first renders, Shown
 * starts ExecuteWindowReadFiles. That method may first ask the user to confirm doubtful result
 * files, then runs the MainData calls for the mode inside Task.Run, and finally sets State and
 * either closes or waits for buttonFinish.
 */
using Prism.Commands;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PAData;
using CustomControlLibrary;
using PAUIModule.DebugTools;
using PAUIModule.Common;
using PAUIModule.Properties;
using System.Windows.Input;

namespace PAUIModule.SelectFile
{
    /// <summary>
    /// DialogReadFiles.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogReadFiles : Window
    {
        //==============================================================================================================
        #region Types
        //==============================================================================================================

        public enum eMode
        {
            T_R_S,
            T,
            R_S,
            S,
        }

        public enum eResultSurf
        {
            F_B,
            F,
            B,
        }

        public enum eState
        {
            Reading,
            Done,
            Canceled,
            Failed,
        }

        /// <summary>
        /// View model for the dialog. Its fields start at enum defaults: Mode T_R_S, ResultSurf F_B
        /// and State Reading. So a fresh dialog counts as reading, allows cancelling and does not
        /// allow completing until ExecuteWindowReadFiles sets another state.
        /// </summary>
        public class DialogReadFilesVM : ViewModelBase
        {
            /// <summary>
            /// Both default to true: a successful run then waits for buttonFinish, and a close
            /// request during reading also requests cancellation.
            /// </summary>
            private bool _UseCompleteButton = true;
            private bool _UseCancel = true;


            public DialogReadFilesVM() : base () { }


            /// <summary>
            /// Derived stage flags. Example: Mode R_S with ResultSurf F gives ReadTestData false,
            /// ReadResultDataFront true, ReadResultDataBack false and UpdateStatData true. Mode S
            /// sets only UpdateStatData.
            /// </summary>
            public bool ReadTestData => Mode == eMode.T_R_S || Mode == eMode.T;
            public bool ReadResultDataFront => (Mode == eMode.T_R_S || Mode == eMode.R_S) && (ResultSurf == eResultSurf.F_B || ResultSurf == eResultSurf.F);
            public bool ReadResultDataBack => (Mode == eMode.T_R_S || Mode == eMode.R_S) && (ResultSurf == eResultSurf.F_B || ResultSurf == eResultSurf.B);
            public bool UpdateStatData => Mode == eMode.T_R_S || Mode == eMode.R_S || Mode == eMode.S;

            public eMode Mode
            {
                get { return _Mode; }
                set
                {
                    // Each derived flag reads Mode, ResultSurf or both, so this setter raises all
                    // four names to keep bindings in step.
                    SetProperty(ref _Mode, value);
                    RaisePropertyChanged(nameof(ReadTestData));
                    RaisePropertyChanged(nameof(ReadResultDataFront));
                    RaisePropertyChanged(nameof(ReadResultDataBack));
                    RaisePropertyChanged(nameof(UpdateStatData));
                }
            }
            private eMode _Mode;

            public eResultSurf ResultSurf
            {
                get { return _ResultSurf; }
                set
                {
                    // Same four notifications as in Mode, because the front and back flags also
                    // depend on ResultSurf.
                    SetProperty(ref _ResultSurf, value);
                    RaisePropertyChanged(nameof(ReadTestData));
                    RaisePropertyChanged(nameof(ReadResultDataFront));
                    RaisePropertyChanged(nameof(ReadResultDataBack));
                    RaisePropertyChanged(nameof(UpdateStatData));
                }
            }
            private eResultSurf _ResultSurf;


            /// <summary>
            /// Completion is offered only after a successful run, and cancelling only while
            /// reading. Both are recomputed through the notifications raised in the State setter.
            /// </summary>
            public bool CanCompleteNow => State == eState.Done;
            public bool CanCancelNow => State == eState.Reading;


            public bool UseCompleteButton
            {
                get { return _UseCompleteButton; }
                set { SetProperty(ref _UseCompleteButton, value); }
            }

            public bool UseCancelButton
            {
                get { return _UseCancel; }
                set { SetProperty(ref _UseCancel, value); }
            }

            public eState State
            {
                get { return _State; }
                set
                {
                    SetProperty(ref _State, value);
                    RaisePropertyChanged(nameof(CanCompleteNow));
                    RaisePropertyChanged(nameof(CanCancelNow));
                }
            }
            private eState _State;

            /// <summary>
            /// Check-mark states for the bars, written by the ProgressChanged handlers.
            /// </summary>
            public eCheckMarkState TestDataState
            {
                get { return _TestDataState; }
                set { SetProperty(ref _TestDataState, value); }
            }
            private eCheckMarkState _TestDataState;

            public eCheckMarkState ResultFrontState
            {
                get { return _ResultFrontState; }
                set { SetProperty(ref _ResultFrontState, value); }
            }
            private eCheckMarkState _ResultFrontState;

            public eCheckMarkState ResultBackState
            {
                get { return _ResultBackState; }
                set { SetProperty(ref _ResultBackState, value); }
            }
            private eCheckMarkState _ResultBackState;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================







        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Properties
        //==============================================================================================================
        public DialogReadFilesVM ViewModel => DataContext as DialogReadFilesVM;

        /// <summary>
        /// Both come from static members of ViewModelBase, so every instance of this dialog works
        /// on the same MainData and AppConfig. ExecuteWindowReadFiles stops at once if either is
        /// null.
        /// </summary>
        public MainData MainData => ViewModelBase.MainData;
        public AppConfig AppConfig => ViewModelBase.AppConfig;

        /// <summary>
        /// Load settings per surface. They must be assigned before the window renders, because
        /// reading starts from OnContentRendered. In T_R_S and R_S, Param_Front is dereferenced for
        /// GroupingByLots, so it must not be null there.
        /// </summary>
        public MainData.LoadNewDataSetParam Param_Front { get; set; }
        public MainData.LoadNewDataSetParam Param_Back { get; set; }

        public Progress<double> ProgressTestData { get; }
        public Progress<double> ProgressResultFront { get; }
        public Progress<double> ProgressResultBack { get; }
        public Progress<double> ProgressStatData { get; }
        /// <summary>
        /// One token source per dialog. Cancel signals it, and every MainData call in the
        /// background task receives its Token.
        /// </summary>
        public CancellationTokenSource CTokenSource { get; }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Events
        //==============================================================================================================

        public event DialogReadFilesShownDelegate Shown;

        //==============================================================================================================
        #endregion
        //==============================================================================================================







        //==============================================================================================================
        #region Constructor
        //==============================================================================================================

        public DialogReadFiles()
        {
            InitializeComponent();
            
            // The view model is created here, so ViewModel is non-null for the dialog's lifetime
            // unless DataContext is replaced.
            DataContext = new DialogReadFilesVM();

            // Progress<double> captures the UI SynchronizationContext when constructed here, so
            // reports from the background task run these handlers on the UI thread, where controls
            // may be touched.
            ProgressTestData = new System.Progress<double>(ProgressChanged_TestData);
            ProgressResultFront = new System.Progress<double>(ProgressChanged_ResultFront);
            ProgressResultBack = new System.Progress<double>(ProgressChanged_ResultBack);
            ProgressStatData = new System.Progress<double>(ProgressChanged_Stat);
            CTokenSource = new CancellationTokenSource();

            // Reading is attached to Shown rather than run in the constructor, so it starts only
            // once OnContentRendered raises the event.
            Shown += ExecuteWindowReadFiles;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================







        //==============================================================================================================
        #region Overrides and Event handlers
        //==============================================================================================================









        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Raised with this window as sender. ContentRendered fires after the first render, so
            // the progress bars are visible before reading begins.
            Shown?.Invoke(this);
        }


        /// <summary>
        /// async void because it serves as an event handler. It returns to the UI at the await,
        /// which keeps the window responsive while the load runs, and reports its outcome only
        /// through ViewModel.State, DialogResult and Close.
        /// </summary>
        public async void ExecuteWindowReadFiles(DialogReadFiles sender)
        {
              
            //読み込みの設定はLoadNewテストデータ呼出前に行うこと

            if (MainData is null || AppConfig is null)
            {
                return; //本来は呼ばれはしないはずだが⋯
            }

            // Set inside the Task.Run lambda and read only after that task has been awaited.
            bool Canceled = false;
            bool Successed = false;
            
            // Mode is read once on the UI thread, so the background switch works on a fixed value.
            eMode Mode = sender.ViewModel.Mode;
            MainData main = this.MainData;
            AppConfig appconf = this.AppConfig;

            // The confirmations apply only to modes that read result files; eMode.T and eMode.S go
            // straight to execution.
            if (Mode == eMode.T_R_S || Mode == eMode.R_S)
            {
                // ToList materializes the metadata once, so the Any checks and the listing loops
                // below reuse the same items.
                var Metadatas_Front = main.GetResultFileMetadata(sender.Param_Front, appconf).ToList();
                var Metadatas_Back = main.GetResultFileMetadata(sender.Param_Back, appconf).ToList();
                // A file contradicts only when SameTDName returns false. A null parameter yields a
                // null path, and SameTDName treats that as a match.
                bool Contradiction_TDName = Metadatas_Front.Any(e => SameTDName(e, sender.Param_Front?.TestDataPath_Original, eSurface.Front) == false)
                    || Metadatas_Back.Any(e => SameTDName(e, sender.Param_Back?.TestDataPath_Original, eSurface.Back) == false);
                if (Contradiction_TDName)
                {
                    // Lists the contradicting paths one per line, front surface first, for the
                    // read-only text box.
                    var sb = new System.Text.StringBuilder();
                    foreach (ResultFileMetadata e in Metadatas_Front.Where(e => SameTDName(e, sender.Param_Front?.TestDataPath_Original, eSurface.Front) == false))
                    {
                        sb.AppendLine(e.ResultFilePath);
                    }
                    foreach (ResultFileMetadata e in Metadatas_Back.Where(e => SameTDName(e, sender.Param_Back?.TestDataPath_Original, eSurface.Back) == false))
                    {
                        sb.AppendLine(e.ResultFilePath);
                    }


                    var dialog = new DialogTextBox();
                    dialog.Title = Properties.Resources._Question;
                    dialog.ViewModel.Text = Properties.Resources.DialogReadFiles_ContradictingTDName;
                    dialog.ViewModel.TextBoxText = sb.ToString();
                    dialog.ViewModel.IsTextBoxReadonly = true;
                    dialog.Owner = sender;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    // Any result except an explicit true aborts the run. State is set to Canceled
                    // before Close because OnClosing vetoes closing while State is Reading.
                    if (dialog.ShowDialog() != true)
                    {
                        sender.ViewModel.State = eState.Canceled;
                        sender.Close();
                        return;
                    }
                }


                // A second check, independent of the first: result files from both surfaces
                // flagged IsEditedByExcel are listed, and the user must accept them the same way.
                bool EditedByEcxel = Metadatas_Front.Concat(Metadatas_Back).Any(e => e.IsEditedByExcel);
                if (EditedByEcxel)
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (ResultFileMetadata e in Metadatas_Front.Where(e => e.IsEditedByExcel))
                    {
                        sb.AppendLine(e.ResultFilePath);
                    }
                    foreach (ResultFileMetadata e in Metadatas_Back.Where(e => e.IsEditedByExcel))
                    {
                        sb.AppendLine(e.ResultFilePath);
                    }


                    var dialog = new DialogTextBox();
                    dialog.Title = Properties.Resources._Question;
                    dialog.ViewModel.Text = Properties.Resources.DialogReadFiles_EditedByExcel;
                    dialog.ViewModel.TextBoxText = sb.ToString();
                    dialog.ViewModel.IsTextBoxReadonly = true;
                    dialog.Owner = sender;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    // Declining here also aborts before any data has been loaded.
                    if (dialog.ShowDialog() != true)
                    {
                        sender.ViewModel.State = eState.Canceled;
                        sender.Close();
                        return;
                    }
                }
            }




            //実行
            System.Exception RunEx = null;
            // All MainData work runs on a thread-pool thread. Exceptions are caught inside the
            // lambda, so the awaited task itself does not fault, and the outcome comes back
            // through Canceled, Successed and RunEx.
            await Task.Run(() =>
            {
                try
                {
                    switch (Mode)
                    {
                        case eMode.T_R_S:
                            // Loads the data set in one call, with a separate progress reporter
                            // for the test data, front results and back results.
                            Successed = main.LoadNewDataSet(
                                sender.ProgressTestData, sender.ProgressResultFront, sender.ProgressResultBack,
                                sender.CTokenSource.Token,
                                appconf,
                                sender.Param_Front, sender.Param_Back);

                            // Lot grouping is set up only when some result ID exists on either
                            // surface. In that case the statistics range becomes AllLots and the
                            // default lot sheet set is added before statistics are computed.
                            if (sender.Param_Front.GroupingByLots)
                            {
                                if (main.GetResultIDAll(eSurface.Front).Any() || main.GetResultIDAll(eSurface.Back).Any())
                                {
                                    main.DataConfig.StatRange = eStatRange.AllLots;
                                    main.AddRangeSheetSet_Lot(main.GetDefaultSheetSet_Lot());
                                }
                            }

                            // &= does not short-circuit, so CalcStatData runs even when the load
                            // returned false. Successed stays true only if both calls succeeded.
                            Successed &= main.CalcStatData(sender.ProgressStatData, sender.CTokenSource.Token, appconf);
                            break;
                        case eMode.T:
                            // This mode reads only test data; no statistics are computed.
                            Successed = main.LoadNewTestData(
                                sender.ProgressTestData,
                                sender.CTokenSource.Token,
                                appconf,
                                sender.Param_Front, sender.Param_Back);
                            break;
                        case eMode.R_S:
                            {
                                // Existing results are removed first, so this mode replaces
                                // results rather than adding to them.
                                main.DeleteResultsAndClearStatic();

                                bool SuccessedFront = main.LoadNewResultData(sender.ProgressResultFront, sender.CTokenSource.Token, appconf, eSurface.Front, sender.Param_Front);
                                // A failed load throws a plain Exception. That leaves through the
                                // general catch, which stores it in RunEx and ends as a failure.
                                if (!SuccessedFront)
                                {
                                    throw new Exception();
                                }

                                // The back surface is read only when MainData reports one;
                                // otherwise Param_Back is not used here.
                                if (main.HasBack)
                                {
                                    bool SuccessedBack = main.LoadNewResultData(sender.ProgressResultBack, sender.CTokenSource.Token, appconf, eSurface.Back, sender.Param_Back);
                                    if (!SuccessedBack)
                                    {
                                        throw new Exception();
                                    }
                                }
                                Successed = true;

                                // Period sheet sets are rebuilt after reloading. A Period range
                                // left with no period sheet sets falls back to All.
                                main.UpdateSheetSet_Period();
                                if (main.DataConfig.StatRange == eStatRange.Period && !main.GetSheetSetAll_Period().Any())
                                {
                                    main.DataConfig.StatRange = eStatRange.All;
                                }

                                // Lot sheet sets are always cleared here, then rebuilt under the
                                // same condition as in eMode.T_R_S.
                                main.ClearSheetSet_Lot();
                                if (sender.Param_Front.GroupingByLots)
                                {
                                    if (main.GetResultIDAll(eSurface.Front).Any() || main.GetResultIDAll(eSurface.Back).Any())
                                    {
                                        main.DataConfig.StatRange = eStatRange.AllLots;
                                        main.AddRangeSheetSet_Lot(main.GetDefaultSheetSet_Lot());
                                    }
                                }

                                Successed &= main.CalcStatData(sender.ProgressStatData, sender.CTokenSource.Token, appconf);
                            }
                            break;
                        case eMode.S:
                            // Recomputes statistics from the data already held in MainData.
                            Successed = main.CalcStatData(sender.ProgressStatData, sender.CTokenSource.Token, appconf);
                            break;
                        // An unlisted mode throws, and the general catch turns that into RunEx and
                        // a failure.
                        default: throw new NotImplementedException();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation through the token is kept apart from errors: it closes the
                    // dialog without the error message or the debug viewer.
                    Canceled = true;
                    Successed = false;
                }
                catch (Exception e)
                {
                    RunEx = e;
                    Successed = false;
                }
            });

            // The debug viewer opens before the outcome is handled, so an exception shows both the
            // viewer and the failure message box.
            if (RunEx != null)
            {
                DebugTextViewer.ShowDialog(RunEx);
            }

            //完了設定
            if (Canceled)
            {
                // State is no longer Reading, so OnClosing does not veto the Close below.
                sender.ViewModel.State = eState.Canceled;
                sender.Close();
            }
            else if (Successed)
            {
                // With the complete button in use, the window stays open in Done until
                // buttonFinish. Otherwise, setting DialogResult closes the modal window at once
                // with a true result.
                sender.ViewModel.State = eState.Done;

                if (!ViewModel.UseCompleteButton)
                {
                    sender.DialogResult = true;
                }
            }
            else
            {
                // Shown for a false result and for exceptions, but never for cancellation. State
                // becomes Failed before closing, and DialogResult is left unset.
                Common.MessageBox.Show(
                    Properties.Resources.WindowReadFiles_FailedReading,
                    Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                sender.ViewModel.State = eState.Failed;
                sender.Close();
            }



        }

        /// <summary>
        /// Returns true when the result file's linked test-data name fits the test-data path, or
        /// when either one is empty, since then there is nothing to compare. Example for Front:
        /// path LOT01.csv gives LOT01, and RelatedTestDataName LOT01_f.txt gives the candidates
        /// LOT01_f.txt and LOT01_f. LOT01 plus _f equals the second candidate. For Back the same
        /// name fails, because only _b and _B are tried.
        /// </summary>
        private static bool SameTDName(ResultFileMetadata Metadata, string TestDataPath, eSurface Surf)
        {
            if (string.IsNullOrEmpty(Metadata.RelatedTestDataName) || string.IsNullOrEmpty(TestDataPath))
            {
                return true;
            }

            try
            {
                var tdn_from_file = System.IO.Path.GetFileNameWithoutExtension(TestDataPath);
                // The stored name is tried both as it stands and with its extension removed.
                var candidates = new[]
                {
                    Metadata.RelatedTestDataName,
                    System.IO.Path.GetFileNameWithoutExtension(Metadata.RelatedTestDataName),
                };
                // Each candidate is compared with the bare name and with the name plus the surface
                // suffix in lower or upper case. The == comparison is otherwise case-sensitive.
                foreach (string e in candidates)
                {
                    if (tdn_from_file == e)
                    {
                        return true;
                    }
                    else if (tdn_from_file + ((Surf == eSurface.Front) ? ("_f") : ("_b")) == e)
                    {
                        return true;
                    }
                    else if (tdn_from_file + ((Surf == eSurface.Front) ? ("_F") : ("_B")) == e)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // Any exception from the path calls counts as a mismatch, so that file is listed
                // for confirmation.
                return false; //本来発生しうるけど無視も⋯
            }

            // No candidate matched, so the file is reported as contradicting.
            return false;
        }

        #region Progress
        /// <summary>
        /// The bar value is clamped to its range. The check mark shows NoCheck at 0 or below,
        /// Arrow while in progress, and Check at 100 or above.
        /// </summary>
        private void ProgressChanged_TestData(double Progress)
        {
            // Example for a bar ranged 0 to 100: a report of 120 sets the value to 100 and the
            // mark to Check, -5 sets 0 and NoCheck, and 40 sets 40 and Arrow. The mark thresholds
            // are fixed at 0 and 100, independent of the bar's own range.
            progressBarTestData.Value = Math.Min(Math.Max(Progress, progressBarTestData.Minimum), progressBarTestData.Maximum);
            if (Progress <= 0d)
            {
                ViewModel.TestDataState = eCheckMarkState.NoCheck;
            }
            else if (Progress >= 100d)
            {
                ViewModel.TestDataState = eCheckMarkState.Check;
            }
            else
            {
                ViewModel.TestDataState = eCheckMarkState.Arrow;
            }
        }
        /// <summary>
        /// Same clamping and thresholds as ProgressChanged_TestData, applied to the front result
        /// bar and ResultFrontState.
        /// </summary>
        private void ProgressChanged_ResultFront(double Progress)
        {
            progressBarResultFront.Value = Math.Min(Math.Max(Progress, progressBarResultFront.Minimum), progressBarResultFront.Maximum);
            if (Progress <= 0d)
            {
                ViewModel.ResultFrontState = eCheckMarkState.NoCheck;
            }
            else if (Progress >= 100d)
            {
                ViewModel.ResultFrontState = eCheckMarkState.Check;
            }
            else
            {
                ViewModel.ResultFrontState = eCheckMarkState.Arrow;
            }
        }
        /// <summary>
        /// Same clamping and thresholds, applied to the back result bar and ResultBackState.
        /// </summary>
        private void ProgressChanged_ResultBack(double Progress)
        {
            progressBarResultBack.Value = Math.Min(Math.Max(Progress, progressBarResultBack.Minimum), progressBarResultBack.Maximum);
            if (Progress <= 0d)
            {
                ViewModel.ResultBackState = eCheckMarkState.NoCheck;
            }
            else if (Progress >= 100d)
            {
                ViewModel.ResultBackState = eCheckMarkState.Check;
            }
            else
            {
                ViewModel.ResultBackState = eCheckMarkState.Arrow;
            }
        }
        private void ProgressChanged_Stat(double Progress)
        {
            // The stat bar is clamped into its own range the same way.
            progressBarStat.Value = Math.Min(Math.Max(Progress, progressBarStat.Minimum), progressBarStat.Maximum);
            if (Progress <= 0d)
            {
                ViewModel.ResultBackState = eCheckMarkState.NoCheck;
            }
            else if (Progress >= 100d)
            {
                ViewModel.ResultBackState = eCheckMarkState.Check;
            }
            else
            {
                ViewModel.ResultBackState = eCheckMarkState.Arrow;
            }
        }
        #endregion




        /// <summary>
        /// While State is Reading, every close request is vetoed, and it also requests cancellation
        /// if UseCancelButton is true. The window then closes once ExecuteWindowReadFiles sees the
        /// cancellation.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            switch (ViewModel.State)
            {
                case eState.Reading:
                    if (ViewModel.UseCancelButton)
                    {
                        Cancel();
                    }
                    // Because Cancel moves State to Canceled, a later close request is no longer
                    // vetoed; with UseCancelButton false, closing stays blocked while reading.
                    e.Cancel = true;
                    break;
                default:
                    // Nop
                    break;
            }
        }

        private void buttonFinish_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it with a true result. OnClosing lets
            // this through unless State is still Reading.
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
        /// <summary>
        /// Signals the token and marks the dialog Canceled at once. The background work stops only
        /// when the MainData calls observe the token.
        /// </summary>
        private void Cancel()
        {
            CTokenSource.Cancel();
            ViewModel.State = eState.Canceled;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the handler returns first in any
            // other state.
            if (e.ButtonState != MouseButtonState.Pressed) { return; }

            DragMove();
        }


        //==============================================================================================================
        #endregion
        //==============================================================================================================

    }
}
