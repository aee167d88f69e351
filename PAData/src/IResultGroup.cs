using System.Collections.Generic;

namespace PAData
{
    /// <summary>
    /// A group of results: all results of a data set, a period or a lot.
    /// </summary>
    public interface IResultGroup
    {
        eStatRange StatRange { get; }

        uint StatRangeID { get; }

        /// <summary>
        /// The IDs of the group's results that are also in Allowed.
        /// </summary>
        IEnumerable<uint> GetResultID(eSurface Surface, HashSet<uint> Allowed);

        bool HasResultID(eSurface Surface, uint ResultID);
    }
}
