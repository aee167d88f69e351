using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using PAUIModule.DataGrid;
using Xunit;

namespace Tests.PAUIModule
{
    /// <summary>
    /// The column filters of the result grids, built as the filter windows build them: a row stays
    /// when its cell text passes the column's FilterConditions.
    /// </summary>
    public class GridFilterTests
    {
        static FilterCondition Condition(enFilterCondition Kind, params string[] Values)
        {
            return new FilterCondition() { Condition = Kind, FilterValues = new HashSet<string>(Values) };
        }

        static string[] Kept(FilterConditions Filter, params string[] Cells)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                return Cells.Where(c => Filter.CheckFilter(c)).ToArray();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RangeConditionsKeepTheRowsInsideOrOutside()
        {
            // In range: both bounds included; a cell that is no number ("----") never passes.
            var inRange = new FilterConditions() { AndOr = enAndOr.And, FilterType = enFilterType.Condition_InRange };
            inRange.FilterList.Add(Condition(enFilterCondition.MoreThan, "5"));
            inRange.FilterList.Add(Condition(enFilterCondition.LessThan, "10"));
            Assert.Equal(new[] { "5", "7.5", "10" }, Kept(inRange, "1", "5", "7.5", "10", "10.5", "----"));

            // Out of range: bounds excluded.
            var outRange = new FilterConditions() { AndOr = enAndOr.Or, FilterType = enFilterType.Condition_OutRange };
            outRange.FilterList.Add(Condition(enFilterCondition.Under, "5"));
            outRange.FilterList.Add(Condition(enFilterCondition.Over, "10"));
            Assert.Equal(new[] { "1", "10.5" }, Kept(outRange, "1", "5", "7.5", "10", "10.5", "----"));
        }

        [Fact]
        public void ValueFilterKeepsTheCheckedValuesAndNoneKeepsAll()
        {
            // The value list sends the checked texts as one EqualString condition under Or.
            var values = new FilterConditions() { AndOr = enAndOr.Or, FilterType = enFilterType.Values };
            values.FilterList.Add(Condition(enFilterCondition.EqualString, "PASS", "NG"));
            Assert.Equal(new[] { "PASS", " NG " }, Kept(values, "PASS", "FAIL", " NG ", "pass"));

            // With every value checked the window sets None, and every row stays.
            values.AndOr = enAndOr.None;
            Assert.Equal(new[] { "PASS", "FAIL" }, Kept(values, "PASS", "FAIL"));

            // Not include: a row goes when its text holds any one of the values.
            var notInclude = new FilterConditions() { AndOr = enAndOr.And };
            notInclude.FilterList.Add(Condition(enFilterCondition.NotInclude, "NG", "FAIL"));
            Assert.Equal(new[] { "PASS" }, Kept(notInclude, "PASS", "NG-1", "FAIL"));
        }

        [Fact]
        public void NumbersCompareAtTheShownPrecision()
        {
            // Unit columns compare at four significant digits, others at three decimals, each side
            // rounded half to even.
            var unit = new FilterConditions() { AndOr = enAndOr.And };
            unit.FilterList.Add(new FilterCondition() { Condition = enFilterCondition.LessThan, IsNumUnitType = true, FilterValues = new HashSet<string> { "12.34" } });
            Assert.Equal(new[] { "12.3449", "-500" }, Kept(unit, "12.3449", "12.346", "-500"));

            var plain = new FilterConditions() { AndOr = enAndOr.And };
            plain.FilterList.Add(Condition(enFilterCondition.LessThan, "12.34"));
            Assert.Equal(new[] { "12.3404" }, Kept(plain, "12.3404", "12.3449"));

            // Equal compares the strings the grid shows (GridDigit = 4 significant digits, with prefix).
            var equal = new FilterConditions() { AndOr = enAndOr.Or, FilterType = enFilterType.Condition_Equal };
            equal.FilterList.Add(Condition(enFilterCondition.EqualNum, "4700"));
            Assert.Equal(new[] { "4700.3", "4.7e3" }, Kept(equal, "4700.3", "4703", "4.7e3", "text"));
        }
    }
}
