/*
 * Shows a report's total harmonic distortion line chart by putting the plot model from the given
 * report logic into a fixed-size OxyPlot control.
 */
using OxyPlot;
using OxyPlot.Axes;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for ANEELHarmonicsLineChartView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public partial class ANEELHarmonicsLineChartView : Grid
    {
        private ANEELHarmonicsReportLogic _logic;

        /// <summary>
        /// Declared with new, so handlers attached through this type go to this event and not to
        /// the inherited Loaded.
        /// </summary>
        public new event RoutedEventHandler Loaded;

        public ANEELHarmonicsLineChartView(ANEELHarmonicsReportLogic logic)
        {
            _logic = logic;
            
            InitializeComponent();
            
            plotGrid.Height = 300;
            plotGrid.Width = 740;
            // The logic's model is shown directly.
            plotGrid.Model = _logic.ThdChart.plot;
            plotGrid.PlotMargins = new Thickness(0,0,0,0);
        }

        /// <summary>
        /// Does not call InitializeComponent, so plotGrid is never set up.
        /// </summary>
        public ANEELHarmonicsLineChartView()
        {
        }
    }
}
