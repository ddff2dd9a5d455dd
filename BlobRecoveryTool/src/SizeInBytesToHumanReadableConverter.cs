/*
 * Turns an int byte count into a display string in B, KB, MB or GB for one-way WPF bindings.
 */
using System;
using System.Windows.Data;

namespace BlobRecoveryTool
{
    /// <summary>
    /// Simple integer to human readable size conversion to show a pretty number for the user.
    /// </summary>
    public class SizeInBytesToHumanReadableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed value that is not an int throws InvalidCastException.
            var val = (int)value;
            if (val < 1000)
            {
                return string.Format("{0} B", val);
            }
            if (val < 1000000)
            {
                // Example: 1500 gives 1500 / 1024.0 = 1.46484375, shown as "1.46484375 KB".
                return string.Format("{0} KB", val / 1024.0);
            }
            if (val < 1000000000)
            {
                return string.Format("{0} MB", val / 1024.0 / 1024.0);
            }
            return string.Format("{0} GB", val / 1024.0 / 1024.0 / 1024.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back always throws.
            throw new NotSupportedException();
        }
    }
}
