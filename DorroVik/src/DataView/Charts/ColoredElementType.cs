/*
 * Chart element kinds that carry a color: line and area series, and rectangle annotations, singly
 * or grouped.
 */
using OxyPlot.Series;
using OxyPlot.Annotations;
using OxyPlot;
using System.Reflection;

namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public enum ColoredElementType {LineSeries, RectangleAnnotationGroup, RectangleAnnotation, AreaSeries}
}
