/*
 * Dialog that hosts the proxy panel. OK or Return saves through proxyGrid.Save and closes. Cancel
 * or Escape closes without saving, so any edits exist only in the closed controls.
 */
using System.Windows;
using System.Windows.Input;

namespace DorroVik
{
	/// <summary>
	/// Lógica interna para ProxyWindow.xaml
	/// </summary>
	public partial class ProxyWindow : Window
    {
		public ProxyWindow() : base()
		{
			KeyDown += ProxyWindow_KeyDown;

			InitializeComponent();

			// Both buttons use the style whose resource key comes from Utils.StringLocalizavel. If
			// that resource is missing, Style becomes null.
			btnProxyOK.Style = Application.Current.Resources[DorroVik.Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;
			btnProxyCancel.Style = Application.Current.Resources[DorroVik.Utils.StringLocalizavel("STYLENAME_ButtonBackstageLicense")] as Style;
		}
        private void ProxyWindow_KeyDown(object sender, KeyEventArgs e)
        {
			if (e.Key == Key.Return || e.Key == Key.Return)
			{
				btnProxyOK_Click(sender, e);
			}
			else if (e.Key == Key.Escape)
			{
				btnProxyCancel_Click(sender, e);
			}
        }

        private void btnProxyOK_Click(object sender, RoutedEventArgs e)
		{
			proxyGrid.Save();
			Close();
		}

		private void btnProxyCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
