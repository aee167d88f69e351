using System;
using System.Collections.Generic;
using System.Linq;

namespace PAData
{
    /// <summary>
    /// Counts of judgments and output judgments over the results of a statistics range. An empty one counts nothing.
    /// </summary>
    public abstract class JudgmentStat
    {
        private readonly Dictionary<uint, uint> JudgmentCount = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, uint> OJudgmentIDCount = new Dictionary<uint, uint>();

        /// <summary>
        /// The number of results counted: the denominator of the ratios (yields).
        /// </summary>
        public uint TotalCount { get; private set; }

        internal void Add(uint Judgment, uint OJudgmentID)
        {
            TotalCount++;
            JudgmentCount[Judgment] = CountOf(JudgmentCount, Judgment) + 1;
            OJudgmentIDCount[OJudgmentID] = CountOf(OJudgmentIDCount, OJudgmentID) + 1;
        }

        private static uint CountOf(Dictionary<uint, uint> Counts, uint Key) => Counts.TryGetValue(Key, out var n) ? n : 0;

        protected uint GetCount(uint Judgment) => CountOf(JudgmentCount, Judgment);

        /// <summary>
        /// The number of results with that output-judgment ID.
        /// </summary>
        public uint GetOJudgmentIDCount(uint OJudgmentID) => CountOf(OJudgmentIDCount, OJudgmentID);
    }

    /// <summary>
    /// The step judgments of one step (or of the steps pooled by the statistics unit) over a range.
    /// </summary>
    public class StepStat : JudgmentStat
    {
        public uint GetJudgmentCodeCount(eJudgmentCodeStep Code) => GetCount((uint)Code);
    }

    /// <summary>
    /// The piece judgments of one piece (or of the pieces pooled by the statistics unit) over a range.
    /// </summary>
    public class PieceStat : JudgmentStat
    {
        public uint GetJudgmentCount(eJudge Judgment) => GetCount((uint)Judgment);
    }

    /// <summary>
    /// The sheet judgments over a range.
    /// </summary>
    public class SheetStat : JudgmentStat
    {
        public uint GetJudgmentCount(eJudge Judgment) => GetCount((uint)Judgment);
    }

    /// <summary>
    /// The measured values of a step (or of the steps pooled by the statistics unit) over a range, after the step
    /// filter; values the filter leaves out (NaN) don't count. NaN throughout when no value is left.
    /// </summary>
    public class StepMeasStat
    {
        public StepMeasStat() { }

        internal StepMeasStat(List<float> Values)
        {
            if (Values.Count == 0)
            {
                return;
            }
            Values.Sort();
            Min = Values[0];
            Max = Values[Values.Count - 1];
            Mean = Values.Average(e => (double)e);
            Var = Values.Count < 2 ? double.NaN : Values.Sum(e => (e - Mean) * (e - Mean)) / (Values.Count - 1);
            Median = MedianOfSorted(Values);
            var deviations = Values.Select(e => Math.Abs(e - Median)).ToList();
            deviations.Sort();
            MAD = MedianOfSorted(deviations);
        }

        private static float MedianOfSorted(List<float> Sorted)
        {
            int n = Sorted.Count;
            return n % 2 == 1 ? Sorted[n / 2] : (Sorted[n / 2 - 1] + Sorted[n / 2]) / 2;
        }

        public double Min { get; } = double.NaN;
        public double Max { get; } = double.NaN;
        public double Mean { get; } = double.NaN;

        /// <summary>
        /// The sample variance (divided by n - 1); its square root is the sigma of the grids, histograms and Cp/Cpk.
        /// </summary>
        public double Var { get; } = double.NaN;

        public float Median { get; } = float.NaN;

        /// <summary>
        /// The median of the absolute deviations from the median.
        /// </summary>
        public float MAD { get; } = float.NaN;
    }

    /// <summary>
    /// The singularity degree of one result at one step.
    /// </summary>
    public class StepResultIDStat
    {
        /// <summary>
        /// The singularity degree is a Pro function: CalcStatData works it out only while this is set (MainWindow sets
        /// it from MainData.CanUseProFunc()).
        /// </summary>
        public static bool ShowSD { get; set; }

        internal StepResultIDStat(float SingularityDegree)
        {
            this.SingularityDegree = SingularityDegree;
        }

        /// <summary>
        /// How far the value departs from what the other results and steps of the same piece lead to expect, in
        /// standard units (see PiecePCAModel); its sign is that of the departure.
        /// </summary>
        public float SingularityDegree { get; }
    }

    /// <summary>
    /// The singularity degrees of the results of a range at each step, for one statistics unit.
    /// </summary>
    public class ResultIDStatBuffer
    {
        private readonly Dictionary<uint, float[]> Degrees = new Dictionary<uint, float[]>();

        /// <summary>
        /// Room for every step of each result, NaN until set.
        /// </summary>
        internal ResultIDStatBuffer(IEnumerable<uint> ResultIDs, int StepCount)
        {
            foreach (var id in ResultIDs)
            {
                var degrees = new float[StepCount];
                for (int i = 0; i < StepCount; i++) degrees[i] = float.NaN;
                Degrees[id] = degrees;
            }
        }

        /// <summary>
        /// Sets one degree; the result must be one the buffer was made for. Distinct cells may be set from several
        /// threads at once.
        /// </summary>
        internal void Set(uint ResultID, uint StepNum_AllAbs, float Degree) => Degrees[ResultID][StepNum_AllAbs - 1] = Degree;

        /// <summary>
        /// The degree of a result at an absolute step; null when it has none.
        /// </summary>
        public StepResultIDStat Get(uint ResultID, uint StepNum_AllAbs)
        {
            return Degrees.TryGetValue(ResultID, out var degrees) && 1 <= StepNum_AllAbs && StepNum_AllAbs <= degrees.Length && !float.IsNaN(degrees[StepNum_AllAbs - 1])
                ? new StepResultIDStat(degrees[StepNum_AllAbs - 1]) : null;
        }
    }
}
