// Stand-in for ComponentOne's WPF FlexGrid (row and column layout), written from this code's calls; not the maker's code.
using System;
using System.Windows;

namespace C1.WPF.FlexGrid.Primitives
{
    /// <summary>Puts rows and columns one after the other; hidden ones take no room.</summary>
    internal static class GridLayout
    {
        /// <summary>
        /// Pixel widths are taken as they are, Auto ones get the default width, and the star ones share what is
        /// left of the room in proportion to their factors. Returns the total width.
        /// </summary>
        public static double LayoutColumns(ColumnCollection columns, double room, double defaultWidth)
        {
            double fixedWidth = 0;
            double stars = 0;
            foreach (Column col in columns)
            {
                if (!col.Visible)
                {
                    continue;
                }
                if (col.Width.IsStar)
                {
                    stars += col.Width.Value;
                }
                else
                {
                    fixedWidth += col.Width.IsAbsolute ? col.Width.Value : defaultWidth;
                }
            }
            double perStar = stars > 0 ? Math.Max(0, room - fixedWidth) / stars : 0;

            double left = 0;
            foreach (Column col in columns)
            {
                col.LeftPos = left;
                col.ActualWidth = !col.Visible ? 0
                    : col.Width.IsStar ? col.Width.Value * perStar
                    : col.Width.IsAbsolute ? col.Width.Value
                    : defaultWidth;
                left += col.ActualWidth;
            }
            return left;
        }

        /// <summary>Every visible row gets the same height. Returns the total height.</summary>
        public static double LayoutRows(RowCollection rows, double rowHeight)
        {
            double top = 0;
            foreach (Row row in rows)
            {
                row.Top = top;
                row.Height = row.Visible ? rowHeight : 0;
                top += row.Height;
            }
            return top;
        }

        /// <summary>Index of the first visible row whose bottom lies below y (rows are in order of Top).</summary>
        public static int FirstRowBelow(RowCollection rows, double y)
        {
            int lo = 0;
            int hi = rows.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (rows[mid].Top + rows[mid].Height <= y)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            return lo;
        }
    }
}
