using C1.WPF.FlexGrid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PAUIModule.DataGrid.CellFact
{
    /// <summary>
    /// Cell factory of the managed grids: the cells of the bottom header row get a
    /// ControlGridHeader with the sort and filter marks of their column; the data cells take the
    /// RowForeground of their row's data; every other cell is made as usual.
    /// </summary>
    public class CellFactDef : CellFactory
    {
        /// <summary>
        /// The header controls, one per column position, and the clicks they report.
        /// </summary>
        public ColHeaders Headers { get; } = new ColHeaders();

        /// <summary>
        /// True while a key is held down in the grid.
        /// </summary>
        public bool KeyDownFlag { get; set; }

        public override FrameworkElement CreateCell(C1FlexGrid grid, CellType cellType, CellRange rng)
        {
            FrameworkElement Cell = base.CreateCell(grid, cellType, rng);

            // Hidden columns (the reference columns of the filters) get no header control.
            if (cellType == CellType.ColumnHeader && Cell is Border Bdr
                && System.Math.Max(rng.Row, rng.Row2) == grid.ColumnHeaders.Rows.Count - 1
                && grid.Columns[rng.Column].Visible)
            {
                Bdr.Child = Headers.GetHeader(System.Math.Max(rng.Row, rng.Row2), rng.Column);
            }
            else if (Cell != null && cellType == CellType.Cell && grid.Rows[rng.Row].DataItem is IGridData Data && Data.RowForeground != null)
            {
                Cell.SetValue(TextElement.ForegroundProperty, Data.RowForeground);
            }
            return Cell;
        }
    }
}
