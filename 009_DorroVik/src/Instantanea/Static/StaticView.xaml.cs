using DorroVik.Core;
using DorroVik.Generics;
using DorroVik.ViewModel;
using System.Windows;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using OxyPlot.Axes;
using DorroVik.Presentation.ViewModel;

namespace DorroVik.Instantanea.Static
{
    /// <summary>
    /// Handlers receive the selection through SelectedPointEventArgs.
    /// </summary>
    public delegate void SelectedPointsEventHandler(object sender, SelectedPointEventArgs e);
}
