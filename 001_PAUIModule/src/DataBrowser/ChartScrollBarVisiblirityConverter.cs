using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// Axis.Scale to the visibility of the axis scroll bar: shown only while zoomed in (Scale below 1).
    /// </summary>
    public class ChartScrollBarVisiblirityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double Scale && Scale < 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
