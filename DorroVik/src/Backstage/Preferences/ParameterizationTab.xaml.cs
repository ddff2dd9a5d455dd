/*
 * Hosts the parameterization preferences panel. Its constructor only loads the XAML, and this code
 * adds no logic of its own.
 */
using DorroVik.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using DorroVik.Themes;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for ParameterizationTab.xaml
    /// </summary>
    public partial class ParameterizationTab : StackPanel
    {
        public ParameterizationTab()
        {
            this.InitializeComponent();
        }
    }
}
