/*
 * Maps a bool binding value to a brush: false gives light gray and true gives light green. It
 * converts in one direction only, and a null or non-bool value fails the cast.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PluginFarSight
{
	public class BoolToBackgroundConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!(bool)value)
				return Brushes.LightGray;
			return Brushes.LightGreen;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
