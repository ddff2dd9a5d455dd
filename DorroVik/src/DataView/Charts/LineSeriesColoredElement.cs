/*
 * Colors an OxyPlot LineSeries through the ColoredElement base, which is built with
 * ColoredElementType.LineSeries. Applying a color sets the line's Color, not a fill, before the
 * base step runs.
 */
using OxyPlot;
using System.Reflection;
using OxyPlot.Series;

namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public class LineSeriesColoredElement : ColoredElement
    {
        public LineSeriesColoredElement(string name, OxyColor color, object element, System.Action update)
            : base(name, color, element, update, ColoredElementType.LineSeries)
        {
        }

        public override void ApplyColorToElement()
        {
            (ColorableElement as LineSeries).Color = SelectedColor;

            base.ApplyColorToElement();
        }
    }
}
