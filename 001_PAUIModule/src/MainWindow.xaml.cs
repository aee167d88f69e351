/*
 * Hosts the main window and its view model, which together open, save and close analysis data,
 * switch between pages created on demand, and persist application settings. The window subscribes
 * to view-model events (exit, page change, app close, download completed) and shows modal wait
 * dialogs and slide-in notices. The view model keeps the file-state flags and runs each operation
 * as a fixed sequence: save prompt, user dialogs, data loading, then an update broadcast. Both
 * share the static MainWindow.Main instance and the MainData and AppConfig exposed through
 * ViewModelBase. Commands block re-entry through NowAccessingData, and HistoryListItem wraps one
 * recent-file path with its timestamps for display.
 */
using PAData;
using PAData.Common;
using PAData.Reader;
using PAUIModule.Common;
using PAUIModule.DataBrowser;
using PAUIModule.SelectFile;
using PAUIModule.Version;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using PAUIModule.DataConfigEdit;
using System.ComponentModel;
using System.Diagnostics;
using CustomControlLibrary;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text;
using PALicense;
using PAUIModule.License;
using Microsoft.Win32;
using PAUIModule.AppConfigEdit;
using System.Security.Policy;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Collections.ObjectModel;
using PAUIModule.DebugTools;
using PAUIModule.Properties;
using PAUIModule.SelectSheetSet;

namespace PAUIModule
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pages the content area can show. Non is only the initial value of DispPage, so the first
        /// SelectPage call never returns early.
        /// </summary>
        public enum eDispPage
        {
            Non,
            SelectFile,
            SelectPeriod,
            Analyze,
            DataConfig,
            Debug,
            AppConfig,
        }

        /// <summary>
        /// Set only by the first MainWindow constructed. The view model and dialogs use it as the
        /// owner window and to show slide-in messages.
        /// </summary>
        public static MainWindow Main { get; private set; } = null;

        /// <summary>
        /// The constructor assigns a fresh MainWindowVM as DataContext, so this cast succeeds
        /// unless DataContext is replaced later. The drag handlers still tolerate a null result.
        /// </summary>
        public MainWindowVM ViewModel { get { return this.DataContext as MainWindowVM; } }

        public AppConfig AppConfig { get { return ViewModelBase.AppConfig; } }
        public MainData MainData { get { return ViewModelBase.MainData; } }

        /// <summary>
        /// Updated only at the very end of a page switch, so a switch vetoed by the current page
        /// leaves the previous value in place.
        /// </summary>
        public eDispPage DispPage { get; private set; } = eDispPage.Non;
        /// <summary>
        /// Yields, in menu order, only the pages already created. Pages are built on first visit,
        /// so this can be empty early on.
        /// </summary>
        private IEnumerable<Control> AllPages
        {
            get
            {
                foreach (var Page in new Control[] { Page_SelectFile, Page_SelectPeriod, Page_Analyze, Page_DataConfig, Page_Debug, Page_AppConfig })
                {
                    if (Page != null)
                    {
                        yield return Page;
                    }
                }
            }
        }

        /// <summary>
        /// Each page control is created the first time its page is selected and then reused, so it
        /// keeps its state across switches.
        /// </summary>
        private Control Page_SelectFile = null;
        private Control Page_SelectPeriod = null;
        private Control Page_Analyze = null;
        private Control Page_DataConfig = null;
        private Control Page_Debug = null;
        private Control Page_AppConfig = null;

        public MainWindow()
        {
            // The view model becomes DataContext before InitializeComponent, so bindings created
            // while the XAML loads resolve against it.
            this.DataContext = new MainWindowVM();
            this.ViewModel.ExitCommandExecuted += ViewModel_ExitCommandExecuted;
            this.ViewModel.PageChange += ViewModel_PageChange;
            this.ViewModel.VersionChecker.SetupDownloadCompleted += VersionChecker_SetupDownloadCompleted;
            this.ViewModel.CloseApp += ViewModel_CloseApp;

            // These callbacks let the test-data reader ask the user questions. Dispatcher.Invoke
            // runs the dialog on the window's thread and blocks the caller until the answer
            // returns, so the callbacks work whether the reader runs on the UI thread or on a
            // worker.
            TestDataReaderXyFly.GetPieceUnitFunc = () =>
            {
                return Dispatcher.Invoke(() =>
                {
                    return DialogSelectPieceUnit.Show(this);
                });
            };

            TestDataReaderXyFly.MatchToBlock1Func = () =>
            {
                return Dispatcher.Invoke(() =>
                {
                    // Returns true only on an explicit Yes, which is also the default button.
                    var ret = Common.MessageBox.Show(Properties.Resources.MainWindow_MessageMatchToBlock1,
                                                     Properties.Resources._Question,
                                                     MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                    return ret == MessageBoxResult.Yes;
                });
            };

            // Settings load first (from the portable location when Edition.IsPortable), then the
            // culture is applied from them. Both happen before InitializeComponent, so resource
            // lookups made while the XAML loads already see the chosen language.
            ViewModel.LoadAppDataCommand.Execute(Edition.IsPortable);
            ViewModel.ExecuteLocalize();

            InitializeComponent();

            // SlideInMessageUIの生成
            MessageHistory.Content = SlideIn.HistoryStack;

            // These updates read the loaded AppConfig and license state, so they must come after
            // LoadAppDataCommand.
            ViewModel.UpdateAppTitle();
            ViewModel.UpdateVersion();
            ViewModel.UpdateLicenseInfoStr();

            // Leftover work directories are removed at startup, before any file is opened in this
            // session.
            Library.DeleteWorkDirAllUnused(AppConfig);

            if (Main == null)
            {
                Main = this;
            }

            // Runs before the window is loaded, so SelectPage switches pages directly instead of
            // behind the wait dialog.
            SelectPage(eDispPage.SelectFile);
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// The expiry dialog is modal, so the update check below starts only after the user
        /// dismisses it.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //試用ライセンスの期限切れを通知する
            if (MainData.LicenseState.IsTrial && MainData.LicenseState.IsExpired)
            {
                new Dock.DialogLicenseError { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
            }

            // Only the version check runs here. When a newer version exists and its setup file is
            // not yet on disk, the download is started; its completion is reported through
            // VersionChecker_SetupDownloadCompleted.
            if (AppConfig.AppAutoUpdate)
            {
                if (!ViewModel.VersionChecker.Prohibited) //バージョン情報ファイルがサーバから取得できなかった場合は自動更新しない
                {
                    await ViewModel.VersionChecker.CheckLatestVersionAsync();
                    if (ViewModel.VersionChecker.ExistNewVersion)
                    {
                        // LatestSetupPath already existing means an earlier run finished the
                        // download, so the notice is shown right away for 7 seconds.
                        if (File.Exists(ViewModel.VersionChecker.LatestSetupPath))
                        {
                            //更新exeダウンロード完了済み
                            var textBlock = new TextBlock()
                            {
                                Text = Properties.Resources.MainWindow_LatestVersionDownloaded,
                                MinHeight = 80,
                                MinWidth = 200,
                            };
                            ShowSlideInMessage(textBlock, new Thickness(10), eMessageStyle.Info, SlideInMessage.eShowPosition.BottomRight, 7);
                        }
                        else
                        {
                            //更新exeダウンロードを開始
                            await ViewModel.VersionChecker.DownloadLatestVersionStart();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closing goes through the same save prompt as closing a file. Choosing Cancel, or a save
        /// that fails or is cancelled, sets e.Cancel and keeps the window open with the data
        /// intact.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            var CloseState = ViewModel.CloseCheck();
            if (CloseState == MainWindowVM.eCloseState.Canceled)
            {
                e.Cancel = true;
                return;
            }

            // CloseDate performs the actual close, saving first when the user chose Yes.
            var ret = ViewModel.CloseDate(CloseState);
            if (ret != MainWindowVM.eFuncResult.Successed)
            {
                e.Cancel = true;
                return;
            }

            // Cleanup runs only after the data is closed: viewers stop, a running download is
            // cancelled and settings are saved. Both result buffers are then closed before the
            // work directory is deleted, so no buffer still refers to files in it.
            ViewModel.FVManager.Stop(false);
            ViewModel.VersionChecker.CanselDownloadingLatestVersion();
            ViewModel.SaveAppDataCommand.Execute();

            MainData.DataSet_Front.CloseResultBuffer();
            MainData.DataSet_Back.CloseResultBuffer();

            Library.DeleteWorkDir(AppConfig, MainData);

            base.OnClosing(e);
        }

        private void ViewModel_PageChange(object sender, eDispPage e)
        {
            SelectPage(e);
        }

        /// <summary>
        /// A request for the page already shown returns at once. MainTask does the switch: it asks
        /// the current page to let go, marks the menu, creates or reuses the target, wires its view
        /// model, stretches it to fill, puts it in place and broadcasts the change.
        /// </summary>
        private void SelectPage(eDispPage DispPage)
        {
            if (this.DispPage == DispPage)
            {
                return;
            }

            Action MainTask = () =>
            {
                var Initialize = false;
                Control NewPage = null;
                // A page implementing IPageSelect can veto leaving it. A false return from
                // OnPageDeselecting aborts the switch with DispPage unchanged.
                if (contentMain.Content is IPageSelect)
                {
                    if (!((contentMain.Content as IPageSelect).OnPageDeselecting()))
                    {
                        return;
                    }
                }

                // Runs before the page is built, so the menu already shows the target while a new
                // page is being constructed.
                RefreshMenu(DispPage);
                switch (DispPage)
                {
                    case eDispPage.SelectFile:
                        if (Page_SelectFile == null)
                        {
                            Initialize = true;
                            Page_SelectFile = new SelectFile.ControlSelectFile();
                            Page_SelectFile.DataContext = ViewModel;
                        }
                        NewPage = Page_SelectFile;
                        break;
                    case eDispPage.SelectPeriod:
                        if (Page_SelectPeriod == null)
                        {
                            Initialize = true;
                            Page_SelectPeriod = new SelectSheetSet.ControlSelectSheetSet();
                        }
                        NewPage = Page_SelectPeriod;
                        break;
                    case eDispPage.Analyze:
                        if (Page_Analyze == null)
                        {
                            Initialize = true;
                            Page_Analyze = new Dock.ControlDockBase();
                        }
                        NewPage = Page_Analyze;
                        break;
                    case eDispPage.DataConfig:
                        if (Page_DataConfig == null)
                        {
                            Initialize = true;
                            Page_DataConfig = new DataConfigEdit.ControlDataConfigEdit();
                        }
                        NewPage = Page_DataConfig;
                        break;
                    case eDispPage.Debug:
                        if (Page_Debug == null)
                        {
                            Initialize = true;
                            Page_Debug = new DebugTools.ControlDebugMain();
                        }
                        NewPage = Page_Debug;
                        break;
                    case eDispPage.AppConfig:
                        if (Page_AppConfig == null)
                        {
                            Initialize = true;
                            Page_AppConfig = new AppConfigEdit.ControlAppConfigEdit();
                        }
                        NewPage = Page_AppConfig;
                        break;
                }

                if (NewPage == null)
                {
                    return;
                }


                // On first creation only, the page's own view model gets an initial update and is
                // attached as a child of the main view model. A page whose DataContext is the main
                // view model itself, as SelectFile's is, is not added to itself.
                if (Initialize && NewPage.DataContext is ViewModelBase)
                {
                    (NewPage.DataContext as ViewModelBase).RaisePAUpdated(new PAUpdateParam(true));
                    if (!NewPage.DataContext.Equals(this.DataContext))
                    {
                        ViewModel.Add(NewPage.DataContext as ViewModelBase); //Pageが持つViewModelをMainWindowのViewModelの子要素に設定
                    }
                }

                // OnPageSelecting runs before the page enters the content area and OnPageSelected
                // after it, so a page can prepare before layout and react once it is displayed.
                if (NewPage is IPageSelect)
                {
                    (NewPage as IPageSelect).OnPageSelecting();
                }

                // Clears any fixed size, margin or alignment a page may carry, so it always fills
                // contentMain. NaN means automatic sizing in WPF.
                NewPage.Height = Double.NaN;
                NewPage.Width = Double.NaN;
                NewPage.Margin = new Thickness(0);
                NewPage.MaxHeight = Double.MaxValue;
                NewPage.MaxWidth = Double.MaxValue;
                NewPage.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                NewPage.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

                contentMain.Content = NewPage;

                if (NewPage is IPageSelect)
                {
                    (NewPage as IPageSelect).OnPageSelected();
                }

                // Every completed switch is announced with IsPageChanged so view models can react.
                // DispPage is recorded only after that.
                ViewModel.RaisePAUpdated(new PAUpdateParam() { IsPageChanged = true });
                
                this.DispPage = DispPage;
            };

            // Once the window is shown, the switch is wrapped in a modal wait dialog. The worker's
            // DoWork starts on a pool thread but marshals MainTask back with Dispatcher.Invoke, so
            // page creation still happens on the UI thread while the dialog is open. Before
            // loading, MainTask just runs inline.
            if (IsLoaded)
            {
                var LoadingWorker = new BackgroundWorker();
                LoadingWorker.DoWork += (sender, e) =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        MainTask();
                    });
                };

                var DialogWindow = new DialogBackgroundWorkerWait(LoadingWorker);

                DialogWindow.Owner = MainWindow.Main;
                DialogWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                DialogWindow.ViewModel.IsIndeterminate = true;
                DialogWindow.ViewModel.IsCancelButtonEnabled = false;
                DialogWindow.ViewModel.ShowCancelButton = false;
                DialogWindow.ViewModel.Message = Properties.Resources.MainWindow_TransitioningScreen;
                DialogWindow.ShowDialog();
            }
            else
            {
                MainTask();
            }

        }

        /// <summary>
        /// Checks the one menu button that matches the page and unchecks every other MenuButton in
        /// both panels. For Non no button matches, so all end up unchecked.
        /// </summary>
        private void RefreshMenu(eDispPage DispPage)
        {
            MenuButton buttonTarget = null;
            switch (DispPage)
            {
                case eDispPage.SelectFile:
                    buttonTarget = buttonPage_FileSelect;
                    break;
                case eDispPage.SelectPeriod:
                    buttonTarget = buttonPage_Period;
                    break;
                case eDispPage.Analyze:
                    buttonTarget = buttonPage_Analyze;
                    break;
                case eDispPage.DataConfig:
                    buttonTarget = buttonPage_DataConfig;
                    break;
                case eDispPage.Debug:
                    buttonTarget = buttonPage_Debug;
                    break;
                case eDispPage.AppConfig:
                    buttonTarget = buttonPage_AppConfig;
                    break;
            }
            foreach (var e in MenuPanelLeft.Children)
            {
                if (e is MenuButton)
                {
                    (e as MenuButton).IsChecked = e == buttonTarget;
                }
            }
            foreach (var e in MenuPanelRight.Children)
            {
                if (e is MenuButton)
                {
                    (e as MenuButton).IsChecked = e == buttonTarget;
                }
            }

        }

        private void ViewModel_ExitCommandExecuted(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// ViewModel?.IsSample != false is true both when the view model is missing and in the
        /// sample edition, so drops are refused in both cases. Only file drops get the Copy effect.
        /// Handled is set so default handling does not override the effect.
        /// </summary>
        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (ViewModel?.IsSample != false)
            {
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only the first dropped path that is an HPA file or test data is used. An HPA file is
        /// opened as existing data; test data starts a new analysis, possibly paired with a second
        /// test file.
        /// </summary>
        private async void Window_Drop(object sender, DragEventArgs e)
        {
            if (ViewModel?.IsSample != false)
            {
                return;
            }

            var Paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (Paths == null)
            {
                return;
            }

            // Paths that are neither an HPA archive nor test data are ignored; if none match, the
            // drop does nothing.
            var file = Paths.FirstOrDefault((f) => DataDefine.IsHPAFile(f) || DataDefine.IsTestData(f));
            if (file != null)
            {
                // AllowDrop is off while the open runs and is restored in finally. Drops arriving
                // during an open are refused, and AllowDrop comes back even if opening throws.
                Activate();
                var orgAllowDrop = AllowDrop;
                AllowDrop = false;
                try
                {
                    if (DataDefine.IsHPAFile(file))
                    {
                        ViewModel.OpenExistFile(file, false);
                    }
                    else if (DataDefine.IsTestData(file))
                    {
                        var fileB = "";
                        // When the chosen test file needs a second read, its partner is the next
                        // dropped test file that also needs one, taken in drop order. It is ""
                        // when there is none. The chosen file is always the first such match,
                        // which is why Skip(1) steps past it.
                        if (DataDefine.GetNeedReadBack(file) == eNeedReadBack.Required)
                        {
                            fileB = Paths.Where((f) => DataDefine.IsTestData(f) && DataDefine.GetNeedReadBack(f) == eNeedReadBack.Required).Skip(1).FirstOrDefault() ?? "";
                            // Case-insensitive suffix check: if the first file's name ends in "-b"
                            // and the partner's ends in "-f", they are swapped so the "-f" file
                            // goes in as the front path. Example: dropping "lot-b" then "lot-f"
                            // opens "lot-f" as front and "lot-b" as back. Any other combination
                            // keeps drop order.
                            if (Path.GetFileNameWithoutExtension(file).EndsWith("-b", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (Path.GetFileNameWithoutExtension(fileB).EndsWith("-f", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    var swap = fileB;
                                    fileB = file;
                                    file = swap;
                                }
                            }
                        }

                        // The await yields while the open is queued back onto the UI thread, where
                        // OpenNewFile and all its dialogs run.
                        await Task.Run(() =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            ViewModel.OpenNewFile(file, fileB);
                        });
                    });
                    }
                }
                finally
                {
                    AllowDrop = orgAllowDrop;
                }
            }
        }

        /// <summary>
        /// Handles MainWindowVM.CloseApp. Close triggers OnClosing, so the close can still be
        /// cancelled there even though this returns true.
        /// </summary>
        private bool ViewModel_CloseApp()
        {
            Close();
            return true;
        }
        /// <summary>
        /// Raised when the background setup download ends, whether it completed, failed or was
        /// cancelled.
        /// </summary>
        private void VersionChecker_SetupDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                //exeのダウンロードはキャンセルまたはエラーにならなかった場合のみ通知
                var textBlock = new TextBlock()
                {
                    Text = Properties.Resources.MainWindow_LatestVersionDownloaded
                };
                ShowSlideInMessage(textBlock, new Thickness(10), eMessageStyle.Info, SlideInMessage.eShowPosition.BottomRight, 7);
            }
        }

        /// <summary>
        /// Only the left Ctrl key is tested. Holding it while opening the Help menu sets
        /// ShowChangeAuthority; opening without it clears the flag.
        /// </summary>
        private void HelpMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var IsCtrlDown = ((Keyboard.GetKeyStates(Key.LeftCtrl) & KeyStates.Down) == KeyStates.Down);
            ViewModel.ShowChangeAuthority = IsCtrlDown;
        }

        #region "Message Display"
        /// <summary>
        /// Normal shows the content in a plain bordered box; Info adds a caption strip above it.
        /// </summary>
        public enum eMessageStyle
        {
            Normal,
            Info,
        }

        /// <summary>
        /// Copies a rendered image of the element to the clipboard and confirms with a slide-in
        /// showing a thumbnail of the same bitmap. A null element is ignored.
        /// </summary>
        public void ClipCopy(FrameworkElement Element)
        {
            if (Element == null)
            {
                return;
            }
            var bitmap = UILibrary.Capture(Element);

            Clipboard.SetImage(bitmap);

            //draw slidemessage
            var grid = new System.Windows.Controls.Grid();
            var textBlock = new System.Windows.Controls.TextBlock();
            var image = new System.Windows.Controls.Image();
            var border = new System.Windows.Controls.Border();
            grid.Children.Add(border);
            grid.Children.Add(textBlock);
            // Three columns: image, a fixed 10-pixel gap, then the text. The bordered image sits
            // in column 0, the default, and the text is placed in column 2.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            border.Child = image;
            border.BorderBrush = System.Windows.Media.Brushes.Gray;
            border.BorderThickness = new Thickness(1);

            image.Source = bitmap;
            image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // The thumbnail is capped at 200 by 200 while the clipboard keeps the full-size
            // capture.
            image.MaxHeight = 200;
            image.MaxWidth = 200;
            image.Margin = new Thickness(3);
            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
            Grid.SetColumn(image, 0);

            textBlock.Text = Properties.Resources.MainWindow_ClipCopied;
            textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            textBlock.Margin = new Thickness(3);
            Grid.SetColumn(textBlock, 2);

            ShowSlideInMessage(grid, new Thickness(10), MainWindow.eMessageStyle.Info, SlideInMessage.eShowPosition.BottomRight, 5);
        }

        /// <summary>
        /// Wraps the text in a TextBlock of at least 80 by 200 and always uses the Info style with
        /// 10-pixel padding.
        /// </summary>
        public void ShowSlideInMessage(string Message, SlideInMessage.eShowPosition Position = SlideInMessage.eShowPosition.BottomRight, double ShowSeconds = 3)
        {
            var textBlock = new TextBlock()
            {
                Text = Message,
                MinHeight = 80,
                MinWidth = 200,
            };
            ShowSlideInMessage(textBlock, new Thickness(10), eMessageStyle.Info, Position, ShowSeconds);
        }
        /// <summary>
        /// Builds a white, 1-pixel bordered frame around the element and hands it to SlideIn.
        /// SlideIn shows the frame over gridMain at the chosen corner for ShowSeconds seconds.
        /// Margin becomes the padding around the content in both styles.
        /// </summary>
        public void ShowSlideInMessage(FrameworkElement Element, Thickness Margin, eMessageStyle Style = eMessageStyle.Normal, SlideInMessage.eShowPosition Position = SlideInMessage.eShowPosition.BottomRight, double ShowSeconds = 5)
        {
            var Border = new Border();
            Border.Background = System.Windows.Media.Brushes.White;
            Border.BorderBrush = FindResource("BrilavelColorBrush") as System.Windows.Media.SolidColorBrush;
            Border.BorderThickness = new Thickness(1);
            switch (Style)
            {
                case eMessageStyle.Normal:
                    Border.Padding = Margin;
                    Border.Child = Element;
                    break;
                case eMessageStyle.Info:
                    var CaptionTextBlock = new TextBlock()
                    {
                        Text = Properties.Resources._Info,
                        Foreground = System.Windows.Media.Brushes.White,
                        Margin = new Thickness(3),
                    };
                    // The caption strip stretches to the frame's width and takes the same resource
                    // brush as the border, with white caption text.
                    var Caption = new Border()
                    {
                        Background = FindResource("BrilavelColorBrush") as System.Windows.Media.SolidColorBrush,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        Child = CaptionTextBlock
                    };
                    var Contents = new Border()
                    {
                        Padding = Margin,
                        Child = Element
                    };
                    var sp = new StackPanel()
                    {
                        Orientation = Orientation.Vertical,
                    };
                    sp.Children.Add(Caption);
                    sp.Children.Add(Contents);
                    Border.Child = sp;
                    break;
            }
            SlideIn.Show(gridMain, Border, Position, ShowSeconds);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the instance already exists when
        /// the constructor puts its HistoryStack into MessageHistory.
        /// </summary>
        private PAUIModule.Common.SlideInMessage SlideIn = new PAUIModule.Common.SlideInMessage();

        #endregion


        #region "ViewModel"
        public partial class MainWindowVM : ViewModelBase
        {
            #region "const"
            /// <summary>
            /// Uses the same file name in both locations: local application data for installed use
            /// and the executable's folder for portable use. It is also the default export file
            /// name.
            /// </summary>
            private const string APP_CONFIG_FILE = "PA_App.conf";
            #endregion

            #region "enum"
            public enum eCloseResult
            {
                Canceled,
                Closed_NotSaved,
                Closed_Saved,
                Closed_NoNeetToSave,
            }
            /// <summary>
            /// Outcome of the save prompt. Close_Save makes CloseDate save first, Close_NoSave
            /// discards changes, and Canceled aborts the operation.
            /// </summary>
            public enum eCloseState
            {
                Canceled,
                Close_NoSave,
                Close_Save,
            }
            /// <summary>
            /// Result of open, reload, save and close operations. Callers treat anything other than
            /// Successed as a reason to stop.
            /// </summary>
            public enum eFuncResult
            {
                Successed,
                Failed,
                Canceled,
            }
            #endregion

            #region "member"
            /// <summary>
            /// Full recent-file list rebuilt by UpdateHistory. HistoryItemTop5 holds its first five
            /// entries in the same order.
            /// </summary>
            public ObservableCollection<HistoryListItem> HistoryItem { get; } = new ObservableCollection<HistoryListItem>();

            public ObservableCollection<HistoryListItem> HistoryItemTop5 { get; } = new ObservableCollection<HistoryListItem>();

            public string ExePath { get; private set; } = "";

            /// <summary>
            /// A System.Timers.Timer fires on a thread-pool thread at the 3-second interval set in
            /// the constructor, to refresh MemoryUsage.
            /// </summary>
            private readonly Timer MemUsageTimer = new Timer();

            /// <summary>
            /// Static, so every MainWindowVM instance shares one MainData.
            /// </summary>
            public static MainData MainData_Main { get; } = new MainData();

            /// <summary>
            /// Assigned by LoadAppConfig once the settings are read and normalised.
            /// </summary>
            public static AppConfig AppConfig_Main { get; set; }

            public event EventHandler ExitCommandExecuted;
            public event EventHandler<MainWindow.eDispPage> PageChange;
            /// <summary>
            /// Declared as Func&lt;bool&gt; so a handler can answer. RunAutoVersionUp invokes it
            /// but does not use the result.
            /// </summary>
            public event Func<bool> CloseApp;

            #endregion
            #region "RaisePAUpdated"
            /// <summary>
            /// Reacts to update broadcasts. A test-data change raised by this view model itself
            /// moves to Analyze when a file is open and to SelectFile otherwise; updates raised by
            /// children never change pages here. A settings change is saved at once and refreshes
            /// the version, debug visibility and history.
            /// </summary>
            protected override void OnPAUpdated(Object sender, PAUpdateParam param)
            {
                if (sender.Equals(this))
                {
                    if (param.IsTestDataUpdated)
                    {
                        if (IsFileOpened)
                        {
                            PageChange?.Invoke(this, eDispPage.Analyze);
                        }
                        else
                        {
                            PageChange?.Invoke(this, eDispPage.SelectFile);
                        }
                    }
                }

                if (param.IsAppConfigUpdated)
                {
                    SaveAppDataCommand.Execute();
                    UpdateVersion();
                    RaisePropertyChanged("ShowDebug");
                    UpdateHistory();
                }

                // Any data, result, judgement or configuration change marks the document dirty, so
                // the next CloseCheck asks about saving. Opening an existing file and saving are
                // what clear the flag.
                if (param.IsOJudgementIDUpdated || param.IsResultDataUpdated || param.IsTestDataUpdated || param.IsDataConfigUpdated)
                {
                    IsDataUpdated = true;
                }

                if (param.IsAppConfigUpdated)
                {
                    RaisePropertyChanged("ShowDebug");
                    UpdateHistory();
                }
            }
            #endregion
            #region "property"
            public string VersionStr
            {
                get { return _VersionStr; }
                set { SetProperty(ref _VersionStr, value); }
            }
            private string _VersionStr;

            public string BranchStr
            {
                get { return _BranchStr; }
                set { SetProperty(ref _BranchStr, value); }
            }
            private string _BranchStr;

            public bool ShowBranch
            {
                get { return _ShowBranch; }
                set { SetProperty(ref _ShowBranch, value); }
            }
            private bool _ShowBranch;

            public string AppTitle
            {
                get { return _AppTitle; }
                set { SetProperty(ref _AppTitle, value); }
            }
            private string _AppTitle = "Process Analyzer";
            /// <summary>
            /// Skipped until settings exist, because the title depends on the configured language.
            /// </summary>
            public void UpdateAppTitle()
            {
                if (ViewModelBase.AppConfig != null)
                {
                    UpdateAppTitle(ViewModelBase.AppConfig.Localize);
                }
            }
            private void UpdateAppTitle(eLocalize Localize)
            {
                var strFileOpend = "";
                if (IsFileOpened)
                {
                    try
                    {
                        var path = "";
                        path = ViewModelBase.MainData?.HPAData?.HPAFilePath;
                        if (!string.IsNullOrEmpty(path))
                        {
                            strFileOpend = Path.GetFileName(path) + " - ";
                        }
                        else
                        {
                            path = ViewModelBase.MainData?.DataSet_Front?.AnalyzingConfig?.TestDataPath;
                            if (!string.IsNullOrEmpty(path))
                            {
                                strFileOpend = Path.GetFileName(path) + " - ";
                            }
                        }
                    }
                    catch
                    {
                        strFileOpend = "";
                    }
                }

                var strApp = "BRILAVEL Process Analyzer";
                var LicenseEdition = ViewModelBase.MainData.LicenseState.Edition;
                if(LicenseEdition == eEdition.Pro)
                {
                    strApp += " Pro";
                }

                // Only Japanese gets translated suffixes. Every other language, including Chinese
                // and Korean, uses the English ones.
                switch (Localize)
                {
                    case eLocalize.Eng:
                        if (Edition.IsPortable)
                        {
                            strApp += " Portable";
                        }
                        if (Edition.IsSample)
                        {
                            strApp += " (Sample Edition)";
                        }
                        break;
                    case eLocalize.Jpn:
                        if (Edition.IsPortable)
                        {
                            strApp += " ポータブル";
                        }
                        if (Edition.IsSample)
                        {
                            strApp += " (サンプル版)";
                        }
                        break;
                    case eLocalize.ChnSimple:
                    case eLocalize.ChnTrad:
                    case eLocalize.Kor:
                    default:
                        if (Edition.IsPortable)
                        {
                            strApp += " Portable";
                        }
                        if (Edition.IsSample)
                        {
                            strApp += " (Sample Edition)";
                        }
                        break;
                }

                AppTitle = strFileOpend + strApp;
            }

            public bool IsSample { get { return Edition.IsSample; } }


            /// <summary>
            /// Divides by 1024 until the value falls below 1024, and the number of divisions picks
            /// the unit. Example: 1,572,864 bytes becomes 1536 and then 1.5 after two divisions,
            /// giving "1.5MB". At Unit 0 the raw count prints with N0, for example "512Bytes". G3
            /// keeps three significant digits, so 1.23456 prints as "1.23".
            /// </summary>
            public string MemoryUsage
            {
                get
                {
                    var Used = MemoryUsageBytes;
                    var Value = (double)Used;
                    var Unit = 0;
                    while (Value >= 1024.0)
                    {
                        Unit++;
                        Value = Value / 1024.0;
                    }
                    var strUnit = "B";
                    switch (Unit)
                    {
                        case 4:
                            strUnit = "TB";
                            break;
                        case 3:
                            strUnit = "GB";
                            break;
                        case 2:
                            strUnit = "MB";
                            break;
                        case 1:
                            strUnit = "kB";
                            break;
                        default:
                        case 0:
                            strUnit = "Bytes";
                            break;
                    }

                    var str = "";
                    if (Unit > 0)
                    {
                        str = Value.ToString("G3") + strUnit;
                    }
                    else
                    {
                        str = Used.ToString("N0") + strUnit;
                    }

                    return str;
                }
            }

            public long MemoryUsageBytes
            {
                get
                {
                    // Environment.WorkingSet is the physical memory mapped to the process, in
                    // bytes.
                    return System.Environment.WorkingSet;
                }
            }

            /// <summary>
            /// Recomputed on every read. OnPAUpdated raises its change notice whenever settings
            /// change, because the security level lives in AppConfig.
            /// </summary>
            public bool ShowDebug
            {
                get
                {
                    if (ViewModelBase.AppConfig == null)
                    {
                        return false;
                    }
                    return ViewModelBase.AppConfig.SecurityLevel == eSecurityLevel.Debug;
                }
            }

            public bool ShowChangeAuthority
            {
                get { return _ShowChangeAuthority; }
                set { SetProperty(ref _ShowChangeAuthority, value); }
            }
            private bool _ShowChangeAuthority = false;

            /// <summary>
            /// Setting the selection re-queries OpenHistoryFileCommand so bound controls
            /// re-evaluate.
            /// </summary>
            public HistoryListItem SelectedHistoryItem
            {
                get { return _SelectedHistoryItem; }
                set
                {
                    SetProperty(ref _SelectedHistoryItem, value);
                    OpenHistoryFileCommand.RaiseCanExecuteChanged();
                }
            }
            private HistoryListItem _SelectedHistoryItem = null;

            /// <summary>
            /// Portable installs keep their history fixed. The same rule sets each item's CanRemove
            /// in UpdateHistory.
            /// </summary>
            public bool CanRemoveHistory { get { return !Edition.IsPortable; } }



            /// <summary>
            /// A file counts as open when the HPM file named in MainData exists on disk. The value
            /// is read from the file system each time, not cached.
            /// </summary>
            public bool IsFileOpened
            {
                get
                {
                    return (ViewModelBase.MainData != null && File.Exists(ViewModelBase.MainData.HPMData.HPMFilePath));
                }
            }
            /// <summary>
            /// Called after every open, reload, save and close so the title, the binding and the
            /// command states follow the new file state.
            /// </summary>
            private void UpdateIsFileOpened()
            {
                UpdateAppTitle();
                RaisePropertyChanged("IsFileOpened");
                CheckCanExecuteCommands();
            }

            public bool IsDataUpdated { get; private set; } = false;

            public bool AnyRecentUsedFiles { get { return HistoryItem.Any(); } }

            public string LicenseInfoStr
            {
                get { return _LicenseInfoStr; }
                set { SetProperty(ref _LicenseInfoStr, value); }
            }
            private string _LicenseInfoStr = "";

            /// <summary>
            /// Picks one status line. Trial: the expired message, otherwise the remaining whole
            /// days when LicenseKeyOff. Non-trial: the expired message, otherwise the days only
            /// when 90 or fewer remain under LicenseKeyOff. Days are floored: 90.7 remaining shows
            /// 90 and is displayed, 91.2 is not. Other license types show nothing while unexpired.
            /// </summary>
            public void UpdateLicenseInfoStr()
            {
                LicenseInfoStr = "";
                var LS = ViewModelBase.MainData.LicenseState;
                if (LS.IsTrial)
                {
                    if (LS.IsExpired)
                    {
                        LicenseInfoStr = Properties.Resources.MainWindow_TrialEditionExpired;
                    }
                    else
                    {
                        if (LS.LicenseType == eLicenseType.LicenseKeyOff)
                        {
                            var TS = LS.ExpirationRemainTime;
                            int ExpireDate = (int)Math.Floor(TS.TotalDays);
                            LicenseInfoStr = string.Format(Properties.Resources.MainWindow_TrialEditionExpiredDate, ExpireDate);
                        }
                    }
                }
                else
                {
                    if (LS.IsExpired)
                    {
                        LicenseInfoStr = Properties.Resources.MainWindow_ProEditionExpired;
                    }
                    else
                    {
                        if (LS.LicenseType == eLicenseType.LicenseKeyOff)
                        {
                            var TS = LS.ExpirationRemainTime;
                            int ExpireDate = (int)Math.Floor(TS.TotalDays);
                            if (ExpireDate <= 90)
                            {
                                LicenseInfoStr = string.Format(Properties.Resources.MainWindow_ProEditionExpiredDate, ExpireDate);
                            }
                        }
                    }
                }

            }
            /// <summary>
            /// The setter re-evaluates every command, so commands that check this flag are disabled
            /// while an operation runs.
            /// </summary>
            public bool NowAccessingData
            {
                get { return _NowAccessingData; }
                set { SetProperty(ref _NowAccessingData, value); CheckCanExecuteCommands(); }
            }
            private bool _NowAccessingData = false;

            #endregion

            /// <summary>
            /// Created with the view model. The window subscribes to its download-completed event,
            /// and OnClosing cancels any running download.
            /// </summary>
            internal VersionChecker VersionChecker { get; } = new VersionChecker();

            public FailViewerManager FVManager { get; } = new FailViewerManager();

            #region "constructor"
            /// <summary>
            /// Subscribes to history and license changes and starts the memory-usage timer at 3000
            /// ms.
            /// </summary>
            public MainWindowVM()
            {
                ExePath = AppDomain.CurrentDomain.BaseDirectory;

                HistoryItem.CollectionChanged += HistoryItem_CollectionChanged;

                ViewModelBase.MainData.LicenseManager.LicenseChanged += LicenseManager_LicenseChanged;

                MemUsageTimer.Elapsed += MemUsageTimer_Elapsed;
                MemUsageTimer.Interval = 3000;
                MemUsageTimer.Start();
            }
            #endregion

            #region "Functions"
            /// <summary>
            /// Rebuilds both lists from AppConfig.History. The old items are first indexed by path,
            /// keeping the first of any duplicates. A file now missing from disk then keeps the
            /// timestamps it had at the last refresh instead of dropping to the empty date. The
            /// lists are cleared before the sample and null-config checks, so in those cases they
            /// end up empty.
            /// </summary>
            public void UpdateHistory()
            {
                var PrebHistDict = HistoryItem.GroupBy(e => e.HPAPath).ToDictionary(e => e.Key, e => e.FirstOrDefault());
                HistoryItem.Clear();
                HistoryItemTop5.Clear();

                if (Edition.IsSample)
                {
                    return;
                }

                if (ViewModelBase.AppConfig == null || ViewModelBase.AppConfig.History == null)
                {
                    return;
                }
                var hist = ViewModelBase.AppConfig.History.HistItems.ToList();
                // Existing files get fresh creation, write and access times. Unreadable files, and
                // missing files with no earlier entry, get default(DateTime), which
                // HistoryListItem shows as placeholders.
                var histItems = hist.Select((HPAPath) =>
                {
                    HistoryListItem retItem = null;
                    if (!File.Exists(HPAPath))
                    {
                        if (PrebHistDict.ContainsKey(HPAPath))
                        {
                            retItem = PrebHistDict[HPAPath];
                        }
                        else
                        {
                            retItem = new HistoryListItem() { LastAccessed = default(DateTime), LastUpdated = default(DateTime), Created = default(DateTime), HPAPath = HPAPath };
                        }
                    }
                    else
                    {
                        try
                        {
                            var created = File.GetCreationTime(HPAPath);
                            var w = File.GetLastWriteTime(HPAPath);
                            var a = File.GetLastAccessTime(HPAPath);

                            retItem = new HistoryListItem() { LastAccessed = a, LastUpdated = w, Created = created, HPAPath = HPAPath };
                        }
                        catch
                        {
                            retItem = new HistoryListItem() { LastAccessed = default(DateTime), LastUpdated = default(DateTime), Created = default(DateTime), HPAPath = HPAPath };
                        }
                    }

                    if (Edition.IsPortable)
                    {
                        retItem.CanRemove = false;
                    }
                    return retItem;
                }).OrderByDescending((e) => e.LastAccessed).ToList();

                HistoryItem.AddRange(histItems);
                HistoryItemTop5.AddRange(histItems.Take(5));
            }

            /// <summary>
            /// Refreshes the file-open state afterwards whatever the outcome.
            /// </summary>
            public eFuncResult OpenNewFile(string TestDataPath_F = "", string TestDataPath_B = "", List<string> ResultFolderPath_F = null, List<string> ResultFolderPath_B = null, bool IncludeSubdirectories_F = true, bool IncludeSubdirectories_B = true, bool GroupingByLots = true, bool AutoRead = false)
            {
                var ret = OpenNewFile_Exec(TestDataPath_F, TestDataPath_B, ResultFolderPath_F, ResultFolderPath_B, IncludeSubdirectories_F, IncludeSubdirectories_B, GroupingByLots, AutoRead);
                UpdateIsFileOpened();
                return ret;
            }
            /// <summary>
            /// Runs a new-analysis flow. The save prompt comes first, but the current data is
            /// closed only after the data-set selection succeeds, so cancelling the selection
            /// leaves the current file open. Data is then reset, test and result files are read,
            /// piece locations set and the HPM saved. A new analysis counts as unsaved, so closing
            /// it will prompt.
            /// </summary>
            private eFuncResult OpenNewFile_Exec(string TestDataPath_F = "", string TestDataPath_B = "", List<string> ResultFolderPath_F = null, List<string> ResultFolderPath_B = null, bool IncludeSubdirectories_F = true, bool IncludeSubdirectories_B = true, bool GroupingByLots = true, bool AutoRead = false)
            {
                if (ViewModelBase.MainData == null)
                {
                    return eFuncResult.Failed;
                }

                var CloseState = CloseCheck();
                if (CloseState == eCloseState.Canceled)
                {
                    return eFuncResult.Canceled;
                }

                if (!CanOpenFile)
                {
                    return eFuncResult.Canceled;
                }

                OnFileOpening();

                // A false return here ends the open as Canceled before anything is closed.
                if(!SelectDataSet(out var Param_F, out var Param_B, TestDataPath_F, TestDataPath_B, ResultFolderPath_F, ResultFolderPath_B, IncludeSubdirectories_F, IncludeSubdirectories_B, GroupingByLots, AutoRead, false, ""))
                {
                    return eFuncResult.Canceled;
                }


                var retP2 = CloseDate(CloseState);
                if (retP2 != eFuncResult.Successed)
                {
                    return retP2;
                }

                ViewModelBase.MainData.InitializeAll(ViewModelBase.AppConfig);

                var Dialog = new DialogReadFiles() { Owner = Main, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                Dialog.Param_Front = Param_F;
                Dialog.Param_Back = Param_B;
                // Param_B is null when only a front surface is loaded, and the dialog is then told
                // to read front results only.
                Dialog.ViewModel.Mode = DialogReadFiles.eMode.T_R_S;
                Dialog.ViewModel.ResultSurf = Param_B == null ? DialogReadFiles.eResultSurf.F : DialogReadFiles.eResultSurf.F_B;
                Dialog.ViewModel.UseCompleteButton = false;
                // A false ShowDialog is split by the dialog's State into a user cancel and a
                // failure.
                if (Dialog.ShowDialog() == false)
                {
                    if (Dialog.ViewModel.State == DialogReadFiles.eState.Canceled)
                    {
                        return eFuncResult.Canceled;
                    }
                    else
                    {
                        return eFuncResult.Failed;
                    }
                }
                UnreadFileCheck();

                // Cancelling a piece-location dialog makes this fail; the data is then closed
                // without saving, for the reason noted below.
                if (EditPieceLocation())
                {
                    MainData.SaveHPMData(MainData.HPMData.HPMFilePath, null);
                }
                else
                {
                    //hpmを保存せずに閉じると、前回のものが使われるため。
                    MainData.CloseData(ViewModelBase.AppConfig);
                    return eFuncResult.Failed;
                }

                // Broadcast from this view model so OnPAUpdated can switch pages. A summary of the
                // result files read is shown afterwards.
                RaisePAUpdated(this, new PAUpdateParam(true));
                OnFileOpened();
                ReadFileCheck();
                IsDataUpdated = true;
                return eFuncResult.Successed;
            }

            public eFuncResult OpenExistFile(string HPAPath, bool SkipCloseCheck)
            {
                var ret = OpenExistFile_Exec(HPAPath, SkipCloseCheck);
                UpdateIsFileOpened();
                return ret;
            }
            /// <summary>
            /// Opens a saved HPA archive in this order: optional save prompt and close, extract
            /// into the temp folder, load its HPM, re-read test data if the archive lacks it, open
            /// the stored result buffers, recompute statistics, record history. Failures after
            /// loading close the data again before returning. Exceptions are caught and shown only
            /// at Debug level. An opened archive starts out clean.
            /// </summary>
            private eFuncResult OpenExistFile_Exec(string HPAPath, bool SkipCloseCheck)
            {
                if (HistoryItem == null)
                {
                    return eFuncResult.Failed;
                }

                if (ViewModelBase.MainData == null)
                {
                    return eFuncResult.Failed;
                }

                if (!DataDefine.IsHPAFile(HPAPath))
                {
                    return eFuncResult.Failed;
                }

                try
                {
                    // Callers that already ran CloseCheck and CloseDate, the Open and sample
                    // commands, pass true so the user is not prompted twice.
                    if (!SkipCloseCheck)
                    {
                        var CloseState = CloseCheck();
                        if (CloseState == eCloseState.Canceled)
                        {
                            return eFuncResult.Canceled;
                        }
                        var retP2 = CloseDate(CloseState);
                        if (retP2 != eFuncResult.Successed)
                        {
                            return retP2;
                        }
                    }

                    if (!CanOpenFile)
                    {
                        return eFuncResult.Canceled;
                    }

                    OnFileOpening();

                    // The first broadcast goes out after the old data is closed and before any new
                    // data is loaded.
                    RaisePAUpdated(this, new PAUpdateParam(true));


                    // A history entry whose file has vanished. The user may remove it from history
                    // (Yes is the default); either way the open ends as Canceled after another
                    // broadcast refreshes the views.
                    if (!File.Exists(HPAPath))
                    {
                        MessageBoxResult Ret = MessageBoxResult.No;
                        Ret = Common.MessageBox.Show(Properties.Resources.ControlSelectFile_FiileIsNotFound, Properties.Resources._Error, MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.Yes);
                        if (Ret == MessageBoxResult.Yes)
                        {
                            ViewModelBase.AppConfig.History.Remove(HPAPath);
                        }
                        RaisePAUpdated(this, new PAUpdateParam(true));
                        return eFuncResult.Canceled;
                    }

                    // A false return from extraction ends the open as Failed without a message.
                    if (!ViewModelBase.MainData.HPAData.Extract(ViewModelBase.AppConfig.TmpHPADir, HPAPath))
                    {
                        return eFuncResult.Failed;
                    }

                    string HPMPath = ViewModelBase.MainData.HPAData.GetHPMPath();
                    string TestDataPath_F = ViewModelBase.MainData.HPAData.GetTestDataPath(eSurface.Front);
                    string TestDataPath_B = ViewModelBase.MainData.HPAData.GetTestDataPath(eSurface.Back);

                    string HPRPath_F = ViewModelBase.MainData.HPAData.GetHPRPath(eSurface.Front);
                    string HPRPath_B = ViewModelBase.MainData.HPAData.GetHPRPath(eSurface.Back);


                    if (!File.Exists(HPMPath))
                    {
                        Common.MessageBox.Show(Properties.Resources.MainWindow_ReadFileFail, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        ViewModelBase.MainData.CloseData(ViewModelBase.AppConfig);
                        return eFuncResult.Failed;
                    }

                    // On a load failure, only the header is read to decide whether to add an
                    // update hint and the download address. It is added when the file's recorded
                    // version is lower than the running version or its major number is below 1.
                    if (!ViewModelBase.MainData.LoadHPMData(HPMPath))
                    {
                        var Message = Properties.Resources.MainWindow_ReadFileFail;

                        var Reader = new HPMFileData();
                        if (Reader.ReadHPMHeaderOnly(HPMPath))
                        {
                            if (Reader.UpdatedPCVer < VersionChecker.CurrentVersion || Reader.UpdatedPCVer.Major < 1)
                            {
                                Message += "\r\n" + Properties.Resources.MainWindow_TryVersionUp;
                                Message += "\r\n\r\n" + PAData.VersionUp.VersionUpDefine.GetServerURL_Cloud(PAData.VersionUp.eVersionUpServer.github) + @"/ProcessAnalyzer_setup.exe";
                            }
                        }

                        Common.MessageBox.Show(Message, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        ViewModelBase.MainData.CloseData(ViewModelBase.AppConfig);
                        return eFuncResult.Failed;
                    }

                    // When the archive holds no test-data values, they are reloaded from the
                    // original test-data paths stored in each surface's configuration.
                    if (!ViewModelBase.MainData.HPMData.TestDataSaved)
                    {
                        //データ値がない
                        if (!File.Exists(TestDataPath_F) || ViewModelBase.MainData.HPMData.HasBack && !File.Exists(TestDataPath_B))
                        {
                            Common.MessageBox.Show(Properties.Resources.MainWindow_ReadFileFail, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                            ViewModelBase.MainData.CloseData(ViewModelBase.AppConfig);
                            return eFuncResult.Failed;
                        }

                        var Dialog = new DialogReadFiles() { Owner = ViewModelBase.Main, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        Dialog.Param_Front = new MainData.LoadNewDataSetParam()
                        {
                            TestDataPath_Original = ViewModelBase.MainData.DataSet_Front.AnalyzingConfig.TestDataPath,
                            LoadTestDataFromHPA = true,
                        };
                        Dialog.Param_Back = new MainData.LoadNewDataSetParam()
                        {
                            TestDataPath_Original = ViewModelBase.MainData.DataSet_Back.AnalyzingConfig.TestDataPath,
                            LoadTestDataFromHPA = true,
                        };
                        Dialog.ViewModel.Mode = DialogReadFiles.eMode.T;
                        Dialog.ViewModel.UseCompleteButton = false;
                        if (Dialog.ShowDialog() == false)
                        {
                            ViewModelBase.MainData.CloseData(ViewModelBase.AppConfig);
                            if (Dialog.ViewModel.State == DialogReadFiles.eState.Canceled)
                            {
                                return eFuncResult.Canceled;
                            }
                            else
                            {
                                return eFuncResult.Failed;
                            }
                        }
                    }


                    // Result files are required for each surface in use. The back file counts only
                    // when MainData.HasBack.
                    if (!File.Exists(HPRPath_F) || ViewModelBase.MainData.HasBack && !File.Exists(HPRPath_B))
                    {
                        //結果ファイルがない
                        Common.MessageBox.Show(Properties.Resources.MainWindow_ReadFileFail, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        ViewModelBase.MainData.CloseData(ViewModelBase.AppConfig);
                        return eFuncResult.Failed;
                    }

                    // For front-only data the back buffer is closed explicitly, so nothing from an
                    // earlier back surface stays open.
                    ViewModelBase.MainData.DataSet_Front.OpenResultBuffer(HPRPath_F, false);
                    if (ViewModelBase.MainData.HasBack)
                    {
                        ViewModelBase.MainData.DataSet_Back.OpenResultBuffer(HPRPath_B, false);
                    }
                    else
                    {
                        ViewModelBase.MainData.DataSet_Back.CloseResultBuffer();
                    }

                    // Statistics are cleared first and rebuilt by the dialog in S mode from the
                    // buffers just opened.
                    ViewModelBase.MainData.ClearStatData();
                    var Dialog2 = new DialogReadFiles() { Owner = ViewModelBase.Main, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    Dialog2.ViewModel.Mode = DialogReadFiles.eMode.S;
                    Dialog2.ViewModel.UseCompleteButton = false;

                    if (Dialog2.ShowDialog() == false)
                    {
                        ViewModelBase.MainData.CloseData(ViewModelBase.AppConfig);
                        if (Dialog2.ViewModel.State == DialogReadFiles.eState.Canceled)
                        {
                            return eFuncResult.Canceled;
                        }
                        else
                        {
                            return eFuncResult.Failed;
                        }
                    }
                    // Setting the access time is what moves this file up in the history order. A
                    // failure here is ignored because the data is already loaded.
                    try
                    {
                        //サンプルの場合は最終アクセス日が更新されないように制御
                        if (!PAData.Edition.IsSample)
                        {
                            File.SetLastAccessTime(HPAPath, DateTime.Now);
                        }
                    }
                    catch
                    {

                    }
                }
                catch (Exception ex)
                {
                    if (ViewModelBase.AppConfig.SecurityLevel == eSecurityLevel.Debug)
                    {
                        DebugTextViewer.ShowDialog(ex);
                    }
                    return eFuncResult.Failed;
                }

                // History and the final broadcast have their own try, so a failure here returns
                // Failed even though the data is loaded.
                try
                {
                    AddHistory(HPAPath);

                    RaisePAUpdated(this, new PAUpdateParam(true));
                    OnFileOpened();
                    IsDataUpdated = false;
                }
                catch (Exception ex)
                {
                    if (ViewModelBase.AppConfig.SecurityLevel == eSecurityLevel.Debug)
                    {
                        DebugTextViewer.ShowDialog(ex);
                    }
                    return eFuncResult.Failed;
                }

                return eFuncResult.Successed;
            }

            public eFuncResult ReloadResultFiles(bool IncludeSubdirectories_F = true, bool IncludeSubdirectories_B = true, bool GroupingByLots = true, bool AutoRead = false)
            {
                var ret = ReloadResultFiles_Exec(IncludeSubdirectories_F, IncludeSubdirectories_B, GroupingByLots, AutoRead);
                UpdateIsFileOpened();
                return ret;
            }
            /// <summary>
            /// Re-reads result files for the open data without a save prompt. Test-data paths come
            /// from the archive and result folders from the current configuration. The selection
            /// dialog starts in the front test data's folder, or on the desktop if that folder no
            /// longer exists. The read dialog has no cancel button, so a false result counts as
            /// failure.
            /// </summary>
            private eFuncResult ReloadResultFiles_Exec(bool IncludeSubdirectories_F, bool IncludeSubdirectories_B, bool GroupingByLots, bool AutoRead)
            {
                if (ViewModelBase.MainData == null)
                {
                    return eFuncResult.Failed;
                }

                try
                {
                    if (!IsFileOpened)
                    {
                        return eFuncResult.Failed;
                    }

                    OnFileOpening();

                    string HPMPath = ViewModelBase.MainData.HPAData.GetHPMPath();
                    string TestDataPath_F = ViewModelBase.MainData.HPAData.GetTestDataPath(eSurface.Front);
                    string TestDataPath_B = ViewModelBase.MainData.HPAData.GetTestDataPath(eSurface.Back);

                    // ToList copies each surface's folder list, so the selection works on its own
                    // lists.
                    var ResultFolderPath_F = ViewModelBase.MainData.GetAllDataSet(eSurface.Front).AnalyzingConfig.ResultFileFolder.ToList();
                    var ResultFolderPath_B = ViewModelBase.MainData.GetAllDataSet(eSurface.Back).AnalyzingConfig.ResultFileFolder.ToList();

                    string RootPath = Path.GetDirectoryName(ViewModelBase.MainData.GetAllDataSet(eSurface.Front).AnalyzingConfig.TestDataPath);
                    if (!(Directory.Exists(RootPath)))
                    {
                        RootPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    }

                    if (!SelectDataSet(out var Param_F, out var Param_B, TestDataPath_F, TestDataPath_B, ResultFolderPath_F, ResultFolderPath_B, IncludeSubdirectories_F, IncludeSubdirectories_B, GroupingByLots, AutoRead, true, RootPath))
                    {
                        return eFuncResult.Canceled;
                    }
                    // Each returned parameter gets the original test-data path from the current
                    // configuration, so the reload stays tied to the same source.
                    if (Param_F != null)
                    {
                        Param_F.TestDataPath_Original = ViewModelBase.MainData.GetAllDataSet(eSurface.Front).AnalyzingConfig.TestDataPath;
                    }
                    if (Param_B != null)
                    {
                        Param_B.TestDataPath_Original = ViewModelBase.MainData.GetAllDataSet(eSurface.Back).AnalyzingConfig.TestDataPath;
                    }

                    var Dialog = new DialogReadFiles() { Owner = ViewModelBase.Main, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    Dialog.Param_Front = Param_F;
                    Dialog.Param_Back = Param_B;
                    Dialog.ViewModel.Mode = DialogReadFiles.eMode.R_S;
                    Dialog.ViewModel.ResultSurf = Param_B == null ? DialogReadFiles.eResultSurf.F : DialogReadFiles.eResultSurf.F_B;
                    Dialog.ViewModel.UseCancelButton = false;
                    Dialog.ViewModel.UseCompleteButton = false;

                    if (Dialog.ShowDialog() == false)
                    {
                        return eFuncResult.Failed;
                    }

                    UnreadFileCheck();
                    // A reload counts as a change, so closing afterwards will prompt to save.
                    RaisePAUpdated(this, new PAUpdateParam() { IsTestDataUpdated = true, IsResultDataUpdated = true });
                    OnFileOpened();
                    ReadFileCheck();
                    IsDataUpdated = true;
                }
                catch (Exception ex)
                {
                    if (ViewModelBase.AppConfig.SecurityLevel == eSecurityLevel.Debug)
                    {
                        DebugTextViewer.ShowDialog(ex);
                    }
                    return eFuncResult.Failed;
                }

                return eFuncResult.Successed;
            }

            /// <summary>
            /// Saves over the current archive, or falls back to Save As when that file no longer
            /// exists. The creation time is captured before writing and restored afterwards, while
            /// write and access times become now. The history keeps the original creation date but
            /// sorts the file as just used.
            /// </summary>
            private eFuncResult SaveHPA()
            {
                string HPAPath = ViewModelBase.MainData.HPAData.HPAFilePath;
                if (File.Exists(HPAPath))
                {
                    DateTime orgCreationTime = File.GetCreationTime(HPAPath);

                    // CanSaveFile can veto the save before OnFileSaving runs. Once OnFileSaving
                    // has run, OnFileSaved always follows through finally.
                    var res = CanSaveFile;
                    if (res == false)
                    {
                        return eFuncResult.Canceled;
                    }

                    var ret = eFuncResult.Failed;
                    try
                    {
                        OnFileSaving(false);
                        ret = SaveHPA_Exec(HPAPath);
                        if (ret == eFuncResult.Successed)
                        {
                            var now = DateTime.Now;
                            File.SetCreationTime(HPAPath, orgCreationTime);
                            File.SetLastWriteTime(HPAPath, now);
                            File.SetLastAccessTime(HPAPath, now);
                        }
                        return ret;
                    }
                    finally
                    {
                        OnFileSaved(false);
                    }
                }
                else
                {
                    return SaveAsHPA();
                }
            }
            /// <summary>
            /// Proposes "&lt;front test-data file name&gt;_&lt;today as yyyyMMdd&gt;" in the
            /// current archive's folder if it exists, otherwise in the test data's folder. A new
            /// archive gets all three timestamps set to the save time.
            /// </summary>
            private eFuncResult SaveAsHPA()
            {
                var ofd = new SaveFileDialog();
                ofd.Filter = "HPA file(*.hpa)|*.hpa";

                var filename = Path.GetFileNameWithoutExtension(ViewModelBase.MainData.DataSet_Front.AnalyzingConfig.TestDataPath) + "_" + DateTime.Now.ToString("yyyyMMdd");

                var defaultFolder = "";
                var HPAPath = ViewModelBase.MainData.HPAData.HPAFilePath;
                var TestDataPath = ViewModelBase.MainData.DataSet_Front.AnalyzingConfig.TestDataPath;

                if (!string.IsNullOrEmpty(HPAPath) && File.Exists(HPAPath))
                {
                    defaultFolder = Path.GetDirectoryName(HPAPath);
                }
                else if (!string.IsNullOrEmpty(TestDataPath) && File.Exists(TestDataPath))
                {
                    defaultFolder = Path.GetDirectoryName(TestDataPath);
                }

                ofd.FileName = filename;
                if (!string.IsNullOrEmpty(defaultFolder) && Directory.Exists(defaultFolder))
                {
                    ofd.InitialDirectory = defaultFolder;
                }

                var res = CanSaveFile;
                if (res == false)
                {
                    return eFuncResult.Canceled;
                }

                OnFileSaving(true);

                // Cancelling the dialog still pairs OnFileSaving with OnFileSaved(true) and
                // returns Canceled, which makes CloseDate keep the data open.
                if (ofd.ShowDialog() == true)
                {
                    var path = ofd.FileName;
                    var ret = SaveHPA_Exec(path);
                    if(ret == eFuncResult.Successed)
                    {
                        var now = DateTime.Now;
                        File.SetCreationTime(path, now);
                        File.SetLastWriteTime(path, now);
                        File.SetLastAccessTime(path, now);
                    }
                    return ret;
                }
                else
                {
                    OnFileSaved(true);
                    return eFuncResult.Canceled;
                }

            }
            /// <summary>
            /// Writes the HPM, closes both result buffers, then packs the archive in a
            /// BackgroundWorker behind a modal wait dialog. The buffers that were open before are
            /// reopened in finally with their remembered paths, whether packing succeeded, failed
            /// or threw.
            /// </summary>
            private eFuncResult SaveHPA_Exec(string HPAPath)
            {
                // Recorded before closing so finally restores exactly the buffers that were open.
                bool bOpen_Front = MainData.DataSet_Front.IsResultBufferOpened();
                bool bOpen_Back = MainData.DataSet_Back.IsResultBufferOpened();

                string path_F = MainData.DataSet_Front.HPRFilePath;
                string path_B = MainData.DataSet_Back.HPRFilePath;

                try
                {
                    MainData.SaveHPMData(MainData.HPMData.HPMFilePath, null);

                    MainData.DataSet_Front.CloseResultBuffer();
                    MainData.DataSet_Back.CloseResultBuffer();

                    // Set by the worker's lambda and read only after the wait dialog returns. It
                    // stays false if Create never reports success.
                    bool Saved = false;
                    BackgroundWorker LoadingWorker = new BackgroundWorker();
                    LoadingWorker.DoWork += (sender, e) =>
                    {
                        Saved = MainData.HPAData.Create(HPAPath);
                    };

                    // The wait dialog is given the worker and shows the saving message with an
                    // indeterminate bar and no cancel option.
                    PAUIModule.Common.DialogBackgroundWorkerWait DialogWindow = new PAUIModule.Common.DialogBackgroundWorkerWait(LoadingWorker);

                    DialogWindow.Owner = ViewModelBase.Main;
                    DialogWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    DialogWindow.ViewModel.IsIndeterminate = true;
                    DialogWindow.ViewModel.IsCancelButtonEnabled = false;
                    DialogWindow.ViewModel.ShowCancelButton = false;
                    DialogWindow.ViewModel.Message = Properties.Resources.MainWindow_SavingData;
                    DialogWindow.ShowDialog();

                    if (!Saved)
                    {
                        Common.MessageBox.Show(Properties.Resources.MainWindow_SaveFileFail, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        return eFuncResult.Failed;
                    }
                }
                catch
                {
                    Common.MessageBox.Show(Properties.Resources.MainWindow_SaveFileFail, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                    return eFuncResult.Failed;
                }
                finally
                {
                    if (bOpen_Front)
                    {
                        MainData.DataSet_Front.OpenResultBuffer(path_F, false);
                    }
                    if (bOpen_Back)
                    {
                        MainData.DataSet_Back.OpenResultBuffer(path_B, false);
                    }
                }

                // After a successful save the archive is recorded in history, settings are saved
                // through the broadcast, and the document is marked clean.
                AddHistory(HPAPath);
                RaisePAUpdated(this, new PAUpdateParam() { IsAppConfigUpdated = true});
                IsDataUpdated = false;

                UpdateIsFileOpened();
                return eFuncResult.Successed;

            }

            /// <summary>
            /// Acts on the state chosen in CloseCheck. If CanCloseFile returns false the result is
            /// Canceled; null counts as allowed. With Close_Save the data is closed only when
            /// SaveHPA succeeds, so a cancelled Save As leaves the file open and passes Canceled
            /// back to the caller. A Canceled state closes nothing and returns Failed.
            /// </summary>
            public eFuncResult CloseDate(eCloseState State)
            {
                var Result = eFuncResult.Failed;
                bool? target = false;
                switch (State)
                {
                    case eCloseState.Canceled:
                        Result = eFuncResult.Failed;
                        break;
                    case eCloseState.Close_NoSave:
                        target = CanCloseFile;
                        if (target.HasValue && target.Value == false)
                        {
                            return eFuncResult.Canceled;
                        }
                        OnFileClosing();
                        ViewModelBase.MainData.CloseData(ViewModelBase.AppConfig);
                        Result = eFuncResult.Successed;
                        OnFileClosed();
                        break;
                    case eCloseState.Close_Save:
                        target = CanCloseFile;
                        if (target.HasValue && target.Value == false)
                        {
                            return eFuncResult.Canceled;
                        }
                        OnFileClosing();
                        // SaveHPA turns into Save As when the archive path no longer exists.
                        Result = SaveHPA();
                        if (Result == eFuncResult.Successed)
                        {
                            ViewModelBase.MainData.CloseData(ViewModelBase.AppConfig);
                        }
                        OnFileClosed();
                        break;
                }
                UpdateIsFileOpened();
                return Result;
            }

            /// <summary>
            /// Prompts only when a file is open, has unsaved changes and the edition is not the
            /// sample. Otherwise closing goes ahead without saving. Cancel is the default button,
            /// and any answer other than Yes or No counts as Canceled.
            /// </summary>
            public eCloseState CloseCheck()
            {
                var CloseState = eCloseState.Canceled;
                if (IsFileOpened && IsDataUpdated && Edition.IsSample == false)
                {
                    var result = Common.MessageBox.Show(Properties.Resources.MainWindow_CloseCheckMessage,
                        Properties.Resources._Question,
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            CloseState = eCloseState.Close_Save;
                            break;
                        case MessageBoxResult.No:
                            CloseState = eCloseState.Close_NoSave;
                            break;
                        case MessageBoxResult.Cancel:
                        default:
                            CloseState = eCloseState.Canceled;
                            break;
                    }
                }
                else
                {
                    CloseState = eCloseState.Close_NoSave;
                }
                return CloseState;
            }

            /// <summary>
            /// Removing before adding keeps one entry per path. Paths that no longer exist are
            /// dropped rather than re-added, and the sample edition never records history.
            /// </summary>
            private void AddHistory(string HPAPath)
            {
                if (Edition.IsSample)
                {
                    return;
                }

                if (ViewModelBase.AppConfig.History.Has(HPAPath))
                {
                    ViewModelBase.AppConfig.History.Remove(HPAPath);
                }
                if (File.Exists(HPAPath))
                {
                    ViewModelBase.AppConfig.History.Add(HPAPath);
                }
            }

            /// <summary>
            /// Reads settings from local application data, or in portable mode from the executable
            /// folder's file seeded with the local values through SetupAsPortable. A missing file
            /// gives defaults and a language prompt; an unreadable one gives defaults after an
            /// error message. The security level is then normalised, the temp root is reset if it
            /// is missing, and a stored license that does not verify is cleared.
            /// </summary>
            private void LoadAppConfig(bool AsPortable)
            {
                var AppDataBasePath = Library.GetLocalAppDataPath();
                if (!Directory.Exists(AppDataBasePath))
                {
                    try
                    {
                        Directory.CreateDirectory(AppDataBasePath);
                    }
                    catch
                    {
                        //なにもしない。
                    }
                }

                string AppConfigLocalPath = Path.Combine(AppDataBasePath, APP_CONFIG_FILE);
                string AppConfigPortablePath = Path.Combine(ExePath, APP_CONFIG_FILE);

                // Set when the settings file for the current mode does not exist, that is, on the
                // first start in that mode.
                var Initialize = false;
                if (!AsPortable)
                {
                    if (!File.Exists(AppConfigLocalPath))
                    {
                        Initialize = true;
                    }
                }
                else
                {
                    if (!File.Exists(AppConfigPortablePath))
                    {
                        Initialize = true;
                    }
                }

                // The local file is always read, because portable settings inherit from it.
                var AppConf_Local = ReadAppConfig(AppConfigLocalPath);
                AppConfig AppConf_Portable = null;
                if (AsPortable)
                {
                    AppConf_Portable = ReadAppConfig(AppConfigPortablePath); //Portable版の場合は、Localの値を引き継ぐ
                    AppConf_Portable?.SetupAsPortable(AppConf_Local);
                }

                var AppConf = AsPortable ? AppConf_Portable : AppConf_Local;

                if (AppConf == null)
                {
                    Common.MessageBox.Show(Properties.Resources.MainWindow_ReadAppConfFail, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                    AppConf = new AppConfig();
                }

                // On first start the chosen language is applied only if the dialog is confirmed;
                // otherwise the default stays.
                if (Initialize)
                {
                    var Dialog = new DialogSelectLanguage();
                    if (Dialog.ShowDialog() == true)
                    {
                        AppConf.Localize = Dialog.ViewModel.Localize;
                    }
                }

                // With KeepSecurityLevel off, every start drops to EndUser. With it on, Debug
                // survives only with KeepDebugLevel, EndUser stays, and General or any unknown
                // value is replaced by the same level Debug falls back to.
                if (AppConf.KeepSecurityLevel)
                {
                    switch (AppConf.SecurityLevel)
                    {
                        case eSecurityLevel.Debug:
                            if (!AppConf.KeepDebugLevel)
                            {
                                AppConf.SecurityLevel = eSecurityLevel.Brilavel;
                            }
                            break;
                        case eSecurityLevel.EndUser:
                        case eSecurityLevel.Brilavel:
                            break;
                        case eSecurityLevel.General:
                        default:
                            AppConf.SecurityLevel = eSecurityLevel.Brilavel;
                            break;
                    }
                }
                else
                {
                    AppConf.SecurityLevel = eSecurityLevel.EndUser;
                }

                AppConfig_Main = AppConf;

                if (ViewModelBase.AppConfig != null && !System.IO.Directory.Exists(ViewModelBase.AppConfig.TmpRootDir))
                {
                    ViewModelBase.AppConfig.ResetTmpRootDir();
                }

                // A stored license text that does not verify as valid is removed from the license
                // manager.
                if(ViewModelBase.MainData.LicenseManager.VerifyLicenseText(ViewModelBase.AppConfig.LicenseText) != eActivateLicenseResult.Valid)
                {
                    ViewModelBase.MainData.LicenseManager.ClearLicense();
                }

                RaisePAUpdated(new PAUpdateParam() { IsAppConfigUpdated = true });
            }
            /// <summary>
            /// Returns a default AppConfig when the file is missing and null when it cannot be read
            /// or parsed, so callers can tell a missing file from a bad one. Successfully parsed
            /// settings pass through AmendAppConfig.
            /// </summary>
            private AppConfig ReadAppConfig(string AppConfigPath)
            {
                AppConfig AppConf = null;
                if (!File.Exists(AppConfigPath))
                {
                    return new AppConfig();
                }
                try
                {
                    string AppConfStr;
                    using (var fileStream =
                        new FileStream(AppConfigPath, FileMode.Open))
                    using (var reader = new StreamReader(fileStream))
                    {
                        AppConfStr = reader.ReadToEnd();
                    }

                    // Any exception while reading, parsing or amending makes this return null.
                    AppConf = AppConfig.Create(AppConfStr);

                    AmendAppConfig(AppConf);
                }
                catch
                {
                    return null;
                }

                return AppConf;
            }

            private void AmendAppConfig(AppConfig AppConf)
            {
                if (AppConf.UpdatedPCVer < new System.Version(2, 2, 0, 0))
                {
                    AppConf.StepMeasStatFilter.OmitJudgment.Add(PAData.eJudgmentCodeStep.NG);
                    AppConf.StepMeasStatFilter.OmitOJudgment.Add("");
                    if (AppConf.StepMeasStatFilter.UseStepMeasStatJudgFilter)
                    {
                        AppConf.StepMeasStatFilter.UseStepMeasStatOJudgFilter = false;
                    }
                }
            }

            /// <summary>
            /// Writes to the executable folder in portable mode, skipping the save if that folder
            /// is gone, and to local application data otherwise, creating that folder if needed.
            /// The running version is stamped first so the next load knows which amendments apply.
            /// FileMode.Create replaces the previous file, and write errors are ignored.
            /// </summary>
            private void SaveAppConfig()
            {
                if (ViewModelBase.AppConfig != null)
                {
                    var AppConfigPath = "";
                    if (Edition.IsPortable)
                    {
                        if (!System.IO.Directory.Exists(ExePath))
                        {
                            return;
                        }
                        AppConfigPath = Path.Combine(ExePath, APP_CONFIG_FILE);
                    }
                    else
                    {
                        var AppDataBasePath = Library.GetLocalAppDataPath();
                        AppConfigPath = Path.Combine(AppDataBasePath, APP_CONFIG_FILE);

                        if (!Directory.Exists(AppDataBasePath))
                        {
                            try
                            {
                                Directory.CreateDirectory(AppDataBasePath);
                            }
                            catch
                            {
                                //なにもしない
                            }
                        }
                    }

                    try
                    {
                        ViewModelBase.AppConfig.SetPCVersion();
                        using (var fileStream =
                            new FileStream(AppConfigPath, FileMode.Create))
                        using (var writer = new StreamWriter(fileStream))
                        {
                            writer.Write(ViewModelBase.AppConfig.ConvertToXmlString());
                        }
                    }
                    catch
                    {
                        return;
                    }
                }
            }

            /// <summary>
            /// Falls back to English when there are no settings or the language is unknown. The
            /// number format is changed so NaN and infinities print as short labels and numbers
            /// print without group separators. The culture is then applied to resources, to the
            /// current thread and as the default for new threads, and date formats are refreshed.
            /// </summary>
            public void ExecuteLocalize()
            {
                eLocalize Culture = eLocalize.Eng;

                if (ViewModelBase.AppConfig != null)
                {
                    Culture = ViewModelBase.AppConfig.Localize;
                }

                CultureInfo cInfo = null;
                switch (Culture)
                {
                    case eLocalize.Eng:
                        cInfo = CultureInfo.CreateSpecificCulture("en-US");
                        break;
                    case eLocalize.Jpn:
                        cInfo = CultureInfo.CreateSpecificCulture("ja-JP");
                        break;
                    case eLocalize.ChnSimple:
                        cInfo = CultureInfo.CreateSpecificCulture("zh-CN");
                        break;
                    case eLocalize.ChnTrad:
                        cInfo = CultureInfo.CreateSpecificCulture("zh-TW");
                        break;
                    case eLocalize.Kor:
                        cInfo = CultureInfo.CreateSpecificCulture("ko-KR");
                        break;
                    default:
                        cInfo = CultureInfo.CreateSpecificCulture("en-US");
                        break;
                }
                // These overrides apply whichever language was chosen. For example, 12345
                // formatted with N0 prints as "12345".
                cInfo.NumberFormat.NaNSymbol = "(N/A)";
                cInfo.NumberFormat.NegativeInfinitySymbol = "-Inf.";
                cInfo.NumberFormat.PositiveInfinitySymbol = "+Inf.";
                cInfo.NumberFormat.NumberGroupSeparator = "";
                cInfo.NumberFormat.PercentGroupSeparator = "";
                PAUIModule.Properties.Resources.Culture = cInfo; //個別のLabelのLanguage設定で切り替える事は不可だった。
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cInfo;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cInfo;
                System.Globalization.CultureInfo.CurrentCulture = cInfo;
                System.Globalization.CultureInfo.CurrentUICulture = cInfo;
                Library.UpdateDateTimeFormat(AppConfig);
            }

            /// <summary>
            /// Debug level shows the full version string. A Branch.txt file beside the executable
            /// names a branch: its first trimmed line is shown unless it is "master" or ends with
            /// "_prototype". An empty file makes FirstOrDefault return null, Trim then throws, and
            /// the branch is hidden. With no file, ShowBranch keeps its current value.
            /// </summary>
            public void UpdateVersion()
            {
                if (ViewModelBase.AppConfig.SecurityLevel != eSecurityLevel.Debug)
                {
                    VersionStr = "Version " + VersionChecker.CurrentVersionStr;
                }
                else
                {
                    VersionStr = "Version " + VersionChecker.CurrentVersionFullStr;
                }

                var PathBranch = System.IO.Path.Combine(ExePath, "Branch.txt");
                if (System.IO.File.Exists(PathBranch))
                {
                    try
                    {
                        var strBranch = System.IO.File.ReadAllLines(PathBranch).FirstOrDefault().Trim();
                        if (strBranch.Equals("master") || strBranch.EndsWith("_prototype"))
                        {
                            ShowBranch = false;
                        }
                        else
                        {
                            ShowBranch = true;
                            BranchStr = strBranch;
                        }
                    }
                    catch
                    {
                        ShowBranch = false;
                    }
                }
            }

            /// <summary>
            /// Runs only when a newer version exists, its setup file is downloaded, the user
            /// confirms, and the current data closed successfully. The app is then asked to close
            /// through CloseApp and the downloaded setup is started. A false return means nothing
            /// was changed.
            /// </summary>
            public bool RunAutoVersionUp()
            {
                if (VersionChecker.ExistNewVersion == false)
                {
                    return false;
                }
                if (File.Exists(VersionChecker.LatestSetupPath) == false)
                {
                    return false;
                }

                MessageBoxResult ans = Common.MessageBox.Show(Properties.Resources.MainWindow_Message_CloseAppForAutoUp, Properties.Resources._Question, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (ans != MessageBoxResult.OK)
                {
                    return false;
                }

                var CloseState = CloseCheck();
                if (CloseState == eCloseState.Canceled)
                {
                    return false;
                }
                var res = CloseDate(CloseState);
                if (res != eFuncResult.Successed)
                {
                    return false;
                }

                // Ask the window to close first, then start the downloaded setup.
                CloseApp?.Invoke();

                Process.Start(VersionChecker.LatestSetupPath);
                return true;
            }

            /// <summary>
            /// For each surface in use, automatic placement is tried first, and the edit dialog
            /// appears only if it fails. Cancelling either dialog returns false, and the caller
            /// then discards the new data.
            /// </summary>
            private bool EditPieceLocation()
            {
                if(MainData == null)
                {
                    return false;
                }

                DialogPieceLocationEdit Dialog = null;
                if (!AutoSetPieceLocation(eSurface.Front))
                {
                    Dialog = new DialogPieceLocationEdit(MainData.DataSet_Front);
                    Dialog.Owner = ViewModelBase.Main;
                    Dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    if (Dialog.ShowDialog() == true)
                    {
                        Dialog.UpdateLocationData();
                    }
                    else
                    {
                        //キャンセルが入った場合は動作停止
                        return false;
                    }
                }
                // The back surface is handled only when the data has one.
                if (MainData.HasBack)
                {
                    if (!AutoSetPieceLocation(eSurface.Back))
                    {
                        Dialog = new DialogPieceLocationEdit(MainData.DataSet_Back);
                        Dialog.Owner = ViewModelBase.Main;
                        Dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        if (Dialog.ShowDialog() == true)
                        {
                            Dialog.UpdateLocationData();
                        }
                        else
                        {
                            //キャンセルが入った場合は動作停止
                            return false;
                        }
                    }
                }

                return true;
            }
            private bool AutoSetPieceLocation(eSurface Surf)
            {
                if (MainData == null)
                {
                    return false;
                }
                var AD = MainData.GetAllDataSet(Surf);
                return AD.AutoSetPieceLocation();
            }

            /// <summary>
            /// Gathers result files left unread on either surface, removing duplicates through the
            /// set. It lists them, sorted with LogicalStringComparer, in a modal dialog. Nothing is
            /// shown when every file was read.
            /// </summary>
            private void UnreadFileCheck()
            {
                var UnreadFiles = new HashSet<string>();

                foreach(var File in ViewModelBase.MainData.DataSet_Front.AnalyzingConfig.UnreadResultFiles)
                {
                    UnreadFiles.Add(File);
                }

                foreach (var File in ViewModelBase.MainData.DataSet_Back.AnalyzingConfig.UnreadResultFiles)
                {
                    UnreadFiles.Add(File);
                }

                if (UnreadFiles.Any())
                {
                    var wnd = new PAUIModule.SelectFile.DialogUnreadResults();
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    wnd.Owner = ViewModelBase.Main;
                    foreach (var file in UnreadFiles.OrderBy((e)=>e, new PAData.Common.LogicalStringComparer()))
                    {
                        wnd.ViewModel.UnreadFiles.Add(file);
                    }
                    wnd.ShowDialog();
                }

            }

            /// <summary>
            /// Counts distinct result files per kind across all front-surface results and shows the
            /// totals in a slide-in for 5 seconds. When the module, net, piece and step sets are
            /// all empty, a no-results notice is shown instead.
            /// </summary>
            private void ReadFileCheck()
            {
                var GroupFile = new HashSet<string>();
                var ModuleFile = new HashSet<string>();
                var NetFile = new HashSet<string>();
                var PieceFile = new HashSet<string>();
                var StepFile = new HashSet<string>();

                // Only front-surface results are examined, and entries without a result file are
                // skipped.
                foreach(var Result in ViewModelBase.MainData.DataSet_Front.GetResultDetail(ViewModelBase.MainData.GetResultIDAll(eSurface.Front)).Select((e)=>e.ResultFile))
                {
                    if(Result == null)
                    {
                        continue;
                    }
                    foreach(var f in Result.GetGroupFileList())
                    {
                        GroupFile.Add(f);
                    }
                    foreach (var f in Result.GetModuleFileList())
                    {
                        ModuleFile.Add(f);
                    }
                    foreach (var f in Result.GetNetFileList())
                    {
                        NetFile.Add(f);
                    }
                    foreach (var f in Result.GetPieceFileList())
                    {
                        PieceFile.Add(f);
                    }
                    foreach (var f in Result.GetStepFileList())
                    {
                        StepFile.Add(f);
                    }
                }

                GroupFile.Clear();
                var sb = new StringBuilder();
                if (ModuleFile.Any() || NetFile.Any() || PieceFile.Any() || StepFile.Any())
                {

                    sb.Append(Properties.Resources.MainWindow_FilesRead);
                    if (GroupFile.Any())
                    {
                        sb.Append("\r\n" + GroupFile.Count.ToString() + Properties.Resources.MainWindow_GroupResults);
                    }
                    if (ModuleFile.Any())
                    {
                        sb.Append("\r\n" + ModuleFile.Count.ToString() + Properties.Resources.MainWindow_ModuleResults);
                    }
                    if (NetFile.Any())
                    {
                        sb.Append("\r\n" + NetFile.Count.ToString() +Properties.Resources.MainWindow_NetResults);
                    }
                    if (PieceFile.Any())
                    {
                        sb.Append("\r\n" + PieceFile.Count.ToString() + Properties.Resources.MainWindow_PieceResults);
                    }
                    if (StepFile.Any())
                    {
                        sb.Append("\r\n" + StepFile.Count.ToString() + Properties.Resources.MainWindow_StepResults);
                    }
                }
                else
                {
                    sb.Append(Properties.Resources.MainWindow_NoResults);
                }

                var textBlock = new TextBlock()
                {
                    Text = sb.ToString(),
                    MinHeight = 80,
                    MinWidth = 200,
                };
                MainWindow.Main.ShowSlideInMessage(textBlock, new Thickness(10), eMessageStyle.Info, SlideInMessage.eShowPosition.BottomRight, 5);
            }

            #endregion
            #region "event handler"
            /// <summary>
            /// Keeps AnyRecentUsedFiles in step with the list, including during the clear and
            /// refill in UpdateHistory.
            /// </summary>
            private void HistoryItem_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                RaisePropertyChanged("AnyRecentUsedFiles");
            }
            /// <summary>
            /// Runs on every license change. The new text is copied into settings, the SD display
            /// follows Pro availability, and the title and status line refresh. For an open file
            /// the statistics are rebuilt with a dialog that cannot be cancelled. A slide-in then
            /// shows the new license details.
            /// </summary>
            private void LicenseManager_LicenseChanged(object sender, EventArgs e)
            {
                AppConfig.LicenseText = MainData.LicenseManager.LicenseText;
                StepResultIDStat.ShowSD = ViewModelBase.MainData.CanUseProFunc();

                UpdateAppTitle();
                UpdateLicenseInfoStr();
                if (IsFileOpened)
                {
                    ViewModelBase.MainData.ClearStatData();
                    var Dialog = new DialogReadFiles();
                    Dialog.Owner = MainWindow.Main;
                    Dialog.ViewModel.Mode = DialogReadFiles.eMode.S;
                    Dialog.ViewModel.UseCancelButton = false;
                    Dialog.ViewModel.UseCompleteButton = false;
                    Dialog.ShowDialog();
                }
                RaisePAUpdated(new PAUpdateParam() { IsLicenseUpdated = true });
                var grid = new System.Windows.Controls.Grid();
                var textBlock = new System.Windows.Controls.TextBlock();
                var infoContent = new LicenseInfo();
                grid.Children.Add(textBlock);
                grid.Children.Add(infoContent);
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                grid.MinWidth = 300;
                grid.MinHeight = 150;

                textBlock.Text = Properties.Resources.MainWindow_Message_LicenseUpdate;

                textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                textBlock.Margin = new Thickness(3);
                Grid.SetColumn(textBlock, 0);

                infoContent.ViewModel.UpdateLicenseInfo();

                Grid.SetRow(infoContent, 1);

                MainWindow.Main?.ShowSlideInMessage(grid, new Thickness(10), MainWindow.eMessageStyle.Info, SlideInMessage.eShowPosition.BottomRight, 5);
            }
            /// <summary>
            /// Only raises the notification; the string is computed each time MemoryUsage is read.
            /// </summary>
            private void MemUsageTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                RaisePropertyChanged(nameof(MemoryUsage));
            }

            #region "execute command"
            #region"Exit"
            /// <summary>
            /// Each command is created on first access and cached in its backing field.
            /// </summary>
            public DelegateCommand ExitCommand => _ExitCommand ?? (_ExitCommand = new DelegateCommand(ExecuteExitCommand, CanExecuteExitCommand));
            DelegateCommand _ExitCommand;

            void ExecuteExitCommand()
            {
                ExitCommandExecuted?.Invoke(this, EventArgs.Empty);
            }

            bool CanExecuteExitCommand()
            {
                if (NowAccessingData)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"ChangeAuthority"
            public DelegateCommand ChangeAuthorityCommand => _ChangeAuthorityCommand ?? (_ChangeAuthorityCommand = new DelegateCommand(ExecuteChangeAuthorityCommand, CanExecuteChangeAuthorityCommand));
            DelegateCommand _ChangeAuthorityCommand;

            /// <summary>
            /// A confirmed dialog broadcasts a settings change, which saves settings and refreshes
            /// debug visibility and the version text.
            /// </summary>
            void ExecuteChangeAuthorityCommand()
            {
                var Dialog = new DialogChangeAuthorityLevel();
                Dialog.Owner = Main;
                Dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                if (Dialog.ShowDialog() == true)
                {
                    RaisePAUpdated(new PAUpdateParam() { IsAppConfigUpdated = true });
                }

            }

            bool CanExecuteChangeAuthorityCommand()
            {
                if (NowAccessingData)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"LicenseActivation"
            public DelegateCommand LicenseActivationCommand => _LicenseActivationCommand ?? (_LicenseActivationCommand = new DelegateCommand(ExecuteLicenseActivationCommand, CanExecuteLicenseActivationCommand));
            DelegateCommand _LicenseActivationCommand;

            void ExecuteLicenseActivationCommand()
            {
                var licenseWindow = new LicenseActivationWindow();
                licenseWindow.Owner = ViewModelBase.Main;
                licenseWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                licenseWindow.ShowDialog();
                // The license is checked again once the window closes, whatever happened in it.
                ViewModelBase.MainData.LicenseManager.Check();
            }

            bool CanExecuteLicenseActivationCommand()
            {
                if (NowAccessingData)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"ChangePage"
            public DelegateCommand<MainWindow.eDispPage?> ChangePageCommand => _ChangePageCommand ?? (_ChangePageCommand = new DelegateCommand<MainWindow.eDispPage?>(ExecuteChangePageCommand, CanExecuteChangePageCommand));
            DelegateCommand<MainWindow.eDispPage?> _ChangePageCommand;
            /// <summary>
            /// A null parameter goes to SelectFile.
            /// </summary>
            void ExecuteChangePageCommand(MainWindow.eDispPage? DispPage)
            {
                PageChange?.Invoke(this, DispPage ?? eDispPage.SelectFile);
            }
            /// <summary>
            /// SelectFile, Debug and AppConfig only need no operation to be running. Every other
            /// page, and a null parameter, also need an open file.
            /// </summary>
            bool CanExecuteChangePageCommand(MainWindow.eDispPage? DispPage)
            {
                switch (DispPage)
                {
                    case eDispPage.SelectFile:
                    case eDispPage.Debug:
                    case eDispPage.AppConfig:
                        if (NowAccessingData)
                        {
                            return false;
                        }
                        return true;
                    default:
                        break;
                }

                if (NowAccessingData)
                {
                    return false;
                }

                if (!IsFileOpened)
                {
                    return false;
                }

                return true;
            }
            #endregion
            #region"About"
            public DelegateCommand AboutCommand => _AboutCommand ?? (_AboutCommand = new DelegateCommand(ExecuteAboutCommand));
            DelegateCommand _AboutCommand;
            void ExecuteAboutCommand()
            {
                var DialogVersion = new PAUIModule.Version.DialogVersion();
                DialogVersion.Owner = ViewModelBase.Main;
                DialogVersion.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                DialogVersion.ShowDialog();
            }

            bool CanExecuteAboutCommand()
            {
                if (NowAccessingData)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"CreateNewFile"
            public DelegateCommand CreateNewFileCommand => _CreateNewFileCommand ?? (_CreateNewFileCommand = new DelegateCommand(ExecuteCreateNewFileCommand, CanExecuteCreateNewFileCommand));
            DelegateCommand _CreateNewFileCommand;

            /// <summary>
            /// Each execute method repeats the NowAccessingData check, holds the flag for the whole
            /// operation and clears it in finally. A second invocation during a dialog therefore
            /// returns at once, and the setter disables bound commands meanwhile.
            /// </summary>
            void ExecuteCreateNewFileCommand()
            {
                if (NowAccessingData)
                {
                    return;
                }
                try
                {
                    NowAccessingData = true;
                    OpenNewFile();
                }
                finally
                {
                    NowAccessingData = false;
                }
            }

            bool CanExecuteCreateNewFileCommand()
            {
                if (Edition.IsSample)
                {
                    return false;
                }
                if (NowAccessingData)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"OpenFile"
            public DelegateCommand OpenFileCommand => _OpenFileCommand ?? (_OpenFileCommand = new DelegateCommand(ExecuteOpenFileCommand, CanExecuteOpenFileCommand));
            DelegateCommand _OpenFileCommand;

            /// <summary>
            /// Asks about unsaved changes before showing the file dialog, but closes the current
            /// data only after a valid HPA file is chosen, so a cancelled dialog changes nothing.
            /// The loop reopens the dialog after each choice that is not an HPA file.
            /// </summary>
            void ExecuteOpenFileCommand()
            {
                if (NowAccessingData)
                {
                    return;
                }
                try
                {
                    NowAccessingData = true;
                    var CloseState = CloseCheck();
                    if (CloseState == eCloseState.Canceled)
                    {
                        return;
                    }

                    var FilePath = "";
                    var ofd = new OpenFileDialog();
                    ofd.Filter = "HPA file(*.hpa)|*.hpa";
                    while (true)
                    {
                        var res = ofd.ShowDialog();
                        if (res == false)
                        {
                            return;
                        }
                        if (DataDefine.IsHPAFile(ofd.FileName))
                        {
                            break;
                        }
                        Common.MessageBox.Show(Properties.Resources.MainWindow_MessageSelectHPA, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                    }
                    FilePath = ofd.FileName;
                    var ret = CloseDate(CloseState);
                    if (ret == eFuncResult.Successed)
                    {
                        // The close has already happened, so the open skips its own save prompt.
                        OpenExistFile(FilePath, true);
                    }
                }
                finally
                {
                    NowAccessingData = false;
                }
            }

            bool CanExecuteOpenFileCommand()
            {
                if (Edition.IsSample)
                {
                    return false;
                }
                if (NowAccessingData)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"OpenSampleFile"
            public DelegateCommand OpenSampleFileCommand => _OpenSampleFileCommand ?? (_OpenSampleFileCommand = new DelegateCommand(ExecuteOpenSampleFileCommand, CanExecuteOpenSampleFileCommand));
            DelegateCommand _OpenSampleFileCommand;

            /// <summary>
            /// Opens the first *.hpa file found directly in the sample folder.
            /// </summary>
            void ExecuteOpenSampleFileCommand()
            {
                if (!Edition.IsSample)
                {
                    return;
                }
                if (NowAccessingData)
                {
                    return;
                }
                try
                {
                    NowAccessingData = true;
                    var CloseState = CloseCheck();
                    if (CloseState == eCloseState.Canceled)
                    {
                        return;
                    }

                    var FilePath = "";
                    var Dir = Library.SampleDataDir;
                    if(Directory.Exists(Dir))
                    {
                        // Directory.GetFiles does not guarantee an order, so with several archives
                        // present any one of them may be chosen.
                        var File = Directory.GetFiles(Dir, "*.hpa", SearchOption.TopDirectoryOnly);
                        if(File.Any())
                        {
                            FilePath = File.FirstOrDefault();
                        }
                    }
                    var ret = CloseDate(CloseState);
                    if (ret == eFuncResult.Successed)
                    {
                        OpenExistFile(FilePath, true);
                    }
                }
                finally
                {
                    NowAccessingData = false;
                }
            }

            bool CanExecuteOpenSampleFileCommand()
            {
                if (!Edition.IsSample)
                {
                    return false;
                }
                if (NowAccessingData)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"ReloadResult"
            public DelegateCommand ReloadResultCommand => _ReloadResultCommand ?? (_ReloadResultCommand = new DelegateCommand(ExecuteReloadResultCommand, CanExecuteReloadResultCommand));
            DelegateCommand _ReloadResultCommand;

            void ExecuteReloadResultCommand()
            {
                if (NowAccessingData)
                {
                    return;
                }
                try
                {
                    NowAccessingData = true;
                    // Subdirectories are included unless the configuration explicitly says false,
                    // so a missing data set or configuration counts as true.
                    var IncludeSubdirectories_F = ViewModelBase.MainData.GetAllDataSet(eSurface.Front)?.AnalyzingConfig?.IncludeSubdirectories == false ? false : true;
                    var IncludeSubdirectories_B = ViewModelBase.MainData.GetAllDataSet(eSurface.Back)?.AnalyzingConfig?.IncludeSubdirectories == false ? false : true;

                    // Lot grouping is on only when the statistics range is Lot, and it is passed
                    // as the GroupingByLots argument.
                    var IncludeOLT = ViewModelBase.MainData.DataConfig?.StatRange == eStatRange.Lot ? true : false;

                    ReloadResultFiles(IncludeSubdirectories_F, IncludeSubdirectories_B, IncludeOLT);
                }
                finally
                {
                    NowAccessingData = false;
                }
            }

            bool CanExecuteReloadResultCommand()
            {
                if (Edition.IsSample)
                {
                    return false;
                }
                if (NowAccessingData)
                {
                    return false;
                }
                if (!IsFileOpened)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"OpenHistoryFile"
            public DelegateCommand<HistoryListItem> OpenHistoryFileCommand => _OpenHistoryFileCommand ?? (_OpenHistoryFileCommand = new DelegateCommand<HistoryListItem>(ExecuteOpenHistoryFile, CanExecuteOpenHistoryFile));
            DelegateCommand<HistoryListItem> _OpenHistoryFileCommand;

            /// <summary>
            /// Goes through the normal open path, including its save prompt.
            /// </summary>
            void ExecuteOpenHistoryFile(HistoryListItem Item)
            {
                if (NowAccessingData)
                {
                    return;
                }
                try
                {
                    NowAccessingData = true;
                    OpenExistFile(Item.HPAPath, false);
                }
                finally
                {
                    NowAccessingData = false;
                }
            }

            bool CanExecuteOpenHistoryFile(HistoryListItem Item)
            {
                if (NowAccessingData)
                {
                    return false;
                }

                return true;
            }
            #endregion

            #region"OpenByExplorer"
            public DelegateCommand<HistoryListItem> OpenByExplorerCommand => _OpenByExplorerCommand??(_OpenByExplorerCommand = new DelegateCommand<HistoryListItem>(ExecuteOpenByExplorerCommand));
            DelegateCommand<HistoryListItem> _OpenByExplorerCommand;

            /// <summary>
            /// "/select," makes Explorer open the containing folder with the file highlighted, and
            /// the quotes keep paths with spaces intact. A missing file or a failed start shows an
            /// error message.
            /// </summary>
            void ExecuteOpenByExplorerCommand(HistoryListItem Item)
            {
                var path = Item.HPAPath;
                try
                {
                    if (File.Exists(path))
                    {
                        Process.Start("EXPLORER.EXE", @"/select,""" + path + @"""");
                    }
                    else
                    {
                        Common.MessageBox.Show(Properties.Resources.SheetInfo_Message_FileDoesNotExist, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                    }
                }
                catch
                {
                    Common.MessageBox.Show(Properties.Resources.SheetInfo_Message_FileOpenError, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                }
            }
            #endregion
            #region"RemoveHistoryFile"
            public DelegateCommand<HistoryListItem> RemoveHistoryFileCommand => _RemoveHistoryFileCommand ?? (_RemoveHistoryFileCommand = new DelegateCommand<HistoryListItem>(ExecuteRemoveHistoryFile));
            DelegateCommand<HistoryListItem> _RemoveHistoryFileCommand;

            /// <summary>
            /// Removes the entry from settings and rebuilds the lists. The change is written to
            /// disk the next time settings are saved, for example when the window closes.
            /// </summary>
            void ExecuteRemoveHistoryFile(HistoryListItem Item)
            {
                if(Item == null)
                {
                    return;
                }
                AppConfig.History.Remove(Item.HPAPath);
                UpdateHistory();
            }
            #endregion
            #region"ClearHistoryFile"
            public DelegateCommand ClearHistoryFileCommand => _ClearHistoryFileCommand ?? (_ClearHistoryFileCommand = new DelegateCommand(ExecuteClearHistoryFile, CanExecuteClearHistoryFile));
            public DelegateCommand _ClearHistoryFileCommand;

            /// <summary>
            /// After confirmation the history is emptied, the selection is cleared and the commands
            /// are re-queried. A settings broadcast then saves the change at once.
            /// </summary>
            void ExecuteClearHistoryFile()
            {
                var Ret = Common.MessageBox.Show(Properties.Resources.ControlSelectFile_ClearHistory,
                            Properties.Resources._Question, MessageBoxButton.OKCancel,
                            MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (Ret == MessageBoxResult.OK)
                {
                    if (AppConfig == null)
                    {
                        return;
                    }
                    AppConfig.History.Clear();
                    UpdateHistory();
                    SelectedHistoryItem = null;
                    OpenHistoryFileCommand.RaiseCanExecuteChanged();
                    ClearHistoryFileCommand.RaiseCanExecuteChanged();
                    RaisePAUpdated(this, new PAUpdateParam() { IsAppConfigUpdated = true });
                }
            }

            /// <summary>
            /// Disabled in portable mode.
            /// </summary>
            bool CanExecuteClearHistoryFile()
            {
                return CanRemoveHistory;
            }
            #endregion
            #region"SaveHPA"
            public DelegateCommand SaveHPAFileCommand => _SaveHPAFileCommand ?? (_SaveHPAFileCommand = new DelegateCommand(ExecuteSaveHPAFileCommand, CanExecuteSaveHPAFileCommand));
            DelegateCommand _SaveHPAFileCommand;

            void ExecuteSaveHPAFileCommand()
            {
                if (NowAccessingData)
                {
                    return;
                }
                try
                {
                    NowAccessingData = true;
                    SaveHPA();
                }
                finally
                {
                    NowAccessingData = false;
                }
            }

            bool CanExecuteSaveHPAFileCommand()
            {
                if (Edition.IsSample)
                {
                    return false;
                }
                if (NowAccessingData)
                {
                    return false;
                }
                return IsFileOpened;
            }
            #endregion
            #region "SaveAsHPA"
            public DelegateCommand SaveAsHPAFileCommand => _SaveAsHPAFileCommand ?? (_SaveAsHPAFileCommand = new DelegateCommand(ExecuteSaveAsHPAFileCommand, CanExecuteSaveAsHPAFileCommand));
            DelegateCommand _SaveAsHPAFileCommand;

            void ExecuteSaveAsHPAFileCommand()
            {
                if (NowAccessingData)
                {
                    return;
                }
                try
                {
                    NowAccessingData = true;
                    SaveAsHPA();
                }
                finally
                {
                    NowAccessingData = false;
                }
            }

            bool CanExecuteSaveAsHPAFileCommand()
            {
                if (Edition.IsSample)
                {
                    return false;
                }
                if (NowAccessingData)
                {
                    return false;
                }
                return IsFileOpened;
            }
            #endregion

            #region"CloseFile"
            public DelegateCommand CloseFileCommand => _CloseFileCommand ?? (_CloseFileCommand = new DelegateCommand(ExecuteCloseFileCommand, CanExecuteCloseFileCommand));
            DelegateCommand _CloseFileCommand;

            void ExecuteCloseFileCommand()
            {
                if (NowAccessingData)
                {
                    return;
                }
                try
                {
                    NowAccessingData = true;
                    var CloseState = CloseCheck();
                    if (CloseState == eCloseState.Canceled)
                    {
                        return;
                    }

                    var ret = CloseDate(CloseState);
                    if (ret == eFuncResult.Successed)
                    {
                        RaisePAUpdated(this, new PAUpdateParam() { IsTestDataUpdated = true, IsAppConfigUpdated = true, IsResultDataUpdated = true, IsOJudgementIDUpdated = true });
                    }
                }
                finally
                {
                    NowAccessingData = false;
                }
            }

            bool CanExecuteCloseFileCommand()
            {
                if (!IsFileOpened)
                {
                    return false;
                }
                if (NowAccessingData)
                {
                    return false;
                }
                return true;
            }
            #endregion
            #region"LoadAppData"
            public DelegateCommand<bool?> LoadAppDataCommand => _LoadAppDataCommand ?? (_LoadAppDataCommand = new DelegateCommand<bool?>(ExecuteLoadAppDataCommand));
            DelegateCommand<bool?> _LoadAppDataCommand;

            /// <summary>
            /// A null parameter does nothing; the window constructor passes Edition.IsPortable.
            /// </summary>
            void ExecuteLoadAppDataCommand(bool? AsPortable)
            {
                if(AsPortable.HasValue)
                {
                    LoadAppConfig(AsPortable.Value);
                    RaisePAUpdated(this, new PAUpdateParam() { IsAppConfigUpdated = true });
                }
            }
            #endregion
            #region"SaveAppData"
            public DelegateCommand SaveAppDataCommand => _SaveAppDataCommand ?? (_SaveAppDataCommand = new DelegateCommand(ExecuteSaveAppDataCommand));
            DelegateCommand _SaveAppDataCommand;

            void ExecuteSaveAppDataCommand()
            {
                SaveAppConfig();
            }
            #endregion
            #region"InitializeAppData"
            public DelegateCommand InitializeAppDataCommand => _InitializeAppDataCommand ?? (_InitializeAppDataCommand = new DelegateCommand(ExecuteInitializeAppDataCommand));
            DelegateCommand _InitializeAppDataCommand;

            /// <summary>
            /// Resets settings after confirmation and broadcasts, which saves them immediately.
            /// </summary>
            void ExecuteInitializeAppDataCommand()
            {
                if (AppConfig != null)
                {
                    var Ret = Common.MessageBox.Show(Properties.Resources.MainWindow_Message_InitAppConfig, 
                        Properties.Resources._Question, MessageBoxButton.OKCancel, 
                        MessageBoxImage.Question, MessageBoxResult.Cancel);
                    if (Ret != MessageBoxResult.OK)
                    {
                        return;
                    }
                    AppConfig.Initialize(true);
                    RaisePAUpdated(this, new PAUpdateParam() { IsAppConfigUpdated = true });
                    Common.MessageBox.Show(Properties.Resources.MainWindow_Message_AppConfInitialized,
                        Properties.Resources._Information, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            #endregion
            #region"ImportAppData"
            public DelegateCommand ImportAppDataCommand => _ImportAppDataCommand ?? (_ImportAppDataCommand = new DelegateCommand(ExecuteImportAppDataCommand));
            DelegateCommand _ImportAppDataCommand;

            /// <summary>
            /// The open dialog requires an existing file, so a null result here means the file
            /// could not be parsed, and the current settings then stay untouched.
            /// </summary>
            void ExecuteImportAppDataCommand()
            {
                var ofd = new OpenFileDialog();
                ofd.Filter = "CONF file(*.conf)|*.conf";
                var res = ofd.ShowDialog();
                if (res == false)
                {
                    return;
                }
                var FilePath = ofd.FileName;
                AppConfig ReadData = ReadAppConfig(FilePath);

                if (ReadData == null)
                {
                    Common.MessageBox.Show(Properties.Resources.MainWindow_Message_ImportAppConfFail,
                                      Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return; //失敗の場合のみ
                }

                // The imported values go into the existing AppConfig object, and the broadcast
                // saves them.
                AppConfig.Initialize(ReadData, Edition.IsPortable, true);
                RaisePAUpdated(this, new PAUpdateParam() { IsAppConfigUpdated = true });
                Common.MessageBox.Show(Properties.Resources.MainWindow_Message_AppConfImported,
                                   Properties.Resources._Information, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            #endregion
            #region"ExportAppData"
            public DelegateCommand ExportAppDataCommand => _ExportAppDataCommand ?? (_ExportAppDataCommand = new DelegateCommand(ExecuteExportAppDataCommand));
            DelegateCommand _ExportAppDataCommand;

            /// <summary>
            /// Uses an OpenFileDialog with CheckFileExists off as a save picker, starting on the
            /// desktop with the default file name. An existing target is overwritten only after
            /// confirmation.
            /// </summary>
            void ExecuteExportAppDataCommand()
            {
                var Dir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                var Path1 = System.IO.Path.Combine(Dir, MainWindowVM.APP_CONFIG_FILE);

                var ofd = new OpenFileDialog();
                ofd.CheckFileExists = false;
                ofd.InitialDirectory = Dir;
                ofd.FileName = MainWindowVM.APP_CONFIG_FILE;
                ofd.Filter = "CONF file(*.conf)|*.conf";
                var res = ofd.ShowDialog(MainWindow.Main);
                if (res != true)
                {
                    return;
                }
                Path1 = ofd.FileName;
                if (File.Exists(Path1))
                {
                    var Ret = Common.MessageBox.Show(Properties.Resources.MainWindow_Message_AppConfExist,
                                      Properties.Resources._Question, MessageBoxButton.OKCancel,
                                      MessageBoxImage.Question, MessageBoxResult.Cancel);
                    if (Ret != MessageBoxResult.OK)
                    {
                        return;
                    }
                }

                try
                {
                    using (var fileStream =
                               new FileStream(Path1, FileMode.Create))
                    using (var writer = new StreamWriter(fileStream))
                    {
                        writer.Write(AppConfig.ConvertToXmlString());
                    }
                }
                catch
                {
                    Common.MessageBox.Show(Properties.Resources.MainWindow_Message_ExportAppConfFail,
                                      Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Common.MessageBox.Show(Properties.Resources.MainWindow_Message_AppConfExported,
                                      Properties.Resources._Information, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            #endregion
            #endregion
            #endregion
        }
        #endregion

        #region "UpdateHistory"
        /// <summary>
        /// One recent-file row. default(DateTime) marks an unknown timestamp and is displayed as
        /// dashes.
        /// </summary>
        public class HistoryListItem
        {
            public DateTime LastAccessed { get; set; } 
            public string LastAccessedDate
            {
                get 
                {
                    var ViewItem = LastAccessed;
                    // new DateTime() equals default(DateTime), the value UpdateHistory uses for
                    // missing or unreadable files.
                    if (ViewItem != new DateTime())
                    {
                        return LastAccessed.ToString(Library.DateFormat_UI); 
                    }
                    return "--/--/--";
                }
            }
            public DateTime LastUpdated { get; set; } 
            public string LastUpdatedDate 
            {
                get
                {
                    var ViewItem = LastUpdated;
                    if (ViewItem != new DateTime())
                    {
                        return LastUpdated.ToString(Library.DateFormat_UI);
                    }
                    return "--/--/--";
                }
            } 
            public DateTime Created { get; set; }
            public string CreatedDate
            {
                get
                {
                    var ViewItem = Created;
                    if (ViewItem != new DateTime())
                    {
                        // Created also shows the time, so its placeholder includes "--:--".
                        return Created.ToString(Library.DateFormat_UI) + " " + Created.ToString(Library.ShortTimeFormat);
                    }
                    return "--/--/-- --:--";
                }
            } 
            public string AsOfCreatedDate { get { return String.Format(Properties.Resources.MainWindow_AsOfFormat, CreatedDate); } }
            public string HPAFileName { get { return Path.GetFileName(HPAPath); } }
            public string HPAFileSavedDir { get { return Path.GetDirectoryName(HPAPath); } }
            /// <summary>
            /// Checked against the disk on each read.
            /// </summary>
            public bool ExistHPA { get { return File.Exists(HPAPath); } }
            public string HPAPath { get; set; } = "";
            /// <summary>
            /// UpdateHistory sets this to false in portable mode.
            /// </summary>
            public bool CanRemove { get; set; } = true;
        }

        #endregion
    }
}
