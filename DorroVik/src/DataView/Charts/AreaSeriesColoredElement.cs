/*
 * Colors an OxyPlot AreaSeries through the ColoredElement base, which is built with
 * ColoredElementType.AreaSeries. ApplyColorToElement writes SelectedColor to the series' Fill and
 * only then runs the base step.
 */
using System.Reflection;
using OxyPlot;
using OxyPlot.Series;

namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public class AreaSeriesColoredElement : ColoredElement
    {
        public AreaSeriesColoredElement(string name, OxyColor color, object element, System.Action update)
            :base(name, color, element, update, ColoredElementType.AreaSeries)
        {
        }

        public override void ApplyColorToElement()
        {
            (ColorableElement as AreaSeries).Fill = SelectedColor;

            base.ApplyColorToElement();
        }
    }
}
