// Stand-in for ComponentOne's WPF FlexGrid (the grid control), written from this code's calls; not the maker's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using C1.WPF.FlexGrid.Primitives;
using C1.WPF.FlexGrid.Util.Collections;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// A grid of rows and columns. Its rows come from ItemsSource (one per item, plus one per group when the
    /// source is a grouped collection view) or are added by hand; its columns are added by hand.
    /// It draws the column headers, the row headers, the cells and the column footers, each cell made by the
    /// CellFactory; the leading Frozen columns stay in place when the cells scroll sideways, and only the rows
    /// in view are drawn.
    /// </summary>
    public class C1FlexGrid : Control
    {
        private const double DefaultRowHeight = 22;
        private const double DefaultColumnWidth = 80;
        private static readonly Brush SelectionBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xE4, 0xF7));

        private readonly Grid _root = new Grid();
        // Index 0: column headers, 1: rows, 2: column footers.
        private readonly Canvas[] _frozen = { new Canvas(), new Canvas(), new Canvas() };
        private readonly Canvas[] _scroll = { new Canvas(), new Canvas(), new Canvas() };
        private readonly ScrollViewer _scroller = new ScrollViewer();
        private readonly TranslateTransform _hShift = new TranslateTransform();
        private readonly TranslateTransform _hShiftFooter = new TranslateTransform();
        private readonly TranslateTransform _vShift = new TranslateTransform();
        private readonly GridPanel _cells;

        private IEnumerable _itemsSource;
        private CellFactory _cellFactory = new CellFactory();
        private CellRange _selection = new CellRange(-1, -1);
        private SelectionMode _selectionMode;
        private AllowMerging _allowMerging;
        private bool _showMarquee = true;
        private double _maxRowHeight = double.PositiveInfinity;
        private int _deferCount;
        private bool _pending;
        private bool _layoutValid;

        public C1FlexGrid()
        {
            Rows = new RowCollection(this);
            Columns = new ColumnCollection(this);
            ColumnFooterRows = new RowCollection(this);
            _cells = new GridPanel(this, CellType.Cell, Rows, Columns);
            ColumnHeaders = new GridPanel(this, CellType.ColumnHeader, new RowCollection(this), Columns);
            RowHeaders = new GridPanel(this, CellType.RowHeader, Rows, new ColumnCollection(this));
            ColumnFooters = new GridPanel(this, CellType.ColumnFooter, ColumnFooterRows, Columns);
            ColumnHeaders.Rows.Add(new Row());
            RowHeaders.Columns.Add(new Column { Width = new GridLength(20) });

            Focusable = true;
            BuildVisuals();
            SizeChanged += (s, e) => Invalidate(false);
        }

        #region Properties

        public RowCollection Rows { get; }
        public ColumnCollection Columns { get; }
        public GridPanel ColumnHeaders { get; }
        public GridPanel RowHeaders { get; }
        public GridPanel ColumnFooters { get; }

        /// <summary>The rows of the column footers.</summary>
        public RowCollection ColumnFooterRows { get; }

        public CellRange Selection => _selection;

        public SelectionMode SelectionMode
        {
            get => _selectionMode;
            set { _selectionMode = value; Invalidate(false); }
        }

        /// <summary>The DataItem of the selected row.</summary>
        public object SelectedItem => _selection.Row >= 0 && _selection.Row < Rows.Count ? Rows[_selection.Row].DataItem : null;

        /// <summary>Not acted on: a header click sorts nothing, and every grid here showing a collection view turns sorting off.</summary>
        public bool AllowSorting { get; set; }

        public AllowMerging AllowMerging
        {
            get => _allowMerging;
            set { _allowMerging = value; Invalidate(false); }
        }

        /// <summary>Not acted on: no column is generated, and every grid here turns this off and adds its own columns.</summary>
        public bool AutoGenerateColumns { get; set; }

        /// <summary>When set, a frame is drawn around the selection.</summary>
        public bool ShowMarquee
        {
            get => _showMarquee;
            set { _showMarquee = value; Invalidate(false); }
        }

        public double MaxRowHeight
        {
            get => _maxRowHeight;
            set { _maxRowHeight = value; Invalidate(false); }
        }

        public CellFactory CellFactory
        {
            get => _cellFactory;
            set { _cellFactory = value ?? new CellFactory(); Invalidate(false); }
        }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged oldSource)
                {
                    oldSource.CollectionChanged -= ItemsSource_CollectionChanged;
                }
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged newSource)
                {
                    newSource.CollectionChanged += ItemsSource_CollectionChanged;
                }
                LoadRows();
            }
        }

        /// <summary>Offset of the scrolled cells: zero or negative, like a translation of the content.</summary>
        public Point ScrollPosition => new Point(-_scroller.HorizontalOffset, -_scroller.VerticalOffset);

        #endregion

        #region Events

        public event EventHandler<CellRangeEventArgs> SelectionChanged;

        public event EventHandler SelectedItemChanged;

        #endregion

        #region Selection

        public void Select(int row, int col)
        {
            Select(new CellRange(row, col), true);
        }

        /// <summary>Selects the range, raising SelectionChanged when it changes and SelectedItemChanged when the selected item does.</summary>
        public void Select(CellRange rng, bool scrollIntoView)
        {
            CellRange old = _selection;
            object oldItem = SelectedItem;
            _selection = rng;
            if (old.Row != rng.Row || old.Column != rng.Column || old.Row2 != rng.Row2 || old.Column2 != rng.Column2)
            {
                Invalidate(false);
                SelectionChanged?.Invoke(this, new CellRangeEventArgs(rng));
            }
            if (!Equals(oldItem, SelectedItem))
            {
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
            if (scrollIntoView)
            {
                ScrollIntoView(rng.Row, rng.Column);
            }
        }

        private void ScrollIntoView(int row, int col)
        {
            UpdateLayoutInfo();
            if (row >= 0 && row < Rows.Count)
            {
                Row r = Rows[row];
                if (r.Top < _scroller.VerticalOffset)
                {
                    _scroller.ScrollToVerticalOffset(r.Top);
                }
                else if (r.Top + r.Height > _scroller.VerticalOffset + _scroller.ViewportHeight)
                {
                    _scroller.ScrollToVerticalOffset(r.Top + r.Height - _scroller.ViewportHeight);
                }
            }
            if (col >= Math.Min(Columns.Frozen, Columns.Count) && col < Columns.Count)
            {
                Column c = Columns[col];
                double left = c.LeftPos - FrozenColumnsWidth();
                if (left < _scroller.HorizontalOffset)
                {
                    _scroller.ScrollToHorizontalOffset(left);
                }
                else if (left + c.ActualWidth > _scroller.HorizontalOffset + _scroller.ViewportWidth)
                {
                    _scroller.ScrollToHorizontalOffset(left + c.ActualWidth - _scroller.ViewportWidth);
                }
            }
        }

        internal Brush GetRowBackground(int row)
        {
            if (_selectionMode == SelectionMode.RowRange && _selection.Row >= 0 && _selection.TopRow <= row && row <= _selection.BottomRow)
            {
                return SelectionBrush;
            }
            return row < Rows.Count ? Rows[row].Background : null;
        }

        /// <summary>
        /// Only the four arrow keys move the selection here; keys such as Page Up, Page Down, Home,
        /// End and Tab pass through untouched, whereas the library's grid also moves the selection
        /// with them.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int row = _selection.Row2;
            int col = Math.Max(0, _selection.Column2);
            switch (e.Key)
            {
                case Key.Up: row = NextVisibleRow(row, -1); break;
                case Key.Down: row = NextVisibleRow(row, 1); break;
                case Key.Left: col = Math.Max(0, col - 1); break;
                case Key.Right: col = Math.Min(Columns.Count - 1, col + 1); break;
                default: return;
            }
            if (row < 0)
            {
                return;
            }
            // Shift extends the selection only in RowRange mode; in any other mode an arrow key
            // starts a new single-cell selection, whereas the library's grid also extends with
            // Shift when it selects cell ranges.
            bool extend = _selectionMode == SelectionMode.RowRange && (Keyboard.Modifiers & ModifierKeys.Shift) != 0 && _selection.Row >= 0;
            Select(extend ? new CellRange(_selection.Row, _selection.Column, row, col) : new CellRange(row, col), true);
            e.Handled = true;
        }

        private int NextVisibleRow(int row, int step)
        {
            for (int r = row + step; r >= 0 && r < Rows.Count; r += step)
            {
                if (Rows[r].Visible)
                {
                    return r;
                }
            }
            return row;
        }

        #endregion

        #region Rows from ItemsSource

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadRows();
        }

        private void LoadRows()
        {
            object oldItem = SelectedItem;
            using (Defer())
            {
                Rows.Clear();
                if (_itemsSource is ICollectionView view && view.Groups != null)
                {
                    AddGroupRows(view.Groups, 0);
                }
                else if (_itemsSource != null)
                {
                    foreach (object item in _itemsSource)
                    {
                        Rows.Add(new Row(item));
                    }
                }
            }
            if (_selection.Row >= Rows.Count || _selection.Row2 >= Rows.Count)
            {
                Select(new CellRange(-1, _selection.Column), false);
            }
            else if (!Equals(oldItem, SelectedItem))
            {
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void AddGroupRows(IEnumerable groups, int level)
        {
            foreach (CollectionViewGroup group in groups)
            {
                Rows.Add(new Row(group) { Group = group, Level = level });
                if (group.IsBottomLevel)
                {
                    foreach (object item in group.Items)
                    {
                        Rows.Add(new Row(item));
                    }
                }
                else
                {
                    AddGroupRows(group.Items, level + 1);
                }
            }
        }

        #endregion

        #region Sizing and saving

        /// <summary>
        /// Sets the width of the columns from firstColumn to lastColumn to their widest text (cells, headers and
        /// footers) plus extraSpace; this code always passes allowShrink and includeHeaders true.
        /// </summary>
        public void AutoSizeColumns(int firstColumn, int lastColumn, double extraSpace, bool allowShrink, bool includeHeaders)
        {
            // allowShrink and includeHeaders are never read: a column may always get narrower, and
            // header and footer text always counts, whereas the library's grid honours both flags.
            UpdateLayoutInfo();
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            using (Defer())
            {
                for (int c = Math.Max(0, firstColumn); c <= lastColumn && c < Columns.Count; c++)
                {
                    var texts = new List<string>();
                    for (int r = 0; r < Rows.Count; r++)
                    {
                        if (Rows[r].Visible && Rows[r].Group == null)
                        {
                            texts.Add(_cells.GetText(r, c));
                        }
                    }
                    for (int r = 0; r < ColumnHeaders.Rows.Count; r++)
                    {
                        texts.Add(ColumnHeaders.GetText(r, c));
                    }
                    for (int r = 0; r < ColumnFooters.Rows.Count; r++)
                    {
                        texts.Add(ColumnFooters.GetText(r, c));
                    }
                    double width = 0;
                    foreach (string t in texts.Distinct())
                    {
                        var ft = new FormattedText(t, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, FontSize, Brushes.Black, pixelsPerDip);
                        width = Math.Max(width, ft.WidthIncludingTrailingWhitespace);
                    }
                    // Cell padding and grid line.
                    width += 7 + extraSpace;
                    Columns[c].Width = new GridLength(Math.Ceiling(width));
                }
            }
        }

        /// <summary>Writes the grid as comma-separated text (UTF-8); hidden columns and group rows are left out.</summary>
        public void Save(string fileName, FileFormat format, SaveOptions options)
        {
            // The format argument is never read, so every FileFormat gives the same
            // comma-separated UTF-8 text, whereas the library's grid writes each format in its own
            // layout.
            bool formatted = (options & SaveOptions.Formatted) != 0;
            bool quoteAll = (options & SaveOptions.AlwaysQuote) != 0;
            bool rowHeaders = (options & SaveOptions.IncludeRowHeaders) != 0;

            IEnumerable<int> cols = Enumerable.Range(0, Columns.Count).Where(c => Columns[c].Visible);
            if ((options & SaveOptions.SelectedColumns) != 0 && _selection.Column >= 0)
            {
                cols = cols.Where(c => _selection.LeftColumn <= c && c <= _selection.RightColumn);
            }
            int[] columns = cols.ToArray();
            int[] headerColumns = rowHeaders ? Enumerable.Range(0, RowHeaders.Columns.Count).Where(c => RowHeaders.Columns[c].Visible).ToArray() : new int[0];

            var sb = new StringBuilder();
            void AddLine(IEnumerable<string> fields)
            {
                sb.AppendLine(string.Join(",", fields.Select(f => Quote(f, quoteAll))));
            }

            if ((options & SaveOptions.IncludeColumnHeaders) != 0)
            {
                for (int r = 0; r < ColumnHeaders.Rows.Count; r++)
                {
                    AddLine(headerColumns.Select(c => "").Concat(columns.Select(c => ColumnHeaders.GetText(r, c, formatted))));
                }
            }
            for (int r = 0; r < Rows.Count; r++)
            {
                if (Rows[r].Group != null || ((options & SaveOptions.FilteredAsDisplayed) != 0 && !Rows[r].Visible))
                {
                    continue;
                }
                AddLine(headerColumns.Select(c => RowHeaders.GetText(r, c, formatted)).Concat(columns.Select(c => _cells.GetText(r, c, formatted))));
            }
            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }

        private static string Quote(string field, bool always)
        {
            if (always || field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + field.Replace("\"", "\"\"") + "\"";
            }
            return field;
        }

        #endregion

        #region Drawing

        /// <summary>Redraws the grid once the calls in progress are done (this code never asks for it at once).</summary>
        public void Invalidate(bool immediate)
        {
            _layoutValid = false;
            if (_pending)
            {
                return;
            }
            _pending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Render));
        }

        internal IDisposable Defer()
        {
            _deferCount++;
            return new DeferToken(() =>
            {
                _deferCount--;
                Invalidate(false);
            });
        }

        internal GridPanel GetPanel(CellType cellType)
        {
            switch (cellType)
            {
                case CellType.ColumnHeader: return ColumnHeaders;
                case CellType.RowHeader: return RowHeaders;
                case CellType.ColumnFooter: return ColumnFooters;
                default: return _cells;
            }
        }

        /// <summary>Places every row and column (Top, Height, Left, Width).</summary>
        internal void UpdateLayoutInfo()
        {
            if (_layoutValid)
            {
                return;
            }
            double rowHeight = Math.Min(DefaultRowHeight, MaxRowHeight);
            double rowHeaderWidth = GridLayout.LayoutColumns(RowHeaders.Columns, 0, DefaultColumnWidth);
            double room = ActualWidth - rowHeaderWidth - SystemParameters.VerticalScrollBarWidth - 1;
            GridLayout.LayoutColumns(Columns, room, DefaultColumnWidth);
            GridLayout.LayoutRows(Rows, rowHeight);
            GridLayout.LayoutRows(ColumnHeaders.Rows, rowHeight);
            GridLayout.LayoutRows(ColumnFooterRows, rowHeight);
            _layoutValid = true;
        }

        private double FrozenColumnsWidth()
        {
            int frozen = Math.Min(Columns.Frozen, Columns.Count);
            return frozen == 0 ? 0 : Columns[frozen - 1].LeftPos + Columns[frozen - 1].ActualWidth;
        }

        private double RowHeadersWidth()
        {
            int n = RowHeaders.Columns.Count;
            return n == 0 ? 0 : RowHeaders.Columns[n - 1].LeftPos + RowHeaders.Columns[n - 1].ActualWidth;
        }

        private static double TotalHeight(RowCollection rows)
        {
            return rows.Count == 0 ? 0 : rows[rows.Count - 1].Top + rows[rows.Count - 1].Height;
        }

        private void BuildVisuals()
        {
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition());
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _root.ColumnDefinitions.Add(new ColumnDefinition());

            for (int i = 0; i < 3; i++)
            {
                _frozen[i].HorizontalAlignment = _scroll[i].HorizontalAlignment = HorizontalAlignment.Left;
                _frozen[i].VerticalAlignment = _scroll[i].VerticalAlignment = VerticalAlignment.Top;
            }
            _scroll[0].RenderTransform = _hShift;
            _scroll[2].RenderTransform = _hShiftFooter;
            _frozen[1].RenderTransform = _vShift;

            _scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scroller.Focusable = false;
            _scroller.Content = _scroll[1];
            _scroller.ScrollChanged += Scroller_ScrollChanged;

            AddRegion(_frozen[0], 0, 0);
            AddRegion(_scroll[0], 0, 1);
            AddRegion(_frozen[1], 1, 0);
            Grid.SetRow(_scroller, 1);
            Grid.SetColumn(_scroller, 1);
            _root.Children.Add(_scroller);
            AddRegion(_frozen[2], 2, 0);
            AddRegion(_scroll[2], 2, 1);

            AddVisualChild(_root);
        }

        private void AddRegion(Canvas canvas, int row, int col)
        {
            var clip = new Border { ClipToBounds = true, Child = canvas };
            Grid.SetRow(clip, row);
            Grid.SetColumn(clip, col);
            _root.Children.Add(clip);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _root;

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void Scroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _hShift.X = _hShiftFooter.X = -_scroller.HorizontalOffset;
            _vShift.Y = -_scroller.VerticalOffset;
            if (e.VerticalChange != 0 || e.ViewportHeightChange != 0)
            {
                RenderRows();
            }
        }

        private void Render()
        {
            _pending = false;
            if (_deferCount > 0)
            {
                return;
            }
            UpdateLayoutInfo();
            double left = RowHeadersWidth() + FrozenColumnsWidth();
            double right = Columns.Count == 0 ? 0 : Columns[Columns.Count - 1].LeftPos + Columns[Columns.Count - 1].ActualWidth - FrozenColumnsWidth();
            double[] heights = { TotalHeight(ColumnHeaders.Rows), TotalHeight(Rows), TotalHeight(ColumnFooterRows) };
            for (int i = 0; i < 3; i++)
            {
                _frozen[i].Width = left;
                _scroll[i].Width = right;
                _frozen[i].Height = _scroll[i].Height = heights[i];
            }

            foreach (int i in new[] { 0, 2 })
            {
                _frozen[i].Children.Clear();
                _scroll[i].Children.Clear();
            }
            RenderPanel(ColumnHeaders, _frozen[0], _scroll[0], 0, double.MaxValue);
            RenderPanel(ColumnFooters, _frozen[2], _scroll[2], 0, double.MaxValue);
            RenderRows();
        }

        /// <summary>Draws the rows in view, their row headers and the selection frame.</summary>
        private void RenderRows()
        {
            if (_pending || _deferCount > 0)
            {
                return;
            }
            UpdateLayoutInfo();
            _frozen[1].Children.Clear();
            _scroll[1].Children.Clear();
            double top = _scroller.VerticalOffset;
            double viewport = _scroller.ViewportHeight > 0 ? _scroller.ViewportHeight : Math.Max(ActualHeight, 1000);
            RenderPanel(RowHeaders, _frozen[1], _scroll[1], top, top + viewport);
            RenderPanel(_cells, _frozen[1], _scroll[1], top, top + viewport);

            if (_showMarquee && _selection.Row >= 0 && _selection.Column >= 0 && _selection.BottomRow < Rows.Count && _selection.RightColumn < Columns.Count)
            {
                var marquee = new Border { BorderBrush = Brushes.Black, BorderThickness = new Thickness(2), IsHitTestVisible = false };
                Place(marquee, _cells, new CellRange(_selection.TopRow, _selection.LeftColumn, _selection.BottomRow, _selection.RightColumn), _frozen[1], _scroll[1]);
            }
        }

        private void RenderPanel(GridPanel panel, Canvas frozen, Canvas scroll, double yFrom, double yTo)
        {
            var done = new HashSet<long>();
            int frozenCount = panel.CellType == CellType.RowHeader ? panel.Columns.Count : Math.Min(Columns.Frozen, Columns.Count);
            int first = GridLayout.FirstRowBelow(panel.Rows, yFrom);
            for (int r = first; r < panel.Rows.Count && panel.Rows[r].Top < yTo; r++)
            {
                Row row = panel.Rows[r];
                if (!row.Visible)
                {
                    continue;
                }
                if (row.Group != null && panel.CellType == CellType.Cell)
                {
                    if (frozenCount > 0)
                    {
                        AddCell(panel, new CellRange(r, 0, r, frozenCount - 1), frozen, scroll);
                    }
                    if (frozenCount < panel.Columns.Count)
                    {
                        AddCell(panel, new CellRange(r, frozenCount, r, panel.Columns.Count - 1), frozen, scroll);
                    }
                    continue;
                }
                for (int c = 0; c < panel.Columns.Count; c++)
                {
                    if (!panel.Columns[c].Visible || done.Contains(((long)r << 32) | (uint)c))
                    {
                        continue;
                    }
                    CellRange rng = GetMergedRange(panel, r, c, c < frozenCount ? frozenCount - 1 : panel.Columns.Count - 1);
                    for (int mr = rng.Row; mr <= rng.Row2; mr++)
                    {
                        for (int mc = rng.Column; mc <= rng.Column2; mc++)
                        {
                            done.Add(((long)mr << 32) | (uint)mc);
                        }
                    }
                    AddCell(panel, rng, frozen, scroll);
                }
            }
        }

        /// <summary>
        /// With AllowMerging.AllHeaders, a header cell takes in the following cells of its row with the same text
        /// when its row allows merging, else the cells below it with the same text when its column does.
        /// </summary>
        private CellRange GetMergedRange(GridPanel panel, int r, int c, int lastColumn)
        {
            // Only AllHeaders merges anything here; every other AllowMerging value leaves each
            // cell on its own, whereas the library's grid also merges for its other settings, such
            // as data cells or a single kind of header.
            if (_allowMerging != AllowMerging.AllHeaders || (panel.CellType != CellType.ColumnHeader && panel.CellType != CellType.RowHeader))
            {
                return new CellRange(r, c);
            }
            string text = panel.GetText(r, c);
            if (text.Length == 0)
            {
                return new CellRange(r, c);
            }
            int c2 = c;
            if (panel.Rows[r].AllowMerging)
            {
                for (int k = c + 1; k <= lastColumn; k++)
                {
                    if (!panel.Columns[k].Visible)
                    {
                        continue;
                    }
                    if (panel.GetText(r, k) != text)
                    {
                        break;
                    }
                    c2 = k;
                }
            }
            int r2 = r;
            if (c2 == c && panel.Columns[c].AllowMerging)
            {
                while (r2 + 1 < panel.Rows.Count && panel.GetText(r2 + 1, c) == text)
                {
                    r2++;
                }
            }
            return new CellRange(r, c, r2, c2);
        }

        private void AddCell(GridPanel panel, CellRange rng, Canvas frozen, Canvas scroll)
        {
            FrameworkElement cell = CellFactory.CreateCell(this, panel.CellType, rng);
            if (cell == null)
            {
                return;
            }
            Place(cell, panel, rng, frozen, scroll);
            // Pressing the left button is the only mouse handling: dragging does not extend the
            // selection, column edges cannot be dragged to resize, and no cell enters edit mode,
            // whereas the library's grid supports all three.
            cell.MouseLeftButtonDown += (s, e) => Cell_MouseLeftButtonDown(panel, rng);
        }

        private void Place(FrameworkElement element, GridPanel panel, CellRange rng, Canvas frozen, Canvas scroll)
        {
            ColumnCollection cols = panel.Columns;
            RowCollection rows = panel.Rows;
            double x = cols[rng.LeftColumn].LeftPos;
            double y = rows[rng.TopRow].Top;
            element.Width = cols[rng.RightColumn].LeftPos + cols[rng.RightColumn].ActualWidth - x;
            element.Height = rows[rng.BottomRow].Top + rows[rng.BottomRow].Height - y;

            Canvas target = scroll;
            if (panel.CellType == CellType.RowHeader)
            {
                target = frozen;
            }
            else if (rng.LeftColumn < Columns.Frozen)
            {
                target = frozen;
                x += RowHeadersWidth();
            }
            else
            {
                x -= FrozenColumnsWidth();
            }
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            target.Children.Add(element);
        }

        private void Cell_MouseLeftButtonDown(GridPanel panel, CellRange rng)
        {
            Focus();
            if (panel.CellType != CellType.Cell && panel.CellType != CellType.RowHeader)
            {
                return;
            }
            int col = panel.CellType == CellType.Cell ? rng.Column : Math.Max(0, _selection.Column);
            bool extend = _selectionMode == SelectionMode.RowRange && (Keyboard.Modifiers & ModifierKeys.Shift) != 0 && _selection.Row >= 0;
            Select(extend ? new CellRange(_selection.Row, _selection.Column, rng.Row, col) : new CellRange(rng.Row, col), false);
        }

        #endregion
    }
}
