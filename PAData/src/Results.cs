using System.Collections.Generic;

namespace PAData
{
    /// <summary>
    /// The judgment of a sheet in one result.
    /// </summary>
    public class SheetResult
    {
        public SheetResult() { }

        internal SheetResult(ResultDetail Detail) { this.Detail = Detail; }

        private readonly ResultDetail Detail;

        public uint ResultID => Detail?.ResultID ?? 0;
        public uint ResultNum => Detail?.ResultNum ?? 0;
        public eJudge Judgment { get; internal set; }
        public uint OJudgmentID { get; internal set; }
    }

    /// <summary>
    /// The judgment of a block in one result: FAIL when one of its pieces failed.
    /// </summary>
    public class BlockResult
    {
        internal BlockResult(ResultDetail Detail, uint BlockNum, eJudge Judgment)
        {
            this.Detail = Detail;
            this.BlockNum = BlockNum;
            this.Judgment = Judgment;
        }

        private readonly ResultDetail Detail;

        public uint ResultID => Detail?.ResultID ?? 0;
        public uint ResultNum => Detail?.ResultNum ?? 0;
        public uint BlockNum { get; }
        public eJudge Judgment { get; }
    }

    /// <summary>
    /// The judgment of a piece in one result.
    /// </summary>
    public class PieceResult
    {
        public PieceResult() { }

        internal PieceResult(ResultDetail Detail, uint PieceNum_Abs)
        {
            this.Detail = Detail;
            this.PieceNum_Abs = PieceNum_Abs;
        }

        private readonly ResultDetail Detail;

        public uint ResultID => Detail?.ResultID ?? 0;
        public uint ResultNum => Detail?.ResultNum ?? 0;
        public uint PieceNum_Abs { get; }
        public eJudge Judgment { get; internal set; }
        public uint OJudgmentID { get; internal set; }

        /// <summary>
        /// True when a piece result file gave the judgment; otherwise it comes from the steps.
        /// </summary>
        internal bool FromFile;
    }

    /// <summary>
    /// The measured value of a step in one result. NaN when the step was not measured.
    /// </summary>
    public class StepResult
    {
        public StepResult() { }

        internal StepResult(ResultDetail Detail, uint StepNum_AllAbs)
        {
            this.Detail = Detail;
            this.StepNum_AllAbs = StepNum_AllAbs;
        }

        private readonly ResultDetail Detail;

        public uint ResultID => Detail?.ResultID ?? 0;
        public uint ResultNum => Detail?.ResultNum ?? 0;
        public uint StepNum_AllAbs { get; }
        public float MeasValue_NotFiltered { get; internal set; } = float.NaN;
        public float ACPhase { get; internal set; } = float.NaN;
        public eJudgmentCodeStep JudgmentCode { get; internal set; }

        /// <summary>
        /// The judgment of the statistical value.
        /// </summary>
        public eJudgmentCodeStep StatJudgmentCode { get; internal set; }

        /// <summary>
        /// The output judgment; its name is in DataConfig.OJudgementID.StepOutputJudgmentID. 0 for none.
        /// </summary>
        public uint OJudgmentID { get; internal set; }

        /// <summary>
        /// The measured value, or NaN when the statistics filter of AppConfig leaves out its judgment or output judgment.
        /// </summary>
        public float GetMeasValue_Filtered(AppConfig AppConfig, DataConfig DataConfig)
        {
            var filter = AppConfig?.StepMeasStatFilter;
            if (filter != null)
            {
                if (filter.UseStepMeasStatJudgFilter && filter.OmitJudgment.Contains(JudgmentCode))
                {
                    return float.NaN;
                }
                if (filter.UseStepMeasStatOJudgFilter && DataConfig != null
                    && filter.OmitOJudgment.Contains(DataConfig.OJudgementID.StepOutputJudgmentID.GetElement((int)OJudgmentID, "")))
                {
                    return float.NaN;
                }
            }
            return MeasValue_NotFiltered;
        }
    }

    /// <summary>
    /// The judgments that occur in the results of a data set.
    /// </summary>
    public class ExistJudgments
    {
        public HashSet<eJudge> SheetJudgment { get; } = new HashSet<eJudge>();
        public HashSet<eJudge> PieceJudgment { get; } = new HashSet<eJudge>();
        public HashSet<eJudgmentCodeStep> StepJudgmentCode { get; } = new HashSet<eJudgmentCodeStep>();
    }
}
