/*
 * Harmonics chart contract and its two event handler signatures, one for the logic side and one
 * for the chart, each with its own args type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace DorroVik.Instantanea.Harmonics
{
    public delegate void HarmonicLogicEventHandler(object sender, HarmonicLogicEventArgs e);
    public delegate void HarmonicChartEventHandler(object sender, HarmonicChartEventArgs e);

    public interface IHarmonicsChart
    {
        void RedrawHarmonicsHistogram(List<HarmonicsPhase> harmList, bool showTHD);
        UIElement GetUIContent();
        /// <summary>
        /// Takes the list of orders together with the phase data, a plot name and the THD flag,
        /// while RedrawHarmonicsHistogram takes only the data and the flag.
        /// </summary>
        void ResetPlot(List<int> orders, List<HarmonicsPhase> harmList, string PlotName, bool showTHD);
    }    
}
