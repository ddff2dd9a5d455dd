/*
 * Joins two 16-bit register values into one 32-bit integer, high word first, and divides it by the
 * float converter parameter; ConvertBack multiplies and splits it again.
 */
using System;
using System.Windows.Data;

namespace DorroVik.Param.Converters
{
    public class DoubleRegsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                int[] vals = new int[2] { (int)values[0], (int)values[1] };

                // Example: values 1 and 0x86A0 join to 0x186A0, which is 100000, and a parameter
                // of 100 gives 1000.
                int val = (vals[0] << 16) + (vals[1]);

                if (targetType == typeof(int?) || targetType == typeof(int))
                    return (int)(val / (float)parameter);
                else
                    return val / (float)parameter;
            }
            catch (System.InvalidCastException)
            {
                // A bound value or parameter of the wrong type yields null instead of an
                // exception.
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            object[] vals = new object[2];

            int val;
            if (value is int)
                val = (int)value * (int)(float)parameter;
            else
                val = (int)((float)value * (float)parameter);

            // Masking keeps each half in the range 0 to 0xFFFF, so a negative total puts 0xFFFF in
            // the high word.
            vals[0] = (val >> 16) & 0xffff;
            vals[1] = (val) & 0xffff;

            return vals;
        }
    }
}
