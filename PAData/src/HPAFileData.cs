using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace PAData
{
    /// <summary>
    /// The analysis file (.hpa) and the work folder that holds its files while the analysis is open.
    ///
    /// Format: a zip archive of the work folder's files, all at its top level:
    ///   Project.hpm                    the project: what was read and how (see HPMFileData); an archive without it
    ///                                  is not an analysis
    ///   TestData_F.ext, TestData_B.ext the test data read for each surface, under the extension of the file read
    ///   Result_F.hpr, Result_B.hpr     the result buffers of each surface (see AllDataSet.OpenResultBuffer)
    ///   FV_n.ext                       the fail-viewer file (.wdf/.fvr) of piece class n, if one was added
    ///   SPD_F.ext, SPD_B.ext           the SPD file of each surface, if one was added (see MainData.ReadOriginalPointNum)
    /// </summary>
    public class HPAFileData
    {
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        private const string HPM_NAME = "Project.hpm";

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Constructor
        //==============================================================================================================

        /// <summary>
        /// A new analysis in WorkDir, which is emptied; none ("") gives no files.
        /// </summary>
        internal HPAFileData(string WorkDir)
        {
            this.WorkDir = WorkDir ?? "";
            if (this.WorkDir != "")
            {
                Common.Library.DeleteDirectory(this.WorkDir);
                Directory.CreateDirectory(this.WorkDir);
            }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        internal string WorkDir { get; private set; }

        /// <summary>
        /// The .hpa the analysis was opened from or last saved to; "" for a new one.
        /// </summary>
        public string HPAFilePath { get; private set; } = "";

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Archive
        //==============================================================================================================

        /// <summary>
        /// Unpacks the .hpa into TmpDir, which is emptied first, and makes it the work folder. False, leaving TmpDir
        /// empty, when the file is no zip archive or holds no project.
        /// </summary>
        public bool Extract(string TmpDir, string HPAPath)
        {
            try
            {
                Common.Library.DeleteDirectory(TmpDir);
                ZipFile.ExtractToDirectory(HPAPath, TmpDir);
                WorkDir = TmpDir;
                if (!File.Exists(GetHPMPath()))
                {
                    Common.Library.DeleteDirectory(TmpDir);
                    return false;
                }
                HPAFilePath = HPAPath;
                return true;
            }
            catch (Exception e) when (IsFileError(e))
            {
                Common.Library.DeleteDirectory(TmpDir);
                return false;
            }
        }

        /// <summary>
        /// Packs the work folder into the .hpa. The archive is written beside it first, so that a failure leaves an
        /// existing file as it was.
        /// </summary>
        public bool Create(string HPAPath)
        {
            var tmp = HPAPath + ".tmp";
            try
            {
                File.Delete(tmp);
                ZipFile.CreateFromDirectory(WorkDir, tmp);
                File.Copy(tmp, HPAPath, true);
                File.Delete(tmp);
                HPAFilePath = HPAPath;
                return true;
            }
            catch (Exception e) when (IsFileError(e))
            {
                try
                {
                    File.Delete(tmp);
                }
                catch (Exception e2) when (IsFileError(e2))
                {
                }
                return false;
            }
        }

        private static bool IsFileError(Exception e)
        {
            return e is IOException || e is InvalidDataException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Files of the work folder
        //==============================================================================================================

        private static string Tag(eSurface Surface) => Surface == eSurface.Back ? "B" : "F";

        private string InWorkDir(string Name) => WorkDir == "" ? "" : Path.Combine(WorkDir, Name);

        /// <summary>
        /// The file Name.* of the work folder; "" for none.
        /// </summary>
        private string FindFile(string Name)
        {
            return Directory.Exists(WorkDir) ? Directory.GetFiles(WorkDir, Name + ".*").FirstOrDefault() ?? "" : "";
        }

        private void DeleteFile(string Name)
        {
            var path = FindFile(Name);
            if (path != "")
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Copies Source into the work folder as Name with Source's extension, in place of the file there.
        /// </summary>
        private void CopyFile(string Source, string Name)
        {
            DeleteFile(Name);
            File.Copy(Source, InWorkDir(Name + Path.GetExtension(Source)));
        }

        public string GetHPMPath() => InWorkDir(HPM_NAME);

        public string GetHPRPath(eSurface Surface) => InWorkDir("Result_" + Tag(Surface) + ".hpr");

        /// <summary>
        /// The test data of the surface in the work folder; "" for none.
        /// </summary>
        public string GetTestDataPath(eSurface Surface) => FindFile("TestData_" + Tag(Surface));

        /// <summary>
        /// Keeps a copy of the test data just read for the surface (nothing when it was read from the work folder).
        /// </summary>
        internal void SetTestData(eSurface Surface, string TestDataPath)
        {
            var name = "TestData_" + Tag(Surface);
            if (WorkDir != "" && !string.Equals(Path.GetFullPath(TestDataPath), Path.GetFullPath(InWorkDir(name + Path.GetExtension(TestDataPath))), StringComparison.OrdinalIgnoreCase))
            {
                CopyFile(TestDataPath, name);
            }
        }

        /// <summary>
        /// The fail-viewer file of the piece class; "" for none.
        /// </summary>
        public string GetFVPath(uint PieceClassNum) => FindFile("FV_" + PieceClassNum);

        /// <summary>
        /// Takes a copy of a fail-viewer file for the piece class, and notes where it came from.
        /// </summary>
        public void CopyFVData(string FVPath, MainData MainData, uint PieceClassNum)
        {
            CopyFile(FVPath, "FV_" + PieceClassNum);
            MainData.DataConfig.OriginalFVDataPath[PieceClassNum] = FVPath;
        }

        public void RemoveFVData(MainData MainData, uint PieceClassNum)
        {
            DeleteFile("FV_" + PieceClassNum);
            MainData.DataConfig.OriginalFVDataPath.Remove(PieceClassNum);
        }

        /// <summary>
        /// The SPD file of the surface; "" for none.
        /// </summary>
        public string GetSPDPath(eSurface Surface) => FindFile("SPD_" + Tag(Surface));

        /// <summary>
        /// Takes a copy of the SPD file of the surface and notes where it came from; no file ("") adds none.
        /// </summary>
        public void CopySPD(string SPDPath, MainData MainData, eSurface Surface)
        {
            if (string.IsNullOrEmpty(SPDPath))
            {
                return;
            }
            CopyFile(SPDPath, "SPD_" + Tag(Surface));
            if (Surface == eSurface.Back)
            {
                MainData.DataConfig.OriginalSPD_B_Path = SPDPath;
            }
            else
            {
                MainData.DataConfig.OriginalSPD_F_Path = SPDPath;
            }
        }

        public void RemoveSPD(MainData MainData, eSurface Surface)
        {
            DeleteFile("SPD_" + Tag(Surface));
            if (Surface == eSurface.Back)
            {
                MainData.DataConfig.OriginalSPD_B_Path = "";
            }
            else
            {
                MainData.DataConfig.OriginalSPD_F_Path = "";
            }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
