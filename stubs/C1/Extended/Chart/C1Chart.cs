// Stand-in for ComponentOne's WPF chart (the chart control), written from this code's calls; not the maker's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace C1.WPF.C1Chart
{
    /// <summary>Line: each series drawn as a line through its points. HighLow: each HighLowSeries drawn as bars from low to high.</summary>
    public enum ChartType
    {
        /// <summary>
        /// This stub offers only Line and HighLow, whereas ComponentOne's ChartType also has bar,
        /// column, area, pie and many other types.
        /// </summary>
        Line,
        HighLow,
    }

    /// <summary>A zoom action of a chart; the type that ActionEnter and ActionLeave handlers test their sender for.</summary>
    public class ZoomAction
    {
    }

    /// <summary>
    /// Draws the series of Data on a plot area with the axes of View: lines (with the area below them filled
    /// when a ConnectionFill is given) or, in a HighLow chart, bars. View's layers lie over the plot area, and
    /// their objects that follow the mouse are moved as it moves.
    /// </summary>
    public class C1Chart : UserControl
    {
        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.Goldenrod, Brushes.MediumPurple };

        private readonly Grid _root = new Grid();
        private readonly Grid _plotArea = new Grid { ClipToBounds = true, Background = Brushes.Transparent };
        private readonly Canvas _plot = new Canvas();
        private readonly Canvas _xLabels = new Canvas { Height = 20, ClipToBounds = false };
        private readonly Canvas _yLabels = new Canvas { ClipToBounds = false };
        private readonly TextBlock _xTitle = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
        private readonly TextBlock _yTitle = new TextBlock { VerticalAlignment = VerticalAlignment.Center, LayoutTransform = new RotateTransform(-90) };
        private readonly List<Point> _points = new List<Point>();
        private readonly List<ChartPanel> _hostedLayers = new List<ChartPanel>();
        private ChartView _view;
        private ChartType _chartType;
        private AxisScrollBar _hostedScrollX;
        private AxisScrollBar _hostedScrollY;
        private int _updateCount;
        private bool _pending;
        private bool _syncingScroll;

        public C1Chart()
        {
            _root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _root.ColumnDefinitions.Add(new ColumnDefinition());
            _root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition());
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Add(_yTitle, 0, 0);
            Add(_yLabels, 0, 1);
            Add(new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1, 0, 0, 1), Child = _plotArea }, 0, 2);
            Add(_xLabels, 1, 2);
            Add(_xTitle, 2, 2);
            _plotArea.Children.Add(_plot);
            _plotArea.SizeChanged += (s, e) => Invalidate();
            Content = _root;

            Data = new ChartData();
            Data.Changed += Invalidate;
            View = new ChartView();
        }

        public ChartType ChartType
        {
            get => _chartType;
            set { _chartType = value; Invalidate(); }
        }

        public ChartView View
        {
            get => _view;
            set
            {
                if (_view != null)
                {
                    _view.Changed -= Invalidate;
                }
                _view = value ?? new ChartView();
                _view.Changed += Invalidate;
                Invalidate();
            }
        }

        public ChartData Data { get; }

        /// <summary>Raised when the pointer enters the area of one of the chart's actions (the sender); this chart has none of its own.</summary>
        public event EventHandler ActionEnter;

        /// <summary>Raised when the pointer leaves the area of one of the chart's actions (the sender).</summary>
        public event EventHandler ActionLeave;

        /// <summary>Holds back redrawing until the matching EndUpdate.</summary>
        public void BeginUpdate()
        {
            _updateCount++;
        }

        public void EndUpdate()
        {
            _updateCount = Math.Max(0, _updateCount - 1);
            Invalidate();
        }

        private void Add(UIElement element, int row, int col)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, col);
            _root.Children.Add(element);
        }

        /// <summary>Objects whose action is MouseMove follow the pointer.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            foreach (ChartPanel panel in _hostedLayers.ToList())
            {
                // A copy: the handlers of DataPointChanged may add or remove objects.
                foreach (ChartPanelObject o in panel.Children.OfType<ChartPanelObject>().ToList())
                {
                    if (o.Action == ChartPanelAction.MouseMove && !o.IsDragging)
                    {
                        panel.MoveTo(o, e.GetPosition(panel));
                    }
                }
            }
        }

        #region Mapping between data and pixels

        internal Point DataToPixel(Point p, Size size)
        {
            Axis x = View.AxisX;
            Axis y = View.AxisY;
            return new Point(double.IsNaN(p.X) ? double.NaN : x.ToFraction(p.X) * size.Width,
                             double.IsNaN(p.Y) ? double.NaN : (1 - y.ToFraction(p.Y)) * size.Height);
        }

        internal Point PixelToData(Point p, Size size)
        {
            return new Point(View.AxisX.FromFraction(size.Width > 0 ? p.X / size.Width : 0),
                             View.AxisY.FromFraction(size.Height > 0 ? 1 - p.Y / size.Height : 0));
        }

        /// <summary>The data point drawn nearest to the pixel, or null when there is none.</summary>
        internal Point? NearestDataPoint(Point pixel, Size size)
        {
            Point? best = null;
            double bestDistance = double.MaxValue;
            foreach (Point p in _points)
            {
                Vector d = DataToPixel(p, size) - pixel;
                if (d.LengthSquared < bestDistance)
                {
                    bestDistance = d.LengthSquared;
                    best = p;
                }
            }
            return best;
        }

        #endregion

        #region Drawing

        private void Invalidate()
        {
            if (_pending)
            {
                return;
            }
            _pending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Render));
        }

        private void Render()
        {
            _pending = false;
            if (_updateCount > 0)
            {
                return;
            }
            HostLayers();

            Axis axisX = View.AxisX;
            Axis axisY = View.AxisY;
            bool highLow = ChartType == ChartType.HighLow;
            bool inverted = View.Inverted;

            // Bars of a HighLow chart: (series index, low, high); points of the other series.
            var bars = new List<Tuple<int, double, double>>();
            var lines = new List<List<Point>>();
            for (int i = 0; i < Data.Children.Count; i++)
            {
                DataSeries s = Data.Children[i];
                // A HighLow series' XValuesSource is ignored here, and all its bars are drawn at
                // the series index, whereas ComponentOne places each high-low point at its X
                // value.
                if (highLow && s is HighLowSeries hl)
                {
                    foreach (object item in hl.ItemsSource ?? new object[0])
                    {
                        double low = PathValue.ToDouble(PathValue.Get(item, hl.LowValueBinding?.Path?.Path));
                        double high = PathValue.ToDouble(PathValue.Get(item, hl.HighValueBinding?.Path?.Path));
                        bars.Add(Tuple.Create(i, low, high));
                    }
                    lines.Add(null);
                    continue;
                }
                double[] ys = Numbers(s.ValuesSource);
                double[] xs = s is XYDataSeries xy && xy.XValuesSource != null ? Numbers(xy.XValuesSource) : Enumerable.Range(0, ys.Length).Select(n => (double)n).ToArray();
                lines.Add(Enumerable.Range(0, Math.Min(xs.Length, ys.Length)).Select(n => new Point(xs[n], ys[n])).ToList());
            }

            // The category axis of a HighLow chart runs over the series indexes, its value axis over the bars.
            var xValues = new List<double>();
            var yValues = new List<double>();
            foreach (var bar in bars)
            {
                (inverted ? xValues : yValues).Add(bar.Item2);
                (inverted ? xValues : yValues).Add(bar.Item3);
            }
            if (bars.Count > 0)
            {
                (inverted ? yValues : xValues).Add(-0.5);
                (inverted ? yValues : xValues).Add(Data.Children.Count - 0.5);
            }
            foreach (List<Point> line in lines.Where(l => l != null))
            {
                xValues.AddRange(line.Select(p => p.X));
                yValues.AddRange(line.Select(p => p.Y));
            }
            SetRange(axisX, xValues);
            SetRange(axisY, yValues);

            double width = _plotArea.ActualWidth;
            double height = _plotArea.ActualHeight;
            var size = new Size(width, height);
            _plot.Children.Clear();
            _points.Clear();

            foreach (var bar in bars)
            {
                DataSeries s = Data.Children[bar.Item1];
                Point a = inverted ? new Point(bar.Item2, bar.Item1 - 0.3) : new Point(bar.Item1 - 0.3, bar.Item2);
                Point b = inverted ? new Point(bar.Item3, bar.Item1 + 0.3) : new Point(bar.Item1 + 0.3, bar.Item3);
                var rect = new Rect(DataToPixel(a, size), DataToPixel(b, size));
                if (rect.IsEmpty || double.IsNaN(rect.Width) || double.IsNaN(rect.Height))
                {
                    continue;
                }
                var shape = new Rectangle
                {
                    Width = Math.Max(1, rect.Width),
                    Height = Math.Max(1, rect.Height),
                    Fill = s.SymbolFill ?? Palette[bar.Item1 % Palette.Length],
                    Stroke = s.SymbolStroke ?? s.ConnectionStroke,
                    StrokeThickness = s.SymbolStrokeThickness,
                };
                Canvas.SetLeft(shape, rect.X);
                Canvas.SetTop(shape, rect.Y);
                _plot.Children.Add(shape);
                _points.Add(inverted ? new Point(bar.Item2, bar.Item1) : new Point(bar.Item1, bar.Item2));
                _points.Add(inverted ? new Point(bar.Item3, bar.Item1) : new Point(bar.Item1, bar.Item3));
            }

            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i] == null || lines[i].Count == 0)
                {
                    continue;
                }
                DataSeries s = Data.Children[i];
                List<Point> pts = lines[i].Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y)).ToList();
                _points.AddRange(pts);
                var pixels = new PointCollection(pts.Select(p => DataToPixel(p, size)));
                if (s.ConnectionFill != null && pixels.Count > 0)
                {
                    double baseline = DataToPixel(new Point(0, axisY.IsLog ? axisY.VisibleMin : Math.Max(axisY.VisibleMin, Math.Min(0, axisY.VisibleMax))), size).Y;
                    var area = new PointCollection(pixels) { new Point(pixels[pixels.Count - 1].X, baseline), new Point(pixels[0].X, baseline) };
                    _plot.Children.Add(new Polygon { Points = area, Fill = s.ConnectionFill });
                }
                _plot.Children.Add(new Polyline
                {
                    Points = pixels,
                    Stroke = s.ConnectionStroke ?? (s.ConnectionFill == null ? Palette[i % Palette.Length] : null),
                    StrokeThickness = 1,
                });
                if (s.SymbolFill != null || s.SymbolStroke != null)
                {
                    foreach (Point p in pixels)
                    {
                        var dot = new Ellipse { Width = 6, Height = 6, Fill = s.SymbolFill, Stroke = s.SymbolStroke, StrokeThickness = s.SymbolStrokeThickness };
                        Canvas.SetLeft(dot, p.X - 3);
                        Canvas.SetTop(dot, p.Y - 3);
                        _plot.Children.Add(dot);
                    }
                }
            }

            DrawLabels(axisX, true, width, highLow && !inverted);
            DrawLabels(axisY, false, height, highLow && inverted);
            _xTitle.Text = axisX.Title?.ToString();
            _yTitle.Text = axisY.Title?.ToString();
            HostScrollBar(ref _hostedScrollX, axisX, true);
            HostScrollBar(ref _hostedScrollY, axisY, false);
            foreach (ChartPanel panel in _hostedLayers)
            {
                panel.InvalidateArrange();
            }
        }

        private static double[] Numbers(IEnumerable values)
        {
            return values == null ? new double[0] : values.Cast<object>().Select(PathValue.ToDouble).ToArray();
        }

        /// <summary>The axis range: Min and Max where given, else the data's (0 to 1 without data).</summary>
        private static void SetRange(Axis axis, List<double> values)
        {
            List<double> finite = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v) && (!axis.HasLogBase || v > 0)).ToList();
            double min = !double.IsNaN(axis.Min) ? axis.Min : finite.Count > 0 ? finite.Min() : 0;
            double max = !double.IsNaN(axis.Max) ? axis.Max : finite.Count > 0 ? finite.Max() : 1;
            if (max <= min)
            {
                max = min + (axis.HasLogBase ? min * 9 + 1 : 1);
            }
            axis.SetRange(min, max);
        }

        private void DrawLabels(Axis axis, bool horizontal, double length, bool categories)
        {
            Canvas canvas = horizontal ? _xLabels : _yLabels;
            canvas.Children.Clear();
            var values = new List<double>();
            List<string> names = Data.ItemNames?.Cast<object>().Select(n => n?.ToString() ?? "").ToList();
            if (categories)
            {
                values.AddRange(Enumerable.Range(0, Data.Children.Count).Select(n => (double)n));
            }
            else if (axis.ItemsSource != null)
            {
                values.AddRange(Numbers(axis.ItemsSource));
            }
            else
            {
                values.AddRange(Ticks(axis));
            }

            double labelsWidth = 0;
            double lastEnd = double.MinValue;
            foreach (double v in values.Where(v => v >= Math.Min(axis.VisibleMin, axis.VisibleMax) && v <= Math.Max(axis.VisibleMin, axis.VisibleMax)))
            {
                string text = categories ? (names != null && (int)v < names.Count ? names[(int)v] : v.ToString(CultureInfo.CurrentCulture))
                    : axis.IsTime ? DateTime.FromOADate(v).ToString(axis.AnnoFormat ?? "g", CultureInfo.CurrentCulture)
                    : v.ToString(axis.AnnoFormat ?? "G6", CultureInfo.CurrentCulture);
                var label = new TextBlock { Text = text };
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double pos = horizontal ? axis.ToFraction(v) * length : (1 - axis.ToFraction(v)) * length;
                double start = pos - (horizontal ? label.DesiredSize.Width : label.DesiredSize.Height) / 2;
                // Labels that would overlap the one before are left out.
                if (horizontal && start < lastEnd)
                {
                    continue;
                }
                lastEnd = start + label.DesiredSize.Width + 4;
                Canvas.SetLeft(label, horizontal ? start : 2);
                Canvas.SetTop(label, horizontal ? 2 : start);
                canvas.Children.Add(label);
                labelsWidth = Math.Max(labelsWidth, label.DesiredSize.Width + 6);
            }
            if (!horizontal)
            {
                canvas.Width = labelsWidth;
            }
        }

        /// <summary>About six evenly spaced values (powers of the base on a log axis; whole time units on a time axis).</summary>
        private static IEnumerable<double> Ticks(Axis axis)
        {
            double min = Math.Min(axis.VisibleMin, axis.VisibleMax);
            double max = Math.Max(axis.VisibleMin, axis.VisibleMax);
            if (axis.IsLog)
            {
                for (double v = Math.Pow(axis.LogBase, Math.Floor(Math.Log(min, axis.LogBase))); v <= max; v *= axis.LogBase)
                {
                    yield return v;
                }
                yield break;
            }
            double raw = (max - min) / 6;
            double step;
            if (axis.IsTime)
            {
                double[] steps = { 1.0 / 1440, 5.0 / 1440, 15.0 / 1440, 30.0 / 1440, 1.0 / 24, 3.0 / 24, 6.0 / 24, 12.0 / 24, 1, 2, 7, 14, 30, 91, 365 };
                step = steps.FirstOrDefault(s => s >= raw);
                if (step == 0)
                {
                    step = Math.Ceiling(raw / 365) * 365;
                }
            }
            else
            {
                double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
                step = new[] { 1.0, 2, 5, 10 }.Select(f => f * magnitude).First(s => s >= raw);
            }
            if (!(step > 0) || double.IsInfinity(step))
            {
                yield break;
            }
            for (double v = Math.Ceiling(min / step) * step; v <= max + step * 1e-9; v += step)
            {
                yield return v;
            }
        }

        private void HostLayers()
        {
            foreach (ChartPanel panel in _hostedLayers.Except(View.Layers).ToList())
            {
                _plotArea.Children.Remove(panel);
                panel.Chart = null;
                _hostedLayers.Remove(panel);
            }
            foreach (ChartPanel panel in View.Layers.Except(_hostedLayers).ToList())
            {
                (VisualTreeHelper.GetParent(panel) as Panel)?.Children.Remove(panel);
                panel.Chart = this;
                _plotArea.Children.Add(panel);
                _hostedLayers.Add(panel);
            }
        }

        /// <summary>Puts the axis' scroll bar beside the plot area and keeps it in step with the axis' zoom.</summary>
        private void HostScrollBar(ref AxisScrollBar hosted, Axis axis, bool horizontal)
        {
            if (hosted != axis.ScrollBar)
            {
                if (hosted != null)
                {
                    _root.Children.Remove(hosted);
                    hosted.ValueChanged -= ScrollBar_ValueChanged;
                }
                hosted = axis.ScrollBar;
                if (hosted != null)
                {
                    (VisualTreeHelper.GetParent(hosted) as Panel)?.Children.Remove(hosted);
                    hosted.Orientation = horizontal ? Orientation.Horizontal : Orientation.Vertical;
                    hosted.Tag = axis;
                    hosted.ValueChanged += ScrollBar_ValueChanged;
                    Add(hosted, horizontal ? 3 : 0, horizontal ? 2 : 3);
                }
            }
            if (hosted != null)
            {
                double scale = Math.Min(1, Math.Max(1e-9, axis.Scale));
                _syncingScroll = true;
                hosted.Minimum = 0;
                hosted.Maximum = 1 - scale;
                hosted.ViewportSize = scale;
                hosted.SmallChange = scale / 10;
                hosted.LargeChange = scale;
                // A vertical scroll bar runs from the top, the axis from the bottom.
                hosted.Value = horizontal ? axis.Start : 1 - scale - axis.Start;
                _syncingScroll = false;
            }
        }

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var bar = (AxisScrollBar)sender;
            if (_syncingScroll || !(bar.Tag is Axis axis))
            {
                return;
            }
            axis.Start = bar.Orientation == Orientation.Horizontal ? e.NewValue : bar.Maximum - e.NewValue;
            Invalidate();
        }

        #endregion
    }
}
