/*
 * Passes the bound value straight through, leaving any conversion to the binding's default
 * handling. A null becomes DependencyProperty.UnsetValue, so the binding falls back to its
 * fallback or default value. ConvertBack is not supported.
 */
using System;
using System.Windows.Data;

using System.Windows;

namespace DorroVik
{
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
