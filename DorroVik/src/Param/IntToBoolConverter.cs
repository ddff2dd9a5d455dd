using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroVik.Param
{
    /// <summary>
    /// A quantity's bit register to its check state and back: non-zero is checked, and a checked
    /// state is written as 1, an unchecked one as 0.
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && (int)value != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }
    }
}
