/*
 * A WPF value converter that shows a coordinate divided by 10000 with four decimals, so 123456.0
 * becomes "12.3456". It converts in one direction only.
 */
using System;
using System.Windows.Data;

namespace PAUIModule.DataGrid.ValueConv
{
    internal class CoordConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double or the cast throws. The culture argument is not
            // used, so the decimal separator comes from the current culture.
            return string.Format("{0:0.0000}", (double)value / 10000.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always throws, so any binding that uses this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
