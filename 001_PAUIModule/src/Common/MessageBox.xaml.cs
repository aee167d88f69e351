/*
 * Replaces the standard WPF message box with a styled window while keeping its MessageBoxButton,
 * MessageBoxImage and MessageBoxResult types. Each public Show overload passes an owner to
 * Show_private, using MainWindow.Main when none is given. Show_private fills the view model,
 * corrects the default result to one the chosen buttons can produce, converts the system icon,
 * focuses the default button, shows the window modally and returns the view model's Result. The
 * button commands set Result and raise CloseEvent, which closes the window; closing any other way
 * leaves the corrected default.
 */
using Prism.Commands;
using MathNet.Numerics.Providers.LinearAlgebra;
using PAUIModule;
using PAUIModule.Common;
using PAData;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Drawing;

namespace PAUIModule.Common
{
	/// <summary>
	/// MessageBox.xaml の相互作用ロジック
	/// </summary>
	public partial class MessageBox : Window
	{
		public MessageBox.VM ViewModel { get { return DataContext as MessageBox.VM; } }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private MessageBox()
		{
			this.InitializeComponent();
			this.DataContext = new VM();

			// CloseEvent is the view model's only path to closing the window; because the
			// constructor is private, every instance comes from Show_private.
			ViewModel.CloseEvent += ViewModel_CloseEvent;
		}

		private void ViewModel_CloseEvent(object sender, EventArgs e)
		{
			this.Close();
		}

		public static MessageBoxResult Show(string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
		{
			bool notDispUntilNext;
			// The check box is hidden by passing false, and its out value is discarded.
			return Show_private(MainWindow.Main, message, caption, button, image, defaultResult, false, out notDispUntilNext);
		}

		/// <summary>
		/// メッセージ表示
		/// ※ダイアログ表示した後、指定したウインドウが他のウインドウの背面に行くことを防ぐため、ホストウインドウを指定してください。
		/// </summary>
		/// <param name="owner">ホストウインドウ</param>
		/// <param name="message"></param>
		/// <param name="caption"></param>
		/// <param name="button"></param>
		/// <param name="image"></param>
		/// <param name="defaultResult"></param>
		/// <returns></returns>
		public static MessageBoxResult Show(Window owner, string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
		{
			bool notDispUntilNext;
			return Show_private(owner, message, caption, button, image, defaultResult, false, out notDispUntilNext);
		}

		public static MessageBoxResult Show(out bool NotDispUntilNext, string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
		{
			// Passing true shows the NotDispUntilNext check box; its checked state comes back
			// through the out parameter.
			return Show_private(MainWindow.Main, message, caption, button, image, defaultResult, true, out NotDispUntilNext);
		}

		/// <summary>
		/// メッセージ表示
		/// ※ダイアログ表示した後、指定したウインドウが他のウインドウの背面に行くことを防ぐため、ホストウインドウを指定してください。
		/// </summary>
		public static MessageBoxResult Show(out bool NotDispUntilNext, Window owner, string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
		{
			return Show_private(owner, message, caption, button, image, defaultResult, true, out NotDispUntilNext);
		}

		private static MessageBoxResult Show_private(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult, bool showNotDispUntilNext, out bool notDispUntilNext)
		{
			var wnd = new MessageBox();
			wnd.ViewModel.Message = message;
			wnd.ViewModel.Caption = caption;
			wnd.ViewModel.BoxButton = button;
			wnd.ViewModel.ShowNotDispUntilNext = showNotDispUntilNext;

			// デフォルトの選択ボタンが設定したボタンに無い場合は、修正する
			switch (button)
			{
				// Example: YesNo with the default None becomes No, so closing the window without
				// pressing a button returns No; with OK the result always ends as OK.
				case MessageBoxButton.OK:
					if (defaultResult != MessageBoxResult.OK)
						defaultResult = MessageBoxResult.OK; break;
				case MessageBoxButton.OKCancel:
					if (defaultResult != MessageBoxResult.OK && defaultResult != MessageBoxResult.Cancel)
						defaultResult = MessageBoxResult.Cancel; break;
				case MessageBoxButton.YesNo:
					if (defaultResult != MessageBoxResult.Yes && defaultResult != MessageBoxResult.No)
						defaultResult = MessageBoxResult.No; break;
				case MessageBoxButton.YesNoCancel:
					if (defaultResult != MessageBoxResult.Yes && defaultResult != MessageBoxResult.No && defaultResult != MessageBoxResult.Cancel)
						defaultResult = MessageBoxResult.Cancel; break;
			}
			// Replaces the view model's initial Cancel, so this corrected default is what
			// ShowDialog leaves when no button is pressed.
			wnd.ViewModel.Result = defaultResult;

			// アイコンを読みこみ
			System.Drawing.Icon iconImage;
			// Hand and Stop share Error's enum value, and Exclamation and Asterisk share the
			// values of Warning and Information, so they map to the same icons; None gives no
			// icon.
			switch (image)
			{
				case MessageBoxImage.Error: iconImage = System.Drawing.SystemIcons.Error; break;
				case MessageBoxImage.Question: iconImage = System.Drawing.SystemIcons.Question; break;
				case MessageBoxImage.Warning: iconImage = System.Drawing.SystemIcons.Warning; break;
				case MessageBoxImage.Information: iconImage = System.Drawing.SystemIcons.Information; break;
				default: iconImage = null; break;
			}
			if (iconImage != null)
			{
				// Converts the GDI icon handle into a WPF ImageSource covering the whole icon; the
				// setter also refreshes ShowIcon.
				wnd.ViewModel.IconImage = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(iconImage.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
			}
			else
			{
				wnd.ViewModel.IconImage = null;
			}

			// デフォルトのフォーカス
			switch (defaultResult)
			{
				// Focuses the button that matches the corrected default, e.g. YesNoCancel with
				// default Yes focuses ButtonYes.
				case MessageBoxResult.OK: wnd.ButtonOK.Focus(); break;
				case MessageBoxResult.Yes: wnd.ButtonYes.Focus(); break;
				case MessageBoxResult.No: wnd.ButtonNo.Focus(); break;
				case MessageBoxResult.Cancel: wnd.ButtonCancel.Focus(); break;
			}

			wnd.UpdateLayout();
			// The owner ties the dialog to the host window; centring needs an owner, so with null
			// the window keeps its own startup location.
			wnd.Owner = owner;
			if (owner != null) wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			wnd.ShowDialog();
			// Read after ShowDialog returns, so the window is already closed; the value comes from
			// the same view model the commands wrote to.
			notDispUntilNext = wnd.ViewModel.NotDispUntilNext;
			return wnd.ViewModel.Result;
		}

		/// <summary>
		/// Holds the dialog's text, icon, button set, check box state and result; ShowIcon and the
		/// Show*Button getters are computed, so the setters they depend on notify every property.
		/// </summary>
		public class VM : ViewModelBase
		{
			public string Message { get { return _Message; } set { this.SetProperty(ref this._Message, value); } }
			private string _Message = "";
			public string Caption { get { return _Caption; } set { this.SetProperty(ref this._Caption, value); } }
			private string _Caption = "";

			public System.Windows.Media.ImageSource IconImage
			{
				get { return _IconImage; }
				// RaisePropertyChangedAll is needed because ShowIcon is computed from this value
				// and raises no change notice of its own.
				set { this.SetProperty(ref this._IconImage, value); this.RaisePropertyChangedAll(); }
			}
			private System.Windows.Media.ImageSource _IconImage = null;
			public bool ShowIcon { get { return IconImage != null; } }

			public System.Windows.MessageBoxButton BoxButton
			{
				get { return _BoxButton; }
				// For the same reason, the four Show*Button properties derive from BoxButton and
				// need the full refresh.
				set { this.SetProperty(ref this._BoxButton, value); this.RaisePropertyChangedAll(); }
			}
			private System.Windows.MessageBoxButton _BoxButton = MessageBoxButton.OK;

			/// <summary>
			/// OK shows for OK and OKCancel; Cancel for OKCancel and YesNoCancel; Yes and No for
			/// YesNo and YesNoCancel.
			/// </summary>
			public bool ShowOKButton
			{
				get
				{
					switch (BoxButton)
					{
						case MessageBoxButton.OK:
						case MessageBoxButton.OKCancel:
							return true;
						default:
							return false;
					}
				}
			}
			public bool ShowCancelButton
			{
				get
				{
					switch (BoxButton)
					{
						case MessageBoxButton.OKCancel:
						case MessageBoxButton.YesNoCancel:
							return true;
						default:
							return false;
					}
				}
			}
			public bool ShowYesButton
			{
				get
				{
					switch (BoxButton)
					{
						case MessageBoxButton.YesNo:
						case MessageBoxButton.YesNoCancel:
							return true;
						default:
							return false;
					}
				}
			}
			public bool ShowNoButton
			{
				get
				{
					switch (BoxButton)
					{
						case MessageBoxButton.YesNo:
						case MessageBoxButton.YesNoCancel:
							return true;
						default:
							return false;
					}
				}
			}
			public bool ShowNotDispUntilNext { get { return _ShowNotDispUntilNext; } set { this.SetProperty(ref this._ShowNotDispUntilNext, value); } }
			private bool _ShowNotDispUntilNext = false;
			public bool NotDispUntilNext { get { return _NotDispUntilNext; } set { this.SetProperty(ref this._NotDispUntilNext, value); } }
			private bool _NotDispUntilNext = false;

			public event System.EventHandler CloseEvent;

			/// <summary>
			/// The initial Cancel is replaced by Show_private before display, and a pressed button
			/// overwrites it again.
			/// </summary>
			public System.Windows.MessageBoxResult Result { get; set; } = System.Windows.MessageBoxResult.Cancel;

			#region OKコマンド
			/// <summary>
			/// Each command is created on first access and then cached.
			/// </summary>
			public DelegateCommand OKCommand { get { return _OKCommand ?? (_OKCommand = new DelegateCommand(ExecuteOKCommand)); } }
			private DelegateCommand _OKCommand;
			private void ExecuteOKCommand()
			{
				// Result is set before CloseEvent so the value is in place when Show_private reads
				// it after ShowDialog returns; the other three commands follow the same order.
				this.Result = System.Windows.MessageBoxResult.OK;
				this.CloseEvent?.Invoke(this, EventArgs.Empty);
				return;
			}
			#endregion
			#region キャンセルコマンド
			public DelegateCommand CancelCommand { get { return _CancelCommand ?? (_CancelCommand = new DelegateCommand(ExecuteCancelCommand)); } }
			private DelegateCommand _CancelCommand;
			private void ExecuteCancelCommand()
			{
				this.Result = System.Windows.MessageBoxResult.Cancel;
				this.CloseEvent?.Invoke(this, EventArgs.Empty);
				return;
			}
			#endregion
			#region Yesコマンド
			public DelegateCommand YesCommand { get { return _YesCommand ?? (_YesCommand = new DelegateCommand(ExecuteYesCommand)); } }
			private DelegateCommand _YesCommand;
			private void ExecuteYesCommand()
			{
				this.Result = System.Windows.MessageBoxResult.Yes;
				this.CloseEvent?.Invoke(this, EventArgs.Empty);
				return;
			}
			#endregion
			#region Noコマンド
			public DelegateCommand NoCommand { get { return _NoCommand ?? (_NoCommand = new DelegateCommand(ExecuteNoCommand)); } }
			private DelegateCommand _NoCommand;
			private void ExecuteNoCommand()
			{
				this.Result = System.Windows.MessageBoxResult.No;
				this.CloseEvent?.Invoke(this, EventArgs.Empty);
				return;
			}
			#endregion
		}
	}
}
