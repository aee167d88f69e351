using C1.WPF;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using PAData;
using PAData.VersionUp;
using PAUIModule.Common;
using PAUIModule.DataBrowser;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Diagnostics;
using static PAUIModule.Common.UILibrary;

namespace PAUIModule.AppConfigEdit
{
    public partial class ControlAppConfigEdit : UserControl, IPageSelect
    {

		#region ViewModel

		internal class ControlAppConfigEditVM : ViewModelBase
		{
            public class MeasCategoryString
            {
                public eMeasCategory MeasCategory { get; private set; }
                public MeasCategoryString(eMeasCategory MeasCategory)
                {
                    this.MeasCategory = MeasCategory;
                }
                public override string ToString()
                {
                    return GetString(MeasCategory);
                }
            }

            #region プロパティ

            /// <summary>
            /// 一時ファイルの試用ディレクトリ
            /// </summary>
            /// 
            public string TmpRootDir
            {
                get => AppConfig == null ? "" : AppConfig.TmpRootDir;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.TmpRootDir = value;
                    RaisePropertyChanged(nameof(TmpRootDir));
                }
            }

            /// <summary>
            /// 表示言語
            /// </summary>
            public eLocalize Localize
            {
                get => AppConfig == null ? eLocalize.Eng : AppConfig.Localize;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.Localize = value;
                    RaisePropertyChanged(nameof(Localize));
                }
            }

            /// <summary>
            /// 日付の表示順序
            /// </summary>
            public eDateOrder DateOrder
            {
                get => AppConfig == null ? eDateOrder.YMD : AppConfig.DateOrder;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.DateOrder = value;
                    RaisePropertyChanged(nameof(DateOrder));
                    RaisePropertyChanged(nameof(DateSample));
                }
            }

            /// <summary>
            /// 日付の区切り文字
            /// </summary>
            public eDateDelimiter DateDelimiter
            {
                get => AppConfig == null ? eDateDelimiter.Slash : AppConfig.DateDelimiter;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.DateDelimiter = value;
                    RaisePropertyChanged(nameof(DateDelimiter));
                    RaisePropertyChanged(nameof(DateSample));
                }
            }

            /// <summary>
            /// マルチスレッド処理
            /// </summary>
            /// <remarks>
            /// 増加させすぎるとメモリの使い過ぎでクラッシュする事がある。
            /// </remarks>
            public eThreading Threading
            {
                get => AppConfig == null ? eThreading.Double : AppConfig.Threading;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.Threading = value;
                    RaisePropertyChanged(nameof(Threading));
                }
            }

            /// <summary>
            /// セキュリティレベル
            /// </summary>
            public string SecurityLevel
            {
                get
                {
                    if (AppConfig == null) return "";
                    switch (AppConfig.SecurityLevel)
                    {
                        case eSecurityLevel.User:        return Properties.Resources.SecurityLevel_User;
                        case eSecurityLevel.Manager:     return Properties.Resources.SecurityLevel_Manager;
                        case eSecurityLevel.SE:          return Properties.Resources.SecurityLevel_SE;
                        case eSecurityLevel.BRILAVEL:       return Properties.Resources.SecurityLevel_BRILAVEL;
                        case eSecurityLevel.Debug:       return Properties.Resources.SecurityLevel_Debug;
                        default:throw new Exception();
                    }
                }
            }
            /// <summary>
            /// セキュリティレベルの維持
            /// </summary>
            public bool KeepSecurityLevel
            {
                get => AppConfig == null ? false : AppConfig.KeepSecurityLevel;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.KeepSecurityLevel = value;
                    RaisePropertyChanged(nameof(KeepSecurityLevel));
                }
            }

            /// <summary>
            /// デバッグレベルの維持
            /// </summary>
            public bool KeepDebugLevel
            {
                get => AppConfig == null ? false : AppConfig.KeepDebugLevel;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.KeepDebugLevel = value;
                    RaisePropertyChanged(nameof(KeepDebugLevel));
                }
            }

            public enum eUseStepMeasStatFilter
            {
                NoFilter,
                Judgment,
                OJudgment,
            }
            public eUseStepMeasStatFilter UseStepMeasStatFilter
            {
                get
                {
                    if (AppConfig == null) return eUseStepMeasStatFilter.NoFilter;
                    if (AppConfig.StepMeasStatFilter.UseStepMeasStatJudgFilter) return eUseStepMeasStatFilter.Judgment;
                    if (AppConfig.StepMeasStatFilter.UseStepMeasStatOJudgFilter) return eUseStepMeasStatFilter.OJudgment;
                    return eUseStepMeasStatFilter.NoFilter;
                }
                set
                {
                    if (AppConfig == null) return;
                    switch (value)
                    {
                        case eUseStepMeasStatFilter.NoFilter:
                            AppConfig.StepMeasStatFilter.UseStepMeasStatJudgFilter = false;
                            AppConfig.StepMeasStatFilter.UseStepMeasStatOJudgFilter = false;
                            break;
                        case eUseStepMeasStatFilter.Judgment:
                            AppConfig.StepMeasStatFilter.UseStepMeasStatJudgFilter = true;
                            AppConfig.StepMeasStatFilter.UseStepMeasStatOJudgFilter = false;
                            break;
                        case eUseStepMeasStatFilter.OJudgment:
                            AppConfig.StepMeasStatFilter.UseStepMeasStatJudgFilter = false;
                            AppConfig.StepMeasStatFilter.UseStepMeasStatOJudgFilter = true;
                            break;
                        default:throw new NotImplementedException();
                    }
                    RaisePropertyChanged(nameof(UseStepMeasStatFilter));
                    RaisePropertyChanged(nameof(StepJudgFilterDetail));
                    CommandEditStepMeasFilt.RaiseCanExecuteChanged();
                }
            }
            /// <summary>
            /// ポータブル環境であるか？
            /// </summary>
            public bool IsPortable => Edition.IsPortable;

            /// <summary>
            /// プログラムを自動的にバージョンアップするかどうか
            /// </summary>
            public bool AppAutoUpdate
            {
                get => AppConfig == null ? false : AppConfig.AppAutoUpdate;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.AppAutoUpdate = value;
                    RaisePropertyChanged(nameof(AppAutoUpdate));
                }
            }
            /// <summary>
            /// 自動的にバージョンアップを行う場合のサーバー
            /// </summary>
            public eVersionUpServer VersionUpServer
            {
                get => AppConfig == null ? eVersionUpServer.GoogleDrive : AppConfig.VersionUpServer;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.VersionUpServer = value;
                    RaisePropertyChanged(nameof(VersionUpServer));
                }
            }

            /// <summary>
            /// 測定値をカラーマップで表示するときの着色方法
            /// </summary>
            public eColorMapType ColorMapType
            {
                get => AppConfig == null ? eColorMapType.Parula : AppConfig.ColorMapType;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.ColorMapType = value;
                    RaisePropertyChanged(nameof(ColorMapType));
                    UpdateColorMapTypeImage();
                }
            }
            /// <summary>
            /// ColorMapTypeのサンプル画像
            /// </summary>
            BitmapSource _ColorMapTypeImage;
            public BitmapSource ColorMapTypeImage
            {
                get => _ColorMapTypeImage;
                private set => SetProperty(ref _ColorMapTypeImage, value);
            }

            /// <summary>
            /// NaN時の表示色
            /// </summary>
            public System.Windows.Media.Color NaNColor
            {
                get => AppConfig?.NaNColor ?? System.Windows.Media.Colors.Black;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.NaNColor = value;
                    RaisePropertyChanged(nameof(NaNColor));
                }
            }

            public string DEBUG_LocalPADirectory
            {
                get => AppConfig == null ? "" : AppConfig.DEBUG_LocalPADirectory;
                set
                {
                    if (AppConfig == null) return;
                    AppConfig.DEBUG_LocalPADirectory = value;
                    RaisePropertyChanged(nameof(DEBUG_LocalPADirectory));
                }
            }

            public bool AllowMultipleStart
            {
                get => RegistryConfig.AllowMultipleStart;
                set
                {
                    RegistryConfig.AllowMultipleStart = value;
                    RaisePropertyChanged(nameof(AllowMultipleStart));
                }
            }

            public bool ShowDebugParams => AppConfig.SecurityLevel == eSecurityLevel.Debug;
            public bool ShowAutoVerUpParam => MainWindow.Main?.ViewModel?.VersionChecker?.Prohibited == false;

            /// <summary>
            /// 日付の順序と区切り文字とのサンプル
            /// </summary>
            public string DateSample
            {
                get
                {
                    DateTime dateTime = new DateTime(2018, 12, 31);
                    string DateFormat = PAData.Common.Library.GetDateFormat_UI_Detail(PAData.Common.Library.eDateFormatType.Date, DateOrder, DateDelimiter);
                    return dateTime.ToString(DateFormat);
                }
            }

            /// <summary>
            /// 詳細設定のプロパティに表示させる文字列
            /// </summary>
            public string StepJudgFilterDetail
            {
                get
                {
                    switch (UseStepMeasStatFilter)
                    {
                        case eUseStepMeasStatFilter.NoFilter:
                        case eUseStepMeasStatFilter.Judgment:        return Properties.Resources._Details + "(" + Properties.Resources.DataDefine_Judg  + ")";
                        case eUseStepMeasStatFilter.OJudgment: return Properties.Resources._Details + "(" + Properties.Resources.DataDefine_OJudg + ")";
                        default: throw new NotImplementedException();
                    }
                }
            }

            public bool HasMutex { get => AppConfig.HasMutex; }
            #endregion

            #region コンストラクタ
            public ControlAppConfigEditVM()
            {
                UpdateColorMapTypeImage();
            }
            #endregion

            #region コマンド
            #region 一時ディレクトリ
            DelegateCommand changeTmpRootDirCommand;
            public DelegateCommand ChangeTmpRootDirCommand => changeTmpRootDirCommand ?? (changeTmpRootDirCommand = new DelegateCommand(ExecuteChangeTmpRootDir));
            public void ExecuteChangeTmpRootDir()
            {
                if (CheckIsFileOpenedToChangeTmpDir()) return;

                var buf               = "";
                string tmpRootDir_UI;
                if (Directory.Exists(TmpRootDir))
                {
                    tmpRootDir_UI = TmpRootDir;
                }
                else
                {
                    tmpRootDir_UI = System.IO.Path.GetTempPath();
                }
                var FolderDialog = GetOpenFolderDialog(tmpRootDir_UI);

                while (true)
                {
                    try
                    {
                        var ret = FolderDialog.ShowDialog(MainWindow.Main);
                        if (ret != CommonFileDialogResult.Ok) return;
                        buf = FolderDialog.FileName;
                    }
                    catch
                    {
                        return;
                    }

                    AppConfig.eCanUseAsTmpRootDir CanUseResult = AppConfig.CanUseAsTmpRootDir(buf);
                    if (CanUseResult == AppConfig.eCanUseAsTmpRootDir.OK) break;//ok
                    if (CanUseResult == AppConfig.eCanUseAsTmpRootDir.notLocalDrive)
                    {
                        Common.MessageBox.Show(Properties.Resources.ControlAppConfigEdit_SelectLocalDrive, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (CanUseResult == AppConfig.eCanUseAsTmpRootDir.notWritable)
                    {
                        Common.MessageBox.Show(Properties.Resources.ControlAppConfigEdit_SelectWritableFolder, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                if (Directory.Exists(buf)) TmpRootDir = buf;
            }

            DelegateCommand _ChangeDEBUG_LocalPADirectoryCommand;
            public DelegateCommand ChangeDEBUG_LocalPADirectoryCommand => _ChangeDEBUG_LocalPADirectoryCommand ?? (_ChangeDEBUG_LocalPADirectoryCommand = new DelegateCommand(ExecuteChangeDEBUG_LocalPADirectoryCommand, CanExecuteChangeDEBUG_LocalPADirectoryCommand));
            void ExecuteChangeDEBUG_LocalPADirectoryCommand()
            {
                try
                {
                    var dialog = GetOpenFolderDialog(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                    var ret = dialog.ShowDialog(MainWindow.Main);
                    if (ret != CommonFileDialogResult.Ok) return;
                    DEBUG_LocalPADirectory = dialog.FileName;
                }
                catch { }
            }
            bool CanExecuteChangeDEBUG_LocalPADirectoryCommand() => true;

            DelegateCommand changeTmpRoogDirDefCommand;
            public DelegateCommand ChangeTmpRootDirDefCommand => changeTmpRoogDirDefCommand ?? (changeTmpRoogDirDefCommand = new DelegateCommand(ExecuteChangeTmpRooDirDef));
            void ExecuteChangeTmpRooDirDef()
            {
                if (CheckIsFileOpenedToChangeTmpDir()) return;

                AppConfig.ResetTmpRootDir();
                RaisePropertyChanged(nameof(TmpRootDir));
            }
            #endregion
            DelegateCommand _CommandEditStepMeasFilt;
            public DelegateCommand CommandEditStepMeasFilt => _CommandEditStepMeasFilt ?? (_CommandEditStepMeasFilt = new DelegateCommand(ExecuteCommandEditStepMeasFilt, CanExecuteCommandEditStepMeasFilt));
            void ExecuteCommandEditStepMeasFilt()
            {
                var dlg = new DialogStepMeasStatJudgFilterEditor();
                dlg.Owner = ViewModelBase.Main;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                dlg.OJudgments = new HashSet<string>(ViewModelBase.AppConfig.JudgmentColorTable.StepOJudgColor.Select(e => e.Judg));
                dlg.Filter = ViewModelBase.AppConfig.StepMeasStatFilter;
                switch (UseStepMeasStatFilter)
                {
                    case eUseStepMeasStatFilter.Judgment:       dlg.ViewModel.JudgmentType = eJudgmentType.Judgment;break;
                    case eUseStepMeasStatFilter.OJudgment:dlg.ViewModel.JudgmentType = eJudgmentType.OJudge;break;
                    default:return;
                }
                dlg.ShowDialog();
            }
            bool CanExecuteCommandEditStepMeasFilt() => UseStepMeasStatFilter != eUseStepMeasStatFilter.NoFilter;


            DelegateCommand _CommandEditTargetMeasCategoryForSD;
            public DelegateCommand CommandEditTargetMeasCategoryForSD => _CommandEditTargetMeasCategoryForSD ?? (_CommandEditTargetMeasCategoryForSD = new DelegateCommand(ExecuteCommandEditTargetMeasCategoryForSD));
            void ExecuteCommandEditTargetMeasCategoryForSD()
            {
                var dlg = new DialogContainOmitEditor();
                dlg.Owner = ViewModelBase.Main;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                dlg.Title = PAUIModule.Properties.Resources.DialogPieceMeasStatTargetMeasCategoryEditor_Title;
                dlg.ViewModel.Text = PAUIModule.Properties.Resources.DialogPieseMeasStatTargetMeasCategoryEditor_Text;
                foreach (eMeasCategory measCategory in Enum.GetValues(typeof(eMeasCategory)))
                {
                    if (DataDefine.CanUseForSingularValue(measCategory))
                    {
                        if (ViewModelBase.AppConfig.PieceMeasStatFilter.TargetCategory.Contains(measCategory))
                        {
                            dlg.ViewModel.Contain.Add(new MeasCategoryString(measCategory));
                        }
                        else
                        {
                            dlg.ViewModel.Omit.Add(new MeasCategoryString(measCategory));
                        }
                    }
                }

                if (dlg.ShowDialog() == true)
                {
                    ViewModelBase.AppConfig.PieceMeasStatFilter.TargetCategory.Clear();
                    foreach (var contain in dlg.ViewModel.Contain)
                    {
                        if(!(contain is MeasCategoryString casted))
                        {
                            throw new Exception();
                        }
                        ViewModelBase.AppConfig.PieceMeasStatFilter.TargetCategory.Add(casted.MeasCategory);
                    }
                }
            }
            /// <summary>
            /// AppDataの初期化
            /// </summary>
            public DelegateCommand InitializeAppDataCommand => MainWindow.Main.ViewModel.InitializeAppDataCommand;

            /// <summary>
            /// AppDataのインポート
            /// </summary>
            public DelegateCommand ImportAppDataCommand => MainWindow.Main.ViewModel.ImportAppDataCommand;

            /// <summary>
            /// AppDataのエクスポート
            /// </summary>
            public DelegateCommand ExportAppDataCommand => MainWindow.Main.ViewModel.ExportAppDataCommand;
            #endregion
            #region メソッド
            bool CheckIsFileOpenedToChangeTmpDir()
            {
                if (MainWindow.Main.ViewModel.IsFileOpened)
                {
                    Common.MessageBox.Show(Properties.Resources.ControlAppConfigEdit_CloseData, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return true ;
                }
                return false;
            }

            void UpdateColorMapTypeImage()
            {
                if (AppConfig == null) return;
                ColorMapTypeImage = DataBrowser.ColorMap.GetImage(ViewModelBase.AppConfig.ColorMapType, Orientation.Horizontal);
            }
            #endregion

            #region Functionメソッド
            /// <summary>
            /// 統計値タブを更新する
            /// </summary>
            internal void UpdateStatistics() { }
            #endregion

            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                if (Param.IsAppConfigUpdated )
                {
                    UpdateColorMapTypeImage();
                    RaisePropertyChangedAll();
                    CheckCanExecuteCommands();
                }
            }
        }
		#endregion

		#region 内部変数
		string PrebStepMeasStatFilter_string = "";
		string PrebPieceMeasStatFilter_string = "";
		string PrebAppConfig_string = "";

		private ControlAppConfigEditVM ViewModel { get => DataContext as ControlAppConfigEditVM; }
		#endregion

		#region ページ遷移
		public bool OnPageDeselecting()
		{
			if (!IsAppConfigChanged())
			{
				// 変更されていない場合は、何もしない
				return true;
			}

			if (MainWindow.Main.ViewModel.IsFileOpened)
			{
				if (IsStepMeasStatFilterChanged() || IsSDTargetChanged())
				{
					//設定の変更があり且つ現在データを見ている場合
					//計算による影響の有無の確認を行う。
					MessageBoxResult rslt =
						Common.MessageBox.Show(
							Properties.Resources.ControlAppConfigEdit_ExitPage,
							Properties.Resources._Question,
							System.Windows.MessageBoxButton.OKCancel,
							System.Windows.MessageBoxImage.Question);
					if (rslt == MessageBoxResult.Cancel) return false;

					ViewModelBase.MainData.ClearStatData();
				}
			}

			ViewModel?.RaisePAUpdated(new PAUpdateParam() { IsAppConfigUpdated = true });
			return true;
		}
		public void OnPageSelecting()
		{
		}
		public void OnPageSelected()
		{
			ViewModel?.RaisePropertyChangedAll();
			SetAsideConfig();
		}

		/// <summary>
		/// 遷移時に比較するための情報をCachingする
		/// </summary>
		private void SetAsideConfig()
		{
			PAData.AppConfig config = ViewModelBase.AppConfig;
			PrebAppConfig_string = config.ConvertToXmlString();
			PrebStepMeasStatFilter_string = config.StepMeasStatFilter.ConvertToXmlString();
			PrebPieceMeasStatFilter_string = config.PieceMeasStatFilter.ConvertToXmlString();
		}

		private bool IsStepMeasStatFilterChanged()
		{
			return ViewModelBase.AppConfig.StepMeasStatFilter.ConvertToXmlString() != PrebStepMeasStatFilter_string;
		}

		private bool IsSDTargetChanged()
		{
			return ViewModelBase.AppConfig.PieceMeasStatFilter.ConvertToXmlString() != PrebPieceMeasStatFilter_string;
		}
		private bool IsAppConfigChanged()
		{
			return ViewModelBase.AppConfig.ConvertToXmlString() != PrebAppConfig_string;
		}
		#endregion

		#region UI
		public ControlAppConfigEdit()
        {
            InitializeComponent();
            DataContext = new ControlAppConfigEditVM();

            ViewModel.Add(JudgmentColorEditor.ViewModel);

			NaNColorPicker.Palette = ColorPalette_Vivid;//システムデフォルト色だと目立たないから
		}
        #endregion
    }
}
