using System.Collections.Generic;
using System.Windows.Controls;

namespace PAUIModule.DataGrid.CellFact
{
    /// <summary>
    /// Keeps one ControlGridHeader per column position, so the sort and filter marks survive the
    /// grid redrawing its header cells, and passes the header clicks on. Column numbers are display
    /// positions.
    /// </summary>
    public class ColHeaders
    {
        readonly Dictionary<int, ControlGridHeader> HeaderDict = new Dictionary<int, ControlGridHeader>();

        /// <summary>
        /// Positions whose column has a filter set.
        /// </summary>
        HashSet<int> FilteredCols = new HashSet<int>();

        public event GridHeadEventHandler ClickFilter;
        public event GridHeadEventHandler ClickSort;

        /// <summary>
        /// Asks the owner for the column definition of a position (the handler fills ColInfo).
        /// </summary>
        public event GridHeadEventHandler RequestColInfoData;

        /// <summary>
        /// The header control of a column position, refreshed from its column definition: the
        /// lower header text, and the filter mark only where the column has a filter window.
        /// </summary>
        public ControlGridHeader GetHeader(int Row, int Col)
        {
            if (!HeaderDict.TryGetValue(Col, out ControlGridHeader Header))
            {
                Header = new ControlGridHeader();
                Header.ClickSort += Header_ClickSort;
                Header.ClickFilter += Header_ClickFilter;
                HeaderDict.Add(Col, Header);
            }
            // The grid makes a new cell on every redraw; the control leaves the old one first.
            if (Header.Parent is Border OldCell) OldCell.Child = null;

            var Args = new GridHeadEventArgs(Row, Col);
            RequestColInfoData?.Invoke(this, Args);
            Header.InitGridHeader(Row, Col, Args.ColInfo?.GetHeaderString2() ?? "");
            Header.AllowFiltering = Args.ColInfo != null && Args.ColInfo.Filter != enFilterWindowType.None;
            if (FilteredCols.Contains(Col)) Header.SetFilter(); else Header.CancelFilter();
            return Header;
        }

        /// <summary>
        /// Sets the filter mark on the given positions and clears it everywhere else.
        /// </summary>
        public void ChangeFilterState(HashSet<int> Cols)
        {
            FilteredCols = new HashSet<int>(Cols);
            foreach (var Pair in HeaderDict)
            {
                if (FilteredCols.Contains(Pair.Key)) Pair.Value.SetFilter(); else Pair.Value.CancelFilter();
            }
        }

        /// <summary>
        /// Clears the sort mark of every column.
        /// </summary>
        public void CancelSortState()
        {
            foreach (var Header in HeaderDict.Values)
            {
                Header.CancelSort();
            }
        }

        /// <summary>
        /// Only the clicked column keeps a sort mark, pointing in the new direction.
        /// </summary>
        private void Header_ClickSort(object sender, GridHeadEventArgs e)
        {
            CancelSortState();
            (sender as ControlGridHeader)?.SetSort(e.SortDir);
            ClickSort?.Invoke(this, e);
        }

        private void Header_ClickFilter(object sender, GridHeadEventArgs e)
        {
            ClickFilter?.Invoke(this, e);
        }
    }
}
