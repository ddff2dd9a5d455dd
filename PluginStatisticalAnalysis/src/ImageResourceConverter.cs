/*
 * WPF value converter that turns a System.Drawing.Bitmap into an Image control showing it. It goes
 * through a GDI bitmap handle, which is freed once the pixels are copied into a BitmapSource.
 * Conversion back is not supported.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageSourceControl = System.Windows.Controls.Image;

namespace PluginStatisticalAnalysis {
    public class ImageResourceConverter : IValueConverter {
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        internal static ImageSource FromBitmapToImgSource(Bitmap bitmap) {
            // GetHbitmap allocates a GDI handle that the garbage collector does not track, so the
            // finally block deletes it whether or not CreateBitmapSourceFromHBitmap succeeds.
            IntPtr ip = bitmap.GetHbitmap();
            BitmapSource bitmapSource = null;

            try {
                bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(ip,
                       IntPtr.Zero, Int32Rect.Empty,
                       BitmapSizeOptions.FromEmptyOptions());
            }
            finally {
                DeleteObject(ip);
            }

            return bitmapSource;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A value that is not a Bitmap becomes null here and is passed on unchanged to
            // FromBitmapToImgSource.
            Bitmap bitmap = value as Bitmap;

            return new ImageSourceControl {
                Source = ImageResourceConverter.FromBitmapToImgSource(bitmap)
            };
        }

        /// <exception cref="NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
