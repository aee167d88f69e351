using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PAData
{
    /// <summary>
    /// The result groups (periods, lots, panels) and the statistics over them.
    /// </summary>
    public partial class MainData
    {
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        private readonly List<SheetSet_Period> SheetSets_Period = new List<SheetSet_Period>();
        private readonly List<SheetSet_Lot> SheetSets_Lot = new List<SheetSet_Lot>();

        /// <summary>
        /// The settings the statistics are worked out with (step filter, SD target categories, threads): those of the
        /// last CalcStatData. Statistics cleared later are worked out again with them when they are asked for.
        /// </summary>
        internal AppConfig StatAppConfig { get; private set; }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Periods, lots and panels
        //==============================================================================================================

        public IEnumerable<SheetSetBase> GetSheetSetAll_Period() => SheetSets_Period.ToList();
        public IEnumerable<SheetSetBase> GetSheetSetAll_Lot() => SheetSets_Lot.ToList();

        /// <summary>
        /// The period with that ID; null for none.
        /// </summary>
        public SheetSet_Period GetSheetSet_Period(uint SheetSetID) => SheetSets_Period.FirstOrDefault(e => e.SheetSetID == SheetSetID);

        /// <summary>
        /// The lot with that ID; null for none.
        /// </summary>
        public SheetSet_Lot GetSheetSet_Lot(uint SheetSetID) => SheetSets_Lot.FirstOrDefault(e => e.SheetSetID == SheetSetID);

        /// <summary>
        /// The results tested at one place of the panel; null when no result has that place.
        /// </summary>
        public Panel GetPanel(uint SheetLocationID)
        {
            var panel = new Panel(SheetLocationID);
            panel.Refresh(DataSet_Front, DataSet_Back);
            return SheetLocationID != 0 && !panel.IsEmpty ? panel : null;
        }

        public bool HasSheetSet_Period(uint SheetSetID) => GetSheetSet_Period(SheetSetID) != null;
        public bool HasSheetSet_Lot(uint SheetSetID) => GetSheetSet_Lot(SheetSetID) != null;

        public bool TryGetSheetSet_Period(uint SheetSetID, ref SheetSet_Period Period)
        {
            Period = GetSheetSet_Period(SheetSetID);
            return Period != null;
        }

        public bool TryGetSheetSet_Lot(uint SheetSetID, ref SheetSet_Lot Lot)
        {
            Lot = GetSheetSet_Lot(SheetSetID);
            return Lot != null;
        }

        public bool TryGetPanel(uint SheetLocationID, ref Panel Panel)
        {
            Panel = GetPanel(SheetLocationID);
            return Panel != null;
        }

        /// <summary>
        /// Takes the periods, numbered on from those held, with the results each holds.
        /// </summary>
        public void AddRangeSheetSet_Period(IEnumerable<SheetSet_Period> Periods) => AddRangeSheetSet(SheetSets_Period, Periods, eStatRange.Period);

        /// <summary>
        /// Takes the lots, numbered on from those held, with the results each holds.
        /// </summary>
        public void AddRangeSheetSet_Lot(IEnumerable<SheetSet_Lot> Lots) => AddRangeSheetSet(SheetSets_Lot, Lots, eStatRange.Lot);

        private void AddRangeSheetSet<T>(List<T> Sets, IEnumerable<T> NewSets, eStatRange StatRange) where T : SheetSetBase
        {
            foreach (var set in NewSets.ToList())
            {
                set.SheetSetID = (uint)Sets.Count + 1;
                set.Refresh(DataSet_Front, DataSet_Back);
                Sets.Add(set);
            }
            ClearStatData(StatRange);
        }

        public void ClearSheetSet_Period()
        {
            SheetSets_Period.Clear();
            ClearStatData(eStatRange.Period);
        }

        public void ClearSheetSet_Lot()
        {
            SheetSets_Lot.Clear();
            ClearStatData(eStatRange.Lot);
        }

        /// <summary>
        /// One lot per lot name of the results of both surfaces, in order of their first test start. Results whose
        /// files name no lot make a lot of their own with an empty name.
        /// </summary>
        public IEnumerable<SheetSet_Lot> GetDefaultSheetSet_Lot()
        {
            return DataSet_Front.GetResultDetailAll().Concat(DataSet_Back.GetResultDetailAll())
                .GroupBy(e => e.LotName)
                .OrderBy(e => e.Min(d => d.TestStart)).ThenBy(e => e.Key, StringComparer.Ordinal)
                .Select(e => new SheetSet_Lot(e.Key)).ToList();
        }

        /// <summary>
        /// After the results changed: each period takes the results it now holds; periods left without results are
        /// dropped and the others numbered again from 1.
        /// </summary>
        public void UpdateSheetSet_Period()
        {
            var details = DataSet_Front.GetResultDetailAll().Concat(DataSet_Back.GetResultDetailAll()).ToList();
            var periods = SheetSets_Period.Where(e => details.Any(e.Contains)).ToList();
            SheetSets_Period.Clear();
            AddRangeSheetSet_Period(periods);
        }

        /// <summary>
        /// True when a shown result of either surface lies in the period.
        /// </summary>
        public bool HasResultIDsInPeriod(SheetSet_Period Period)
        {
            return DataSet_Front.GetResultDetail(GetResultIDAll(eSurface.Front)).Concat(DataSet_Back.GetResultDetail(GetResultIDAll(eSurface.Back)))
                .Any(e => Period.Contains(e));
        }

        /// <summary>
        /// The period, lot or panel of that kind and ID; null for none or for another kind.
        /// </summary>
        internal IResultGroup GetResultGroup(eStatRange StatRange, uint StatRangeID)
        {
            switch (StatRange)
            {
                case eStatRange.Period:
                    return GetSheetSet_Period(StatRangeID);
                case eStatRange.Lot:
                    return GetSheetSet_Lot(StatRangeID);
                case eStatRange.Panel:
                    return GetPanel(StatRangeID);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The IDs of every range of a kind: 0 for all results, the periods, the lots, the places in the panel of
        /// the surface's results, or the surface's results themselves.
        /// </summary>
        public IEnumerable<uint> GetStatRangeIDAll(eSurface Surface, eStatRange StatRange)
        {
            switch (StatRange)
            {
                case eStatRange.All:
                    return new uint[] { 0 };
                case eStatRange.Period:
                    return SheetSets_Period.Select(e => e.SheetSetID).ToList();
                case eStatRange.Lot:
                    return SheetSets_Lot.Select(e => e.SheetSetID).ToList();
                case eStatRange.Panel:
                    return GetAllDataSet(Surface).GetResultDetail(GetResultIDAll(Surface)).Select(e => e.SheetLocationID)
                        .Where(e => e != 0).Distinct().OrderBy(e => e).ToList();
                case eStatRange.Result:
                    return GetResultIDAll(Surface).ToList();
                default:
                    return Enumerable.Empty<uint>();
            }
        }

        public bool HasStatRangeID(eSurface Surface, eStatRange StatRange, uint StatRangeID)
        {
            return GetStatRangeIDAll(Surface, StatRange).Contains(StatRangeID);
        }

        private void ClearSheetSets()
        {
            SheetSets_Period.Clear();
            SheetSets_Lot.Clear();
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Statistics
        //==============================================================================================================

        /// <summary>
        /// Works out the statistics of every range of the kind DataConfig.StatRange names, on each surface, with the
        /// step filter, SD target categories and threads of AppConfig. Ranges of other kinds are worked out when
        /// first asked for. Progress 0 to 100; a cancel throws OperationCanceledException.
        /// </summary>
        public bool CalcStatData(IProgress<double> Progress, CancellationToken Token, AppConfig AppConfig)
        {
            Progress?.Report(0d);
            StatAppConfig = AppConfig;
            AttachStat();
            var dataSets = HasBack ? new[] { DataSet_Front, DataSet_Back } : new[] { DataSet_Front };
            var ranges = dataSets.SelectMany(s => GetStatRangeIDAll(s.Surface, DataConfig.StatRange).Select(id => new { DataSet = s, ID = id })).ToList();
            for (int i = 0; i < ranges.Count; i++)
            {
                Token.ThrowIfCancellationRequested();
                ranges[i].DataSet.CalcStat(DataConfig.StatRange, ranges[i].ID, Token);
                Progress?.Report(100d * (i + 1) / ranges.Count);
            }
            Progress?.Report(100d);
            return true;
        }

        /// <summary>
        /// Discards all statistics; they are worked out again when asked for.
        /// </summary>
        public void ClearStatData()
        {
            AttachStat();
            DataSet_Front.ClearStat(null);
            DataSet_Back.ClearStat(null);
        }

        /// <summary>
        /// Discards the statistics of one kind of range; they are worked out again when asked for.
        /// </summary>
        public void ClearStatData(eStatRange StatRange)
        {
            AttachStat();
            DataSet_Front.ClearStat(StatRange);
            DataSet_Back.ClearStat(StatRange);
        }

        private void AttachStat()
        {
            DataSet_Front.StatOwner = this;
            DataSet_Back.StatOwner = this;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }
}
