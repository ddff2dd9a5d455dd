/*
 * Binding converter that wraps a string in parentheses, so "10:00" becomes "(10:00)"; any
 * non-string, including null, gives null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroVik.TOUDownload
{
    public class TimeOfUseSelfReadTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
                return String.Format("({0})", value as string);

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
