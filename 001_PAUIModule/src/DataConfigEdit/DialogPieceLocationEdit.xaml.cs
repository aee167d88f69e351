/*
 * Modal window that hosts an editor built from one dataset's layout. On OK it runs four checks in
 * a fixed order: lacking block, excess block, lacking piece, excess piece. Each failed check asks
 * for confirmation, and a refusal keeps the window open. When all checks pass or are accepted,
 * DialogResult becomes true. The caller then commits the edited layout through UpdateLocationData.
 */
using System;
using System.Windows;
using static PAUIModule.Common.ViewModelBase;
using PAUIModule.Common;

using PAData;
using PAData.Common;
using MessageBox = PAUIModule.Common.MessageBox;


namespace PAUIModule.DataConfigEdit
{
    /// <summary>
    /// DialogPieceLocationEdit.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogPieceLocationEdit : Window
    {
        /// <summary>
        /// このダイアログ用のVM
        /// </summary>
        public class DialogPieceLocationEditVM : DefaultDialogVM
        {
            public DialogPieceLocationEditVM()
            {
            }


        }

        public DialogPieceLocationEditVM ViewModel => DataContext as DialogPieceLocationEditVM;

        public DialogPieceLocationEdit(AllDataSet DataSet)
        {
            InitializeComponent();

            // The view model must be set before ViewModel is used, since that property casts
            // DataContext.
            DataContext = new DialogPieceLocationEditVM();
            ViewModel.Text = PAUIModule.Properties.Resources.DialogPieceLocationEdit_Text;

            ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
            ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked; ;
            // The editor is populated after the handlers are attached, from the dataset passed by
            // the caller.
            editor.ConstructAutoPiece(DataSet);
        }

        private void ViewModel_CancelButtonClicked(object sender, EventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return false.
            this.DialogResult = false;
        }

        private void ViewModel_OKButtonClicked(object sender, EventArgs e)
        {
            // Returning without setting DialogResult keeps the window open, so the user can go on
            // editing after refusing any warning.
            if (editor.IsLackingBlock())
            {
                var ret = MessageBox.Show(
                    PAUIModule.Properties.Resources.DialogPieceLocationEdit_IsLackingBlock, 
                    PAUIModule.Properties.Resources._Question,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question);
                if (ret != MessageBoxResult.OK)
                {
                    return;
                }
            }
            if (editor.IsExcessBlock())
            {
                var ret = MessageBox.Show(
                    PAUIModule.Properties.Resources.DialogPieceLocationEdit_IsExcessBlock, 
                    PAUIModule.Properties.Resources._Question,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question);
                if (ret != MessageBoxResult.OK)
                {
                    return;
                }
            }
            if (editor.IsLackingPiece())
            {
                var ret = MessageBox.Show(
                    PAUIModule.Properties.Resources.DialogPieceLocationEdit_IsLackingPiece, 
                    PAUIModule.Properties.Resources._Question,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question);
                if (ret != MessageBoxResult.OK)
                {
                    return;
                }
            }
            if (editor.IsExcessPiece())
            {
                var ret = MessageBox.Show(
                    PAUIModule.Properties.Resources.DialogPieceLocationEdit_IsExcessPiece, 
                    PAUIModule.Properties.Resources._Question,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question);
                if (ret != MessageBoxResult.OK)
                {
                    return;
                }
            }
            // Reached only when every triggered warning was accepted; this closes the window and
            // makes ShowDialog return true.
            this.DialogResult = true;
        }

        public void UpdateLocationData()
        {
            // Delegates the commit to the editor; it is meant to be called only after a true
            // dialog result.
            editor.UpdateLocationData();
        }
    }
}
