using C1.WPF.C1Chart;
using System.Windows;
using System.Windows.Shapes;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// Helpers shared by the chart views.
    /// </summary>
    public static class ChartLibrary
    {
        /// <summary>
        /// Turns the hover readout toward the inside of the panel: the readout object hangs from
        /// the data point to the left when the point lies in the right half, and upward when it
        /// lies in the lower half, with the circle in the corner that touches the point.
        /// </summary>
        public static void SetInfocirclePamam(ChartPanel Panel, ChartPanelObject InfoCircle, Ellipse Circle)
        {
            Point Center = Circle.TranslatePoint(new Point(Circle.ActualWidth / 2, Circle.ActualHeight / 2), Panel);
            bool Right = Center.X > Panel.ActualWidth / 2;
            bool Bottom = Center.Y > Panel.ActualHeight / 2;

            InfoCircle.HorizontalAlignment = Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            InfoCircle.VerticalAlignment = Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Top;
            Circle.HorizontalAlignment = Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            Circle.VerticalAlignment = Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Top;
        }
    }
}
