// Stand-in for ComponentOne's WPF FlexGrid column filter, written from this code's calls; not the maker's code.
using System.Collections.Generic;
using C1.WPF.FlexGridFilter;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// Column filters for a grid: a row stays visible while every active column filter accepts the text of its
    /// cell in that column.
    /// </summary>
    public class C1FlexGridFilter
    {
        private readonly Dictionary<Column, ColumnFilter> _filters = new Dictionary<Column, ColumnFilter>();

        public C1FlexGridFilter(C1FlexGrid grid)
        {
            Grid = grid;
            Editor = new ColumnFilterEditor();
        }

        internal C1FlexGrid Grid { get; }

        public ColumnFilterEditor Editor { get; }

        public ColumnFilter GetColumnFilter(Column column)
        {
            if (!_filters.TryGetValue(column, out ColumnFilter filter))
            {
                filter = new ColumnFilter(this, column);
                _filters.Add(column, filter);
            }
            return filter;
        }

        /// <summary>Opens the editor of the column's filter below the column's header.</summary>
        public void ShowFilterEditor(Column column)
        {
            Editor.Filter = GetColumnFilter(column);
            FilterEditorPopup.Show(Grid, Editor.Filter);
        }

        internal void ApplyFilters()
        {
            using (Grid.Rows.DeferNotifications())
            {
                for (int r = 0; r < Grid.Rows.Count; r++)
                {
                    if (Grid.Rows[r].Group != null)
                    {
                        continue;
                    }
                    bool visible = true;
                    foreach (ColumnFilter filter in _filters.Values)
                    {
                        int c = filter.Column.Index;
                        if (filter.IsActive && c >= 0 && !filter.ConditionFilter.Condition1.Accepts(Grid.GetPanel(CellType.Cell).GetText(r, c)))
                        {
                            visible = false;
                            break;
                        }
                    }
                    Grid.Rows[r].Visible = visible;
                }
            }
        }
    }

    public class ColumnFilterEditor
    {
        /// <summary>The filter last opened in the editor.</summary>
        public ColumnFilter Filter { get; internal set; }
    }

    public class ColumnFilter
    {
        internal ColumnFilter(C1FlexGridFilter owner, Column column)
        {
            Column = column;
            ConditionFilter = new ConditionFilter(owner);
        }

        public Column Column { get; }

        public ConditionFilter ConditionFilter { get; }

        public bool IsActive => ConditionFilter.Condition1.IsActive;
    }

    public class ConditionFilter
    {
        internal ConditionFilter(C1FlexGridFilter owner)
        {
            Condition1 = new FilterCondition(owner);
        }

        public FilterCondition Condition1 { get; }

        /// <summary>Drops the condition and shows the rows it hid.</summary>
        public void Clear()
        {
            Condition1.Parameter = null;
            Condition1.Apply(false);
        }
    }

    public class FilterCondition
    {
        private readonly C1FlexGridFilter _owner;

        internal FilterCondition(C1FlexGridFilter owner)
        {
            _owner = owner;
        }

        public ConditionOperator Operator { get; set; }

        public object Parameter { get; set; }

        internal bool IsActive { get; private set; }

        /// <summary>Switches the condition on (true) or off (false) and filters the grid's rows again.</summary>
        public void Apply(bool active)
        {
            IsActive = active;
            _owner.ApplyFilters();
        }

        internal bool Accepts(string text)
        {
            string parameter = Parameter?.ToString() ?? "";
            switch (Operator)
            {
                case ConditionOperator.Contains:
                default:
                    return text.IndexOf(parameter, System.StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }
    }
}
