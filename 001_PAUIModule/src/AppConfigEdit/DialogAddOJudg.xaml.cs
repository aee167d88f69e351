/*
 * Dialog that asks for a new judgement name and colour, and closes with a true result only when
 * the name passes the validation rule and is not already in the view model's used-name set. The
 * view model's OK and Cancel events drive the result, and JudgName, JudgColor and ShowColor hold
 * the choices. InvalidJudgName starts empty, so names must be added to it before the dialog is
 * shown for the duplicate check to reject anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PAUIModule.AppConfigEdit
{
	/// <summary>
	/// DialogAddOJudg.xaml の相互作用ロジック
	/// </summary>
	public partial class DialogAddOJudg : Window
	{
		public DialogAddOJudg.DialogAddOJudgVM ViewModel => this.DataContext as DialogAddOJudg.DialogAddOJudgVM;

		public DialogAddOJudg()
		{
			InitializeComponent();

			// The view model is created after InitializeComponent, so the ViewModel property
			// returns null until this line runs.
			this.DataContext = new DialogAddOJudgVM();

			ViewModel.Text = PAUIModule.Properties.Resources.DialogAddOJudg_Text;
			ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
			ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked;

            colorPicker.Palette = Common.UILibrary.ColorPalette_Vivid;

			textBox.Focus();
        }

		private void ViewModel_CancelButtonClicked(object sender, EventArgs ev)
		{
			DialogResult = false;
		}

		private void ViewModel_OKButtonClicked(object sender, EventArgs ev)
		{
			// Validation reads the text box directly; any failure shows the rule's error message
			// and returns, leaving the dialog open.
			var result = JudgNameValidationRule.Validate(this.textBox.Text);
			if (!result.IsValid)
			{
				MessageBox.Show((string)result.ErrorContent, PAUIModule.Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// This is an exact, case-sensitive match under the default HashSet comparer: with "Ok"
			// in the set, "OK" still passes.
			if (ViewModel.InvalidJudgName.Contains(ViewModel.JudgName))
			{
				MessageBox.Show(PAUIModule.Properties.Resources.DialogAddOJudg_NameUsed, PAUIModule.Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}


			DialogResult = true;
		}

		private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Only the Paste command is cancelled, so pasted text never reaches the box while cut
			// and copy still work.
			if (e.Command == ApplicationCommands.Paste)
			{
				e.Handled = true;
			}
		}

		public class DialogAddOJudgVM : Common.DefaultDialogVM
		{
            public HashSet<string> InvalidJudgName { get; } = new HashSet<string>();

            private string _JudgName = "";
			public string JudgName
			{
				get { return this._JudgName; }
				set { this.SetProperty(ref this._JudgName, value); }
			}

            /// <summary>
            /// New judgements default to light grey until a colour is picked.
            /// </summary>
            private Color _JudgColor = Colors.LightGray;
            public Color JudgColor
            {
                get { return this._JudgColor; }
                set { this.SetProperty(ref this._JudgColor, value); }
            }

			private bool _ShowColor = true;
			public bool ShowColor
			{
				get { return this._ShowColor; }
				set { this.SetProperty(ref this._ShowColor, value); }
			}
		}
	}
}
