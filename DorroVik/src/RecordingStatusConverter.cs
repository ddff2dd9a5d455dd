using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroVik
{
    /// <summary>
    /// Enables a command from the Status of a meter's log recording (ILogRecording.Status): with the
    /// parameter "Param", the parameterization, only while the recording is stopped (status 0).
    /// </summary>
    public class RecordingStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !"Param".Equals(parameter) || (value is int status && status == 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
