// Stand-in for ComponentOne's WPF FlexGrid (cell factory), written from this code's calls; not the maker's code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using C1.WPF.FlexGrid.Cells;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// Makes the element shown for a cell (or a merged block of cells). The grid calls CreateCell for every cell
    /// it draws; a subclass may draw cells its own way.
    /// </summary>
    public class CellFactory
    {
        private static readonly Brush GridLineBrush = new SolidColorBrush(Color.FromRgb(0xD0, 0xD0, 0xD0));
        private static readonly Brush HeaderBrush = new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0));

        /// <summary>Returns null when the range lies outside the panel.</summary>
        public virtual FrameworkElement CreateCell(C1FlexGrid grid, CellType cellType, CellRange rng)
        {
            GridPanel panel = grid.GetPanel(cellType);
            if (rng.Row < 0 || rng.Column < 0 || rng.Row >= panel.Rows.Count || rng.Column >= panel.Columns.Count)
            {
                return null;
            }
            Row row = panel.Rows[rng.Row];
            Column col = panel.Columns[rng.Column];
            bool header = cellType != CellType.Cell;

            FrameworkElement content;
            if (!header && row.Group != null)
            {
                content = new TextBlock
                {
                    Text = rng.LeftColumn == 0 ? $"{row.Group.Name} ({row.Group.ItemCount})" : "",
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(row.Level * 12, 0, 0, 0),
                };
            }
            else if (panel.IsBound(row, col))
            {
                content = CreateBoundContent(row, col);
            }
            else
            {
                content = new TextBlock { Text = panel.GetText(rng.Row, rng.Column) };
            }
            content.VerticalAlignment = VerticalAlignment.Center;
            content.HorizontalAlignment = header
                ? col.HeaderHorizontalAlignment ?? HorizontalAlignment.Center
                : col.HorizontalAlignment ?? row.HorizontalAlignment ?? HorizontalAlignment.Left;

            var border = new Border
            {
                BorderBrush = GridLineBrush,
                BorderThickness = new Thickness(0, 0, 1, 1),
                Padding = new Thickness(3, 0, 3, 0),
                Background = header ? HeaderBrush : grid.GetRowBackground(rng.Row) ?? Brushes.Transparent,
                Child = content,
            };
            if (cellType == CellType.ColumnHeader && col.ToolTip != null)
            {
                border.ToolTip = col.ToolTip;
            }
            return border;
        }

        /// <summary>
        /// A check box for a bool property, an edit box for a writable binding on an editable row and column,
        /// otherwise a text; all bound to the row's DataItem so they follow its changes.
        /// </summary>
        private static FrameworkElement CreateBoundContent(Row row, Column col)
        {
            string path = col.Binding.Path.Path;
            bool editable = !row.IsReadOnly && !col.IsReadOnly
                && (col.Binding.Mode == BindingMode.TwoWay || col.Binding.Mode == BindingMode.Default);
            var binding = new Binding(path)
            {
                Source = row.DataItem,
                Mode = editable ? BindingMode.TwoWay : BindingMode.OneWay,
                Converter = col.ValueConverter ?? col.Binding.Converter,
                ConverterParameter = col.Binding.ConverterParameter,
            };
            var type = CellValue.PathType(row.DataItem.GetType(), path);
            if (type == typeof(bool) || type == typeof(bool?))
            {
                var check = new CheckBox { IsHitTestVisible = editable, Focusable = editable };
                check.SetBinding(ToggleButton.IsCheckedProperty, binding);
                return check;
            }
            binding.StringFormat = string.IsNullOrEmpty(col.Format) ? null : col.Format;
            if (editable)
            {
                var box = new TextBox { BorderThickness = new Thickness(0), Background = Brushes.Transparent, Padding = new Thickness(0) };
                box.SetBinding(TextBox.TextProperty, binding);
                return box;
            }
            var text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, binding);
            return text;
        }
    }
}
