using DorroVik.Properties;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using DorroVik.Themes;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for ChartTab.xaml
    /// </summary>
    public partial class ChartTab : StackPanel, System.Windows.Markup.IComponentConnector
    {
        [Obfuscation(Feature = "renaming")]
        public List<string> ChartSource
        {
            get { return _chartSource; }
        }
        /// <summary>
        /// Captions are localized once, when the tab is built, in a fixed order: measures first,
        /// then harmonics.
        /// </summary>
        private List<string> _chartSource = new List<string>() { Utils.StringLocalizavel("OBSERVATION_Measures"), Utils.StringLocalizavel("OBSERVATION_Harmonics") };

        public ChartTab()
        {
            this.InitializeComponent();
        }
    }
}
