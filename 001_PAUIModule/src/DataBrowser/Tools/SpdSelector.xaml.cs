using Microsoft.Win32;
using PAUIModule.Common;
using Prism.Commands;
using System;
using System.IO;
using System.Windows;

namespace PAUIModule.DataBrowser.Tools
{
    /// <summary>
    /// SpdSelector.xaml の相互作用ロジック
    /// Picks the front and back SPD files for the singularity degree. Result is Yes when OK is
    /// pressed with the files chosen (the back one may stay empty), Cancel otherwise.
    /// </summary>
    public partial class SpdSelector : Window
    {
        public SpdSelectorVM ViewModel => DataContext as SpdSelectorVM;

        public MessageBoxResult Result { get; private set; } = MessageBoxResult.Cancel;

        public SpdSelector()
        {
            InitializeComponent();
            DataContext = new SpdSelectorVM();
            ViewModel.Text = PAUIModule.Properties.Resources.SpdSelector_Text;
            ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
            ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked;
        }

        private void ViewModel_OKButtonClicked(object sender, EventArgs e)
        {
            Result = MessageBoxResult.Yes;
            DialogResult = true;
        }

        private void ViewModel_CancelButtonClicked(object sender, EventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            DialogResult = false;
        }

        public class SpdSelectorVM : DefaultDialogVM
        {
            private string _SPDPath_F = "";
            public string SPDPath_F
            {
                get { return _SPDPath_F; }
                set { SetProperty(ref _SPDPath_F, value); OKCommand.RaiseCanExecuteChanged(); }
            }

            private string _SPDPath_B = "";
            public string SPDPath_B
            {
                get { return _SPDPath_B; }
                set { SetProperty(ref _SPDPath_B, value); OKCommand.RaiseCanExecuteChanged(); }
            }

            private DelegateCommand _SelectSPDPath_FCommand;
            public DelegateCommand SelectSPDPath_FCommand =>
                _SelectSPDPath_FCommand ?? (_SelectSPDPath_FCommand = new DelegateCommand(ExecuteSelectSPDPath_FCommand));

            private DelegateCommand _SelectSPDPath_BCommand;
            public DelegateCommand SelectSPDPath_BCommand =>
                _SelectSPDPath_BCommand ?? (_SelectSPDPath_BCommand = new DelegateCommand(ExecuteSelectSPDPath_BCommand));

            private void ExecuteSelectSPDPath_FCommand()
            {
                SPDPath_F = SelectFile(SPDPath_F);
            }

            private void ExecuteSelectSPDPath_BCommand()
            {
                SPDPath_B = SelectFile(SPDPath_B);
            }

            /// <summary>
            /// The chosen file, or the current path when the dialog is cancelled.
            /// </summary>
            private static string SelectFile(string Current)
            {
                var Dialog = new OpenFileDialog() { Filter = "SPD (*.spd)|*.spd|(*.*)|*.*" };
                return Dialog.ShowDialog() == true ? Dialog.FileName : Current;
            }

            /// <summary>
            /// OK needs an existing front file, and an existing back file unless none is given
            /// (data without a back surface has no back SPD file; CopySPD adds none for "").
            /// </summary>
            public override bool CanExecuteOKCommand()
            {
                return File.Exists(SPDPath_F) && (SPDPath_B == "" || File.Exists(SPDPath_B));
            }
        }
    }
}
