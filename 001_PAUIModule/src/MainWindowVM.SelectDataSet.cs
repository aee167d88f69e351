/*
 * Chooses the test data and result folders to read and builds the loading parameters for the front
 * surface and, when needed, the back surface. Unless AutoRead is set, the arguments seed the
 * navigation dialog, and the dialog's values replace the arguments once it is confirmed. The front
 * parameter is always built when the method returns true. The back parameter is built only if the
 * loaded data already has a back side (on reload) or the front test data type calls for one (on a
 * new load).
 */
using PAData;
using PAUIModule.Common;
using PAUIModule.SelectFile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PAUIModule
{
    public partial class MainWindow : Window
    {
        public partial class MainWindowVM : ViewModelBase
        {
            #region "SelectDataSet"
            /// <summary>
            /// 読み込むテストデータと結果フォルダを選び、表裏の読み込みパラメータを作る
            /// </summary>
            /// <param name="Param_F">表の読み込みパラメータ</param>
            /// <param name="Param_B">裏の読み込みパラメータ（裏がない場合はnull）</param>
            /// <param name="AutoRead">True:ダイアログを出さずに引数のまま読み込む</param>
            /// <param name="IsReload">True:結果ファイルの再読込（テストデータは変更しない）</param>
            /// <param name="RootPath">フォルダ選択の開始フォルダ</param>
            /// <returns>キャンセルされた場合はFalse</returns>
            private bool SelectDataSet(out MainData.LoadNewDataSetParam Param_F, out MainData.LoadNewDataSetParam Param_B,
                string TestDataPath_F, string TestDataPath_B, List<string> ResultFolderPath_F, List<string> ResultFolderPath_B,
                bool IncludeSubdirectories_F, bool IncludeSubdirectories_B, bool GroupingByLots, bool AutoRead, bool IsReload, string RootPath)
            {
                // Both out values are null before any return, so a cancelled dialog leaves them
                // null.
                Param_F = null;
                Param_B = null;

                // Null folder lists become empty lists, so the loops and the parameters never
                // receive null.
                ResultFolderPath_F = ResultFolderPath_F ?? new List<string>();
                ResultFolderPath_B = ResultFolderPath_B ?? new List<string>();

                // With AutoRead set, the arguments are used exactly as passed, with no user input.
                if (!AutoRead)
                {
                    var Dialog = new DialogOpenFileNavi() { Owner = Main, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                    var NaviVM = Dialog.ViewModel;
                    // Offers every test data type except Unknown.
                    NaviVM.SetTestDataTypes(Enum.GetValues(typeof(eTestDataType)).Cast<eTestDataType>().Where(e => e != eTestDataType.Unknown));
                    //再読込ではテストデータは変更しない
                    NaviVM.ShowTestData = !IsReload;
                    //裏のパスは表のパスで消されるため、表の後に設定する
                    NaviVM.TestDataPath = TestDataPath_F ?? "";
                    NaviVM.TestDataPath_B = TestDataPath_B ?? "";
                    if (!string.IsNullOrEmpty(RootPath))
                    {
                        NaviVM.InitialDirectory = RootPath;
                    }
                    foreach (var Folder in ResultFolderPath_F)
                    {
                        NaviVM.ResultFolderPath.Add(new DialogOpenFileNavi.ResultFolder() { Folder = Folder });
                    }
                    foreach (var Folder in ResultFolderPath_B)
                    {
                        NaviVM.ResultFolderPath_B.Add(new DialogOpenFileNavi.ResultFolder() { Folder = Folder });
                    }
                    NaviVM.IncludeSubdirectories = IncludeSubdirectories_F;
                    NaviVM.IncludeSubdirectories_B = IncludeSubdirectories_B;
                    NaviVM.GroupingByLots = GroupingByLots;

                    // ShowDialog returns bool?, so both null and false count as a cancel.
                    if (Dialog.ShowDialog() != true)
                    {
                        return false;
                    }

                    // The dialog's values overwrite the arguments and are then used to build the
                    // parameters.
                    TestDataPath_F = NaviVM.TestDataPath;
                    TestDataPath_B = NaviVM.TestDataPath_B;
                    // Builds new lists of folder strings from the dialog's entries.
                    ResultFolderPath_F = NaviVM.ResultFolderPath.Select(e => e.Folder).ToList();
                    ResultFolderPath_B = NaviVM.ResultFolderPath_B.Select(e => e.Folder).ToList();
                    IncludeSubdirectories_F = NaviVM.IncludeSubdirectories;
                    IncludeSubdirectories_B = NaviVM.IncludeSubdirectories_B;
                    GroupingByLots = NaviVM.GroupingByLots;
                }

                // A null front test data path becomes an empty string.
                Param_F = new MainData.LoadNewDataSetParam()
                {
                    TestDataPath = TestDataPath_F ?? "",
                    ResultFileFolder = ResultFolderPath_F,
                    IncludeSubdirectories = IncludeSubdirectories_F,
                    GroupingByLots = GroupingByLots,
                };

                //再読込では読み込み済みのデータに裏があるか、新規ではテストデータの種類で裏を読むか決まる
                var HasBack = IsReload ? ViewModelBase.MainData.HasBack : DataDefine.GetNeedReadBack(TestDataPath_F) != eNeedReadBack.None;
                // Param_B stays null when there is no back surface, for example on a new load
                // whose test data type gives eNeedReadBack.None.
                if (HasBack)
                {
                    Param_B = new MainData.LoadNewDataSetParam()
                    {
                        TestDataPath = TestDataPath_B ?? "",
                        ResultFileFolder = ResultFolderPath_B,
                        IncludeSubdirectories = IncludeSubdirectories_B,
                        GroupingByLots = GroupingByLots,
                    };
                }
                // Returns true on the AutoRead path too, where no dialog was shown.
                return true;
            }
            #endregion
        }
    }
}
