// Stand-in for ComponentOne's WPF FlexGrid (cell ranges), written from this code's calls; not the maker's code.
using System;

namespace C1.WPF.FlexGrid
{
    /// <summary>A block of cells from (Row, Column) to (Row2, Column2); a row or column of -1 means none.</summary>
    public struct CellRange
    {
        public CellRange(int row, int col)
            : this(row, col, row, col)
        {
        }

        internal CellRange(int row, int col, int row2, int col2)
        {
            Row = row;
            Column = col;
            Row2 = row2;
            Column2 = col2;
        }

        public int Row { get; }
        public int Column { get; }
        public int Row2 { get; }
        public int Column2 { get; }

        internal int TopRow => Math.Min(Row, Row2);
        internal int BottomRow => Math.Max(Row, Row2);
        internal int LeftColumn => Math.Min(Column, Column2);
        internal int RightColumn => Math.Max(Column, Column2);
    }

    public class CellRangeEventArgs : EventArgs
    {
        internal CellRangeEventArgs(CellRange range)
        {
            Row = range.Row;
        }

        public int Row { get; }
    }
}
