using System;
using System.Windows.Data;

namespace SolvaVex.Common
{
    /// <summary>
    /// Inverts a boolean value in both directions of a data binding
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both directions unbox to bool, so a null or non-bool value throws.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
