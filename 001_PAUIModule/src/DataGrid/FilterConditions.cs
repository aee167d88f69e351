/*
 * Combines a set of FilterCondition entries with And, Or or no logic to decide whether a value
 * passes a column filter.
 */
using System.Collections.Generic;

namespace PAUIModule.DataGrid
{
    public class FilterConditions
    {
        public HashSet<FilterCondition> FilterList { get; set; } = new HashSet<FilterCondition>();
        public enAndOr AndOr { get; set; }
        public enFilterType FilterType { get; set; }

        public bool CheckFilter(object value)
        {
            // An empty And list passes every value and an empty Or list passes none. None, or any
            // other AndOr value, passes everything without checking the conditions.
            switch (AndOr)
            {
                case enAndOr.And:
                    foreach (var cond in FilterList)
                    {
                        if (cond.CheckFilter(value) == false)
                            return false;
                    }
                    return true;

                case enAndOr.Or:
                    foreach (var cond in FilterList)
                    {
                        if (cond.CheckFilter(value) == true)
                            return true;
                    }
                    return false;
                case enAndOr.None:
                default:
                    break;
            }

            return true;
        }
    }
}
