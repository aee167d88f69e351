using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MathNet.Numerics.LinearAlgebra;

namespace PAData
{
    /// <summary>
    /// The statistics of the data set. They are kept per range (kind and ID) and worked out for all statistics units
    /// at once, by MainData.CalcStatData or, for a range cleared or not yet worked out, when first asked for. The
    /// units pool the results of the range:
    ///   Sheet       one absolute step or piece;
    ///   Block       the steps or pieces at the same place (relative number) of every block;
    ///   PieceClass  the steps at the same place in the piece (or all pieces) of every piece of a class;
    ///   Panel       as Sheet, over the results tested at one place of the panel (SheetLocationID) only.
    /// </summary>
    public partial class AllDataSet
    {
        //==============================================================================================================
        #region Types
        //==============================================================================================================

        /// <summary>
        /// The statistics of one range; the key is the unit and the numbers that pick the element in it.
        /// </summary>
        private class StatSet
        {
            public readonly Dictionary<(eStatUnit, uint, uint), StepStat> Steps = new Dictionary<(eStatUnit, uint, uint), StepStat>();
            public readonly Dictionary<(eStatUnit, uint, uint), StepMeasStat> Meas = new Dictionary<(eStatUnit, uint, uint), StepMeasStat>();
            public readonly Dictionary<(eStatUnit, uint, uint), PieceStat> Pieces = new Dictionary<(eStatUnit, uint, uint), PieceStat>();
            public readonly Dictionary<(eStatUnit, uint, uint), SheetStat> Sheets = new Dictionary<(eStatUnit, uint, uint), SheetStat>();
            public readonly Dictionary<eStatUnit, ResultIDStatBuffer> Degrees = new Dictionary<eStatUnit, ResultIDStatBuffer>();
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        /// <summary>
        /// The MainData whose ranges and settings the statistics are worked out with; set by its statistics members.
        /// </summary>
        internal MainData StatOwner;

        private readonly Dictionary<(eStatRange, uint), StatSet> StatSets = new Dictionary<(eStatRange, uint), StatSet>();

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Ranges
        //==============================================================================================================

        /// <summary>
        /// The range of a kind that holds the result: the first period or lot holding it, the place of its sheet in
        /// the panel, or the result itself; 0 for none (and for all results).
        /// </summary>
        public uint GetStatRangeID(eStatRange StatRange, MainData MainData, uint ResultID)
        {
            switch (StatRange)
            {
                case eStatRange.Period:
                case eStatRange.Lot:
                    return MainData.GetStatRangeIDAll(Surface, StatRange).FirstOrDefault(e => MainData.GetResultGroup(StatRange, e).HasResultID(Surface, ResultID));
                case eStatRange.Panel:
                    return HasResultID(Surface, ResultID) ? GetSheetLocationID(ResultID) : 0;
                case eStatRange.Result:
                    return HasResultID(Surface, ResultID) ? ResultID : 0;
                default:
                    return 0;
            }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Statistics
        //==============================================================================================================

        public StepStat GetStepStat_UnitSheet(eStatRange StatRange, uint StatRangeID, uint StepNum_AllAbs) => Find(StatRange, StatRangeID, e => e.Steps, (eStatUnit.Sheet, StepNum_AllAbs, 0));
        public StepStat GetStepStat_UnitBlock(eStatRange StatRange, uint StatRangeID, uint StepNum_AllRel) => Find(StatRange, StatRangeID, e => e.Steps, (eStatUnit.Block, StepNum_AllRel, 0));
        public StepStat GetStepStat_UnitPieceClass(eStatRange StatRange, uint StatRangeID, uint PieceClassNum, uint StepNum_AllPcRel) => Find(StatRange, StatRangeID, e => e.Steps, (eStatUnit.PieceClass, PieceClassNum, StepNum_AllPcRel));
        public StepStat GetStepStat_UnitPanel(eStatRange StatRange, uint StatRangeID, uint SheetLocationID, uint StepNum_AllAbs) => Find(StatRange, StatRangeID, e => e.Steps, (eStatUnit.Panel, SheetLocationID, StepNum_AllAbs));

        public StepMeasStat GetStepMeasStat_UnitSheet(eStatRange StatRange, uint StatRangeID, uint StepNum_AllAbs) => Find(StatRange, StatRangeID, e => e.Meas, (eStatUnit.Sheet, StepNum_AllAbs, 0));
        public StepMeasStat GetStepMeasStat_UnitBlock(eStatRange StatRange, uint StatRangeID, uint StepNum_AllRel) => Find(StatRange, StatRangeID, e => e.Meas, (eStatUnit.Block, StepNum_AllRel, 0));
        public StepMeasStat GetStepMeasStat_UnitPieceClass(eStatRange StatRange, uint StatRangeID, uint PieceClassNum, uint StepNum_AllPcRel) => Find(StatRange, StatRangeID, e => e.Meas, (eStatUnit.PieceClass, PieceClassNum, StepNum_AllPcRel));
        public StepMeasStat GetStepMeasStat_UnitPanel(eStatRange StatRange, uint StatRangeID, uint SheetLocationID, uint StepNum_AllAbs) => Find(StatRange, StatRangeID, e => e.Meas, (eStatUnit.Panel, SheetLocationID, StepNum_AllAbs));

        public PieceStat GetPieceStat_UnitSheet(eStatRange StatRange, uint StatRangeID, uint PieceNum_Abs) => Find(StatRange, StatRangeID, e => e.Pieces, (eStatUnit.Sheet, PieceNum_Abs, 0));
        public PieceStat GetPieceStat_UnitBlock(eStatRange StatRange, uint StatRangeID, uint PieceNum_Rel) => Find(StatRange, StatRangeID, e => e.Pieces, (eStatUnit.Block, PieceNum_Rel, 0));
        public PieceStat GetPieceStat_UnitPieceClass(eStatRange StatRange, uint StatRangeID, uint PieceClassNum) => Find(StatRange, StatRangeID, e => e.Pieces, (eStatUnit.PieceClass, PieceClassNum, 0));
        public PieceStat GetPieceStat_UnitPanel(eStatRange StatRange, uint StatRangeID, uint SheetLocationID, uint PieceNum_Abs) => Find(StatRange, StatRangeID, e => e.Pieces, (eStatUnit.Panel, SheetLocationID, PieceNum_Abs));

        public SheetStat GetSheetStat_UnitSheet(eStatRange StatRange, uint StatRangeID) => Find(StatRange, StatRangeID, e => e.Sheets, (eStatUnit.Sheet, 0, 0));
        public SheetStat GetSheetStat_UnitPanel(eStatRange StatRange, uint StatRangeID, uint SheetLocationID) => Find(StatRange, StatRangeID, e => e.Sheets, (eStatUnit.Panel, SheetLocationID, 0));

        public ResultIDStatBuffer GetResultIDStat_UnitSheet(eStatRange StatRange, uint StatRangeID) => FindDegrees(StatRange, StatRangeID, eStatUnit.Sheet);
        public ResultIDStatBuffer GetResultIDStat_UnitBlock(eStatRange StatRange, uint StatRangeID) => FindDegrees(StatRange, StatRangeID, eStatUnit.Block);
        public ResultIDStatBuffer GetResultIDStat_UnitPieceClass(eStatRange StatRange, uint StatRangeID) => FindDegrees(StatRange, StatRangeID, eStatUnit.PieceClass);

        /// <summary>
        /// The statistic, or an empty one (counts 0, values NaN) when the range or the element has none.
        /// </summary>
        private T Find<T>(eStatRange StatRange, uint StatRangeID, Func<StatSet, Dictionary<(eStatUnit, uint, uint), T>> Table, (eStatUnit, uint, uint) Key) where T : class, new()
        {
            var set = GetStatSet(StatRange, StatRangeID, CancellationToken.None);
            return set != null && Table(set).TryGetValue(Key, out var stat) ? stat : new T();
        }

        /// <summary>
        /// The singularity degrees, or an empty buffer when the range has none.
        /// </summary>
        private ResultIDStatBuffer FindDegrees(eStatRange StatRange, uint StatRangeID, eStatUnit Unit)
        {
            return GetStatSet(StatRange, StatRangeID, CancellationToken.None)?.Degrees[Unit] ?? new ResultIDStatBuffer(new uint[0], 0);
        }

        /// <summary>
        /// Works out the statistics of a range unless they are kept.
        /// </summary>
        internal void CalcStat(eStatRange StatRange, uint StatRangeID, CancellationToken Token) => GetStatSet(StatRange, StatRangeID, Token);

        /// <summary>
        /// The statistics of a range, worked out first when they are not kept; null when the range does not exist or
        /// no MainData has asked for statistics yet.
        /// </summary>
        private StatSet GetStatSet(eStatRange StatRange, uint StatRangeID, CancellationToken Token)
        {
            var key = (StatRange, StatRange == eStatRange.All ? 0 : StatRangeID);
            lock (StatSets)
            {
                if (StatSets.TryGetValue(key, out var set))
                {
                    return set;
                }
                var owner = StatOwner;
                if (owner == null || !owner.HasStatRangeID(Surface, key.Item1, key.Item2))
                {
                    return null;
                }
                set = CalcStatSet(owner.GetResultID(Surface, key.Item1, key.Item2).ToList(), owner.StatAppConfig, owner.DataConfig, Token);
                StatSets.Add(key, set);
                return set;
            }
        }

        /// <summary>
        /// Drops the statistics of one kind of range, or of all when StatRange is null.
        /// </summary>
        internal void ClearStat(eStatRange? StatRange)
        {
            lock (StatSets)
            {
                foreach (var key in StatSets.Keys.Where(e => StatRange == null || e.Item1 == StatRange).ToList())
                {
                    StatSets.Remove(key);
                }
            }
        }

        /// <summary>
        /// Works out every statistic of the results named, in every unit. Measured values go through the step filter
        /// of AppConfig; singularity degrees are worked out only while StepResultIDStat.ShowSD is set, for the steps
        /// of the categories AppConfig.PieceMeasStatFilter names.
        /// </summary>
        private StatSet CalcStatSet(List<uint> ResultIDs, AppConfig AppConfig, DataConfig DataConfig, CancellationToken Token)
        {
            var results = ResultIDs.Where(e => Results.ContainsKey(e)).Select(e => Results[e]).ToList();
            var locations = results.GroupBy(e => e.Detail.SheetLocationID).ToList();
            var options = new ParallelOptions { CancellationToken = Token, MaxDegreeOfParallelism = Math.Max(1, (int)(AppConfig?.Threading ?? eThreading.Single)) };
            Func<StepResult, float> value = e => e.GetMeasValue_Filtered(AppConfig, DataConfig);
            var set = new StatSet();

            // Steps: each group is the results and the steps (indices) pooled under one key.
            var stepGroups = Steps.Select((e, i) => Group(eStatUnit.Sheet, e.StepNum_AllAbs, 0, results, i))
                .Concat(Steps.Select((e, i) => new { e, i }).GroupBy(e => e.e.StepNum_AllRel).Select(g => Group(eStatUnit.Block, g.Key, 0, results, g.Select(e => e.i).ToArray())))
                .Concat(Steps.Select((e, i) => new { e, i }).GroupBy(e => new { e.e.AssignedPieceClassNum, e.e.StepNum_AllPcRel })
                    .Select(g => Group(eStatUnit.PieceClass, g.Key.AssignedPieceClassNum, g.Key.StepNum_AllPcRel, results, g.Select(e => e.i).ToArray())))
                .Concat(locations.SelectMany(l => Steps.Select((e, i) => Group(eStatUnit.Panel, l.Key, e.StepNum_AllAbs, l.ToList(), i))))
                .ToList();
            var stepStats = new StepStat[stepGroups.Count];
            var measStats = new StepMeasStat[stepGroups.Count];
            Parallel.For(0, stepGroups.Count, options, i =>
            {
                var stat = new StepStat();
                var values = new List<float>();
                foreach (var step in stepGroups[i].Item2.SelectMany(r => stepGroups[i].Item3.Select(s => r.Steps[s])))
                {
                    stat.Add((uint)step.JudgmentCode, step.OJudgmentID);
                    float v = value(step);
                    if (!float.IsNaN(v)) values.Add(v);
                }
                stepStats[i] = stat;
                measStats[i] = new StepMeasStat(values);
            });
            for (int i = 0; i < stepGroups.Count; i++)
            {
                set.Steps[stepGroups[i].Item1] = stepStats[i];
                set.Meas[stepGroups[i].Item1] = measStats[i];
            }

            // Pieces and sheets.
            var pieceGroups = Pieces.Select((e, i) => Group(eStatUnit.Sheet, e.PieceNum_Abs, 0, results, i))
                .Concat(Pieces.Select((e, i) => new { e, i }).GroupBy(e => e.e.PieceNum_Rel).Select(g => Group(eStatUnit.Block, g.Key, 0, results, g.Select(e => e.i).ToArray())))
                .Concat(Pieces.Select((e, i) => new { e, i }).GroupBy(e => e.e.PieceClassNum).Select(g => Group(eStatUnit.PieceClass, g.Key, 0, results, g.Select(e => e.i).ToArray())))
                .Concat(locations.SelectMany(l => Pieces.Select((e, i) => Group(eStatUnit.Panel, l.Key, e.PieceNum_Abs, l.ToList(), i))));
            foreach (var group in pieceGroups)
            {
                var stat = new PieceStat();
                foreach (var piece in group.Item2.SelectMany(r => group.Item3.Select(p => r.Pieces[p])))
                {
                    stat.Add((uint)piece.Judgment, piece.OJudgmentID);
                }
                set.Pieces[group.Item1] = stat;
            }
            foreach (var group in new[] { Group(eStatUnit.Sheet, 0, 0, results) }.Concat(locations.Select(l => Group(eStatUnit.Panel, l.Key, 0, l.ToList()))))
            {
                var stat = new SheetStat();
                foreach (var result in group.Item2)
                {
                    stat.Add((uint)result.Sheet.Judgment, result.Sheet.OJudgmentID);
                }
                set.Sheets[group.Item1] = stat;
            }

            // Singularity degrees: one model per piece (Sheet), per place of a piece in the blocks (Block) and per
            // piece class (PieceClass).
            var target = (AppConfig?.PieceMeasStatFilter ?? new PieceMeasStatFilter()).TargetCategory;
            var units = new Dictionary<eStatUnit, Func<PieceData, uint>>
            {
                { eStatUnit.Sheet, e => e.PieceNum_Abs },
                { eStatUnit.Block, e => e.PieceNum_Rel },
                { eStatUnit.PieceClass, e => e.PieceClassNum },
            };
            foreach (var unit in units)
            {
                var buffer = StepResultIDStat.ShowSD ? new ResultIDStatBuffer(results.Select(e => e.Detail.ResultID), Steps.Count) : new ResultIDStatBuffer(new uint[0], 0);
                if (StepResultIDStat.ShowSD)
                {
                    var groups = Pieces.GroupBy(unit.Value).Select(g => g.ToList()).ToList();
                    Parallel.For(0, groups.Count, options, i => CalcSingularityDegree(groups[i], results, target, value, buffer));
                }
                set.Degrees[unit.Key] = buffer;
            }
            return set;
        }

        private static ((eStatUnit, uint, uint), List<ResultSet>, int[]) Group(eStatUnit Unit, uint A, uint B, List<ResultSet> Results, params int[] Indices)
        {
            return ((Unit, A, B), Results, Indices);
        }

        /// <summary>
        /// The singularity degrees of a group of pieces: one PiecePCAModel whose rows are the pieces of every result
        /// and whose columns are the steps in the piece of the target categories.
        /// </summary>
        private void CalcSingularityDegree(List<PieceData> Group, List<ResultSet> Results, ICollection<eMeasCategory> Target, Func<StepResult, float> Value, ResultIDStatBuffer Buffer)
        {
            Func<PieceData, uint, int> index = (piece, pcRel) =>
                pcRel <= piece.TotalStepNum && Target.Contains(Steps[(int)(piece.TopStepNum_AllAbs + pcRel) - 2].MeasCategory) ? (int)(piece.TopStepNum_AllAbs + pcRel) - 2 : -1;
            uint count = Group.Max(e => e.TotalStepNum);
            var columns = Enumerable.Range(1, (int)count).Select(e => (uint)e).Where(c => Group.Any(p => index(p, c) >= 0)).ToList();
            if (!columns.Any())
            {
                return;
            }

            var rows = new List<List<float>>();
            var owners = new List<Tuple<ResultSet, PieceData>>();
            foreach (var result in Results)
            {
                foreach (var piece in Group)
                {
                    var row = columns.Select(c => index(piece, c)).Select(i => i >= 0 ? Value(result.Steps[i]) : float.NaN).ToList();
                    if (row.Any(e => !float.IsNaN(e)))
                    {
                        rows.Add(row);
                        owners.Add(Tuple.Create(result, piece));
                    }
                }
            }

            var model = new PiecePCAModel();
            model.SetData(rows, columns);
            for (int i = 0; i < rows.Count; i++)
            {
                var degrees = model.CalcSingularityDegree(Vector<float>.Build.DenseOfEnumerable(rows[i]));
                for (int c = 0; c < columns.Count; c++)
                {
                    if (!double.IsNaN(degrees[c]))
                    {
                        Buffer.Set(owners[i].Item1.Detail.ResultID, owners[i].Item2.TopStepNum_AllAbs + columns[c] - 1, (float)degrees[c]);
                    }
                }
            }
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
