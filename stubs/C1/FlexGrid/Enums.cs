// Stand-in for ComponentOne's WPF FlexGrid (enumerations), written from this code's calls; not the maker's code.
using System;

namespace C1.WPF.FlexGrid
{
    /// <summary>Which cells merge with equal neighbours: none, or the header cells (rows and columns that allow it).</summary>
    public enum AllowMerging
    {
        None,
        AllHeaders,
    }

    /// <summary>
    /// None: a click moves the current cell but the grid paints no selection. RowRange: the selected rows are
    /// painted and Shift+click extends the range.
    /// </summary>
    public enum SelectionMode
    {
        None,
        RowRange,
    }

    /// <summary>The panel a cell belongs to.</summary>
    public enum CellType
    {
        Cell,
        ColumnHeader,
        RowHeader,
        ColumnFooter,
    }

    [Flags]
    public enum SaveOptions
    {
        /// <summary>Cells as displayed (converter and format applied) instead of their raw values.</summary>
        Formatted = 1,
        IncludeColumnHeaders = 2,
        IncludeRowHeaders = 4,
        /// <summary>Only the rows that are not hidden.</summary>
        FilteredAsDisplayed = 8,
        AlwaysQuote = 16,
        /// <summary>Only the columns spanned by the selection (all when nothing is selected).</summary>
        SelectedColumns = 32,
    }

    public enum FileFormat
    {
        Csv,
    }

    public enum ConditionOperator
    {
        Contains,
    }
}
