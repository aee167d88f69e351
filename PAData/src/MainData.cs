using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PALicense;
using PAData.Reader;

namespace PAData
{
    /// <summary>
    /// The data of the open file: the front and back data sets, the data configuration and the licence.
    /// One instance lives for the whole run; InitializeAll and CloseData empty it.
    /// </summary>
    public partial class MainData
    {
        //==============================================================================================================
        #region Types
        //==============================================================================================================

        /// <summary>
        /// What to read for one surface.
        /// </summary>
        public class LoadNewDataSetParam
        {
            /// <summary>
            /// The test-data file to read.
            /// </summary>
            public string TestDataPath { get; set; } = "";

            /// <summary>
            /// The test-data file as the user chose it; kept in AnalyzingConfig.TestDataPath and compared with the
            /// test-data name the result files give. Unset, it is TestDataPath.
            /// </summary>
            public string TestDataPath_Original
            {
                get { return _TestDataPath_Original ?? TestDataPath; }
                set { _TestDataPath_Original = value; }
            }
            private string _TestDataPath_Original;

            /// <summary>
            /// Read the test data kept in the open analysis file instead of TestDataPath.
            /// </summary>
            public bool LoadTestDataFromHPA { get; set; }

            /// <summary>
            /// The folders holding the result files.
            /// </summary>
            public List<string> ResultFileFolder { get; set; } = new List<string>();

            public bool IncludeSubdirectories { get; set; } = true;

            /// <summary>
            /// Group the results into lots after reading.
            /// </summary>
            public bool GroupingByLots { get; set; }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        /// <summary>
        /// Result ID of each tested sheet, shared by both surfaces so that one ID means the same sheet on each.
        /// </summary>
        private readonly Dictionary<string, uint> ResultIDOfSheet = new Dictionary<string, uint>();

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        public AllDataSet DataSet_Front { get; private set; } = new AllDataSet(eSurface.Front);
        public AllDataSet DataSet_Back { get; private set; } = new AllDataSet(eSurface.Back);

        /// <summary>
        /// True when the back surface was read into DataSet_Back.
        /// </summary>
        public bool HasBack { get; private set; }

        public DataConfig DataConfig { get; private set; } = new DataConfig();

        public LicenseManager LicenseManager { get; } = new LicenseManager();

        public LicenseState LicenseState => LicenseManager.States.FirstOrDefault();

        /// <summary>
        /// The results the pages may show: all of them, except those tested after an expired licence ran out.
        /// </summary>
        public HashSet<uint> AllowedResultID
        {
            get
            {
                var ls = LicenseState;
                var details = DataSet_Front.GetResultDetailAll().Concat(DataSet_Back.GetResultDetailAll());
                if (ls != null && ls.IsExpired)
                {
                    details = details.Where(e => e.TestStart.ToUniversalTime() <= ls.ExpirationUtcTime);
                }
                return new HashSet<uint>(details.Select(e => e.ResultID));
            }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Methods
        //==============================================================================================================

        /// <summary>
        /// Pro functions need a Pro licence that has not expired.
        /// </summary>
        public bool CanUseProFunc()
        {
            var ls = LicenseState;
            return ls != null && ls.Edition == eEdition.Pro && !ls.IsExpired;
        }

        public AllDataSet GetAllDataSet(eSurface Surface)
        {
            return Surface == eSurface.Back ? DataSet_Back : DataSet_Front;
        }

        /// <summary>
        /// The shown result IDs of a surface.
        /// </summary>
        public IEnumerable<uint> GetResultIDAll(eSurface Surface)
        {
            return GetAllDataSet(Surface).GetResultID(Surface, AllowedResultID);
        }

        /// <summary>
        /// The shown result IDs of one statistics range of a surface (All: both surfaces).
        /// </summary>
        public IEnumerable<uint> GetResultID(eSurface Surface, eStatRange StatRange, uint StatRangeID)
        {
            var ids = Surface == eSurface.All ? GetResultIDAll(eSurface.Front).Union(GetResultIDAll(eSurface.Back)) : GetResultIDAll(Surface);
            switch (StatRange)
            {
                case eStatRange.All:
                    return ids;
                case eStatRange.Result:
                    return ids.Where(e => e == StatRangeID);
                case eStatRange.Period:
                case eStatRange.Lot:
                case eStatRange.Panel:
                    var group = GetResultGroup(StatRange, StatRangeID);
                    return ids.Where(e => group != null && group.HasResultID(Surface, e));
                default:
                    return Enumerable.Empty<uint>();
            }
        }

        /// <summary>
        /// Empties everything before a new file is read.
        /// </summary>
        public void InitializeAll(AppConfig AppConfig)
        {
            DataSet_Front = new AllDataSet(eSurface.Front);
            DataSet_Back = new AllDataSet(eSurface.Back);
            HasBack = false;
            DataConfig = new DataConfig();
            ResultIDOfSheet.Clear();
            ClearSheetSets();
            InitializeHPA(AppConfig);
        }

        /// <summary>
        /// Closes the open data.
        /// </summary>
        public void CloseData(AppConfig AppConfig)
        {
            InitializeAll(AppConfig);
        }

        /// <summary>
        /// Drops the results and the statistics of both surfaces before the results are read again.
        /// </summary>
        public void DeleteResultsAndClearStatic()
        {
            DataSet_Front.ClearResults();
            DataSet_Back.ClearResults();
            ResultIDOfSheet.Clear();
            ClearStatData();
        }

        /// <summary>
        /// Reads the test data and then the results of both surfaces. Progress 0 to 100 for each part; a cancel
        /// throws OperationCanceledException.
        /// </summary>
        public bool LoadNewDataSet(IProgress<double> ProgressTestData, IProgress<double> ProgressResultFront, IProgress<double> ProgressResultBack,
            CancellationToken Token, AppConfig AppConfig, LoadNewDataSetParam Param_Front, LoadNewDataSetParam Param_Back)
        {
            if (!LoadNewTestData(ProgressTestData, Token, AppConfig, Param_Front, Param_Back))
            {
                return false;
            }
            if (!LoadNewResultData(ProgressResultFront, Token, AppConfig, eSurface.Front, Param_Front))
            {
                return false;
            }
            if (HasBack && !LoadNewResultData(ProgressResultBack, Token, AppConfig, eSurface.Back, Param_Back))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the test data of the front and, when Param_Back is given, of the back. A back without a file of
        /// its own reads the front file. With LoadTestDataFromHPA the test data kept in the open analysis is read.
        /// </summary>
        public bool LoadNewTestData(IProgress<double> Progress, CancellationToken Token, AppConfig AppConfig, LoadNewDataSetParam Param_Front, LoadNewDataSetParam Param_Back)
        {
            Progress?.Report(0d);
            var front = new AllDataSet(eSurface.Front) { AnalyzingConfig = DataSet_Front.AnalyzingConfig };
            var back = new AllDataSet(eSurface.Back) { AnalyzingConfig = DataSet_Back.AnalyzingConfig };

            if (!ReadTestData(front, GetReadPath(Param_Front, eSurface.Front), Param_Front.TestDataPath_Original, Token))
            {
                return false;
            }
            Progress?.Report(50d);
            if (Param_Back != null)
            {
                var path = GetReadPath(Param_Back, eSurface.Back);
                path = string.IsNullOrEmpty(path) ? Param_Front.TestDataPath : path;
                var original = string.IsNullOrEmpty(Param_Back.TestDataPath_Original) ? Param_Front.TestDataPath_Original : Param_Back.TestDataPath_Original;
                if (!ReadTestData(back, path, original, Token))
                {
                    return false;
                }
            }

            Token.ThrowIfCancellationRequested();
            DataSet_Front = front;
            DataSet_Back = back;
            HasBack = Param_Back != null;
            ReadOriginalPointNum();
            Progress?.Report(100d);
            return true;
        }

        private string GetReadPath(LoadNewDataSetParam Param, eSurface Surface)
        {
            return Param.LoadTestDataFromHPA ? HPAData.GetTestDataPath(Surface) : Param.TestDataPath;
        }

        private bool ReadTestData(AllDataSet DataSet, string Path, string OriginalPath, CancellationToken Token)
        {
            bool ret;
            if (DataDefine.GetTestDataType(Path) == eTestDataType.Test_Result)
            {
                ret = new TestDataReader_Cotr().Read(DataSet, DataConfig, Path, Token);
            }
            else
            {
                ret = new TestDataReaderXyFly().Read(DataSet, DataConfig, Path, Token);
            }
            if (ret)
            {
                DataSet.AnalyzingConfig.TestDataPath = OriginalPath;
                HPAData.SetTestData(DataSet.Surface, Path);
            }
            return ret;
        }

        /// <summary>
        /// Reads the result files of one surface from the folders of Param. Files that can't be read, that a
        /// spreadsheet program saved, that name another test data or that don't fit the test data are left out and
        /// listed in AnalyzingConfig.UnreadResultFiles.
        /// </summary>
        public bool LoadNewResultData(IProgress<double> Progress, CancellationToken Token, AppConfig AppConfig, eSurface Surface, LoadNewDataSetParam Param)
        {
            Progress?.Report(0d);
            var dataSet = GetAllDataSet(Surface);
            var config = dataSet.AnalyzingConfig;
            config.ResultFileFolder = Param.ResultFileFolder.ToList();
            config.IncludeSubdirectories = Param.IncludeSubdirectories;

            var unread = new List<string>();
            var files = ResultFileReader.GetResultFilePaths(Param.ResultFileFolder, Param.IncludeSubdirectories).ToList();
            var sheets = new Dictionary<string, List<ResultFileReader>>();
            var order = new List<string>();
            for (int i = 0; i < files.Count; i++)
            {
                Token.ThrowIfCancellationRequested();
                var file = ResultFileReader.Read(files[i]);
                if (file == null || file.IsEditedByExcel || !file.IsRelatedTo(Param.TestDataPath_Original, Surface) || !dataSet.CanTakeResultFile(file))
                {
                    unread.Add(files[i]);
                }
                else
                {
                    if (!sheets.TryGetValue(file.SheetName, out var list))
                    {
                        sheets.Add(file.SheetName, list = new List<ResultFileReader>());
                        order.Add(file.SheetName);
                    }
                    list.Add(file);
                }
                Progress?.Report(90d * (i + 1) / files.Count);
            }

            foreach (var sheet in order)
            {
                Token.ThrowIfCancellationRequested();
                if (!ResultIDOfSheet.TryGetValue(sheet, out var id))
                {
                    id = (uint)ResultIDOfSheet.Count + 1;
                    ResultIDOfSheet.Add(sheet, id);
                }
                dataSet.AddResult(id, sheets[sheet], DataConfig);
            }
            dataSet.NumberResults();
            config.UnreadResultFiles = unread;
            Progress?.Report(100d);
            return true;
        }

        /// <summary>
        /// The headers of the result files Param names, read before the files are. No Param gives none.
        /// </summary>
        public IEnumerable<ResultFileMetadata> GetResultFileMetadata(LoadNewDataSetParam Param, AppConfig AppConfig)
        {
            if (Param == null)
            {
                yield break;
            }
            foreach (var path in ResultFileReader.GetResultFilePaths(Param.ResultFileFolder, Param.IncludeSubdirectories))
            {
                var file = ResultFileReader.Read(path, true);
                if (file != null)
                {
                    yield return new ResultFileMetadata(path, file.IsEditedByExcel, file.TestDataName);
                }
            }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
