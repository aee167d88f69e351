/*
 * Lets the user activate a license from a .license file or clear a dongle-key license, while an
 * embedded LicenseInfo view shows the current state. The window's constructor links its model to
 * that view's model and refreshes it. The model's own constructor first calls ActivateHaspLicense
 * on the shared license manager. After either action the model rechecks the manager, refreshes the
 * info view, re-evaluates its commands and announces CanActivation again. A successful activation
 * raises Closed, which becomes the window's DialogResult.
 */
using System;
using System.Linq;

namespace PAUIModule.License
{
    public partial class LicenseActivationWindow : System.Windows.Window
    {
        public VM ViewModel => DataContext as VM;

        public LicenseActivationWindow()
        {
            InitializeComponent();
            DataContext = new VM();

            // InfoVM must be set before any command runs, since both command handlers call
            // InfoVM.UpdateLicenseInfo.
            ViewModel.InfoVM = Info.ViewModel;
            ViewModel.Closed += ViewModel_Closed;

            Info.ViewModel.UpdateLicenseInfo();
        }

        private void ViewModel_Closed(object sender, bool e)
        {
            // Setting DialogResult closes the modal window; only a successful activation raises
            // Closed, always with true.
            DialogResult = e;
        }

        public class VM : PAUIModule.Common.ViewModelBase
        {
            private PALicense.LicenseManager Manager => MainData.LicenseManager;

            /// <summary>
            /// True when no manager exists; otherwise false once any state is a Basic edition
            /// licensed by activation file, so a Basic state from a dongle key alone still allows
            /// activation.
            /// </summary>
            public bool CanActivation => Manager == null ? true : !Manager.States.Any(e =>
                e.Edition == PALicense.eEdition.Basic && e.LicenseTool == PALicense.eLicenseTool.ActivationFile);

            public event EventHandler<bool> Closed;

            public LicenseInfo.VM InfoVM { get; set; }

            private Prism.Commands.DelegateCommand _LicenseActivationCommand;
            public Prism.Commands.DelegateCommand LicenseActivationCommand => _LicenseActivationCommand ?? (_LicenseActivationCommand = new Prism.Commands.DelegateCommand(ExecuteLicenseActivationCommand, CanExecuteLicenseActivationCommand));

            public VM()
            {
                Manager.ActivateHaspLicense();
            }

            private void ExecuteLicenseActivationCommand()
            {
                var dialog = new Microsoft.Win32.OpenFileDialog() { Filter = "(*.license)|*.license" };
                // Only an explicit false from the file dialog, such as a cancel, stops here.
                if (dialog.ShowDialog() == false) return;

                // Starting at NotSuccess means an exception from ActivateLicense, swallowed below,
                // shows no message and leaves the window open.
                var result = PALicense.eActivateLicenseResult.NotSuccess;

                try
                {
                    result = Manager.ActivateLicense(dialog.FileName);

                    // Success shows nothing here; any result not listed gets the generic
                    // activation error.
                    switch (result)
                    {
                        case PALicense.eActivateLicenseResult.FileFormatError:
                            System.Windows.MessageBox.Show(Properties.Resources.LicenseActivationWindow_FormatError, Properties.Resources._Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            break;
                        case PALicense.eActivateLicenseResult.MACAddressError:
                            System.Windows.MessageBox.Show(Properties.Resources.LicenseActivationWindow_MACAddressError, Properties.Resources._Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            break;
                        case PALicense.eActivateLicenseResult.SignatureError:
                            System.Windows.MessageBox.Show(Properties.Resources.LicenseActivationWindow_SignatureError, Properties.Resources._Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            break;
                        case PALicense.eActivateLicenseResult.Success:
                            break;
                        default:
                            System.Windows.MessageBox.Show(Properties.Resources.LicenseActivationWindow_ActivationError, Properties.Resources._Error, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            break;
                    }
                }
                catch { }

                Manager?.Check();

                InfoVM.UpdateLicenseInfo();

                CheckCanExecuteCommands();
                // CanActivation is computed from the manager's states and has no setter, so its
                // change must be announced by name.
                RaisePropertyChanged(nameof(CanActivation));

                // Failed attempts keep the window open so the user can pick another file.
                if (result == PALicense.eActivateLicenseResult.Success)
                {
                    Closed?.Invoke(this, true);
                }
            }

            private bool CanExecuteLicenseActivationCommand() => CanActivation;

            private Prism.Commands.DelegateCommand _ClearLicenseCommand;
            public Prism.Commands.DelegateCommand ClearLicenseCommand => _ClearLicenseCommand ?? (_ClearLicenseCommand = new Prism.Commands.DelegateCommand(ExecuteClearLicenseCommand, CanExecuteClearLicenseCommand));

            private void ExecuteClearLicenseCommand()
            {
                // Cancel is the default button, and only an explicit OK goes on to clear the
                // license.
                var result = System.Windows.MessageBox.Show(Properties.Resources.LicenseActivationWindow_LicenseClearCheck, Properties.Resources._Question, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Cancel);
                if (result != System.Windows.MessageBoxResult.OK) return;

                Manager?.ClearLicense();
                InfoVM.UpdateLicenseInfo();
                CheckCanExecuteCommands();
                RaisePropertyChanged(nameof(CanActivation));
            }

            private bool CanExecuteClearLicenseCommand()
            {
                if (Manager == null) return false;
                // Clearing is only offered while some state uses a dongle key; with no manager it
                // stays disabled.
                return Manager.States.Any(e => e.LicenseTool == PALicense.eLicenseTool.DongleKey);
            }
        }
    }
}
