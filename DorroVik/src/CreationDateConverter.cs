/*
 * Formats a bound DateTime as the localized "LOGIN_ContaCriadaEm" text, a tab, and the date in its
 * default string form. The bound value must be a DateTime, or the cast throws. ConvertBack is not
 * supported.
 */
using System;
using System.Windows.Data;

namespace DorroVik
{
    public class CreationDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Format("{1} \t {0}", ((DateTime)value).ToString(), Utils.StringLocalizavel("LOGIN_ContaCriadaEm"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
