using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace PAData
{
    /// <summary>
    /// Saving and opening the analysis: the work folder and .hpa (HPAFileData), the project (HPMFileData) and the
    /// result buffers (AllDataSet.OpenResultBuffer).
    /// </summary>
    public partial class MainData
    {
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        /// <summary>
        /// The analysis file and its work folder.
        /// </summary>
        public HPAFileData HPAData { get; private set; } = new HPAFileData("");

        /// <summary>
        /// The project of the open analysis; its file exists once the analysis has been saved to the work folder.
        /// </summary>
        public HPMFileData HPMData { get; private set; } = new HPMFileData();

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Methods
        //==============================================================================================================

        /// <summary>
        /// Starts an empty work folder for a new analysis in AppConfig.TmpHPADir, deleting the last one.
        /// </summary>
        private void InitializeHPA(AppConfig AppConfig)
        {
            Common.Library.DeleteDirectory(HPAData.WorkDir);
            HPAData = new HPAFileData(AppConfig?.TmpHPADir);
            HPMData = new HPMFileData { HPMFilePath = HPAData.GetHPMPath() };
        }

        /// <summary>
        /// Writes the project to HPMPath and the results of each surface read into its result buffer in the work
        /// folder. Progress 0 to 100.
        /// </summary>
        public void SaveHPMData(string HPMPath, IProgress<double> Progress)
        {
            Progress?.Report(0d);
            var hpm = new HPMFileData();
            hpm.Write(HPMPath, this);
            HPMData = hpm;
            Progress?.Report(50d);
            DataSet_Front.OpenResultBuffer(HPAData.GetHPRPath(eSurface.Front), true);
            if (HasBack)
            {
                DataSet_Back.OpenResultBuffer(HPAData.GetHPRPath(eSurface.Back), true);
            }
            Progress?.Report(100d);
        }

        /// <summary>
        /// Reads the project of an unpacked analysis: the data configuration and how each surface was read, and with
        /// them the test data and the result buffers kept in the work folder (HPMData.TestDataSaved). Without test
        /// data there, these are left to be read. False when the file is no project this program can read, or what
        /// it names is damaged.
        /// </summary>
        public bool LoadHPMData(string HPMPath)
        {
            var hpm = new HPMFileData();
            if (!hpm.Read(HPMPath, out var dataConfig, out var front, out var back, out var periods, out var lots))
            {
                return false;
            }
            DataSet_Front = new AllDataSet(eSurface.Front) { AnalyzingConfig = front };
            DataSet_Back = new AllDataSet(eSurface.Back) { AnalyzingConfig = back };
            DataConfig = dataConfig;
            HasBack = hpm.HasBack;
            ResultIDOfSheet.Clear();
            ClearSheetSets();
            HPMData = hpm;
            if (HPAData.GetTestDataPath(eSurface.Front) != "" && (!HasBack || HPAData.GetTestDataPath(eSurface.Back) != ""))
            {
                if (!LoadKeptData(front, back))
                {
                    return false;
                }
                hpm.TestDataSaved = true;
            }
            AddRangeSheetSet_Period(periods);
            AddRangeSheetSet_Lot(lots);
            return true;
        }

        /// <summary>
        /// Reads the test data and opens the result buffers kept in the work folder. False when they are damaged.
        /// </summary>
        private bool LoadKeptData(AnalyzingConfig Front, AnalyzingConfig Back)
        {
            try
            {
                var param_Back = HasBack ? new LoadNewDataSetParam { TestDataPath_Original = Back.TestDataPath, LoadTestDataFromHPA = true } : null;
                if (!LoadNewTestData(null, CancellationToken.None, null, new LoadNewDataSetParam { TestDataPath_Original = Front.TestDataPath, LoadTestDataFromHPA = true }, param_Back))
                {
                    return false;
                }
                DataSet_Front.OpenResultBuffer(HPAData.GetHPRPath(eSurface.Front), false);
                if (HasBack)
                {
                    DataSet_Back.OpenResultBuffer(HPAData.GetHPRPath(eSurface.Back), false);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the original point numbers of each surface from its SPD file in the analysis: lines
        /// "point number,original point number" (blank lines and lines starting with ';' are skipped). Points the
        /// file doesn't name, and all points of a surface without a readable SPD file, get none (0).
        /// </summary>
        public void ReadOriginalPointNum()
        {
            foreach (var dataSet in new[] { DataSet_Front, DataSet_Back })
            {
                var numbers = new Dictionary<uint, uint>();
                var path = HPAData.GetSPDPath(dataSet.Surface);
                try
                {
                    foreach (var line in path == "" ? new string[0] : File.ReadAllLines(path))
                    {
                        var cells = line.Split(',');
                        if (line.Trim().Length != 0 && !line.TrimStart().StartsWith(";"))
                        {
                            numbers[uint.Parse(cells[0].Trim(), CultureInfo.InvariantCulture)] = uint.Parse(cells[1].Trim(), CultureInfo.InvariantCulture);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
                {
                    numbers.Clear();
                }
                foreach (var point in dataSet.GetPointDataAll())
                {
                    point.OriginalPointNum = numbers.TryGetValue(point.PointNum_Abs, out var num) ? num : 0;
                }
            }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
