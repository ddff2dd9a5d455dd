/*
 * Two handler signatures for phasor events, one for the logic side and one for the chart, each
 * with its own args type.
 */
using System.Windows;
using System.Windows.Controls;
using DorroVik.Core;
using OxyPlot;
using OxyPlot.Annotations;
using System.Windows.Threading;
using OxyPlot.Axes;

namespace DorroVik.Instantanea.Phasors
{
    public delegate void PhasorsLogicEventHandler(object sender, PhasorsLogicEventArgs e);
    public delegate void PhasorsChartEventHandler(object sender, PhasorsChartEventArgs e);
}
