/*
 * Handler signature for a selected-point event, passing the sender and a SelectedPointEventArgs.
 */
using DorroVik.Core;
using System.Windows;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace DorroVik.Instantanea.Static
{
    public delegate void SelectedPointsEventHandler(object sender, SelectedPointEventArgs e);
}
