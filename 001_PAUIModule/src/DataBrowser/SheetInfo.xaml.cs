/*
 * Shows information about the selected sheet and measurement result in a WPF panel, with a view
 * model created as the control's DataContext. When DataSelect reports a selection, SheetInfoVM
 * keeps a clone of it, resets every display field to placeholders, then fills them from MainData
 * for that surface and result ID: file path, one FVParams entry per piece class, sheet dimensions,
 * a scaled outline size, result number, test times, result files and machine ID. A PA update
 * replays the last selection, or only resets if nothing has been selected yet. Commands reveal a
 * file in Explorer, replace the FV data of one piece class, or replace both SPD files and then
 * raise a PA update. ResultFileInfo and FVParams derive a file name, extension and folder from a
 * full path, and return an empty string for a blank path or when the path call throws.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System.Diagnostics;
using PAUIModule.Common;
using PAUIModule.DataBrowser.Tools;
using PAUIModule.Properties;
using PAData;
using System.Diagnostics.Eventing.Reader;
using PAData.Common;
using static PAData.DataConfig;

namespace PAUIModule.DataBrowser
{
	/// <summary>
	/// SheetInfo.xaml の相互作用ロジック
	/// </summary>
	public partial class SheetInfo : UserControl
	{
		/// <summary>
		/// ViewModel
		/// </summary>
		public SheetInfoVM ViewModel { get { return DataContext as SheetInfoVM; } }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SheetInfo()
		{
			InitializeComponent();
			// ViewModel reads DataContext with "as", so it returns null if the DataContext is
			// later replaced by an object of another type.
			DataContext = new SheetInfoVM();
		}

		/// <summary>
		/// 結果ファイル情報
		/// </summary>
		public class ResultFileInfo
		{
			#region -------------------- プロパティ --------------------

			/// <summary>
			/// ファイル名
			/// </summary>
			public string FileName
			{
				// A null, empty or whitespace-only FilePath gives "", and any exception from
				// Path.GetFileName is caught and also gives "". ResultFileInfo raises no change
				// notifications, so FilePath is set once, in the initializer where each item is
				// created.
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(FilePath))
						{ 
							return ""; 
						}
						return System.IO.Path.GetFileName(FilePath);
					}
					catch { return ""; }
				}
			}

			/// <summary>
			/// 拡張子
			/// </summary>
			public string FileExt
			{
				// Takes the extension from FileName rather than from the full path. For example,
				// "C:\a\b.csv" gives FileName "b.csv" and extension ".csv", and a name without a
				// dot gives "".
				get
				{
					string FileName = this.FileName;

					try
					{
						if (string.IsNullOrWhiteSpace(FileName))
						{ 
							return ""; 
						}
						return System.IO.Path.GetExtension(FileName);
					}
					catch { return ""; }
				}
			}

			/// <summary>
			/// 保存先ディレクトリ
			/// </summary>
			public string FileSavedDir
			{
				// For "C:\a\b.csv" this returns "C:\a". Path.GetDirectoryName returns null for a
				// root path such as "C:\", so the result can be null as well as "".
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(FilePath))
						{ 
							return ""; 
						}
						return System.IO.Path.GetDirectoryName(FilePath);
					}
					catch { return ""; }
				}
			}

			/// <summary>
			/// ファイル名（フルパス）
			/// </summary>
			public string FilePath { get; set; } = "";

			#endregion
		}

		/// <summary> FVパラメータ </summary>
		public class FVParams : BindableBase
		{
			#region -------------------- プロパティ --------------------

			/// <summary>ピース種別数</summary>
			private uint _PieceClassNum;
			/// <summary>
			/// Selects which piece class's FV data the select-FV command removes and then copies.
			/// </summary>
			public uint PieceClassNum
			{
				get { return _PieceClassNum; }
				set { SetProperty(ref _PieceClassNum, value); }
			}

			/// <summary> FVファイルパス </summary>
			private string _FVFilePath = "";
			public string FVFilePath
			{
				get { return _FVFilePath; }
				set
				{
					// SetProperty raises a notification only when the value changes. The four
					// derived properties below are notified on every assignment, so their bindings
					// always re-read them.
					SetProperty(ref _FVFilePath, value);
					RaisePropertyChanged(nameof(FVFileName));
					RaisePropertyChanged(nameof(FVFileExt));
					RaisePropertyChanged(nameof(FVFileSavedDir));
					RaisePropertyChanged(nameof(ExistFVFile));
				}
			}

			/// <summary> FVファイル名 </summary>
			public string FVFileName
			{
				// Follows the same rules as ResultFileInfo.FileName: blank or throwing paths give
				// "".
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(FVFilePath))
						{
							return "";
						}

						return System.IO.Path.GetFileName(FVFilePath);
					}
					catch
					{
						return "";
					}
				}
			}

			/// <summary> FVファイル種類 </summary>
			public string FVFileExt
			{
				// Derived from FVFileName, so it is "" whenever that name is "".
				get
				{
					string FileName = FVFileName;

					try
					{
						if (string.IsNullOrWhiteSpace(FileName))
						{
							return "";
						}

						return System.IO.Path.GetExtension(FileName);
					}
					catch
					{
						return "";
					}
				}
			}

			/// <summary>FVファイル保存ディレクトリ</summary>
			public string FVFileSavedDir
			{
				// Returns "" for a blank path or when the call throws.
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(FVFilePath))
						{
							return "";
						}

						return System.IO.Path.GetDirectoryName(FVFilePath);
					}
					catch
					{
						return "";
					}
				}
			}

			/// <summary>有効FVファイルの表示指定</summary>
			public GridLength ExistFVFile
			{
				// A zero GridLength collapses the bound row or column when there is no FV path,
				// which includes a whitespace-only path. Otherwise 1* gives it a share of the
				// remaining space.
				get
				{
					if (string.IsNullOrWhiteSpace(FVFilePath))
					{
						return new GridLength(0.0);
					}
					else
					{
						return new GridLength(1.0, GridUnitType.Star);
					}
				}
			}

			/// <summary>表面側SPDファイル名（フルパス）</summary>
			private string _SPDFilePath_F = "";
			public string SPDFilePath_F
			{
				get { return _SPDFilePath_F; }
				set
				{
					// Notifies all five properties that are derived from the front-side path, so
					// the name, extension, folder and visibility bindings refresh together.
					SetProperty(ref _SPDFilePath_F, value);
					RaisePropertyChanged(nameof(SPDFileName_F));
					RaisePropertyChanged(nameof(SPDFileExt_F));
					RaisePropertyChanged(nameof(SPDFileSavedDir_F));
					RaisePropertyChanged(nameof(ExistSPDFile_F));
					RaisePropertyChanged(nameof(ShowSPDFile_F));
				}
			}

			/// <summary>表面側SPDファイル名</summary>
			public string SPDFileName_F
			{
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(SPDFilePath_F))
						{ 
							return ""; 
						}
						return System.IO.Path.GetFileName(SPDFilePath_F);
					}
					catch { return ""; }
				}
			}

			/// <summary>表面側SPDファイル拡張子</summary>
			public string SPDFileExt_F
			{
				get
				{
					string FileName = this.SPDFileName_F;

					try
					{
						if (string.IsNullOrWhiteSpace(FileName))
						{ 
							return ""; 
						}
						return System.IO.Path.GetExtension(FileName);
					}
					catch { return ""; }
				}
			}

			/// <summary>表面側SPDファイル保存先ディレクトリ</summary>
			public string SPDFileSavedDir_F
			{
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(SPDFilePath_F))
						{ 
							return ""; 
						}
						return System.IO.Path.GetDirectoryName(SPDFilePath_F);
					}
					catch { return ""; }
				}
			}

			/// <summary>有効表面側SPDファイルの表示指定</summary>
			public GridLength ExistSPDFile_F
			{
				get
				{
					if (string.IsNullOrWhiteSpace(SPDFilePath_F))
					{
						return new GridLength(0.0);
					}
					else
					{
						return new GridLength(1.0, GridUnitType.Star);
					}
				}
			}

			/// <summary>表面側SPDファイル表示制御用</summary>
			public bool ShowSPDFile_F
			{
				// Tests with IsNullOrEmpty, so a whitespace-only path gives true here even though
				// ExistSPDFile_F returns zero width for it.
				get
				{
					return !(string.IsNullOrEmpty(SPDFilePath_F));
				}
			}

			/// <summary>裏面側SPDファイル名（フルパス）</summary>
			private string _SPDFilePath_B = "";
			public string SPDFilePath_B
			{
				get { return _SPDFilePath_B; }
				set
				{
					// Works like the front-side setter, for the five properties derived from the
					// back-side path.
					SetProperty(ref _SPDFilePath_B, value);
					RaisePropertyChanged(nameof(SPDFileName_B));
					RaisePropertyChanged(nameof(SPDFileExt_B));
					RaisePropertyChanged(nameof(SPDFileSavedDir_B));
					RaisePropertyChanged(nameof(ExistSPDFile_B));
					RaisePropertyChanged(nameof(ShowSPDFile_B));
				}
			}

			/// <summary>裏面側SPDファイル名</summary>
			public string SPDFileName_B
			{
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(SPDFilePath_B))
						{ 
							return ""; 
						}
						return System.IO.Path.GetFileName(SPDFilePath_B);
					}
					catch { return ""; }
				}
			}

			/// <summary>裏面側SPDファイル拡張子</summary>
			public string SPDFileExt_B
			{
				get
				{
					string FileName = this.SPDFileName_B;

					try
					{
						if (string.IsNullOrWhiteSpace(FileName))
						{ 
							return ""; 
						}
						return System.IO.Path.GetExtension(FileName);
					}
					catch { return ""; }
				}
			}

			/// <summary>裏面側SPDファイル保存先ディレクトリ</summary>
			public string SPDFileSavedDir_B
			{
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(SPDFilePath_B))
						{ 
							return ""; 
						}
						return System.IO.Path.GetDirectoryName(SPDFilePath_B);
					}
					catch { return ""; }
				}
			}

			/// <summary>有効裏面側SPDファイルの表示指定</summary>
			public GridLength ExistSPDFile_B
			{
				get
				{
					if (string.IsNullOrWhiteSpace(SPDFilePath_B))
					{
						return new GridLength(0.0);
					}
					else
					{
						return new GridLength(1.0, GridUnitType.Star);
					}
				}
			}

			/// <summary>裏面側SPDファイル表示制御用</summary>
			public bool ShowSPDFile_B
			{
				get
				{
					// Like the front-side flag, this is true for a whitespace-only path.
					return !(string.IsNullOrEmpty(SPDFilePath_B));
				}
			}

			#endregion

			#region -------------------- コンストラクタ --------------------

			/// <summary>コンストラクタ</summary>
			public FVParams()
			{
				// The backing fields already hold "", so SetProperty raises nothing for the paths
				// themselves; only the derived-property notifications fire.
				Initialize();
			}

			#endregion

			#region -------------------- メソッド --------------------

			/// <summary> 初期化処理 </summary>
			public void Initialize()
			{
				// Resets only the three paths, through their setters so the dependents are
				// notified. PieceClassNum keeps its value.
				FVFilePath = "";
				SPDFilePath_F = "";
				SPDFilePath_B = "";
			}

			#endregion
		}

		/// <summary>
		/// シート情報表示パネル用ViewModel
		/// </summary>
		public class SheetInfoVM : ViewModelBase, IDataSelectable
		{
			#region -------------------- フィールド --------------------
			private bool _ShowRelatedData;
			private bool _ShowFVFile;
			private string _FilePath = "";

			private uint _PieceNum;
			private uint _StepNum;
			private string _SheetWidth = "";
			private string _SheetHeight = "";
			private string _SheetThickness = "";
			private double _SheetDispWidth;
			private double _SheetDispHeight;
			private string _ResultNum;
			private string _TestedDateAndTime;
			/// <summary>
			/// The three command fields start null and are created on first access by their
			/// property getters, then reused.
			/// </summary>
			private Prism.Commands.DelegateCommand<string> _OpenByExplorerCommand;
			private Prism.Commands.DelegateCommand<FVParams> _SelectFVFileCommand;
			private Prism.Commands.DelegateCommand<FVParams> _SelectSPDFileCommand;

			/// <summary>
			/// The last selection received, stored as a clone. It stays null until the first
			/// DataSelected call, and InitializeView uses that null to decide whether to only reset
			/// the display.
			/// </summary>
			private DataSelectParameter.Select Now;

			#endregion

			#region -------------------- プロパティ --------------------

			/// <summary>
			/// ファイル名（フルパス）
			/// </summary>
			public string FilePath
			{
				get { return _FilePath; }
				set
				{
					// Notifies the three properties derived from this path, in the same way as the
					// FVParams setters.
					SetProperty(ref _FilePath, value);
					RaisePropertyChanged(nameof(FileName));
					RaisePropertyChanged(nameof(FileExt));
					RaisePropertyChanged(nameof(FileSavedDir));
				}
			}

			/// <summary>
			/// ファイル名
			/// </summary>
			public string FileName
			{
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(FilePath))
						{ 
							return ""; 
						}
						return System.IO.Path.GetFileName(FilePath);
					}
					catch { return ""; }
				}
			}

			/// <summary>
			/// 拡張子
			/// </summary>
			public string FileExt
			{
				get
				{
					string FileName = this.FileName;

					try
					{
						if (string.IsNullOrWhiteSpace(FileName))
						{ 
							return ""; 
						}
						return System.IO.Path.GetExtension(FileName);
					}
					catch { return ""; }
				}
			}

			/// <summary>
			/// 保存先ディレクトリ
			/// </summary>
			public string FileSavedDir
			{
				get
				{
					try
					{
						if (string.IsNullOrWhiteSpace(FilePath))
						{ 
							return ""; 
						}
						return System.IO.Path.GetDirectoryName(FilePath);
					}
					catch { return ""; }
				}
			}

			/// <summary>
			/// シート結果ファイルリスト
			/// </summary>
			public ObservableCollection<ResultFileInfo> ResultFileList
			{
				// A get-only collection: the same instance is cleared and refilled, so bindings to
				// it stay valid.
				get;
			} = new ObservableCollection<ResultFileInfo>();

			/// <summary>関連データ表示指定</summary>
			public bool ShowRelatedData
			{
				get { return _ShowRelatedData; }
				set { SetProperty(ref _ShowRelatedData, value); }
			}

			/// <summary>設備条件補正ファイル表示指定</summary>
			public bool ShowFVFile
			{
				get { return _ShowFVFile; }
				set { SetProperty(ref _ShowFVFile, value); }
			}

			/// <summary>ピース数</summary>
			public uint PieceNum
			{
				get { return _PieceNum; }
				set { SetProperty(ref _PieceNum, value); }
			}

			/// <summary>総ステップ数</summary>
			public uint StepNum
			{
				get { return _StepNum; }
				set { SetProperty(ref _StepNum, value); }
			}

			/// <summary>シート横寸法</summary>
			public string SheetWidth
			{
				get { return _SheetWidth; }
				set { SetProperty(ref _SheetWidth, value); }
			}
			/// <summary>シート縦寸法</summary>
			public string SheetHeight
			{
				get { return _SheetHeight; }
				set { SetProperty(ref _SheetHeight, value); }
			}
			/// <summary>シート厚</summary>
			public string SheetThickness
			{
				get { return _SheetThickness; }
				set { SetProperty(ref _SheetThickness, value); }
			}
			/// <summary>シート表示横サイズ</summary>
			public double SheetDispWidth
			{
				get { return _SheetDispWidth; }
				set { SetProperty(ref _SheetDispWidth, value); }
			}
			/// <summary>シート表示縦サイズ</summary>
			public double SheetDispHeight
			{
				get { return _SheetDispHeight; }
				set { SetProperty(ref _SheetDispHeight, value); }
			}
			/// <summary>測定結果番号</summary>
			public string ResultNum
			{
				get { return _ResultNum; }
				set { SetProperty(ref _ResultNum, value); }
			}
			/// <summary>測定日時</summary>
			public string TestedDateAndTime
			{
				get { return _TestedDateAndTime; }
				set { SetProperty(ref _TestedDateAndTime, value); }
			}
			/// <summary>FVパラメータリスト</summary>
			public ObservableCollection<FVParams> FVParamsList
			{
				// Rebuilt by UpdateView with one entry per piece class, but only when sheet data
				// exist.
				get;
			} = new ObservableCollection<FVParams>();

			/// <summary>装置ID</summary>
			private string _MachineID = "";
			public string MachineID
			{
				get { return _MachineID; }
				set { SetProperty(ref _MachineID, value); }
			}

			/// <summary>全体選択</summary>
			public DataSelectSubject DataSelect
			{
				get;
			} = new DataSelectSubject();
			#endregion

			#region -------------------- コンストラクタ --------------------

			/// <summary>
			/// コンストラクタ
			/// </summary>
			public SheetInfoVM()
			{
				// Runs Initialize before subscribing to DataSelected, so the placeholders are in
				// place before any selection can arrive.
				Initialize();

				DataSelect.DataSelected += DataSelect_DataSelected;
			}

			#endregion

			#region -------------------- メソッド --------------------

			/// <summary>
			/// 初期化
			/// </summary>
			public void Initialize()
			{
				FilePath = "";
				PieceNum = 0;
				StepNum = 0;
				SheetWidth = "---.--- mm";
				SheetHeight = "---.--- mm";
				SheetThickness = "---.--- mm";
				ResultNum = "";
				TestedDateAndTime = "--/--/-- - --/--/--";
				ResultFileList.Clear();

				// With no MainData, the null-conditional chain yields false, which hides related
				// data. ShowFVFile always follows the same flag.
				ShowRelatedData = MainData?.CanUseProFunc() ?? false;
				ShowFVFile = ShowRelatedData;
			}

			#region --- コマンド ---

			/// <summary>
			/// ファイルをエクスプローラで開く
			/// </summary>
			public DelegateCommand<string> OpenByExplorerCommand
			{
				get
				{
					// Created lazily on first access and cached, so every binding gets the same
					// command instance.
					return _OpenByExplorerCommand ?? (_OpenByExplorerCommand = new DelegateCommand<string>(ExecuteOpenByExplorerCommand));
				}
			}

			/// <summary>
			/// ファイルをエクスプローラで開く
			/// </summary>
			private void ExecuteOpenByExplorerCommand(string FilePath)
			{
				try
				{
					// File.Exists is false for null, empty or directory paths, which shows the
					// "does not exist" message. For an existing file, Explorer is started with
					// "/select," and the quoted path, so the folder opens with the file
					// highlighted. Any exception is caught and shows the open-error message
					// instead.
					if (File.Exists(FilePath))
					{
						Process.Start("EXPLORER.EXE", "/select,\"" + FilePath + "\"");
					}
					else
					{
						PAUIModule.Common.MessageBox.Show(Properties.Resources.SheetInfo_Message_FileDoesNotExist, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}
				catch
				{
					PAUIModule.Common.MessageBox.Show(Properties.Resources.SheetInfo_Message_FileOpenError, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}

			/// <summary>
			/// FVファイル選択
			/// </summary>
			public DelegateCommand<FVParams> SelectFVFileCommand
			{
				get
				{
					// The command has a CanExecute method that always returns true, so it is
					// always enabled.
					return _SelectFVFileCommand ?? (_SelectFVFileCommand = new DelegateCommand<FVParams>(
						 ExecuteSelectFVFileCommand,
						 CanExecuteSelectFVFileCommand));
				}
			}

			/// <summary>
			/// FVファイル選択処理
			/// </summary>
			private void ExecuteSelectFVFileCommand(FVParams param)
			{
				//ダイアログ作成
				OpenFileDialog Dialog = new OpenFileDialog();

				// Lets the user pick .wdf or .fvr files. Nothing happens if the dialog is
				// cancelled or if MainData or its HPAData is null. Otherwise the FV data for
				// param.PieceClassNum is removed before the chosen file is copied in its place,
				// and then a PA update flagged as a data-config change is raised.
				Dialog.Filter = "(*.wdf; *.fvr)|*.wdf;*.fvr";

				//ダイアログ表示
				if (Dialog.ShowDialog() != false)
				{
					//HPAデータ取得
					if (MainData?.HPAData != null)
					{
						//現在のFVファイル削除
						MainData.HPAData.RemoveFVData(MainData, param.PieceClassNum);

						//新規FVファイルコピー
						MainData.HPAData.CopyFVData(Dialog.FileName, MainData, param.PieceClassNum);

						//PA更新リクエスト
						RaisePAUpdated(new PAUpdateParam() { IsDataConfigUpdated = true });
					}
				}
			}

			/// <summary>
			/// FVファイル選択処理のCanExecute
			/// </summary>
			private bool CanExecuteSelectFVFileCommand(FVParams param)
			{
				// Always true, so the command is never disabled.
				return true;
			}

			/// <summary>
			/// SPDファイル選択
			/// </summary>
			public DelegateCommand<FVParams> SelectSPDFileCommand
			{
				get
				{
					return _SelectSPDFileCommand ?? (_SelectSPDFileCommand = new DelegateCommand<FVParams>(
						 ExecuteSelectSPDFileCommand,
						 CanExecuteSelectSPDFileCommand));
				}
			}

			/// <summary>
			/// SPDファイル選択処理
			/// </summary>
			private void ExecuteSelectSPDFileCommand(FVParams param)
			{
				//SPDファイル選択ウィンドウ作成
				SpdSelector SpdSelector = new DataBrowser.Tools.SpdSelector();

				//親ウィンドウを設定
				SpdSelector.Owner = MainWindow.Main;
				// The selector is owned by the main window and centred over it, and ShowDialog
				// blocks until it closes.
				SpdSelector.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				//モーダル表示で開く
				SpdSelector.ShowDialog();

				//選択結果に応じた処理
				switch (SpdSelector.Result)
				{
					// 使用する
					case MessageBoxResult.Yes:
						//現在のSPDファイル削除
						MainData.HPAData.RemoveSPD(MainData, eSurface.Surface);
						// On Yes, both the front and back SPD files are removed first, and then
						// both are copied from the selector's two paths.
						MainData.HPAData.RemoveSPD(MainData, eSurface.Back);

						//新規SPDファイルコピー
						MainData.HPAData.CopySPD(SpdSelector.ViewModel.SPDPath_F, MainData, eSurface.Surface);
						MainData.HPAData.CopySPD(SpdSelector.ViewModel.SPDPath_B, MainData, eSurface.Back);
						// Runs after both copies, so it works on the newly copied SPD files before
						// a PA update flagged as a test-data change is raised.
						MainData.ReadOriginalPointNum();

						//PA更新リクエスト
						RaisePAUpdated(new PAUpdateParam() { IsTestDataUpdated = true });
						break;
					// 使用しない
					case MessageBoxResult.Cancel:
						// Cancel, and any other result not listed in the switch, leaves the data
						// unchanged.
						break;
				}
			}

			/// <summary>
			/// SPDファイル選択処理のCanExecuteメソッド
			/// </summary>
			private bool CanExecuteSelectSPDFileCommand(FVParams param)
			{
				// Always true, so the SPD command is always enabled.
				return true;
			}

			#endregion
			#region --- PA更新処理 ---

			/// <summary>
			/// PA更新イベント
			/// </summary>
			protected override void OnPAUpdated(object sender, PAUpdateParam Param)
			{
				//View表示更新
				InitializeView();
			}

			#endregion

			/// <summary>
			/// 選択通知
			/// </summary>
			/// <param name="Parameter"></param>
			private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
			{
				// Keeps a Clone of the parameter rather than the instance passed in, so
				// InitializeView can replay this selection after a PA update.
				Now = Parameter.Clone();

				//表示更新
				UpdateView(Parameter.Surface, Parameter.ResultID);
			}

			/// <summary>
			/// 表示を初期化
			/// </summary>
			private void InitializeView()
			{
				//未選択の場合は固定表示
				if (Now == null)
				{
					// Nothing has been selected yet, so only the placeholders are shown, and
					// UpdateView is skipped because there is no surface or result ID.
					Initialize();
					return;
				}

				//表示更新
				UpdateView(Now.Surface, Now.ResultID);
			}

			/// <summary>
			/// 表示を更新
			/// </summary>
			private void UpdateView(eSurface Surface, uint ResultID)
			{
				// Resets everything to placeholders first, so any field not filled in below, such
				// as when Sheet is null, shows its placeholder.
				Initialize();

				HPAFileData HPAData = MainData.HPAData;
				// The data set is chosen by surface, and the result detail by ResultID within that
				// set.
				AllDataSet DataSet = MainData.GetAllDataSet(Surface);
				DataConfig DataConfig = MainData.DataConfig;

				SheetData Sheet = DataSet.GetSheetData();
				ResultDetail Result = DataSet.GetResultDetail(ResultID);

				//シート情報
				if (Sheet != null)
				{
					FilePath = DataSet.AnalyzingConfig.TestDataPath;

					//FVパラメータ情報
					FVParamsList.Clear();
					// Piece classes are numbered from 1 up to and including MaxPieceClassNum. When
					// that maximum is 0, the list stays empty.
					for (uint PieceClassNum = 1; PieceClassNum <= DataSet.MaxPieceClassNum; ++PieceClassNum)
					{
						//FVパラメータクラスの生成（HPAファイルから取得するパスを使用する）
						FVParams Param = new FVParams()
						{
							PieceClassNum = PieceClassNum,
							FVFilePath = string.IsNullOrEmpty(HPAData.GetFVPath(PieceClassNum)) ? "" : DataConfig.GetOriginalFVDataPath(PieceClassNum),
							SPDFilePath_F = string.IsNullOrEmpty(HPAData.GetSPDPath(eSurface.Surface)) ? "" : DataConfig.OriginalSPD_F_Path,
							SPDFilePath_B = string.IsNullOrEmpty(HPAData.GetSPDPath(eSurface.Back)) ? "" : DataConfig.OriginalSPD_B_Path
						};
						// The HPA paths are only checked for being empty. The displayed paths come
						// from DataConfig, and every entry gets the same front and back SPD paths,
						// since those depend only on the surface.
						FVParamsList.Add(Param);
					}

					PieceNum = DataSet.MaxPieceNum;
					StepNum = DataSet.MaxStepNum_All;
					// Each dimension is formatted by GetSheetLengthString, so raw units of 1/10000
					// mm become text such as "30.000 mm".
					SheetWidth = GetSheetLengthString(Sheet.SheetWidth);
					SheetHeight = GetSheetLengthString(Sheet.SheetHeight);
					SheetThickness = GetSheetLengthString(Sheet.SheetThickness);

					//シート外形を表示
					if (Sheet.SheetWidth > 0 && Sheet.SheetHeight > 0)
					{
						// The outline keeps the sheet's aspect ratio with Width×Height = 10000.
						// For 300000×200000 the ratio is 1.5, so Width = √15000 ≈ 122.47 and
						// Height ≈ 81.65. The scale is Math.Round(200/max(200, larger side)),
						// which is 1 when the larger side is below 400. From 400 up it is 0,
						// because 0.5 rounds to even, and the size becomes 0. For example, a ratio
						// of 100 gives a width of 1000, a scale of 0.2, rounded to 0.
						double DispArea = 10000;
						double DispSize = 200;
						double Width = 0;
						double Height = 0;

						Width = Math.Sqrt(DispArea * ((double)Sheet.SheetWidth / (double)Sheet.SheetHeight));
						Height = DispArea / Width;

						double MaxSize = Math.Max(Width, Height);
						Width *= Math.Round(DispSize / Math.Max(DispSize, MaxSize));
						Height *= Math.Round(DispSize / Math.Max(DispSize, MaxSize));

						// The (int) casts truncate, so 122.47×81.65 is displayed as 122×81.
						SheetDispWidth = (int)Width;
						SheetDispHeight = (int)Height;
					}
					else
					{
						// Either dimension being 0 (they are unsigned) hides the outline.
						SheetDispWidth = 0;
						SheetDispHeight = 0;
					}
				}

				//測定結果情報
				if (Result != null && Result.ResultNum != 0)
				{
					// A ResultNum of 0 is treated the same as having no result, and the
					// placeholder branch runs.
					ResultNum = Result.ResultNum.ToString();
					// Gives start and end as date plus long time, using the Library formats,
					// joined by " - ".
					TestedDateAndTime
						= Result.TestStart.ToString(Library.DateFormat_UI) + " " + Result.TestStart.ToString(Library.LongTimeFormat)
						+ " - " + Result.TestEnd.ToString(Library.DateFormat_UI) + " " + Result.TestEnd.ToString(Library.LongTimeFormat);

					//結果ファイル情報追加
					ResultFileList.Clear();
					// Files are added in a fixed order: group, module, piece, then step. A null
					// ResultFile leaves the list empty.
					if (Result.ResultFile != null)
					{
						foreach (string FilePath in Result.ResultFile.GetGroupFileList())
						{
							ResultFileList.Add(new ResultFileInfo() { FilePath = FilePath });
						}
						foreach (string FilePath in Result.ResultFile.GetModuleFileList())
						{
							ResultFileList.Add(new ResultFileInfo() { FilePath = FilePath });
						}
						foreach (string FilePath in Result.ResultFile.GetPieceFileList())
						{
							ResultFileList.Add(new ResultFileInfo() { FilePath = FilePath });
						}
						foreach (string FilePath in Result.ResultFile.GetStepFileList())
						{
							ResultFileList.Add(new ResultFileInfo() { FilePath = FilePath });
						}
					}

					// An empty or null machine ID is shown as the dash placeholder.
					if (!string.IsNullOrEmpty(Result.MachineID))
					{
						MachineID = Result.MachineID;
					}
					else
					{
						MachineID = "--------";
					}
				}
				else
				{
					// These placeholders replace the ones set by Initialize when there is no
					// usable result.
					ResultNum = "--------";
					TestedDateAndTime = "----/--/-- --:--:-- - ----/--/-- --:--:--";
					ResultFileList.Clear();
					MachineID = "--------";
				}
			}

			/// <summary>
			/// シート寸法の文字列を取得
			/// </summary>
			private string GetSheetLengthString(uint Length)
			{
				//下１桁が０なら小数点以下３桁までの表示とする
				float MeasuredCoordinates = Length;

				// Length is in units of 1/10000 mm. For example, 1234560 gives "123.456 mm"
				// because its last digit is 0, while 1234567 gives "123.4567 mm".
				MeasuredCoordinates /= 10000;
				if ((Length % 10 == 0))
				{
					return (MeasuredCoordinates).ToString("F3") + " mm";
				}
				return (MeasuredCoordinates).ToString("F4") + " mm";
			}

			#endregion
		}
	}
}
