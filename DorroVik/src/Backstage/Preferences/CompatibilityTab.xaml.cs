/*
 * Keeps Settings.Default.IsTurboLogChecked in step with a toggle: the Checked and Unchecked
 * handlers write true or false, and nothing here saves the settings.
 */
using DorroVik.Properties;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for CompatibilityTab.xaml
    /// </summary>
    public partial class CompatibilityTab : StackPanel
    {
        public CompatibilityTab()
        {
            InitializeComponent();
        }

        private void fastDownloadChecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsTurboLogChecked = true;
        }

        private void fastDownloadUnchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsTurboLogChecked = false;
        }

    }
}
