/*
 * Launches an external viewer executable for a WDF file and sends it text commands over a named
 * pipe. Start rewrites the viewer's INI language line, opens the window at the last recorded
 * geometry, and starts a one-second timer that keeps recording the window's size and position for
 * the next launch. The highlight and redraw methods, and Stop, all go through Send, which opens
 * the pipe on first use and reopens it when the connection drops or the target pipe name changes.
 * When the process exits, FVProcess is cleared and FailViewerClosed is raised.
 */
using PAData;
using PAUIModule.Common;
using PAUIModule.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using static PAUIModule.Common.ViewModelBase;
using Timer = System.Timers.Timer;
using MessageBox = PAUIModule.Common.MessageBox;

namespace PAUIModule.DataBrowser
{
	public class FailViewerManager
	{
		public const string FV_EXE_NAME = "WEDIT.exe";
		public const string FV_INI_NAME = "WEDIT.INI";

		/// <summary> プロセス名 </summary>
		public string FV_PNAME { get { return Path.GetFileNameWithoutExtension(FV_EXE_NAME); } }
		/// <summary> 起動中である場合はTrue </summary>
		public bool IsRunning
		{
			// FVProcess is set to null by the Exited handler and by Kill, so a null check plus
			// HasExited covers both a closed and a never-started viewer.
			get
			{
				if (FVProcess == null) return false;
				if (FVProcess.HasExited) return false;
				return true;
			}
		}
		/// <summary> 起動中のデータの機種NO </summary>
		public uint PieceClassNum { get; private set; } = 0;

		#region "バイナリパス" プロパティ

		/// <summary> 不良解析のexeの存在するパスを取得します </summary>
		public string FVExePath
		{
			// The application base directory is tried first. The debug directory is used only when
			// that directory exists, so the returned path may still point to a missing file, which
			// Start checks before launching.
			get
			{
				string exe_path = "";

				string current_dir = AppDomain.CurrentDomain.BaseDirectory;

				exe_path = Path.Combine(current_dir, @"FV\WEDIT.exe");
				if (!File.Exists(exe_path))
				{
					if (Directory.Exists(ViewModelBase.AppConfig.DEBUG_LocalPADirectory))
						exe_path = Path.Combine(ViewModelBase.AppConfig.DEBUG_LocalPADirectory, @"FV\WEDIT.exe");
				}

				return exe_path;
			}
		}

		#endregion

		#region "バイナリバージョン" プロパティ

		public string FVVersion
		{
			get
			{
				// Returns "" when the product version has no "1801<...>" part, and also when any
				// exception occurs, such as a missing file or a null ProductVersion. The capture
				// is everything between "1801<" and the first ">".
				try
				{
					//「1801<WPV3.05>-XX(20190630)-18」→「3.05」
					string path = FVExePath;
					FileVersionInfo a = FileVersionInfo.GetVersionInfo(path);
					string ver = a.ProductVersion;
					Match res = Regex.Match(ver, "1801<(?<ver>[^>]*)>");
					if (!res.Success)
					{
						return "";
					}
					string ret = res.Groups["ver"].Value;
					return ret;
				}
				catch
				{
				}
				return "";
			}
		}
		#endregion

		/// <summary> 不良解析のINIファイルの存在するパスを取得します </summary>
		private string FVIniFilePath
		{
			// Uses the same lookup order as FVExePath. ChangeIniLang skips the rewrite when the
			// returned file does not exist.
			get
			{
				string ini_path = "";
				string current_dir = AppDomain.CurrentDomain.BaseDirectory;
					
				ini_path = Path.Combine(current_dir, @"FV\WEDIT.INI");
				if (!File.Exists(ini_path))
				{
					if (Directory.Exists(ViewModelBase.AppConfig.DEBUG_LocalPADirectory))
						ini_path = Path.Combine(ViewModelBase.AppConfig.DEBUG_LocalPADirectory, @"FV\WEDIT.INI");
				}
				return ini_path;
			}
		}

		#region 定数
		/// <summary>
		/// Sequential int fields in the order the user32 calls below fill them.
		/// </summary>
		struct RECT
		{
			public int left, top, right, bottom;
		}
		struct POINT
		{
			public int x, y;
		}
		#endregion

		#region メンバー

		private System.Diagnostics.Process _FVProcess;
		/// <summary>
		/// Unhooks Exited from the previous process before replacing it, so an old process exiting
		/// later cannot clear the new one or raise FailViewerClosed.
		/// </summary>
		private System.Diagnostics.Process FVProcess
		{
			get { return _FVProcess; }
			set
			{
				if (_FVProcess != null)
					_FVProcess.Exited -= _FVProcess_Exited;
				_FVProcess = value;
				if (_FVProcess == null) return;
				_FVProcess.Exited += _FVProcess_Exited;
			}
		}
		/// <summary> 不良解析が終了した時に発生します </summary>
		public event EventHandler FailViewerClosed;

		/// <summary>
		/// System.Timers fires on a thread-pool thread. The handler stops the timer while it works,
		/// so ticks never overlap.
		/// </summary>
		readonly Timer SizeCheckTimer = new Timer
		{
			Interval = 1000,
		};

		NamedPipeClientStream PipeClient;
		StreamWriter PipeClientWriter;
		string PipeName = "";

		/// <summary>
		/// Last non-empty client size and its screen position. Null means Start falls back to a
		/// centred default window.
		/// </summary>
		RECT? PrebSize;
		POINT? PrebLocation;

		/// <summary>
		/// Used only by DEBUG_StartServer. IsDebugServerRunning switches Send to the debug pipe
		/// name.
		/// </summary>
		NamedPipeServerStream PipeServer;
		StreamReader PipeServerReader;
		bool IsDebugServerRunning = false;
		#endregion

		#region コンストラクタ
		public FailViewerManager()
		{
			SizeCheckTimer.Elapsed += SizeCheckTimer_Elapsed;
		}

		/// <summary>
		/// Events are disabled before Stop so that finalization does not raise FailViewerClosed
		/// through the Exited handler.
		/// </summary>
		~FailViewerManager()
		{
			ClosePipe();
			if(IsRunning)
			{
				try
				{
					FVProcess.EnableRaisingEvents = false;
					Stop();
				}
				catch { }
			}
		}
		#endregion

		#region メソッド
		#region 公開

		/// <summary> 不良解析を起動します
		/// ★起動中の状態で使用すると起動中の不良解析を終了後に新規起動します
		/// </summary>
		/// <param name="WdfPath"></param>
		/// <param name="PieceClassNum">開くWDFの機種kNo</param>
		/// <returns></returns>
		public bool Start(string WdfPath , uint PieceClassNum)
		{
			// In this mode nothing is launched, and Send still works without a process.
			if (DEBUG_NotRunFV)
				return true;

			if (!File.Exists(WdfPath))
				return false;

			// FVを含んだインストール構成になっていなければ処理しない
			if (!File.Exists(this.FVExePath))
			{
				MessageBox.Show(Resources.FailViewerManager_NotInstalled, Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			// Stop returns false when the close fails, so the new launch is abandoned rather than
			// leaving two viewers.
			if (IsRunning && !Stop())
				return false;
			try
			{
				ChangeIniLang(ViewModelBase.AppConfig.Localize);

				int x, y, width, height;
				// Default geometry is 1200x900, clamped to the primary screen, and centred. For
				// example, on a 1920x1080 screen this gives left 960-600=360 and top 540-450=90.
				if (PrebSize == null || PrebLocation == null)
				{
					int screen_width = (int)SystemParameters.PrimaryScreenWidth;
					int screen_height = (int)SystemParameters.PrimaryScreenHeight;
					int width2 = Math.Min(1200, screen_width);
					int height2 = Math.Min(900, screen_height);
					int left2 = screen_width / 2 - width2 / 2;
					int top2 = screen_height / 2 - height2 / 2;
					PrebSize = new RECT { left = 0, right = width2, top = 0, bottom = height2 };
					PrebLocation = new POINT { x = left2, y = top2 };
				}

				x = PrebLocation.Value.x;
				y = PrebLocation.Value.y;
				width = PrebSize.Value.right - PrebSize.Value.left;
				height = PrebSize.Value.bottom - PrebSize.Value.top;

				// The result looks like "<path>" /StartupPos 360 90 1200 900, giving x, y, width
				// and height from the recorded or default geometry.
				string ExecOpt = "\"" + WdfPath + "\"" + string.Format(" /StartupPos {0} {1} {2} {3}", x, y, width, height);
				FVProcess = System.Diagnostics.Process.Start(this.FVExePath, ExecOpt);
				// Without this flag the Exited event never fires and FailViewerClosed would not be
				// raised on a normal close.
				FVProcess.EnableRaisingEvents = true;
				FVProcess.WaitForInputIdle();
				this.SizeCheckTimer.Start();
			}
			catch
			{
				return false;
			}
			// Reached only on a successful launch. An exception returns false and leaves the
			// previous class number in place.
			this.PieceClassNum = PieceClassNum;
			return true;
		}
		/// <summary> 不良解析を終了します </summary>
		/// <param name="WaitDown">True:終了が検出できるまで待機， False:待機しません</param>
		/// <returns></returns>
		public bool Stop(bool WaitDown = true)
		{
			if (!IsRunning)
				return false;

			// Cleared before the close is attempted, so it is zero even if Send fails.
			PieceClassNum = 0;

			bool ret = false;
			try
			{
				ret = Send("CL,0018");
				if (WaitDown)
				{
					// Polls every 100 ms for 100 iterations, about 10 seconds. If the process is
					// still running on the last pass it is killed and the result becomes false.
					for (int i = 0; i <= 99; i++)
					{
						if (!IsRunning)
							break;
						System.Threading.Thread.Sleep(100);
						if (i == 99)
						{
							Kill();
							ret = false;
						}
					}
				}
			}
			catch
			{
				return false;
			}
			return ret;
		}
		/// <summary> 不良解析プロセスを強制終了させます </summary>
		public void Kill()
		{
			// Setting FVProcess to null also unhooks the Exited handler.
			if (IsRunning)
				FVProcess.Kill();
			FVProcess = null;

			FailViewerClosed?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region FVとの通信系
		/// <summary>
		/// FVのハイライト表示対象のネットを削除する
		/// </summary>
		/// <returns>正常終了：True・異常終了：False</returns>
		public bool ClearHighlightNet()
		{
			bool blnResult = Send("CL,9003");
			return blnResult;
		}
		/// <summary>
		/// FVのハイライト表示対象のネットを追加する
		/// </summary>
		/// <param name="NetNum">表示対象にするネットのNO（0はNET無しで未接続）</param>
		/// <param name="Color">ハイライトするネットの色指定</param>
		/// <returns>正常終了：True・異常終了：False</returns>
		public bool AddHighlightNet(uint NetNum, Color Color)
		{
			bool blnResult = Send($"CL,9001,{NetNum},{Color.R},{Color.G},{Color.B}");
			return blnResult;
		}
		/// <summary>
		/// FVのハイライト表示対象のネットを追加する（色はFV側のデフォルト設定）
		/// </summary>
		/// <param name="NetNum">表示対象にするネットのNO（0はNET無しで未接続）</param>
		/// <returns>正常終了：True・異常終了：False</returns>
		public bool AddHighlightNet(uint NetNum)
		{
			bool blnResult = Send($"CL,9001,{NetNum}");
			return blnResult;
		}




		/// <summary>
		/// FVのハイライト表示対象ポイントを削除する
		/// </summary>
		/// <returns>正常終了：True・異常終了：False</returns>
		public bool ClearHighlightPoint()
		{
			bool blnResult = Send("CL,9006");
			return blnResult;
		}

		/// <summary>
		/// FVのハイライト表示対象ポイントを追加する
		/// </summary>
		/// <param name="OrgPointNum">ネットリストに記載されているポイントNO</param>
		/// <param name="DispPointNum">表示中のWDF上のポイントNO</param>
		/// <returns>正常終了：True・異常終了：False</returns>
		public bool AddHighlightPoint(uint OrgPointNum, uint DispPointNum)
		{
			bool blnResult = Send($"CL,9004,{OrgPointNum},{DispPointNum}");
			return blnResult;
		}

		/// <summary>
		/// FVの画面の強制再描画
		/// </summary>
		/// <returns>正常終了：True・異常終了：False</returns>
		public bool Redraw()
		{
			bool blnResult = Send($"CL,3005");
			return blnResult;
		}
		#endregion

		/// <summary>
		/// Returns false with no process unless DEBUG_NotRunFV is set. Every exception from
		/// connecting or writing is also reported as false.
		/// </summary>
		private bool Send(string Command)
		{
			//FVが起動していなかったらここで終了
			if (FVProcess == null && !DEBUG_NotRunFV)
				return false;

			try
			{
				// PipeClientに再接続が必要か判断する
				string target_pipe_name;
				if (IsDebugServerRunning)
					target_pipe_name = "proanapro_DEBUG";
				else
					target_pipe_name = "proanapro";

				if (PipeClient != null)
				{
					// Reconnects when the debug server was started or stopped since the last send,
					// or when the server side has disconnected.
					if (string.Compare(PipeName, target_pipe_name) != 0 || PipeClient.IsConnected == false)
					{
						ClosePipe();
					}
				}

				// NamedPipeClientStream オブジェクトを作っていなければここで作る
				// ★名前付きパイプのサーバーはFVのMainWindow.cs内にあり
				if (PipeClient == null)
				{
					if (!OpenPipe(target_pipe_name))
						return false;
				}

				// WriteLine adds the line terminator that separates commands. Flush pushes the
				// text through the StreamWriter buffer, and WaitForPipeDrain blocks until the
				// server has read the bytes.
				PipeClientWriter.WriteLine(Command);
				PipeClientWriter.Flush();
				PipeClient.WaitForPipeDrain();
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The client is write-only. The writer wraps the pipe stream, so both are disposed
		/// together in ClosePipe.
		/// </summary>
		private bool OpenPipe(string PipeName)
		{
			//関連付けが残っていたら消しておく
			ClosePipe();

			try
			{
				PipeClient = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
				PipeClientWriter = new StreamWriter(PipeClient);
				this.PipeName = PipeName;

				// Throws if no server appears within 1000 ms. The catch then nulls both fields, so
				// the next Send tries again from scratch.
				PipeClient.Connect(1000);
			}
			catch
			{
				ClosePipe();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Exceptions from Dispose are swallowed so that both fields and PipeName are always reset.
		/// </summary>
		private void ClosePipe()
		{
			try
			{
				PipeClient?.Dispose();
				PipeClient = null;
				PipeClientWriter?.Dispose();
				PipeClientWriter = null;
			}
			catch { }

			this.PipeName = "";
		}
		#endregion

		#region イベントハンドラー

		/// <summary>
		/// Runs on a thread-pool thread, not the UI thread, so FailViewerClosed subscribers run
		/// there too.
		/// </summary>
		void _FVProcess_Exited(object sender, EventArgs e)
		{
			FVProcess = null;
			FailViewerClosed?.Invoke(this, EventArgs.Empty);
		}

		void SizeCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			SizeCheckTimer.Stop();
			if (FVProcess == null || FVProcess.HasExited)
				return;

			try
			{
				RECT r;
				// The client rectangle starts at 0,0, so right and bottom are the width and
				// height. ClientToScreen gives the screen position of the main window's client
				// area.
				GetClientRect(this.FVProcess.MainWindowHandle, out r);

				POINT p;
				ClientToScreen(FVProcess.MainWindowHandle, out p);
				// A minimized window reports a zero-size client area. Skipping it keeps the last
				// usable size for the next Start.
				if ((r.right - r.left) > 0 &&
					(r.bottom - r.top) > 0) //ウィンドウが縮小され0になるとき
				{
					PrebSize = r;
					PrebLocation = p;
				}
			}
			catch
			{
				// Only the size is cleared. That alone makes Start use the centred default.
				PrebSize = null;
			}

			SizeCheckTimer.Start();
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern int GetClientRect(IntPtr hwnd, out RECT lpRect);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		static extern bool ClientToScreen(IntPtr hwnd, out POINT lpPoint);

		#endregion

		#region プライベートメソッド

		/// <summary>
		/// INIファイルを書き換えます
		/// </summary>
		/// <param name="Localize"></param>
		private void ChangeIniLang(eLocalize Localize)
		{
			// Every line beginning with "UILanguage=" is replaced and all other lines are kept.
			// Any I/O error leaves the file as it was.
			try
			{
				string path = this.FVIniFilePath;
				if (!File.Exists(path)) return;

				var lines = File.ReadAllLines(path, Encoding.Default);
				for (int i = 0; i < lines.Length; i++)
				{
					if (lines[i].StartsWith("UILanguage="))
					{
						if (Localize == eLocalize.Jpn)
						{
							lines[i] = "UILanguage=932";//jp
						}
						else
						{
							lines[i] = "UILanguage=1252";//en
						}
					}
				}

				// Overwrites the file with the same system default encoding it was read with.
				using (var stream = new StreamWriter(path, false, Encoding.Default))
				{
					foreach (string line in lines)
					{
						stream.WriteLine(line);
					}
				}
			}
			catch { }
		}
		#endregion

		#region debug
		public bool DEBUG_NotRunFV { get; set; } = false;


		/// <summary>
		/// The loop never exits, so the returned task does not complete once the server has
		/// started.
		/// </summary>
		public async Task DEBUG_StartServer()
		{
			if (IsDebugServerRunning)
				return;
			await Task.Run(() =>
			{
				IsDebugServerRunning = true;

				Console.WriteLine("*** FailViewerManager Debug server started.");
				// Whenever the server is missing or disconnected, it is recreated and blocks in
				// WaitForConnection until a client such as Send connects.
				while (true)
				{
					if(PipeServer == null || !PipeServer.IsConnected)
					{
						PipeServer?.Dispose();
						PipeServer = new NamedPipeServerStream("proanapro_DEBUG", PipeDirection.In);
						PipeServerReader?.Dispose();
						PipeServerReader = new StreamReader(PipeServer);

						PipeServer.WaitForConnection();
					}

					try
					{
						// Prints each command line received. Read errors are ignored and the loop
						// continues.
						Console.WriteLine(PipeServerReader.ReadLine());
					}
					catch
					{ }
				}
			});
		}
		#endregion
	}
}
