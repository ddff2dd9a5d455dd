using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroVik
{
    /// <summary>
    /// Enables a control while the option it is bound to is not checked: true gives false, and
    /// false or null gives true.
    /// </summary>
    public class RadioButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((value as bool?) ?? false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((value as bool?) ?? false);
        }
    }
}
