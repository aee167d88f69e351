// Stand-in for ComponentOne's WPF controls (reading bound values), written from this code's calls; not the maker's code.
using System;
using System.Globalization;

namespace C1.WPF
{
    /// <summary>Reads values by dotted property path ("A.B") and turns them into numbers.</summary>
    internal static class PathValue
    {
        public static object Get(object item, string path)
        {
            if (string.IsNullOrEmpty(path) || path == ".")
            {
                return item;
            }
            foreach (string name in path.Split('.'))
            {
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            }
            return item;
        }

        /// <summary>A DateTime as its OLE automation date, any other convertible value as a double, else NaN.</summary>
        public static double ToDouble(object value)
        {
            if (value is DateTime d)
            {
                return d.ToOADate();
            }
            if (value is IConvertible c && !(value is string))
            {
                return c.ToDouble(CultureInfo.InvariantCulture);
            }
            return double.NaN;
        }
    }
}
