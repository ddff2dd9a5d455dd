/*
 * Value converter that hands a Bitmap to the aliased utility converter and returns its result
 * directly. ImageResourceConverter in this namespace instead wraps the image in an Image control.
 * ConvertBack always throws NotSupportedException.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using ImageResourceConverter = DorroVik.Utils.ImageResourceConverter;

namespace PluginStatisticalAnalysis {
    /// <summary>
    /// Implementa a interface <see cref="System.Windows.Data.IValueConverter"/>
    /// </summary>
    public class ImageSourceResourceConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return ImageResourceConverter.FromBitmapToImgSource(value as Bitmap);
        }

        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
