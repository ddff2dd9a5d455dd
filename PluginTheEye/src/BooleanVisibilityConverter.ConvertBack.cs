using System;
using System.Globalization;
using System.Windows;

namespace PluginTheEye
{
    public partial class BooleanVisibilityConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Visibility)value == Visibility.Visible;
        }
    }
}
