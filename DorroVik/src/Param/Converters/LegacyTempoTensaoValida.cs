using System;
using System.Windows.Data;

namespace DorroVik.Param.Converters
{
    internal class LegacyTempoTensaoValida : IValueConverter
    {
        /// <summary>
        /// Each register step is 0.05, so 40 shows 2.0. Null reads as 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((int?)value).GetValueOrDefault() * 0.05;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Divides by 0.05, rounded to the nearest step, and returns a double. Null writes 0.
            return Math.Round(((double?)value).GetValueOrDefault() / 0.05);
        }
    }
}
