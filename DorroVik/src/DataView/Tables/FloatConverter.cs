using System;
using System.Globalization;
using System.Windows.Data;
using DorroVik.Properties;

namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Texto de um número da tabela ou de um relatório, com as casas decimais das preferências.
    /// </summary>
    public class FloatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format = "F" + Settings.Default.NumCasasDecimais;
            if (value is float)
                return ((float)value).ToString(format, culture);
            if (value is double)
                return ((double)value).ToString(format, culture);
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return float.Parse((string)value, culture);
        }
    }
}
