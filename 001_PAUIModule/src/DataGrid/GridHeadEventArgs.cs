/*
 * Carries the header cell position and, for sort clicks, the requested direction to ClickFilter
 * and ClickSort handlers.
 */
using System;
using System.ComponentModel;

namespace PAUIModule.DataGrid
{
    public class GridHeadEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public int Row { get; }
        public int Col { get; }

        /// <summary>
        /// The two-argument constructor, used for filter clicks, leaves this at its default,
        /// Ascending.
        /// </summary>
        public ListSortDirection SortDir { get; }

        public ColInfoData ColInfo { get; set; }

        public GridHeadEventArgs(int row, int col)
        {
            Cancel = false;
            Row = row;
            Col = col;
        }
        public GridHeadEventArgs(int row, int col, ListSortDirection dir)
        {
            Cancel = false;
            Row = row;
            Col = col;
            SortDir = dir;
        }
    }
}
