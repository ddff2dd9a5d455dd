using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace DorroVik.Param
{
    /// <summary>
    /// Maps a file name to an image under img/Telas in the DorroVik assembly; null or empty
    /// gives no image. It only converts one way.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        private const string PM_PATH = "pack://application:,,,/DorroVik;component/img/Telas/";
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = value as string;
            if (!String.IsNullOrEmpty(str))
                return new BitmapImage(new Uri(string.Format("{0}{1}", PM_PATH, str)));

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
