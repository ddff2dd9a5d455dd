/*
 * Turns a System.Drawing bitmap into a WPF Image control for bindings by converting it through a
 * GDI bitmap handle. The static helper is also called directly to build the plugin's icon.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PluginFarSight
{
	public class ImageResourceConverter : IValueConverter
	{
		[DllImport("gdi32")]
		private static extern int DeleteObject(IntPtr o);

		internal static ImageSource FromBitmapToImgSource(System.Drawing.Bitmap bitmap)
		{
			// GetHbitmap creates a GDI object that the caller must free. The finally block deletes
			// it even when the conversion throws.
			IntPtr ip = bitmap.GetHbitmap();
			BitmapSource bitmapSource = null;

			try
			{
				bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				DeleteObject(ip);
			}
			return bitmapSource;
		}
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a Bitmap becomes null, and the helper then throws when it calls
			// GetHbitmap.
			System.Drawing.Bitmap img = value as System.Drawing.Bitmap;


			return new System.Windows.Controls.Image() { Source = FromBitmapToImgSource(img) };
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
