using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PAData
{
    /// <summary>
    /// A group of results kept by MainData: a period, a lot or a panel. Which results it holds is worked out by
    /// MainData (Refresh) from the results of both surfaces when the group is added or the results change.
    /// </summary>
    public abstract class SheetSetBase : IResultGroup
    {
        //==============================================================================================================
        #region Fields
        //==============================================================================================================

        /// <summary>
        /// The result IDs of the front [0] and the back [1].
        /// </summary>
        private HashSet<uint>[] ResultIDs = { new HashSet<uint>(), new HashSet<uint>() };

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        /// <summary>
        /// The number of the group among those of its kind, from 1; 0 while MainData doesn't hold it.
        /// </summary>
        public uint SheetSetID { get; internal set; }

        public abstract eStatRange StatRange { get; }

        public uint StatRangeID => SheetSetID;

        //==============================================================================================================
        #endregion
        //==============================================================================================================
        //==============================================================================================================
        #region Methods
        //==============================================================================================================

        /// <summary>
        /// True when the result belongs to the group.
        /// </summary>
        internal abstract bool Contains(ResultDetail Detail);

        /// <summary>
        /// Takes the results of both data sets that belong to the group.
        /// </summary>
        internal void Refresh(AllDataSet Front, AllDataSet Back)
        {
            ResultIDs = new[]
            {
                new HashSet<uint>(Front.GetResultDetailAll().Where(Contains).Select(e => e.ResultID)),
                new HashSet<uint>(Back.GetResultDetailAll().Where(Contains).Select(e => e.ResultID)),
            };
        }

        internal bool IsEmpty => ResultIDs.All(e => e.Count == 0);

        private IEnumerable<uint> GetIDs(eSurface Surface)
        {
            switch (Surface)
            {
                case eSurface.Back:
                    return ResultIDs[1];
                case eSurface.All:
                    return ResultIDs[0].Union(ResultIDs[1]);
                default:
                    return ResultIDs[0];
            }
        }

        public IEnumerable<uint> GetResultID(eSurface Surface, HashSet<uint> Allowed)
        {
            return GetIDs(Surface).Where(e => Allowed.Contains(e)).OrderBy(e => e);
        }

        public bool HasResultID(eSurface Surface, uint ResultID) => GetIDs(Surface).Contains(ResultID);

        //==============================================================================================================
        #endregion
        //==============================================================================================================
    }

    /// <summary>
    /// A period the user sets: the results whose middle of test (TestMiddle) lies from From up to, not including, To.
    /// </summary>
    public class SheetSet_Period : SheetSetBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public override eStatRange StatRange => eStatRange.Period;

        public DateTime From
        {
            get { return _From; }
            set { _From = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(From))); }
        }
        private DateTime _From;

        public DateTime To
        {
            get { return _To; }
            set { _To = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(To))); }
        }
        private DateTime _To;

        /// <summary>
        /// The period ends after it starts.
        /// </summary>
        public bool IsValid => From < To;

        internal override bool Contains(ResultDetail Detail) => From <= Detail.TestMiddle && Detail.TestMiddle < To;

        /// <summary>
        /// A new period with the same From, To and number; it holds no results until MainData takes it.
        /// </summary>
        public object Clone()
        {
            return new SheetSet_Period { From = From, To = To, SheetSetID = SheetSetID };
        }
    }

    /// <summary>
    /// A lot: the results whose result files name the lot (ResultDetail.LotName).
    /// </summary>
    public class SheetSet_Lot : SheetSetBase
    {
        internal SheetSet_Lot(string LotName)
        {
            this.LotName = LotName ?? "";
        }

        public override eStatRange StatRange => eStatRange.Lot;

        public string LotName { get; }

        internal override bool Contains(ResultDetail Detail) => Detail.LotName == LotName;
    }

    /// <summary>
    /// The results of the sheets tested at one place of the panel; its ID is that place (ResultDetail.SheetLocationID).
    /// </summary>
    public class Panel : SheetSetBase
    {
        internal Panel(uint SheetLocationID)
        {
            SheetSetID = SheetLocationID;
        }

        public override eStatRange StatRange => eStatRange.Panel;

        internal override bool Contains(ResultDetail Detail) => Detail.SheetLocationID == SheetSetID;
    }
}
