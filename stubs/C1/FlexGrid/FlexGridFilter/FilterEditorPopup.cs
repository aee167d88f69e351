// Stand-in for ComponentOne's WPF FlexGrid column filter (editor), written from this code's calls; not the maker's code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using C1.WPF.FlexGrid;

namespace C1.WPF.FlexGridFilter
{
    /// <summary>A pop-up below the column's header with the "contains" text of its filter, OK and Clear.</summary>
    internal static class FilterEditorPopup
    {
        public static void Show(C1FlexGrid grid, ColumnFilter filter)
        {
            FilterCondition condition = filter.ConditionFilter.Condition1;
            var text = new TextBox { Text = condition.Parameter?.ToString() ?? "", MinWidth = 120, Margin = new Thickness(0, 0, 0, 4) };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 60, Margin = new Thickness(0, 0, 4, 0) };
            var clear = new Button { Content = "Clear", MinWidth = 60 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Children = { ok, clear } };
            var popup = new Popup
            {
                PlacementTarget = grid,
                Placement = PlacementMode.Relative,
                HorizontalOffset = filter.Column.Left,
                VerticalOffset = grid.ColumnHeaders.Rows.Count == 0 ? 0 : grid.ColumnHeaders.Rows[grid.ColumnHeaders.Rows.Count - 1].Bottom,
                StaysOpen = false,
                Child = new Border
                {
                    Background = Brushes.White,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(6),
                    Child = new StackPanel { Children = { text, buttons } },
                },
            };
            ok.Click += (s, e) =>
            {
                condition.Operator = ConditionOperator.Contains;
                condition.Parameter = text.Text;
                // Empty text switches the condition off rather than filtering for empty text; this
                // pop-up offers only a "contains" text, whereas ComponentOne's filter editor also
                // lists the column's values to tick.
                condition.Apply(text.Text.Length > 0);
                popup.IsOpen = false;
            };
            clear.Click += (s, e) =>
            {
                filter.ConditionFilter.Clear();
                popup.IsOpen = false;
            };
            popup.IsOpen = true;
            text.Focus();
        }
    }
}
