/*
 * Binding converter that shows a compatibility warning only for a plugin whose name maps to false
 * in PluginManager's compatibility table.
 */
using System;
using DorroVik.Plugins;
using System.Windows;

namespace DorroVik
{
    public class PluginNameToCompatibilityStatusVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var pluginName = value as string;
            // A name missing from the table and a name marked compatible both give Collapsed, so
            // only an explicit false makes the element Visible.
            if (PluginManager.Default.PluginVersionCompatibility.ContainsKey(pluginName))
                return PluginManager.Default.PluginVersionCompatibility[pluginName] ? Visibility.Collapsed : Visibility.Visible;
            else return Visibility.Collapsed;
        }

        /// <summary>
        /// The conversion works one way only, and converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
