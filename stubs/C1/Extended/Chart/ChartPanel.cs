// Stand-in for ComponentOne's WPF chart (panel of objects placed at data points), written from this code's calls; not the maker's code.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace C1.WPF.C1Chart
{
    /// <summary>What moves a ChartPanelObject by itself: nothing, the mouse pointer, or dragging it with the left button.</summary>
    public enum ChartPanelAction
    {
        None,
        MouseMove,
        LeftMouseButtonDrag,
    }

    /// <summary>How a moved ChartPanelObject takes its point: free, along X only, or at the nearest data point.</summary>
    public enum ChartPanelAttach
    {
        None,
        X,
        DataXY,
    }

    /// <summary>
    /// A layer over the plot area that places its ChartPanelObjects at their data points. Along each axis an
    /// object is centred on its coordinate (Left/Top: starts there, Right/Bottom: ends there); where the
    /// coordinate is NaN, or the object is stretched and has no size of its own along that axis, it spans the
    /// whole plot area. An object attached to X without an X value is not shown.
    /// </summary>
    public class ChartPanel : Panel
    {
        internal C1Chart Chart;

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                if (!(child is ChartPanelObject o) || Chart == null)
                {
                    child.Arrange(new Rect(finalSize));
                    continue;
                }
                Point p = o.DataPoint;
                if (o.Attach == ChartPanelAttach.X && double.IsNaN(p.X))
                {
                    child.Arrange(new Rect());
                    continue;
                }
                if (o.Attach == ChartPanelAttach.X)
                {
                    p.Y = double.NaN;
                }
                Point px = Chart.DataToPixel(p, finalSize);
                Slot(px.X, o.HorizontalAlignment == HorizontalAlignment.Stretch, o.HorizontalAlignment == HorizontalAlignment.Left, o.HorizontalAlignment == HorizontalAlignment.Right,
                     o.DesiredSize.Width, finalSize.Width, out double x, out double w);
                Slot(px.Y, o.VerticalAlignment == VerticalAlignment.Stretch, o.VerticalAlignment == VerticalAlignment.Top, o.VerticalAlignment == VerticalAlignment.Bottom,
                     o.DesiredSize.Height, finalSize.Height, out double y, out double h);
                child.Arrange(new Rect(x, y, w, h));
            }
            return finalSize;
        }

        private static void Slot(double pos, bool stretch, bool start, bool end, double size, double extent, out double from, out double length)
        {
            if (double.IsNaN(pos) || double.IsInfinity(pos) || (stretch && size == 0))
            {
                from = 0;
                length = extent;
                return;
            }
            from = start ? pos : end ? pos - size : pos - size / 2;
            length = size;
        }

        /// <summary>Moves the object to the data point under the pixel, as its Attach allows.</summary>
        internal void MoveTo(ChartPanelObject o, Point pixel)
        {
            if (Chart == null)
            {
                return;
            }
            var size = new Size(ActualWidth, ActualHeight);
            switch (o.Attach)
            {
                case ChartPanelAttach.X:
                    o.DataPoint = new Point(Chart.PixelToData(pixel, size).X, o.DataPoint.Y);
                    break;
                case ChartPanelAttach.DataXY:
                    Point? nearest = Chart.NearestDataPoint(pixel, size);
                    if (nearest.HasValue)
                    {
                        o.DataPoint = nearest.Value;
                    }
                    break;
                default:
                    o.DataPoint = Chart.PixelToData(pixel, size);
                    break;
            }
        }
    }

    /// <summary>Content shown in a ChartPanel at DataPoint (in the units of the axes).</summary>
    public class ChartPanelObject : ContentControl
    {
        public static readonly DependencyProperty DataPointProperty = DependencyProperty.Register(
            "DataPoint", typeof(Point), typeof(ChartPanelObject),
            new FrameworkPropertyMetadata(new Point(double.NaN, double.NaN), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDataPointChanged));

        private bool _dragging;

        public Point DataPoint
        {
            get => (Point)GetValue(DataPointProperty);
            set => SetValue(DataPointProperty, value);
        }

        public ChartPanelAction Action { get; set; }

        public ChartPanelAttach Attach { get; set; }

        public event EventHandler DataPointChanged;

        internal bool IsDragging => _dragging;

        private static void OnDataPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var o = (ChartPanelObject)d;
            (VisualTreeHelper.GetParent(o) as UIElement)?.InvalidateArrange();
            o.DataPointChanged?.Invoke(o, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Action == ChartPanelAction.LeftMouseButtonDrag && VisualTreeHelper.GetParent(this) is ChartPanel)
            {
                _dragging = CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging && VisualTreeHelper.GetParent(this) is ChartPanel panel)
            {
                panel.MoveTo(this, e.GetPosition(panel));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragging)
            {
                _dragging = false;
                ReleaseMouseCapture();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            _dragging = false;
        }
    }
}
