/*
 * Converts a Boolean to Visibility inversely, so true gives Collapsed and false gives Visible;
 * only one-way binding works, because ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorroVik
{
    public class InvBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-Boolean value fails the unboxing cast and throws.
            return ((Boolean)value) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
