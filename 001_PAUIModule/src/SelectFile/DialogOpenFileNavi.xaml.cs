/*
 * Runs a WPF dialog where the user picks a front test-data file, an optional back file, and lists
 * of front and back result folders, then confirms or cancels. The window creates its nested view
 * model and passes itself in, so the folder pickers open over it. It hooks the view model's OK and
 * Cancel events only after rendering, and only when main data is loaded. The view model holds the
 * paths, works out visibility and column widths from the type of the front file, and enables OK
 * only when the chosen files exist. On OK the window rejects any front folder that is a bare drive
 * root before setting DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using PAData;
using PAUIModule.Common;
using PAUIModule.Properties;
using Prism.Commands;
using Prism.Mvvm;
using MessageBox = PAUIModule.Common.MessageBox;

namespace PAUIModule.SelectFile
{    
    /// <summary>
    /// DialogOpenFileNavi.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogOpenFileNavi : Window
    {
        /// <summary>
        /// Returns null if DataContext is ever replaced by something other than the view model
        /// built in the constructor.
        /// </summary>
        public DialogOpenFileNaviVM ViewModel => DataContext as DialogOpenFileNaviVM;

        /// <summary>
        /// Constructor
        /// </summary>
        public DialogOpenFileNavi()
        {
            InitializeComponent();
            // The view model is built after InitializeComponent and is given this window, which it
            // uses as the owner of its folder picker.
            DataContext = new DialogOpenFileNaviVM(this);
            ViewModel.ShowText = false;
        }

        /// <summary>
        /// Hooks the dialog buttons, or closes when no data is loaded
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            // With no main data loaded the dialog closes at once, and the OK and Cancel handlers
            // are never attached, so neither button can set DialogResult.
            base.OnContentRendered(e);
            if (ViewModelBase.MainData != null)
            {
                ViewModel.OKButtonClicked += ViewModel_OKButtonClicked;
                ViewModel.CancelButtonClicked += ViewModel_CancelButtonClicked;
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Sets DialogResult to true only if the folder checks pass. Any exception raised here,
        /// including the deliberate one for a drive root, shows the folder error and leaves the
        /// dialog open.
        /// </summary>
        private void ViewModel_OKButtonClicked(object sender, EventArgs ev)
        {
            try
            {
                // Matches only a bare drive root such as "C:\"; "C:\data" or "C:" do not match.
                var reg = new Regex(@"^[a-zA-Z]:\\$");
                var path = ViewModel.ResultFolderPath.Select(e => e.Folder).ToList();
                if (ViewModel.IncludeSubdirectories)
                {
                    // When subdirectories are included, the folder list is replaced by the
                    // library's result, so the root check below runs on that expanded list instead
                    // of on the user's entries.
                    path = PAData.Common.Library.GetUniqRecursiveDirectory(path).ToList();
                }
                if (path.Any(e => reg.IsMatch(e)))
                {
                    // Turns a selected drive root into the shared error path in the catch block
                    // below, so the message and the early return are handled in one place.
                    throw new Exception();
                }

                if (ViewModel.ShowBackResultData)
                {
                    // The back folders go through the same expansion only while the back result
                    // section is shown, that is, while the front file needs any back reading.
                    var path_b = ViewModel.ResultFolderPath_B.Select(e => e.Folder).ToList();
                    if (ViewModel.IncludeSubdirectories_B)
                    {
                        path_b = PAData.Common.Library.GetUniqRecursiveDirectory(path_b).ToList();
                    }
                }
            }
            catch
            {
                MessageBox.Show(PAUIModule.Properties.Resources.DialogOpenFileNavi_MessageFolderError, PAUIModule.Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Reached only when nothing above threw; setting DialogResult on a modal window closes
            // it.
            DialogResult = true;
        }

        private void ViewModel_CancelButtonClicked(object sender, EventArgs e)
        {
            DialogResult = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left button is held, so a release event is ignored
            // rather than passed on.
            if (e.ButtonState != MouseButtonState.Pressed) return;
            DragMove();
        }

        /// <summary>
        /// DialogOpenFileNavi View model
        /// </summary>
        public class DialogOpenFileNaviVM : PAUIModule.Common.DefaultDialogVM
        {
            private DialogOpenFileNavi View;

            /// <summary>
            /// Keeps the window so each folder picker can be shown modal to it.
            /// </summary>
            public DialogOpenFileNaviVM(DialogOpenFileNavi View)
            {
                this.View = View;
            }

            #region Property

            /// <summary>
            /// Proxies the folder picker's starting folder; reads give null and writes are dropped
            /// if the picker could not be created.
            /// </summary>
            public string InitialDirectory
            {
                get { return FBD?.InitialDirectory; }
                set { if (FBD != null) FBD.InitialDirectory = value; }
            }
            /// <summary>
            /// One picker instance is shared by every add and change command for both folder lists,
            /// so its InitialDirectory is saved and restored around each use.
            /// </summary>
            private CommonFileDialog FBD = UILibrary.GetOpenFolderDialog("");

            #region auto file select
            private string testDataPath;
            public string TestDataPath
            {
                get { return testDataPath; }
                set
                {
                    // The value is stored first so that every dependent getter notified below
                    // already reads the new path.
                    SetProperty(ref testDataPath, value);
                    RaisePropertyChanged("TestDataExt");
                    RaisePropertyChanged("TestDataName");
                    RaisePropertyChanged("TestDataDir");
                    RaisePropertyChanged("TestDataExist");
                    // Only an existing file moves the folder picker's starting folder, so typing a
                    // path that does not exist leaves it unchanged.
                    if (File.Exists(value))
                    {
                        var dir = Path.GetDirectoryName(value);
                        if (Directory.Exists(dir))
                        {
                            InitialDirectory = dir;
                        }
                    }
                    RaisePropertyChanged("ShowBackTestData");
                    RaisePropertyChanged("ShowBackResultData");
                    RaisePropertyChanged("BackTestDataWidth");
                    RaisePropertyChanged("BackResultDataWidth");
                    // The OK state depends on this path existing, so it is re-evaluated on every
                    // change.
                    OKCommand.RaiseCanExecuteChanged();
                    // A front file that does not need a back read makes any chosen back file
                    // meaningless, so it is cleared; that setter re-checks OK again.
                    if (DataDefine.GetNeedReadBack(value) != eNeedReadBack.Back)
                    {
                        TestDataPath_B = "";
                    }
                }
            }
            /// <summary>
            /// The derived name, folder and extension give "" for a null or empty path instead of
            /// calling Path methods on it.
            /// </summary>
            public string TestDataName { get { if (!string.IsNullOrEmpty(TestDataPath)) return Path.GetFileName(TestDataPath); return ""; } }
            public string TestDataDir { get { if (!string.IsNullOrEmpty(TestDataPath)) return Path.GetDirectoryName(TestDataPath); return ""; } }
            public string TestDataExt { get { if (!string.IsNullOrEmpty(TestDataPath)) return Path.GetExtension(TestDataPath); return ""; } }
            /// <summary>
            /// File.Exists returns false for null or empty, so no guard is needed here.
            /// </summary>
            public bool TestDataExist { get { return File.Exists(testDataPath); } }

            private string testDataPath_B;
            public string TestDataPath_B
            {
                get { return testDataPath_B; }
                set
                {
                    // Setting "" clears the back file; the OK check treats an empty back path as
                    // allowed.
                    SetProperty(ref testDataPath_B, value);
                    RaisePropertyChanged("TestDataExt_B");
                    RaisePropertyChanged("TestDataName_B");
                    RaisePropertyChanged("TestDataDir_B");
                    RaisePropertyChanged("TestDataExist_B");
                    OKCommand.RaiseCanExecuteChanged();
                }
            }
            public string TestDataName_B { get { if (!string.IsNullOrEmpty(TestDataPath_B)) return Path.GetFileName(TestDataPath_B); return ""; } }
            public string TestDataDir_B { get { if (!string.IsNullOrEmpty(TestDataPath_B)) return Path.GetDirectoryName(TestDataPath_B); return ""; } }
            public string TestDataExt_B { get { if (!string.IsNullOrEmpty(TestDataPath_B)) return Path.GetExtension(TestDataPath_B); return ""; } }
            public bool TestDataExist_B { get { return File.Exists(testDataPath_B); } }
            #endregion

            #region IncludeSubdirectories
            /// <summary>
            /// Both subdirectory options start enabled; they are read by the window's OK handler
            /// and not by the view model itself.
            /// </summary>
            private bool _IncludeSubdirectories = true;
            public bool IncludeSubdirectories
            {
                get { return _IncludeSubdirectories; }
                set { SetProperty(ref _IncludeSubdirectories, value); }
            }
            private bool _IncludeSubdirectories_B = true;
            public bool IncludeSubdirectories_B
            {
                get { return _IncludeSubdirectories_B; }
                set { SetProperty(ref _IncludeSubdirectories_B, value); }
            }
            #endregion IncludeSubdirectories

            #region GroupingByLots
            private bool _GroupingByLots = true;
            public bool GroupingByLots
            {
                get { return _GroupingByLots; }
                set { SetProperty(ref _GroupingByLots, value); }
            }
            #endregion GroupingByLots
            #region NeedReadBack
            /// <summary>
            /// Derived from the front path on every read, so the visibility and width properties
            /// below follow TestDataPath without any stored state.
            /// </summary>
            public eNeedReadBack NeedReadBack => DataDefine.GetNeedReadBack(TestDataPath);
            #endregion NeedReadBack

            #region ShowTestData
            private bool _ShowTestData = true;
            public bool ShowTestData
            {
                get { return _ShowTestData; }
                set
                {
                    SetProperty(ref _ShowTestData, value);
                    RaisePropertyChanged("ShowFrontTestData");
                    RaisePropertyChanged("ShowBackTestData");
                }
            }
            public bool ShowFrontTestData
            {
                get
                {
                    if (!ShowTestData) return false;
                    return true;
                }
            }
            /// <summary>
            /// The back test file is offered only when test data is shown and the front file's
            /// read-back kind is Back.
            /// </summary>
            public bool ShowBackTestData
            {
                get
                {
                    if (!ShowTestData) return false;
                    if (NeedReadBack != eNeedReadBack.Back) return false;
                    return true;
                }
            }
            /// <summary>
            /// Back result folders are shown for any read-back kind except None, so they can appear
            /// even when the back test file is hidden.
            /// </summary>
            public bool ShowBackResultData
            {
                get
                {
                    if (NeedReadBack == eNeedReadBack.None) return false;
                    return true;
                }
            }
            #endregion ShowTestData

            #region TestDataTypes
            private List<eTestDataType> _TestDataTypes = new List<eTestDataType>();
            public IEnumerable<eTestDataType> TestDataTypes
            {
                get { return _TestDataTypes; }
            }
            /// <summary>
            /// Replaces the allowed types in place; the TestDataTypes getter exposes this same
            /// list, and no change notification is raised.
            /// </summary>
            public void SetTestDataTypes(IEnumerable<eTestDataType> Value)
            {
                _TestDataTypes.Clear();
                _TestDataTypes.AddRange(Value);
            }
            #endregion TestDataTypes

            /// <summary>
            /// A visible back column shares the width equally (one star); a hidden one shrinks to
            /// its content with Auto.
            /// </summary>
            public GridLength BackTestDataWidth
            {
                get
                {
                    if (ShowBackTestData)
                    {
                        return new GridLength(1, GridUnitType.Star);
                    }
                    return GridLength.Auto;
                }
            }
            public GridLength BackResultDataWidth
            {
                get
                {
                    if (ShowBackResultData)
                    {
                        return new GridLength(1, GridUnitType.Star);
                    }
                    return GridLength.Auto;
                }
            }
            #endregion Property

            #region Function
            /// <summary>
            /// OK needs an existing front file; a back file is optional, but if a path is entered
            /// it must exist. For example, an existing front file with an empty back path passes.
            /// </summary>
            public override bool CanExecuteOKCommand()
            {
                if (!File.Exists(TestDataPath))
                {
                    return false;
                }
                else if (!string.IsNullOrEmpty(TestDataPath_B) && !File.Exists(TestDataPath_B))
                {
                    return false;
                }
                return true;
            }

            #region SelectTestDataCommand
            private DelegateCommand selectTestDataCommand;
            public DelegateCommand SelectTestDataCommand => selectTestDataCommand ?? (selectTestDataCommand = new DelegateCommand(ExecuteSelectTestData));
            /// <summary>
            /// The picker's filter comes from the allowed types. It starts in the back file's
            /// folder when that file exists, and the dialog is shown again until the chosen file
            /// passes IsTestData or the user cancels.
            /// </summary>
            private void ExecuteSelectTestData()
            {
                var ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = TestDataFilter(TestDataTypes);
                if (!string.IsNullOrWhiteSpace(TestDataPath_B) && File.Exists(TestDataPath_B))
                {
                    ofd.InitialDirectory = Path.GetDirectoryName(TestDataPath_B);
                }
                while (true)
                {
                    // ShowDialog returns bool?; only an explicit false from Cancel ends the
                    // command without changing the path.
                    if (ofd.ShowDialog() == false) return;
                    if (DataDefine.IsTestData(ofd.FileName)) break;
                    MessageBox.Show(PAUIModule.Properties.Resources.DialogOpenFileNavi_MessageSelectTestData, PAUIModule.Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Assigning through the property runs the full setter, which may clear the back
                // file and move the folder picker.
                TestDataPath = ofd.FileName;
            }
            #endregion SelectTestDataCommand
            #region SelectTestDataCommand_B
            private DelegateCommand selectTestDataCommand_B;
            public DelegateCommand SelectTestDataCommand_B => selectTestDataCommand_B ?? (selectTestDataCommand_B = new DelegateCommand(ExecuteSelectTestData_B));
            /// <summary>
            /// The back file must have the same data type as the current front file; the filter is
            /// limited to that type, and picks of another type are refused with a message and the
            /// dialog reopens.
            /// </summary>
            private void ExecuteSelectTestData_B()
            {
                var typ = DataDefine.GetTestDataType(TestDataPath);
                var ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = TestDataFilter(new[] { typ });
                if (typ == eTestDataType.Test_Result)
                {
                    // For the Test_Result type the filter built from the type is replaced by a
                    // fixed cop pattern, while the type check in the loop below still applies.
                    ofd.Filter = "Cop|*.cop";
                }
                if (!string.IsNullOrWhiteSpace(TestDataPath) && File.Exists(TestDataPath))
                {
                    ofd.InitialDirectory = Path.GetDirectoryName(TestDataPath);
                }
                while (true)
                {
                    if (ofd.ShowDialog() == false) return;
                    if (DataDefine.GetTestDataType(ofd.FileName) == typ) break;
                    MessageBox.Show(PAUIModule.Properties.Resources.DialogOpenFileNavi_MessageSelectTestData, PAUIModule.Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                TestDataPath_B = ofd.FileName;
            }
            #endregion SelectTestDataCommand_B
            #region ClearTestDataCommand
            private DelegateCommand _ClearTestDataCommand_B;
            public DelegateCommand ClearTestDataCommand_B => _ClearTestDataCommand_B ?? (_ClearTestDataCommand_B = new DelegateCommand(ExecuteClearTestData_B));
            private void ExecuteClearTestData_B()
            {
                TestDataPath_B = "";
            }
            #endregion

            #region ResultFolder
            public ObservableCollection<ResultFolder> ResultFolderPath { get; } = new ObservableCollection<ResultFolder>();

            #region AddResultFolderCommand
            private DelegateCommand addResultFolderCommand;
            public DelegateCommand AddResultFolderCommand => addResultFolderCommand ?? (addResultFolderCommand = new DelegateCommand(ExecuteAddResultFolder));

            /// <summary>
            /// Adds a folder unless the same path string is already listed. The comparison is an
            /// exact, case-sensitive match, so the same folder written with different letter case
            /// is accepted as new.
            /// </summary>
            void ExecuteAddResultFolder()
            {
                var dir = FBD.InitialDirectory;
                var result = FBD.ShowDialog(View);
                if (result == CommonFileDialogResult.Ok)
                {
                    if (ResultFolderPath.Any(e => e.Folder.Equals(FBD.FileName)))
                    {
                        MessageBox.Show(PAUIModule.Properties.Resources.WindowOpenFileNavi_AlreadySelected, PAUIModule.Properties.Resources._Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        ResultFolderPath.Add(new ResultFolder() { Folder = FBD.FileName });
                    }
                }
                // Restores the starting folder so the next picker opening is not left at wherever
                // the user browsed.
                FBD.InitialDirectory = dir;
            }
            #endregion AddResultFolderCommand

            #region RemoveAllResultFolderCommand
            private DelegateCommand removeAllResultFolderCommand;
            public DelegateCommand RemoveAllResultFolderCommand => removeAllResultFolderCommand ?? (removeAllResultFolderCommand = new DelegateCommand(ExecuteRemoveAllResultFolder));

            void ExecuteRemoveAllResultFolder()
            {
                ResultFolderPath.Clear();
            }
            #endregion RemoveAllResultFolderCommand

            #region RemoveResultFolderCommand
            private DelegateCommand<ResultFolder> removeResultFolderCommand;
            public DelegateCommand<ResultFolder> RemoveResultFolderCommand => removeResultFolderCommand ?? (removeResultFolderCommand = new DelegateCommand<ResultFolder>(ExecuteRemoveResultFolder));

            /// <summary>
            /// A folder that is not in the list, including a null parameter, is ignored.
            /// </summary>
            void ExecuteRemoveResultFolder(ResultFolder r)
            {
                if (ResultFolderPath.Contains(r))
                {
                    ResultFolderPath.Remove(r);
                }
            }
            #endregion RemoveResultFolderCommand

            #region ChangeResultFolderCommand
            private DelegateCommand<ResultFolder> _ChangeResultFolderCommand;
            public DelegateCommand<ResultFolder> ChangeResultFolderCommand => _ChangeResultFolderCommand ?? (_ChangeResultFolderCommand = new DelegateCommand<ResultFolder>(ExecuteChangeResultFolder));

            /// <summary>
            /// Opens the picker at the entry's current folder and replaces the path in place; the
            /// entry itself is excluded from the duplicate check, so picking the same folder again
            /// is accepted.
            /// </summary>
            void ExecuteChangeResultFolder(ResultFolder Folder)
            {
                var dir = FBD.InitialDirectory;
                FBD.InitialDirectory = Folder.Folder;
                var result = FBD.ShowDialog(View);
                if (result == CommonFileDialogResult.Ok)
                {
                    if (ResultFolderPath.Any(e => e != Folder && e.Folder.Equals(FBD.FileName)))
                    {
                        MessageBox.Show(PAUIModule.Properties.Resources.WindowOpenFileNavi_AlreadySelected, PAUIModule.Properties.Resources._Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        // The entry is changed rather than replaced, so its BindableBase change
                        // notification updates the bound row.
                        Folder.Folder = FBD.FileName;
                    }
                }
                FBD.InitialDirectory = dir;
            }
            #endregion ChangeResultFolderCommand
            #endregion ResultFolder

            #region BackResultFolder
            public ObservableCollection<ResultFolder> ResultFolderPath_B { get; } = new ObservableCollection<ResultFolder>();

            #region AddResultFolderCommand
            private DelegateCommand addResultFolderCommand_B;
            public DelegateCommand AddResultFolderCommand_B => addResultFolderCommand_B ?? (addResultFolderCommand_B = new DelegateCommand(ExecuteAddResultFolder_B));

            /// <summary>
            /// Same flow as the front list, with duplicates checked only against the back list; one
            /// folder may appear in both lists.
            /// </summary>
            void ExecuteAddResultFolder_B()
            {
                var dir = FBD.InitialDirectory;
                var result = FBD.ShowDialog(View);
                if (result == CommonFileDialogResult.Ok)
                {
                    if (ResultFolderPath_B.Any(e => e.Folder.Equals(FBD.FileName)))
                    {
                        MessageBox.Show(PAUIModule.Properties.Resources.WindowOpenFileNavi_AlreadySelected, PAUIModule.Properties.Resources._Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        ResultFolderPath_B.Add(new ResultFolder() { Folder = FBD.FileName });
                    }
                }
                // Restored even on cancel, because the shared picker is also used by the front
                // list.
                FBD.InitialDirectory = dir;
            }
            #endregion AddResultFolderCommand

            #region RemoveAllResultFolderCommand
            private DelegateCommand removeAllResultFolderCommand_B;
            public DelegateCommand RemoveAllResultFolderCommand_B => removeAllResultFolderCommand_B ?? (removeAllResultFolderCommand_B = new DelegateCommand(ExecuteRemoveAllResultFolder_B));

            void ExecuteRemoveAllResultFolder_B()
            {
                ResultFolderPath_B.Clear();
            }
            #endregion RemoveAllResultFolderCommand

            #region RemoveResultFolderCommand
            private DelegateCommand<ResultFolder> removeResultFolderCommand_B;
            public DelegateCommand<ResultFolder> RemoveResultFolderCommand_B => removeResultFolderCommand_B ?? (removeResultFolderCommand_B = new DelegateCommand<ResultFolder>(ExecuteRemoveResultFolder_B));

            void ExecuteRemoveResultFolder_B(ResultFolder r)
            {
                if (ResultFolderPath_B.Contains(r))
                {
                    ResultFolderPath_B.Remove(r);
                }
            }
            #endregion RemoveResultFolderCommand

            #region ChangeResultFolderCommand
            private DelegateCommand<ResultFolder> _ChangeResultFolderCommand_B;
            public DelegateCommand<ResultFolder> ChangeResultFolderCommand_B => _ChangeResultFolderCommand_B ?? (_ChangeResultFolderCommand_B = new DelegateCommand<ResultFolder>(ExecuteChangeResultFolder_B));

            /// <summary>
            /// Mirrors the front change command on the back list, again using the shared picker and
            /// restoring its starting folder afterwards.
            /// </summary>
            void ExecuteChangeResultFolder_B(ResultFolder Folder)
            {
                var dir = FBD.InitialDirectory;
                FBD.InitialDirectory = Folder.Folder;
                var result = FBD.ShowDialog(View);
                if (result == CommonFileDialogResult.Ok)
                {
                    if (ResultFolderPath_B.Any(e => e != Folder && e.Folder.Equals(FBD.FileName)))
                    {
                        MessageBox.Show(PAUIModule.Properties.Resources.WindowOpenFileNavi_AlreadySelected, PAUIModule.Properties.Resources._Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        Folder.Folder = FBD.FileName;
                    }
                }
                FBD.InitialDirectory = dir;
            }
            #endregion ChangeResultFolderCommand
            #endregion ResultFolder

            /// <summary>
            /// Builds an OpenFileDialog filter from the extension of each allowed type, under a
            /// fixed "Test Data" label.
            /// </summary>
            private static string TestDataFilter(IEnumerable<eTestDataType> AllowDataType)
            {
                var exts = AllowDataType.Select(e => DataDefine.GetExt(e)).ToList();
                return TestDataFilter("Test Data|", exts);
            }
            /// <summary>
            /// Joins the distinct extensions as "*ext" items separated by semicolons after the
            /// header. For example, extensions ".x", ".x" and ".y" give "Test Data|*.x;*.y", and an
            /// empty list gives just "Test Data|".
            /// </summary>
            private static string TestDataFilter(string Header, IEnumerable<string> AllowExt)
            {
                var ret = Header;
                var isfirst = true;
                foreach (var ext in AllowExt.Distinct())
                {
                    if (!isfirst) ret += ";";
                    ret += "*" + ext;
                    isfirst = false;
                }
                return ret;
            }
            #endregion Function
        }

        /// <summary>
        /// Selected result folder
        /// </summary>
        public class ResultFolder : BindableBase
        {
            /// <summary>
            /// Folder path
            /// </summary>
            public string Folder
            {
                get { return _Folder; }
                set { SetProperty(ref _Folder, value); }
            }
            /// <summary>
            /// Starts as "" rather than null, so the Equals calls in the duplicate checks always
            /// have a value to call on.
            /// </summary>
            private string _Folder = "";
        }
    }
}
