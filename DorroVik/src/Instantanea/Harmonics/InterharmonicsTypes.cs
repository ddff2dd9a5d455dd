/*
 * Interharmonics counterpart of the harmonics chart contract, with a TID flag in place of THD and
 * its own logic and chart handler signatures.
 */
using System.Collections.Generic;
using System.Windows;

namespace DorroVik.Instantanea.Harmonics
{
    public delegate void InterharmonicLogicEventHandler(object sender, InterharmonicLogicEventArgs e);
    public delegate void InterharmonicChartEventHandler(object sender, InterharmonicChartEventArgs e);

    public interface IInterharmonicsChart
    {
        void RedrawInterharmonicsHistogram(List<InterharmonicsPhase> harmList, bool showTID);
        UIElement GetUIContent();
        void ResetPlot(List<int> orders, List<InterharmonicsPhase> harmList, string PlotName, bool showTID);
    }
}
