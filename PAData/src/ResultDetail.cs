using System;
using System.Collections.Generic;
using System.Linq;

namespace PAData
{
    /// <summary>
    /// The header of one result (one tested sheet). An empty one (ResultID 0) stands for a result that does not exist.
    /// </summary>
    public class ResultDetail
    {
        public ResultDetail() { }

        internal ResultDetail(uint ResultID, string SheetName)
        {
            this.ResultID = ResultID;
            this.SheetName = SheetName;
        }

        public uint ResultID { get; }

        /// <summary>
        /// The number the user sees: the place of the result in order of test start, from 1.
        /// </summary>
        public uint ResultNum { get; internal set; }

        /// <summary>
        /// The name of the tested sheet the result files give.
        /// </summary>
        public string SheetName { get; } = "";

        public DateTime TestStart { get; internal set; }
        public DateTime TestEnd { get; internal set; }
        public DateTime TestMiddle => TestStart + TimeSpan.FromTicks((TestEnd - TestStart).Ticks / 2);
        public string MachineID { get; internal set; } = "";
        public string LotName { get; internal set; } = "";

        /// <summary>
        /// The place of the sheet in its panel.
        /// </summary>
        public uint SheetLocationID { get; internal set; }

        public ResultFile ResultFile { get; internal set; }
    }

    /// <summary>
    /// The result files one result was read from, by kind.
    /// </summary>
    public class ResultFile
    {
        internal readonly List<string> GroupFiles = new List<string>();
        internal readonly List<string> ModuleFiles = new List<string>();
        internal readonly List<string> NetFiles = new List<string>();
        internal readonly List<string> PieceFiles = new List<string>();
        internal readonly List<string> StepFiles = new List<string>();

        public IEnumerable<string> GetGroupFileList() => GroupFiles;
        public IEnumerable<string> GetModuleFileList() => ModuleFiles;
        public IEnumerable<string> GetNetFileList() => NetFiles;
        public IEnumerable<string> GetPieceFileList() => PieceFiles;
        public IEnumerable<string> GetStepFileList() => StepFiles;
        public IEnumerable<string> GetAllFileList() => GroupFiles.Concat(ModuleFiles).Concat(NetFiles).Concat(PieceFiles).Concat(StepFiles);
    }

    /// <summary>
    /// What the header of a result file tells before the file is read.
    /// </summary>
    public class ResultFileMetadata
    {
        internal ResultFileMetadata(string ResultFilePath, bool IsEditedByExcel, string RelatedTestDataName)
        {
            this.ResultFilePath = ResultFilePath;
            this.IsEditedByExcel = IsEditedByExcel;
            this.RelatedTestDataName = RelatedTestDataName;
        }

        public string ResultFilePath { get; }

        /// <summary>
        /// A spreadsheet program saved the file after the tester wrote it.
        /// </summary>
        public bool IsEditedByExcel { get; }

        /// <summary>
        /// The name of the test data the results were measured with; empty when the file gives none.
        /// </summary>
        public string RelatedTestDataName { get; }
    }

    /// <summary>
    /// A key of one element (step or piece) of one result.
    /// </summary>
    public struct stID_Num
    {
        public stID_Num(uint ResultID, uint ElementNum)
        {
            this.ResultID = ResultID;
            this.ElementNum = ElementNum;
        }

        public uint ResultID { get; }
        public uint ElementNum { get; }
    }
}
