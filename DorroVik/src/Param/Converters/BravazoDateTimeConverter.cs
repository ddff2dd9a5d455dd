/*
 * Packs a date and time into four 16-bit register values and unpacks them again for a WPF
 * multi-binding. Each value holds two BCD-coded bytes. Convert reads year and month from the
 * fourth value, day from the high byte of the third, hour and minute from the second, and seconds
 * from the high byte of the first. It adds 2000 to the two-digit year, and ConvertBack writes the
 * same layout.
 */
using System;
using System.Windows.Data;

namespace DorroVik.Param.Converters
{
    internal class BravazoDateTimeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each bound value must be a boxed int; any other type throws InvalidCastException.
            int[] vals = new int[4] { (int)values[0], (int)values[1], (int)values[2], (int)values[3] };

            // Example: a second value of 0x1430 splits into bytes 0x14 and 0x30, which decode to
            // hour 14 and minute 30.
            return new DateTime(PnPAL.DataConversionHub.ConvertFromBCD((vals[3] >> 8) & 0xFF) + 2000, PnPAL.DataConversionHub.ConvertFromBCD(vals[3] & 0xFF),
            PnPAL.DataConversionHub.ConvertFromBCD((vals[2] >> 8) & 0xFF), PnPAL.DataConversionHub.ConvertFromBCD((vals[1] >> 8) & 0xFF),
            PnPAL.DataConversionHub.ConvertFromBCD(vals[1] & 0xFF), PnPAL.DataConversionHub.ConvertFromBCD((vals[0] >> 8) & 0xFF));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] ret = new object[4];
            // dTime.Value throws when the bound value is not a DateTime.
            DateTime? dTime = value as DateTime?;

            ret[0] = (PnPAL.DataConversionHub.ConvertToBCD(dTime.Value.Second) << 8) + 0b1000_0000;
            ret[1] = (PnPAL.DataConversionHub.ConvertToBCD(dTime.Value.Hour) << 8) + PnPAL.DataConversionHub.ConvertToBCD(dTime.Value.Minute);
            // The low byte of the third value holds DayOfWeek plus one, so Sunday stores 1 and
            // Saturday 7; Convert never reads it.
            ret[2] = (PnPAL.DataConversionHub.ConvertToBCD(dTime.Value.Day) << 8) + (int)dTime.Value.DayOfWeek + 1;
            // Only the last two year digits are stored, so Convert always maps them back into 2000
            // to 2099.
            ret[3] = (PnPAL.DataConversionHub.ConvertToBCD(dTime.Value.Year % 100) << 8) + PnPAL.DataConversionHub.ConvertToBCD(dTime.Value.Month);

            return ret;
        }
    }
}
