/*
 * Builds a harmonics chart window for voltage or current from one data blob. The chart type is set
 * before the logic is created, since the logic receives it. The plot, headers, document content,
 * ranges and default text are then prepared, and the document title and tooltip are filled in
 * last.
 */
using DorroVik.Log;
using DorroVik.Properties;
using AvalonDock;
using System.IO;
using System.Windows;
using DorroVik.Data;
using DorroVik.Param;
using OxyPlot;
using Path = System.IO.Path;
using System.Windows.Media.Animation;
using OxyPlot.Wpf;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;

namespace DorroVik.DataView.Charts
{
    public class HarmonicsChartView : HarmonicMemberChartView
    {
        public HarmonicsChartView(SuperBlob blob, HarmonicType type)
        {
            ChartType = ChartType.HarmonicsChart;
            _chartHandler = new HarmonicsChartLogic(blob, ChartType);

            CreatePlotModel();
            _chartHandler.CreateHeaders(type);
            PrepareDocumentContent();
            AddAllRanges(false);
            SetDefaultText();

            // DocumentContent is read here, so PrepareDocumentContent must run first.
            DocumentContent.Title = $"{(type == HarmonicType.Voltage ? Utils.StringLocalizavel("GRAFICO_HarmonicosTensao") : Utils.StringLocalizavel("GRAFICO_HarmonicosCorrente"))} {_chartHandler.GetAreaName()}";
            DocumentContent.ToolTip = blob.GetPath();
        }
    }
}
