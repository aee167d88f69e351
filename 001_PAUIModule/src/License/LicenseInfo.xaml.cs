/*
 * Shows the current license as key/value rows in a DataGrid, built by the nested VM from
 * MainData.LicenseState. UpdateLicenseInfo clears and refills the LicenseInfo collection, then
 * raises LicenseInfoUpdated. The control handles that event by remeasuring every grid column. Each
 * LicenseInfoData row has its own copy command that puts the row's value on the clipboard, and
 * only the serial-number row shows its copy button.
 */
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace PAUIModule.License
{
    public partial class LicenseInfo : System.Windows.Controls.UserControl
    {
        public VM ViewModel => DataContext as VM;

        public LicenseInfo()
        {
            InitializeComponent();
            DataContext = new VM();
            ViewModel.LicenseInfoUpdated += ViewModel_LicenseInfoUpdated;
        }

        /// <summary>ライセンス情報が更新されたとき。</summary>
        private void ViewModel_LicenseInfoUpdated(object sender, EventArgs e)
        {
            // Dropping every width to 0 before setting Auto makes the columns measure again from
            // the new rows, so they can shrink as well as grow.
            foreach (System.Windows.Controls.DataGridColumn column in grid.Columns)
                column.Width = 0;
            foreach (System.Windows.Controls.DataGridColumn column in grid.Columns)
                column.Width = System.Windows.Controls.DataGridLength.Auto;
        }

        /// <summary>
        /// One grid row; its properties notify through BindableBase, so changing a value updates
        /// the grid without rebuilding the collection.
        /// </summary>
        public class LicenseInfoData : BindableBase
        {
            public string Key { get => _Key; set => SetProperty(ref _Key, value); }
            private string _Key = "";

            public string Value { get => _Value; set => SetProperty(ref _Value, value); }
            private string _Value = "";

            private bool _ShowCopyButton;
            public bool ShowCopyButton { get => _ShowCopyButton; set => SetProperty(ref _ShowCopyButton, value); }

            public LicenseInfoData(string Key, string Value, bool ShowCopyButton = false)
            {
                this.Key = Key;
                this.Value = Value;
                this.ShowCopyButton = ShowCopyButton;
            }

            private Prism.Commands.DelegateCommand _CopyCommand;
            public Prism.Commands.DelegateCommand CopyCommand => _CopyCommand ?? (_CopyCommand = new Prism.Commands.DelegateCommand(ExecuteCopyCommand, CanExecuteCopyCommand));

            private void ExecuteCopyCommand()
            {
                // Copies the value text exactly as it is displayed, such as the serial number.
                System.Windows.Clipboard.SetText(Value);
            }

            private bool CanExecuteCopyCommand() => true;
        }

        public class VM : PAUIModule.Common.ViewModelBase
        {
            private PALicense.LicenseManager Manager => MainData.LicenseManager;

            /// <summary>
            /// Get-only and never replaced, so the binding keeps one collection that
            /// UpdateLicenseInfo only clears and refills.
            /// </summary>
            public ObservableCollection<LicenseInfoData> LicenseInfo { get; } = new ObservableCollection<LicenseInfoData>();

            internal event EventHandler LicenseInfoUpdated;

            public void UpdateLicenseInfo()
            {
                var ls = MainData.LicenseState;
                // The format is built from the configured date order and delimiter and is used
                // only for the expiry date of time-limited licenses.
                var df = PAData.Common.Library.GetDateFormat_UI_Detail(PAData.Common.Library.eDateFormatType.WithMS, AppConfig.DateOrder, AppConfig.DateDelimiter, "yyyy", "MM", "dd");

                LicenseInfo.Clear();

                // A null state makes ls?.LicenseTool null and falls into the "No license" case, so
                // ls is dereferenced only in cases where it exists.
                switch (ls?.LicenseTool)
                {
                    case PALicense.eLicenseTool.ActivationFile:
                    case PALicense.eLicenseTool.DongleKey:
                        // Trial licenses get the trial label appended to the edition name in
                        // parentheses.
                        if (!ls.IsTrial)
                            LicenseInfo.Add(new LicenseInfoData(Properties.Resources.LicenseActivationWindow_Edition, ls.Edition.ToString(), false));
                        else
                            LicenseInfo.Add(new LicenseInfoData(Properties.Resources.LicenseActivationWindow_Edition, ls.Edition.ToString() + $" ({Properties.Resources.LicenseActivationWindow_Trial})", false));

                        string valueExpireDate = "";

                        switch (ls.LicenseType)
                        {
                            case PALicense.eLicenseType.Time:
                                // For a license that has not expired, the remaining days are
                                // floored, so 3.9 days left shows as 3.
                                if (ls.IsExpired)
                                    valueExpireDate = ls.ExpirationUtcTime.ToString(df) + $" ({Properties.Resources.LicenseActivationWindow_Expired})";
                                else
                                    valueExpireDate = ls.ExpirationUtcTime.ToString(df) + $" ({string.Format(Properties.Resources.LicenseActivationWindow_ExpireRemainDateFormat, Math.Floor(ls.ExpirationRemainTime.TotalDays))})";
                                break;
                            case PALicense.eLicenseType.Perpetual:
                                valueExpireDate = Properties.Resources.LicenseActivationWindow_Perpetual;
                                break;
                        }

                        // License types other than Time and Perpetual leave the string empty, and
                        // then no expiry row is added.
                        if (!string.IsNullOrEmpty(valueExpireDate))
                            LicenseInfo.Add(new LicenseInfoData(Properties.Resources.LicenseActivationWindow_ExpireDate, valueExpireDate, false));

                        // Only activation-file licenses get a serial number row, and it is the
                        // only row with a copy button.
                        if (ls.LicenseTool == PALicense.eLicenseTool.ActivationFile)
                            LicenseInfo.Add(new LicenseInfoData(Properties.Resources.LicenseActivationWindow_SerialNumber, ls.SerialNumger, true));
                        break;
                    case PALicense.eLicenseTool.NoCheck:
                    case null:
                        LicenseInfo.Add(new LicenseInfoData("No license", "", false));
                        break;
                    default:
                        // Any other tool value throws before LicenseInfoUpdated is raised, leaving
                        // the collection empty.
                        throw new Exception();
                }

                // Raised only after the collection is complete, so the grid remeasures against the
                // final rows.
                LicenseInfoUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
