/*
 * Supplies the bindable state for a dialog with a message and three buttons: the text and whether
 * it shows, each button's label and style, and one command per button. Running a button's command
 * only raises that button's Button1Clicked, Button2Clicked or Button3Clicked event. The view or
 * the caller subscribes to these events to act on the choice and close the dialog. Whether a
 * button can be pressed comes from a virtual CanExecute method, which returns true here.
 */
using Prism.Commands;
using PAUIModule.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.Common
{
	public class ThreeChoiceDialogVM : ViewModelBase
	{
		#region テキスト
		/// <summary>テキスト</summary>
		public string Text { get { return this._Text; } set { this.SetProperty(ref this._Text, value); } }
		private string _Text = "";

		/// <summary>テキストの表示可否</summary>
		public bool ShowText { get { return this._ShowText; } set { this.SetProperty(ref this._ShowText, value); } }
		private bool _ShowText = true;

		/// <summary>ボタン1テキスト</summary>
		public string Button1Text { get { return this._Button1Text; } set { this.SetProperty(ref this._Button1Text, value); } }
		private string _Button1Text = "Button1";

		/// <summary>ボタン2テキスト</summary>
		public string Button2Text { get { return this._Button2Text; } set { this.SetProperty(ref this._Button2Text, value); } }
		private string _Button2Text = "Button2";

		/// <summary>ボタン3テキスト</summary>
		public string Button3Text { get { return this._Button3Text; } set { this.SetProperty(ref this._Button3Text, value); } }
		private string _Button3Text = "Button3";

		/// <summary>ボタン1のスタイル</summary>
		public Style Button1Style { get { return this._Button1Style; } set { this.SetProperty(ref this._Button1Style, value); } }
		/// <summary>
		/// Read from the application resources when the view model is built, so Application.Current
		/// must exist at that point; the as cast leaves null when the key is missing or the
		/// resource is not a Style. All three buttons start with this same style.
		/// </summary>
		private Style _Button1Style
			= Application.Current.Resources["PopWhiteStyle"] as Style;

		/// <summary>ボタン2のスタイル</summary>
		public Style Button2Style { get { return this._Button2Style; } set { this.SetProperty(ref this._Button2Style, value); } }
		private Style _Button2Style
			= Application.Current.Resources["PopWhiteStyle"] as Style;

		/// <summary>ボタン3のスタイル</summary>
		public Style Button3Style { get { return this._Button3Style; } set { this.SetProperty(ref this._Button3Style, value); } }
		private Style _Button3Style
			= Application.Current.Resources["PopWhiteStyle"] as Style;

		#endregion
		#region コマンド

		// UIでボタンに対して設定するコマンド
		#region コマンド_ボタン1押下時
		public DelegateCommand Button1Command { get { return this._Button1Command ?? (this._Button1Command = new DelegateCommand(this.ExecuteButton1Command, this.CanExecuteButton1Command)); } }
		/// <summary>
		/// Created lazily on the first read of Button1Command and then cached, wired to the execute
		/// and can-execute methods below.
		/// </summary>
		private DelegateCommand _Button1Command;
		/// <summary>コマンド_ボタン1押下時の処理</summary>
		public void ExecuteButton1Command()
		{
			// Nothing happens if no handler is attached; the command itself neither closes the
			// dialog nor records which button was chosen.
			this.Button1Clicked?.Invoke(this, EventArgs.Empty);
			return;
		}
		/// <summary>
		/// A subclass can override CanExecuteButton1Command to disable the button; Prism's
		/// DelegateCommand does not re-query it by itself, so RaiseCanExecuteChanged must be called
		/// on the command whenever the answer changes.
		/// </summary>
		public event System.EventHandler Button1Clicked;
		/// <summary>コマンド_ボタン1_実行可否</summary>
		virtual public bool CanExecuteButton1Command() { return true; }
		#endregion

		#region コマンド_ボタン2押下時
		public DelegateCommand Button2Command { get { return this._Button2Command ?? (this._Button2Command = new DelegateCommand(this.ExecuteButton2Command, this.CanExecuteButton2Command)); } }
		/// <summary>
		/// Button 2 follows the same lazy creation, event and override rules as button 1.
		/// </summary>
		private DelegateCommand _Button2Command;
		/// <summary>コマンド_ボタン2押下時の処理</summary>
		public void ExecuteButton2Command()
		{
			this.Button2Clicked?.Invoke(this, EventArgs.Empty);
			return;
		}
		public event System.EventHandler Button2Clicked;
		/// <summary>コマンド_ボタン2_実行可否</summary>
		virtual public bool CanExecuteButton2Command() { return true; }
		#endregion

		#region コマンド_ボタン3押下時
		public DelegateCommand Button3Command { get { return this._Button3Command ?? (this._Button3Command = new DelegateCommand(this.ExecuteButton3Command, this.CanExecuteButton3Command)); } }
		/// <summary>
		/// Button 3 follows the same lazy creation, event and override rules as button 1.
		/// </summary>
		private DelegateCommand _Button3Command;
		/// <summary>コマンド_ボタン3押下時の処理</summary>
		public void ExecuteButton3Command()
		{
			this.Button3Clicked?.Invoke(this, EventArgs.Empty);
			return;
		}
		public event System.EventHandler Button3Clicked;
		/// <summary>コマンド_ボタン3_実行可否</summary>
		virtual public bool CanExecuteButton3Command() { return true; }
		#endregion


		#endregion


	}
}
