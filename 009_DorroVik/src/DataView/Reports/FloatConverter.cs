using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Shows a number with two decimals and the culture's group separator, e.g. 1234.5 as
    /// "1,234.50" in en-US.
    /// </summary>
    public class FloatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(culture ?? CultureInfo.CurrentCulture, "{0:N2}", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return float.Parse((string)value, NumberStyles.Number, culture ?? CultureInfo.CurrentCulture);
        }
    }
}
