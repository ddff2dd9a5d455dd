/*
 * One-way converter mapping group type 1 to true and every other integer, 0 included, to false;
 * the value must be a boxed int.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorroVik
{
    public class GroupTypeToBoolean : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The explicit 0 case returns the same false as the fallback below.
            switch ((int)value)
            {
                case 0: return false;
                case 1: return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
