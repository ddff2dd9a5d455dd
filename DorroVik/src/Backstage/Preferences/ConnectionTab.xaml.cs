/*
 * Hosts the connection preferences. When a preference item commits, its sender must be a
 * ProxyGrid, and that grid's Save is then called.
 */
using DorroVik.Properties;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for ConnectionTab.xaml
    /// </summary>
    public partial class ConnectionTab : StackPanel
    {
        public ConnectionTab()
        {
            this.InitializeComponent();
        }

        private void PreferenceItem_CommittedPreference(object sender)
        {
            (sender as ProxyGrid).Save();
        }
    }
}
