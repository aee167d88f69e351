// Stand-in for ComponentOne's WPF FlexGrid (reading cell values), written from this code's calls; not the maker's code.
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace C1.WPF.FlexGrid.Cells
{
    /// <summary>Follows a dotted property path ("A.B") through an item by reflection.</summary>
    internal static class CellValue
    {
        public static object Get(object item, string path)
        {
            foreach (string name in Split(path))
            {
                if (item == null)
                {
                    return null;
                }
                PropertyInfo p = item.GetType().GetProperty(name);
                if (p == null)
                {
                    return null;
                }
                item = p.GetValue(item);
            }
            return item;
        }

        public static Type PathType(Type type, string path)
        {
            foreach (string name in Split(path))
            {
                type = type?.GetProperty(name)?.PropertyType;
            }
            return type;
        }

        /// <summary>The value as a cell shows it: through the converter, then the format string.</summary>
        public static string Format(object value, IValueConverter converter, string format)
        {
            if (converter != null)
            {
                value = converter.Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
            }
            if (value == null)
            {
                return "";
            }
            if (!string.IsNullOrEmpty(format) && value is IFormattable f)
            {
                return f.ToString(format, CultureInfo.CurrentCulture);
            }
            return value.ToString();
        }

        private static string[] Split(string path)
        {
            return string.IsNullOrEmpty(path) || path == "." ? new string[0] : path.Split('.');
        }
    }
}
