/*
 * Maps a bool to a Visibility, inverted whenever any parameter is passed. The value XOR (parameter
 * not null) decides, so true with no parameter is Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PluginFarSight
{
	public class BoolToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool val = (bool)value;
			bool param = parameter != null;

			// Example: value true with parameter "x" gives true XOR true = false, so Collapsed.
			return (val ^ param) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
