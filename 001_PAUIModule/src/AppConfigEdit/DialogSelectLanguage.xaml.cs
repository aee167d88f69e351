/*
 * Language picker with a single OK button and no caption control boxes; OK closes it with a true
 * result and leaves the chosen value in the view model's Localize property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PAData;

namespace PAUIModule.AppConfigEdit
{
	/// <summary>
	/// DialogSelectLanguage.xaml の相互作用ロジック
	/// </summary>
	public partial class DialogSelectLanguage : Window
	{
		public DialogSelectLanguage.DialogSelectLanguageVM ViewModel => this.DataContext as DialogSelectLanguage.DialogSelectLanguageVM;

		public DialogSelectLanguage()
		{
			// The view model is set before InitializeComponent, so it is already in place when the
			// markup's bindings are created.
			this.DataContext = new DialogSelectLanguageVM();

			InitializeComponent();

			ViewModel.ShowCancelButton = false;
			// Fixed English prompt rather than a resource string.
			ViewModel.Text = "Select a language.";
			ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;

			Common.CaptionBoxesHelper.SetControlBoxes(this, Common.ControlBoxes.None);
		}

		private void ViewModel_OKButtonClicked(object sender, EventArgs e)
		{
			this.DialogResult = true;
		}

		public class DialogSelectLanguageVM : Common.DefaultDialogVM
		{
			private PAData.eLocalize _Localize;
			public PAData.eLocalize Localize
			{
				get { return this._Localize; }
				set { this.SetProperty(ref this._Localize, value); }
			}


		}
	}
}
