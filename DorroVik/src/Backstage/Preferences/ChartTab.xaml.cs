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

        /// <summary>
        /// The line chart's default observation (Settings.LineChartType, read by AvalonUI.AddChart):
        /// index 0 is Measures, 1 is Harmonics, as ChartSource lists them.
        /// </summary>
        public int LineChartTypeIndex
        {
            get { return Settings.Default.LineChartType == (int)Data.ObservationType.Harmonics ? 1 : 0; }
            set { Settings.Default.LineChartType = (int)(value == 1 ? Data.ObservationType.Harmonics : Data.ObservationType.Measures); }
        }

        public ChartTab()
        {
            this.InitializeComponent();
        }
    }
}
