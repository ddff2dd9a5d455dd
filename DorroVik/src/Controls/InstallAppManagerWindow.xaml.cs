/*
 * Dialog that installs the app file at the given path on a connected Android device. It creates a
 * MobileInstalationModel and a MobileInstalationController that writes status text into this
 * window. The install button hands off to the controller, and cancel closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Controls
{
    /// <summary>
    /// Lógica interna para InstallAppManagerWindow.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public partial class InstallAppWindow : Window
    {
		private mobileApp.MobileInstalationModel model;
		private mobileApp.MobileInstalationController controller;

        /// <summary>
        /// fp is the path of the file to install; it is passed through to the controller.
        /// </summary>
        public InstallAppWindow(string fp)
		{
			InitializeComponent();
			model = new mobileApp.MobileInstalationModel();
			controller = new mobileApp.MobileInstalationController(model,this, fp);
		}
		
		void installAppBtn_click(object sender, RoutedEventArgs e) {
			controller.tryToInstallApp();
		}
		void cancelAppBtn_click(object sender, RoutedEventArgs e) {
			Close();
		}
		
    }
}
