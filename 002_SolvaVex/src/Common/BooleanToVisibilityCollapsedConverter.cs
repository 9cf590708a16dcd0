/*
 * Maps a bound boolean to a visibility value and back, so an element shows for true and is removed
 * from layout for false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SolvaVex.Common
{
    // Converts true to visible and false to collapsed.
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both convert back to false, so only Visible gives true.
            return (Visibility)value == Visibility.Visible;
        }
    }
}
