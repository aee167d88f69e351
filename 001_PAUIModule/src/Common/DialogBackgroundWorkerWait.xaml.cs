/*
 * Runs a caller-supplied BackgroundWorker behind a modal wait window and closes the window when
 * the work ends. The constructor hooks the worker's progress and completion events, and
 * OnContentRendered starts the work once the window is drawn. ProgressChanged moves the bar, and
 * the cancel button asks the worker to stop. RunWorkerCompleted unhooks both events, stores the
 * result and sets DialogResult. The nested view model holds the display switches that the window's
 * bindings and the progress handler read.
 */
using PAUIModule.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace PAUIModule.Common
{
	/// <summary>
	/// バックグラウンドワーカーを待ち状態で表示するダイアログ
	/// </summary>
	public partial class DialogBackgroundWorkerWait : Window
	{
		private BackgroundWorker BgWorker;

		public DialogBackgroundWorkerWaitVM ViewModel { get { return DataContext as DialogBackgroundWorkerWaitVM; } }

		/// <summary>
		/// Null until the worker completes; after ShowDialog returns, callers read Result or Error
		/// from here, because an exception inside the work still ends with DialogResult true.
		/// </summary>
		public RunWorkerCompletedEventArgs CompletedEventArgs { get; private set; }

		public DialogBackgroundWorkerWait(BackgroundWorker Worker)
		{
			InitializeComponent();

			if (Worker == null)
				throw new ArgumentNullException();

			this.DataContext = new DialogBackgroundWorkerWaitVM();
			this.BgWorker = Worker;
			BgWorker.ProgressChanged += BgWorker_ProgressChanged;
			BgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
		}

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);
			// Started here rather than in the constructor so that completion, which sets
			// DialogResult, can only arrive once the window is on screen; the window must be
			// opened with ShowDialog, because setting DialogResult on a window not shown modally
			// throws.
			BgWorker.RunWorkerAsync();
		}

		private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Unhooked first so that a reused worker no longer calls into this closed window.
			BgWorker.ProgressChanged -= BgWorker_ProgressChanged;
			BgWorker.RunWorkerCompleted -= BgWorker_RunWorkerCompleted;

			this.CompletedEventArgs = e;
			// Only cancellation gives false; assigning DialogResult also closes the modal window.
			this.DialogResult = !e.Cancelled;
		}

		private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Reports are dropped while the bar is hidden; otherwise the percentage is clamped to
			// the bar's range, e.g. a report of 150 on a 0 to 100 bar shows 100.
			if (!ViewModel.ShowProgressBar) return;

			// プログレスバーの値を表示
			this.Dispatcher.Invoke(new Action(() => this.progressbar.Value = Math.Min(Math.Max(e.ProgressPercentage, this.progressbar.Minimum), this.progressbar.Maximum)));
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			// The worker must have WorkerSupportsCancellation set, because CancelAsync throws
			// otherwise; the button is disabled so only one request is made, and the window stays
			// open until the worker completes with Cancelled.
			BgWorker.CancelAsync();
			ViewModel.IsCancelButtonEnabled = false;
		}

		// ウィンドウドラッグ移動
		private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// マウスの左ボタンが押されているかを調べる
			if (e.ButtonState != System.Windows.Input.MouseButtonState.Pressed) return;
			// DragMove throws unless the left button is down, hence the check above.
			this.DragMove();
		}

		/// <summary>
		/// Bound by the window's XAML; ShowProgressBar also gates BgWorker_ProgressChanged, and the
		/// cancel button clears IsCancelButtonEnabled.
		/// </summary>
		public class DialogBackgroundWorkerWaitVM : ViewModelBase
		{
			/// <summary>表示する文言</summary>
			public string Message { get { return _Message; } set { this.SetProperty(ref this._Message, value); } }
			private string _Message = "";

			/// <summary>文言の表示可否</summary>
			public bool ShowMessage { get { return _ShowMessage; } set { this.SetProperty(ref this._ShowMessage, value); } }
			private bool _ShowMessage = true;

			/// <summary>進捗状況表示バーの使用可否</summary>
			public bool ShowProgressBar { get { return _ShowProgressBar; } set { this.SetProperty(ref this._ShowProgressBar, value); } }
			private bool _ShowProgressBar = true;

			/// <summary>進捗状況表示バーの不確定モード(隣をぐるぐる回るやつ)に設定するか</summary>
			public bool IsIndeterminate { get { return _IsIndeterminate; } set { this.SetProperty(ref this._IsIndeterminate, value); } }
			private bool _IsIndeterminate = false;

			/// <summary>キャンセルボタン表示可否</summary>
			public bool ShowCancelButton { get { return _ShowCancelButton; } set { this.SetProperty(ref this._ShowCancelButton, value); } }
			private bool _ShowCancelButton = true;

			/// <summary>キャンセルボタン押下可否</summary>
			public bool IsCancelButtonEnabled { get { return _IsCancelButtonEnabled; } set { this.SetProperty(ref this._IsCancelButtonEnabled, value); } }
			private bool _IsCancelButtonEnabled = true;

		}
	}
}
