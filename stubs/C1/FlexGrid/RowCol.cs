// Stand-in for ComponentOne's WPF FlexGrid (rows and columns), written from this code's calls; not the maker's code.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using C1.WPF.FlexGrid.Cells;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// What rows and columns share. Every setter the grid acts on asks it to redraw.
    /// </summary>
    public class RowCol
    {
        internal IRowColOwner Owner;

        private bool _allowMerging;
        private bool _isReadOnly;
        private bool _visible = true;
        private HorizontalAlignment? _horizontalAlignment;
        private HorizontalAlignment? _headerHorizontalAlignment;

        /// <summary>Not acted on: no row or column here is dragged or resized by hand.</summary>
        public bool AllowDragging { get; set; }
        public bool AllowMerging { get => _allowMerging; set { _allowMerging = value; Changed(); } }
        /// <summary>Not acted on, as AllowDragging.</summary>
        public bool AllowResizing { get; set; }
        public bool IsReadOnly { get => _isReadOnly; set { _isReadOnly = value; Changed(); } }
        public bool Visible { get => _visible; set { if (_visible != value) { _visible = value; Changed(); } } }

        /// <summary>Alignment of the cell contents; null leaves them on the left.</summary>
        public HorizontalAlignment? HorizontalAlignment { get => _horizontalAlignment; set { _horizontalAlignment = value; Changed(); } }

        /// <summary>Alignment of the header cell contents; null centres them.</summary>
        public HorizontalAlignment? HeaderHorizontalAlignment { get => _headerHorizontalAlignment; set { _headerHorizontalAlignment = value; Changed(); } }

        /// <summary>Position in the owning collection, -1 when in none.</summary>
        public int Index => Owner == null ? -1 : Owner.IndexOf(this);

        internal C1FlexGrid Grid => Owner?.Grid;

        internal void Changed()
        {
            Grid?.Invalidate(false);
        }
    }

    public class Row : RowCol
    {
        private Brush _background;

        // Unbound cell values of this row, by column (headers, footers, unbound cells).
        internal readonly Dictionary<Column, object> Values = new Dictionary<Column, object>();

        // Set by the grid when the row stands for a group of its ItemsSource view.
        internal CollectionViewGroup Group;
        internal int Level;

        // Layout, filled by the grid before drawing.
        internal double Top;
        internal double Height;

        public Row()
        {
        }

        internal Row(object dataItem)
        {
            DataItem = dataItem;
        }

        /// <summary>The item of ItemsSource this row shows, or null for an unbound row.</summary>
        public object DataItem { get; private set; }

        public Brush Background { get => _background; set { _background = value; Changed(); } }

        public double Bottom
        {
            get
            {
                Grid?.UpdateLayoutInfo();
                return Top + Height;
            }
        }
    }

    public class Column : RowCol
    {
        private Binding _binding;
        private GridLength _width = GridLength.Auto;
        private object _header;
        private object _toolTip;
        private IValueConverter _valueConverter;
        private string _format;

        // Layout, filled by the grid before drawing.
        internal double LeftPos;
        internal double ActualWidth;

        /// <summary>The binding whose path picks each row's value from its DataItem.</summary>
        public Binding Binding { get => _binding; set { _binding = value; Changed(); } }

        /// <summary>Pixel, star (share of the room left) or Auto (the grid's default width).</summary>
        public GridLength Width { get => _width; set { _width = value; Changed(); } }

        /// <summary>Shown in the last header row when that cell holds no value of its own.</summary>
        public object Header { get => _header; set { _header = value; Changed(); } }

        /// <summary>Shown as the tooltip of the column's header cells.</summary>
        public object ToolTip { get => _toolTip; set { _toolTip = value; Changed(); } }

        public IValueConverter ValueConverter { get => _valueConverter; set { _valueConverter = value; Changed(); } }

        /// <summary>.NET format string applied to the cell values that can be formatted.</summary>
        public string Format { get => _format; set { _format = value; Changed(); } }

        /// <summary>Type of the bound property, read from the first bound row; object when unknown.</summary>
        public Type DataType
        {
            get
            {
                if (Binding?.Path != null && Grid != null)
                {
                    foreach (Row row in Grid.Rows)
                    {
                        if (row.Group == null && row.DataItem != null)
                        {
                            return CellValue.PathType(row.DataItem.GetType(), Binding.Path.Path) ?? typeof(object);
                        }
                    }
                }
                return typeof(object);
            }
        }

        public double Left
        {
            get
            {
                Grid?.UpdateLayoutInfo();
                return LeftPos;
            }
        }

        public double Right
        {
            get
            {
                Grid?.UpdateLayoutInfo();
                return LeftPos + ActualWidth;
            }
        }
    }

    /// <summary>A row or column collection as seen by its items.</summary>
    internal interface IRowColOwner
    {
        C1FlexGrid Grid { get; }
        int IndexOf(RowCol item);
    }
}
