/*
 * Converts between a bool checked flag and eCheckMarkState for WPF bindings: true becomes Check
 * and false becomes Cross. Converting back gives true only for Check.
 */
using System;
using System.Windows.Data;

using CustomControlLibrary;

namespace PAUIModule.SelectSheetSet
{
    public class CheckMarkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or not a bool.
            bool IsChecked = (bool)value;

            if (IsChecked == true)
            {
                return eCheckMarkState.Check;
            }
            else
            {
                return eCheckMarkState.Cross;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            eCheckMarkState eCheckMarkState = (eCheckMarkState)value;

            return eCheckMarkState == eCheckMarkState.Check;
        }
    }
}
