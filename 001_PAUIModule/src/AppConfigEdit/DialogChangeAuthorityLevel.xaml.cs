/*
 * Password prompt that raises the shared application configuration to Administrator level. OK
 * passes the typed password to an AuthorityLevelManager built over Common.ViewModelBase.AppConfig.
 * The dialog closes with true only when that change reports success, and a wrong password shows an
 * error and keeps it open.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.AppConfigEdit
{
	/// <summary>
	/// DialogChangeAuthorityLevel.xaml の相互作用ロジック
	/// </summary>
	public partial class DialogChangeAuthorityLevel : Window
	{
		public DialogChangeAuthorityLevel.DialogChangeAuthorityLevelVM ViewModel => this.DataContext as DialogChangeAuthorityLevel.DialogChangeAuthorityLevelVM;

		public DialogChangeAuthorityLevel()
		{
			InitializeComponent();

			this.DataContext = new DialogChangeAuthorityLevelVM();

			ContentRendered += DialogChangeAuthorityLevel_ContentRendered;

			ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
			ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked;
		}

		private void DialogChangeAuthorityLevel_ContentRendered(object sender, EventArgs e)
		{
			// Guards against the DataContext not being this view model, in which case the dialog
			// is closed with a false result.
			if (ViewModel == null)
			{
				MessageBox.Show("Error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				this.DialogResult = false;
			}

			// Focusing after rendering puts the caret in the password box once the window is
			// shown.
			this.passwordBox.Focus();
		}

		private void ViewModel_OKButtonClicked(object sender, EventArgs e)
		{
			var manager = new AppConfigEdit.AuthorityLevelManager(Common.ViewModelBase.AppConfig);

			var password = this.passwordBox.Password;

			// Administrator is the only target level this dialog requests.
			if (!manager.ChangeAuthorityLevel(PAData.eSecurityLevel.Administrator, password))
			{
				MessageBox.Show(Properties.Resources.DialogChangeAuthorityLevel_InvalidPassword, PAUIModule.Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			this.DialogResult = true;
		}

		private void ViewModel_CancelButtonClicked(object sender, EventArgs e)
		{
			this.DialogResult = false;
		}

		public class DialogChangeAuthorityLevelVM : Common.DefaultDialogVM
		{
			public DialogChangeAuthorityLevelVM()
			{
				this.Text = Properties.Resources.DialogChangeAuthorityLevel_Text;
            }
		}
	}
}
