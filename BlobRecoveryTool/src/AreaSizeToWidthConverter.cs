/*
 * Scales an item value into a width proportional to a maximum and the available width, for a WPF
 * multi-binding; converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace BlobRecoveryTool
{
    public class AreaSizeToWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int itemValue = (int)values[0];
            int maxValue = (int)values[1];
            double areaWidth = (double)values[2];
            // Any non-null parameter uses the remaining share: item 30 of max 100 over width 200
            // gives 140, not 60.
            if (parameter != null)
                itemValue = maxValue - itemValue;
            if (double.IsNaN(areaWidth))
                return 0;
            else
                return ((double)itemValue / (double)maxValue * areaWidth);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
