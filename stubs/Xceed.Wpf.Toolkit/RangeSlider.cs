// Stand-in for the Xceed Extended WPF Toolkit's RangeSlider.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A slider of a lower and a higher value; the alarm grid only places it, so it holds no range here.</summary>
    public class RangeSlider : Control
    {
    }
}
