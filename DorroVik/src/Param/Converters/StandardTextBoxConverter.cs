/*
 * Converts between an integer register value and a display float through
 * DataConversionHub.HexToFloat and, on the way back, FloatToHex.
 */
using System;
using System.Windows.Data;

namespace DorroVik.Param.Converters
{
    internal class StandardTextBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return PnPAL.DataConversionHub.HexToFloat((int?)value);
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed float; any other type throws InvalidCastException.
            return PnPAL.DataConversionHub.FloatToHex((float)value);
        }
    }
}
