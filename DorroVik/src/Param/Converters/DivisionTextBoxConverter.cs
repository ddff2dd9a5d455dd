/*
 * Converts an integer register value to a float for a text box by dividing it by the float
 * converter parameter, and multiplies it back on the way back; a missing or non-float parameter
 * acts as 1.
 */
using System;
using System.Windows.Data;

namespace DorroVik.Param.Converters
{
    internal class DivisionTextBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double? div = parameter as float?;

            return (float)(PnPAL.DataConversionHub.HexToInt((int?)value) / div.GetValueOrDefault(1));
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            double? div = parameter as float?;

            // Both branches multiply by the divisor and cast to int?, which truncates toward zero:
            // 1.57 with divisor 10 gives 15.7 and stores 15.
            return value is float ? (int?)((float)value * div.GetValueOrDefault(1)) : (int?)((int)value * div.GetValueOrDefault(1));
        }
    }
}
