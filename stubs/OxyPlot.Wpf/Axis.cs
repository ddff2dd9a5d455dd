// Stand-in for OxyPlot.Wpf's Axis: an axis declared on a Plot view.
using System.Windows;

namespace OxyPlot.Wpf
{
    /// <summary>An axis of a Plot view's Axes.</summary>
    public abstract class Axis : FrameworkElement
    {
    }
}
