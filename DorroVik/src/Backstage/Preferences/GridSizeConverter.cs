/*
 * Converts a bool into a grid row or column size, with the converter parameter choosing which pair
 * of sizes to use; it works for one-way bindings only, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorroVik.Backstage.Preferences
{
    public class GridSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (bool)value;

            // With parameter "0", false gives a fixed 250 and true gives Auto. With "1", false
            // gives 270 and true gives one star. Any other string gives one star. A value that is
            // not a bool, or a null parameter, throws.
            if (parameter.Equals("0"))
                return val == false ? new GridLength(250) : new GridLength(1, GridUnitType.Auto); 
            else if (parameter.Equals("1"))
                return val == false ? new GridLength(270) : new GridLength(1, GridUnitType.Star);
            return new GridLength(1.00, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
