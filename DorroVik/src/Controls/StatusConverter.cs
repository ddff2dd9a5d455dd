/*
 * Converts a row's STATUS_ADDRESS into the icon shown beside it. NONE gives no image, SUCCESS
 * gives the accept icon, and any other value gives the exclamation icon. Images load through pack
 * URIs from the application's img folder.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroVik.Controls {
    public class StatusConverter : IValueConverter {

        private const string IMAGE_ACCEPT = "16_accept.png";
        private const string IMAGE_ERROR = "16_exclamation.png";
        private const string PM_PATH = "pack://application:,,,/DorroVik;component/img/";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The bound value must be a STATUS_ADDRESS, or this cast throws.
            STATUS_ADDRESS status = (STATUS_ADDRESS)value;

            if(status == STATUS_ADDRESS.NONE) {
                return null;
            }

            string imgName = status == STATUS_ADDRESS.SUCCESS ? IMAGE_ACCEPT : IMAGE_ERROR;

            return new System.Windows.Media.Imaging.BitmapImage(new Uri($"{PM_PATH}{imgName}"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
