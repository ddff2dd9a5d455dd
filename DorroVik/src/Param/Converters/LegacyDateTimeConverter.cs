/*
 * Maps six integers, in the order year, month, day, hour, minute and second, onto a DateTime and
 * back for a multi-binding.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace DorroVik.Param.Converters
{
    public class LegacyDateTimeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int[] vals = new int[6] { (int)values[0], (int)values[1], (int)values[2], (int)values[3], (int)values[4], (int)values[5] };

            // FirstOrDefault returns 0 only when all six values are zero, and then the current
            // local time is shown; otherwise an out-of-range part makes the DateTime constructor
            // throw.
            return vals.FirstOrDefault(x => x != 0) == 0 ? (DateTime?)DateTime.Now : 
                (DateTime?)new DateTime(vals[0], vals[1], vals[2], vals[3], vals[4], vals[5]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime? dTime = (DateTime?)value;

            // dTime.Value throws when the bound value is null.
            return new object[6] { dTime.Value.Year, dTime.Value.Month, dTime.Value.Day, dTime.Value.Hour, dTime.Value.Minute, dTime.Value.Second };
        }
    }
}
