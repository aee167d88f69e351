// Stand-in for ComponentOne's WPF FlexGrid (cell panels), written from this code's calls; not the maker's code.
using C1.WPF.FlexGrid.Cells;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// One block of the grid: the cells, the column headers, the row headers or the column footers. The panels
    /// share the grid's row or column collections where they line up with the cells.
    /// </summary>
    public class GridPanel
    {
        internal GridPanel(C1FlexGrid grid, CellType cellType, RowCollection rows, ColumnCollection columns)
        {
            Grid = grid;
            CellType = cellType;
            Rows = rows;
            Columns = columns;
        }

        internal C1FlexGrid Grid { get; }
        internal CellType CellType { get; }

        public RowCollection Rows { get; }
        public ColumnCollection Columns { get; }

        /// <summary>Sets a header or footer cell's own value (this code sets no other cells).</summary>
        public object this[int row, int col]
        {
            set
            {
                Rows[row].Values[Columns[col]] = value;
                Grid.Invalidate(false);
            }
        }

        internal bool IsBound(Row r, Column c)
        {
            return CellType == CellType.Cell && r.Group == null && r.DataItem != null && c.Binding?.Path != null;
        }

        internal object GetValue(int row, int col)
        {
            Row r = Rows[row];
            Column c = Columns[col];
            if (IsBound(r, c))
            {
                return CellValue.Get(r.DataItem, c.Binding.Path.Path);
            }
            if (r.Values.TryGetValue(c, out object value))
            {
                return value;
            }
            if (CellType == CellType.ColumnHeader && row == Rows.Count - 1)
            {
                return c.Header;
            }
            return null;
        }

        /// <summary>The cell's text; formatted: through the column's converter (cells only) and format.</summary>
        internal string GetText(int row, int col, bool formatted = true)
        {
            Column c = Columns[col];
            object value = GetValue(row, col);
            if (!formatted)
            {
                return value?.ToString() ?? "";
            }
            return CellValue.Format(value, CellType == CellType.Cell ? c.ValueConverter : null, CellType == CellType.Cell || CellType == CellType.ColumnFooter ? c.Format : null);
        }
    }
}
