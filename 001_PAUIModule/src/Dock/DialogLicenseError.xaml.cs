/*
 * Shows a license-error window whose nested view model offers close, buy-license and try-license
 * commands. The window listens for the model's CloseEvent and ends the dialog with a true result.
 * Both licensing commands open the system mail handler with a subject and body from resources. The
 * launch runs on a BackgroundWorker while a modal, indeterminate wait dialog without a cancel
 * button sits centred on its owner.
 */
using System;

namespace PAUIModule.Dock
{
    public partial class DialogLicenseError : System.Windows.Window
    {
        /// <summary>
        /// Returns null if DataContext is ever replaced with something other than a VM.
        /// </summary>
        public VM ViewModel => DataContext as VM;

        public DialogLicenseError()
        {
            InitializeComponent();
            // The model must exist before the next lines, which subscribe to its event and set its
            // icon through ViewModel.
            DataContext = new VM();

            ViewModel.CloseEvent += ViewModel_CloseEvent;
            // Converts the system Information icon's handle into a WPF ImageSource so XAML can
            // bind to it through the icon property.
            ViewModel.icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                System.Drawing.SystemIcons.Information.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        private void ViewModel_CloseEvent(object sender, EventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog; on a window not shown
            // modally WPF throws InvalidOperationException instead.
            DialogResult = true;
        }

        public class VM : PAUIModule.Common.ViewModelBase
        {
            private System.Windows.Media.ImageSource _icon;
            public System.Windows.Media.ImageSource icon { get => _icon; set => SetProperty(ref _icon, value); }

            public event EventHandler CloseEvent;

            private Prism.Commands.DelegateCommand _CloseCommand;
            /// <summary>
            /// Each command here is created on first read and cached in its field, so every binding
            /// sees the same instance.
            /// </summary>
            public Prism.Commands.DelegateCommand CloseCommand => _CloseCommand ?? (_CloseCommand = new Prism.Commands.DelegateCommand(ExecuteCloseCommand, CanExecuteCloseCommand));

            private void ExecuteCloseCommand()
            {
                CloseEvent?.Invoke(this, EventArgs.Empty);
            }

            private bool CanExecuteCloseCommand() => true;


            private Prism.Commands.DelegateCommand _BuyLicenseCommand;
            public Prism.Commands.DelegateCommand BuyLicenseCommand => _BuyLicenseCommand ?? (_BuyLicenseCommand = new Prism.Commands.DelegateCommand(ExecuteBuyLicenseCommand, CanExecuteBuyLicenseCommand));

            private void ExecuteBuyLicenseCommand() => StartMailer(PAUIModule.Properties.Resources.DialogLicenseError_BuyLicenseEmailTitle, PAUIModule.Properties.Resources.DialogLicenseError_BuyLicenseEmail);
            private bool CanExecuteBuyLicenseCommand() => true;

            private Prism.Commands.DelegateCommand _TryLicenseCommand;
            public Prism.Commands.DelegateCommand TryLicenseCommand => _TryLicenseCommand ?? (_TryLicenseCommand = new Prism.Commands.DelegateCommand(ExecuteTryLicenseCommand, CanExecuteTryLicenseCommand));

            private void ExecuteTryLicenseCommand() => StartMailer(PAUIModule.Properties.Resources.DialogLicenseError_TryLicenseEmailTitle, PAUIModule.Properties.Resources.DialogLicenseError_TryLicenseEmail);
            private bool CanExecuteTryLicenseCommand() => true;

            /// <summary>
            /// Only builds the worker and the wait dialog; the mailto launch inside DoWork runs off
            /// the UI thread when the worker runs, so the sleep and Process.Start do not freeze the
            /// window.
            /// </summary>
            private void StartMailer(string subject, string body)
            {
                var bw = new System.ComponentModel.BackgroundWorker();

                bw.DoWork += (sender, e) =>
                {//非同期動作用
                    System.Threading.Thread.Sleep(500);

                    //mailtoのURI作成
                    string uri = "mailto:info@brilavel.example";
                    // Line breaks are first normalized to "\n" so that a "\r\n" pair becomes one
                    // encoded break, for example "a\r\nb\rc" turns into "a%0d%0ab%0d%0ac".
                    body = body.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "%0d%0a");
                    uri += $"?subject={subject}";
                    uri += $"&body={body}";
                    //"mailto:なんとか"を実行
                    System.Diagnostics.Process.Start(uri);
                };

                // The worker is handed to the wait dialog, which is shown modally, so StartMailer
                // returns only after that dialog closes.
                var dialog = new PAUIModule.Common.DialogBackgroundWorkerWait(bw);
                dialog.Owner = Main;
                dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                dialog.ViewModel.IsIndeterminate = true;
                dialog.ViewModel.IsCancelButtonEnabled = false;
                dialog.ViewModel.ShowCancelButton = false;
                dialog.ViewModel.Message = PAUIModule.Properties.Resources.DialogLicenseError_StartingMailer;
                dialog.ShowDialog();
            }
        }
    }
}
