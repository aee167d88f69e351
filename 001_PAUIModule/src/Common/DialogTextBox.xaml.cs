/*
 * Shows a modal text box window whose view model, a DefaultDialogVM subclass, carries the text and
 * the read-only switch. The view model's OK and Cancel events set DialogResult to true or false,
 * which closes the window and becomes the value ShowDialog returns; the caller then reads
 * ViewModel.TextBoxText.
 */
using Prism.Commands;
using PAUIModule.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.Common
{
	/// <summary>
	/// DialogTextBox.xaml の相互作用ロジック
	/// </summary>
	public partial class DialogTextBox : Window
	{
		public DialogTextBox.VM ViewModel { get { return DataContext as DialogTextBox.VM; } }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DialogTextBox()
		{
			this.InitializeComponent();
			this.DataContext = new VM();

			// Subscribed right after the view model is created; the window must be opened with
			// ShowDialog for these DialogResult assignments to work.
			ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
			ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked;
		}

		private void ViewModel_CancelButtonClicked(object sender, EventArgs e)
		{
			this.DialogResult = false;
		}

		private void ViewModel_OKButtonClicked(object sender, EventArgs e)
		{
			this.DialogResult = true;
		}

		public class VM : DefaultDialogVM
		{
			/// <summary>
			/// テキストボックスに表示するテキスト
			/// </summary>
			public string TextBoxText { get { return _TextBoxText; } set { this.SetProperty(ref this._TextBoxText, value); } }
			private string _TextBoxText = "";

			/// <summary>
			/// 読み取り専用か
			/// </summary>
			public bool IsTextBoxReadonly { get { return _IsTextBoxReadonly; } set { this.SetProperty(ref this._IsTextBoxReadonly, value); } }
			private bool _IsTextBoxReadonly = false;

			public VM() : base()
			{
			}
		}
	}
}
