/*
 * Shows the running and latest versions, lets the user download and install a newer setup program,
 * and offers a manual link and QR code for a chosen language. The nested view model holds no
 * version state of its own. It reads everything from the VersionChecker on the main window's view
 * model and listens to that checker's progress and completion events. UpdateVersionUpUI recomputes
 * the visible controls after each change. When the window loads without a fetched version file, it
 * runs a check first and then refreshes.
 */
using Prism.Commands;
using PAData.VersionUp;
using PAUIModule.Common;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace PAUIModule.Version
{
    public partial class DialogVersion : Window
    {
        public DialogVersionVM ViewModel => DataContext as DialogVersionVM;

        public DialogVersion()
        {
            InitializeComponent();
            DataContext = new DialogVersionVM();
            // The comparison is against false, so a missing main window, view model or checker
            // leaves the latest-version display hidden, the same as a prohibited checker.
            ViewModel.ShowLatestVersion = MainWindow.Main?.ViewModel?.VersionChecker?.Prohibited == false;
            Loaded += DialogVersion_Loaded;
        }

        private async void DialogVersion_Loaded(object sender, RoutedEventArgs e)
        {
            // A fetch runs only when no version file is held yet, so reopening the dialog after a
            // successful check reuses the earlier result.
            if (MainWindow.Main.ViewModel.VersionChecker.VersionFile == null)
            {
                await MainWindow.Main.ViewModel.VersionChecker.CheckLatestVersionAsync();
                // The constructor already ran UpdateVersionUpUI before the file existed, so the
                // labels and buttons are refreshed again here.
                ViewModel.UpdateVersionUpUI();
            }
        }
        #region ViewModel
        public class DialogVersionVM : ViewModelBase
        {
            /// <summary>
            /// Looked up on every access, so all commands and UI updates follow whichever checker
            /// the main window currently holds.
            /// </summary>
            private VersionChecker VersionChecker => MainWindow.Main?.ViewModel?.VersionChecker;

            private string _CurrentVersion = "";
            public string CurrentVersion
            {
                get { return _CurrentVersion; }
                set { SetProperty(ref _CurrentVersion, value); }
            }

            private string _LatestVersion = "";
            public string LatestVersion
            {
                get { return _LatestVersion; }
                set { SetProperty(ref _LatestVersion, value); }
            }

            private bool _ShowLatestVersion = true;
            public bool ShowLatestVersion
            {
                get { return _ShowLatestVersion; }
                set { SetProperty(ref _ShowLatestVersion, value); }
            }

            /// <summary>
            /// These four visibility flags have private setters and are changed only by
            /// UpdateVersionUpUI.
            /// </summary>
            private bool _ShowDownloadButton;
            public bool ShowDownloadButton
            {
                get { return _ShowDownloadButton; }
                private set { SetProperty(ref _ShowDownloadButton, value); }
            }

            private bool _ShowCancelButton;
            public bool ShowCancelButton
            {
                get { return _ShowCancelButton; }
                private set { SetProperty(ref _ShowCancelButton, value); }
            }

            private bool _ShowDownloadProgress;
            public bool ShowDownloadProgress
            {
                get { return _ShowDownloadProgress; }
                private set { SetProperty(ref _ShowDownloadProgress, value); }
            }

            private bool _ShowInstallButton;
            public bool ShowInstallButton
            {
                get { return _ShowInstallButton; }
                private set { SetProperty(ref _ShowInstallButton, value); }
            }

            private int _ProgressValue;
            public int ProgressValue
            {
                get { return _ProgressValue; }
                set { SetProperty(ref _ProgressValue, value); }
            }

            /// <summary>
            /// ToString returns DispName, so a combo box bound to LanguageList shows the display
            /// name without a template.
            /// </summary>
            public class LangComboItem
            {
                public eLang Language { get; private set; }
                public string DispName { get; private set; }
                public LangComboItem(eLang Language, string DispName)
                {
                    this.Language = Language;
                    this.DispName = DispName;
                }
                public override string ToString()
                {
                    return DispName;
                }
            }
            private ObservableCollection<LangComboItem> _LanguageList = new ObservableCollection<LangComboItem>();
            public ObservableCollection<LangComboItem> LanguageList { get { return _LanguageList; } }
            private LangComboItem _SelectedLanguage = null;
            public LangComboItem SelectedLanguage
            {
                get { return _SelectedLanguage; }
                set
                {
                    // The manual URL and QR code are rebuilt after every assignment, including the
                    // initial one in the constructor.
                    SetProperty(ref _SelectedLanguage, value);
                    UpdateManualURLandQRCode();
                }
            }

            private string _ManualURL = "";
            public string ManualURL
            {
                get { return _ManualURL; }
                set { SetProperty(ref _ManualURL, value); }
            }

            private System.Windows.Media.ImageSource _ManualQRCode;
            public System.Windows.Media.ImageSource ManualQRCode
            {
                get { return _ManualQRCode; }
                set { SetProperty(ref _ManualQRCode, value); }
            }

            #region Commands

            DelegateCommand<object> _OpenWebSiteCommand;
            public DelegateCommand<object> OpenWebSiteCommand => _OpenWebSiteCommand ?? (_OpenWebSiteCommand = new DelegateCommand<object>(ExecuteOpenWebSiteCommand));
            /// <summary>
            /// Strings starting with "http" are passed straight to Process.Start. Anything else is
            /// taken as relative to the application base directory, so "doc.pdf" opens
            /// BaseDirectory\doc.pdf. Exceptions from Process.Start are swallowed.
            /// </summary>
            public void ExecuteOpenWebSiteCommand(object UrlObj)
            {
                string Url = UrlObj.ToString();
                try
                {
                    if (!string.IsNullOrEmpty(Url))
                    {
                        if (Url.StartsWith("http"))
                        {
                            Process.Start(Url);
                        }
                        else
                        {
                            string Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Url);
                            Process.Start(Path);
                        }
                    }
                }
                catch { }
            }

            DelegateCommand _DownloadSetupCommand;
            public DelegateCommand DownloadSetupCommand => _DownloadSetupCommand ?? (_DownloadSetupCommand = new DelegateCommand(ExecuteDownloadSetupCommand, CanExecuteDownloadSetupCommand));
            /// <summary>
            /// After the start attempt finishes, whether it succeeded or not, the controls are
            /// refreshed so they reflect the checker's new state.
            /// </summary>
            private async void ExecuteDownloadSetupCommand()
            {
                await VersionChecker.DownloadLatestVersionStart();
                UpdateVersionUpUI();
            }
            /// <summary>
            /// Enabled only when a newer version exists and no download is running.
            /// </summary>
            private bool CanExecuteDownloadSetupCommand()
            {
                if (VersionChecker.ExistNewVersion == false)
                {
                    return false;
                }
                if (VersionChecker.IsDownloading == true)
                {
                    return false;
                }
                return true;
            }

            DelegateCommand _CancelDownloadingCommand;
            public DelegateCommand CancelDownloadingCommand => _CancelDownloadingCommand ?? (_CancelDownloadingCommand = new DelegateCommand(ExecuteCancelDownloadingCommand, CanExecuteCancelDownloadingCommand));
            private void ExecuteCancelDownloadingCommand()
            {
                VersionChecker.CanselDownloadingLatestVersion();
            }
            /// <summary>
            /// Enabled only while a newer version is being downloaded, the reverse of the download
            /// command's condition.
            /// </summary>
            private bool CanExecuteCancelDownloadingCommand()
            {
                if (VersionChecker.ExistNewVersion == false)
                {
                    return false;
                }
                if (VersionChecker.IsDownloading == false)
                {
                    return false;
                }
                return true;
            }

            DelegateCommand _InstallSetupCommand;
            public DelegateCommand InstallSetupCommand => _InstallSetupCommand ?? (_InstallSetupCommand = new DelegateCommand(ExecuteInstallSetupCommand, CanExecuteInstallSetupCommand));
            private void ExecuteInstallSetupCommand()
            {
                MainWindow.Main.ViewModel.RunAutoVersionUp();
            }
            /// <summary>
            /// Enabled once the downloaded setup file is at its final path. An empty
            /// LatestSetupPath makes File.Exists false.
            /// </summary>
            private bool CanExecuteInstallSetupCommand()
            {
                return File.Exists(VersionChecker.LatestSetupPath);
            }

            DelegateCommand _DownloadManualCommand;
            public DelegateCommand DownloadManualCommand => _DownloadManualCommand ?? (_DownloadManualCommand = new DelegateCommand(ExecuteDownloadManualCommand, CanExecuteDownloadManualCommand));
            /// <summary>
            /// The URL is recomputed from the current language rather than read from ManualURL.
            /// When it is empty, nothing is opened.
            /// </summary>
            private void ExecuteDownloadManualCommand()
            {
                string MURL = GetManualURL();
                if (string.IsNullOrEmpty(MURL) == false)
                {
                    ExecuteOpenWebSiteCommand(MURL);
                }
            }
            private bool CanExecuteDownloadManualCommand()
            {
                return true;
            }
            #endregion

            public DialogVersionVM()
            {
                // The handlers are attached to the shared checker, so progress and completion of a
                // download update this view model while it is alive.
                VersionChecker.SetupDownloadProgressChanged += VersionChecker_SetupDownloadProgressChanged;
                VersionChecker.SetupDownloadCompleted += VersionChecker_SetupDownloadCompleted;
                // The first refresh uses whatever state the checker already has, which may be no
                // version file yet.
                UpdateVersionUpUI();

                LanguageList.Clear();
                LanguageList.Add(new LangComboItem(eLang.EN, "English"));
                LanguageList.Add(new LangComboItem(eLang.JP, "日本語"));

                eLang Lang = eLang.EN;
                switch (ViewModelBase.AppConfig.Localize)
                {
                    case PAData.eLocalize.Eng:
                        Lang = eLang.EN;
                        break;
                    case PAData.eLocalize.Jpn:
                        Lang = eLang.JP;
                        break;
                    default:
                        //多言語未対応の場合は英語に設定
                        Lang = eLang.EN;
                        break;
                }
                // If no entry matches, the first entry (English) is chosen. Because this goes
                // through the SelectedLanguage setter, it also builds the first manual URL and QR
                // code.
                SelectedLanguage = LanguageList.FirstOrDefault(e => e.Language == Lang) ?? LanguageList.FirstOrDefault();
            }
            private void VersionChecker_SetupDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
            {
                // ProgressPercentage runs from 0 to 100 and feeds the progress bar binding.
                ProgressValue = e.ProgressPercentage;
            }
            private void VersionChecker_SetupDownloadCompleted(object sender, AsyncCompletedEventArgs e)
            {
                // The checker clears IsDownloading before raising this event, so the refresh sees
                // the finished state. It shows the install button if the file was moved into
                // place, or the download button again if it was cancelled or failed.
                UpdateVersionUpUI();
            }

            public void UpdateVersionUpUI()
            {
                CurrentVersion = VersionChecker.CurrentVersionStr;
                LatestVersion = VersionChecker.LatestVersionStr;

                if (VersionChecker.ExistNewVersion)
                {
                    if (VersionChecker.IsDownloading)
                    {
                        ShowDownloadButton = true;
                        ShowCancelButton = true;
                        ShowDownloadProgress = true;
                        ShowInstallButton = false;
                    }
                    else if (File.Exists(VersionChecker.LatestSetupPath))
                    {
                        ShowDownloadButton = false;
                        ShowCancelButton = false;
                        ShowDownloadProgress = false;
                        ShowInstallButton = true;
                    }
                    else
                    {
                        ShowDownloadButton = true;
                        ShowCancelButton = false;
                        ShowDownloadProgress = false;
                        ShowInstallButton = false;
                    }
                }
                else
                {
                    ShowDownloadButton = false;
                    ShowCancelButton = false;
                    ShowDownloadProgress = false;
                    ShowInstallButton = false;
                }

                CheckCanExecuteCommands();
            }

            private string GetManualURL()
            {
                string MURL = "";
                // A null selection fails the pattern match and yields an empty URL, which clears
                // the QR code.
                if (SelectedLanguage?.Language is eLang Lang)
                {
                    if (Lang == eLang.JP || Lang == eLang.EN)
                    {
                        MURL = Path.Combine(VersionUpDefine.GetServerPdfURL_Cloud(ViewModelBase.AppConfig.VersionUpServer), VersionUpDefine.GetPAManualFileName(SelectedLanguage.Language));
                        // Path.Combine joins with a backslash on Windows, so "base\file.pdf" is
                        // turned into the URL form "base/file.pdf".
                        MURL = MURL.Replace("\\", "/");
                    }
                }
                return MURL;
            }

            private void UpdateManualURLandQRCode()
            {
                ManualURL = GetManualURL();
                if (string.IsNullOrEmpty(ManualURL) == false)
                {
                    // A QR code with no quiet-zone margin and the lowest error-correction level L
                    // keeps the image small. The ISO-8859-1 character set means the URL is encoded
                    // as Latin-1 bytes.
                    var barcodeWriter = new ZXing.BarcodeWriter
                    {
                        Format = ZXing.BarcodeFormat.QR_CODE,
                        Options = new ZXing.QrCode.QrCodeEncodingOptions
                        {
                            Margin = 0,
                            ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                            CharacterSet = "ISO-8859-1"
                        }
                    };
                    var bitmap = barcodeWriter.Write(ManualURL);
                    // ZXing produces a bitmap, which is converted to an ImageSource so WPF can
                    // bind it.
                    ManualQRCode = UILibrary.ToBitmapSource(bitmap);
                }
                else
                {
                    // Clearing the image keeps a QR code for an earlier URL from staying visible.
                    ManualQRCode = null;
                }
            }
        }
        #endregion
    }
}
