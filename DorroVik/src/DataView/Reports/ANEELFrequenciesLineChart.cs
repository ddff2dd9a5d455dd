/*
 * Builds an OxyPlot line chart of frequency over time from an ANEELFrequenciesReportLogic that has
 * already loaded its data. The constructor that takes the logic stores it, creates the titled
 * PlotModel, and then adds the axes and the series. Both of those steps read _logic and write the
 * shared plot field, so plot must exist before either one runs. Five series are drawn: mean,
 * minimum and maximum frequency, plus dashed constant lines at 59.9 and 60.1 Hz.
 */
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.DataView.Charts;

namespace DorroVik.DataView.Reports
{
    public class ANEELFrequenciesLineChart:LineChartView
    {
        private ANEELFrequenciesReportLogic _logic;

        /// <summary>
        /// With this constructor, _logic and plot stay unset and no chart is built.
        /// </summary>
        public ANEELFrequenciesLineChart() { }

        public ANEELFrequenciesLineChart(ANEELFrequenciesReportLogic logic)
        {
            _logic = logic;
            plot = new PlotModel { Title = Utils.StringLocalizavel("BUTTON_CriarGraficoFrequencia") };
            AddAxes();
            CreateSeries();
        }
        private void AddAxes()
        {
            // The Y range is split into ten major steps. For example, a MinFrequency of 59.80 and
            // a MaxFrequency of 60.20 give 0.04 Hz per step. When every value is equal the
            // increment is 0, so the step falls back to MinFrequency.
            float increment = (_logic.MaxFrequency - _logic.MinFrequency) / 10.0f;

            plot.Axes.Add(new LinearAxis {
                Position = AxisPosition.Left,
                Minimum = _logic.MinFrequency,
                Maximum = _logic.MaxFrequency,
                MajorStep = increment > 0 ? increment : _logic.MinFrequency,
                MajorGridlineStyle = LineStyle.Dash,
                Title = "Frequência",
                Unit = "Hz",
                StringFormat="F2",
                TextColor = OxyColors.Black,
                Key = "YAxis",
                IsZoomEnabled = false,
                IsPanEnabled = false
            });

            // The X limits come from the earliest and latest timestamps. Min and Max throw on an
            // empty list.
            plot.Axes.Add(new DateTimeAxis {
                Position = AxisPosition.Bottom,
                AbsoluteMinimum = DateTimeAxis.ToDouble(_logic.Timestamps.Min()),
                AbsoluteMaximum = DateTimeAxis.ToDouble(_logic.Timestamps.Max()),
                IntervalType = DateTimeIntervalType.Milliseconds,
                MajorGridlineStyle = LineStyle.Dash,
                StringFormat= "dd/MM HH:mm",
                Title = Utils.StringLocalizavel("REPORT_DateTime"),
                TextColor = OxyColors.Black,
                IsZoomEnabled = false,
                IsPanEnabled = false,
            });
        }
        private void CreateSeries()
        {
            this.Model = null;

            var mean = new LineSeries { Color = OxyColors.Blue, StrokeThickness = 1, Title = Utils.StringLocalizavel("INSTANTANEAS_STA_Mean_Freq") };
            var min = new LineSeries { Color = OxyColors.Green, StrokeThickness = 1, Title = Utils.StringLocalizavel("INSTANTANEAS_FreqMin") };
            var max = new LineSeries { Color = OxyColors.Red, StrokeThickness = 1, Title = Utils.StringLocalizavel("INSTANTANEAS_FreqMax") };
            var minLimit = new LineSeries { Color = OxyColors.Black, StrokeThickness = 1, LineStyle = LineStyle.Dash };
            var maxLimit = new LineSeries { Color = OxyColors.Black, StrokeThickness = 1, LineStyle = LineStyle.Dash };

            // The three frequency lists are read at each timestamp's position, so each list must
            // hold at least Timestamps.Count entries.
            for (int i = 0, records = _logic.Timestamps.Count; i < records; i++)
            {
                double timeStamp = DateTimeAxis.ToDouble(_logic.Timestamps[i]);
                mean.Points.Add(new DataPoint(timeStamp, _logic.AvgFrequencies[i]));
                min.Points.Add(new DataPoint(timeStamp, _logic.MinFrequencies[i]));
                max.Points.Add(new DataPoint(timeStamp, _logic.MaxFrequencies[i]));
                // The two limit series repeat the same constant at every timestamp, which draws a
                // horizontal line. These bounds match the ones GetInvalidRecords uses to pick
                // transgressions.
                minLimit.Points.Add(new DataPoint(timeStamp, 59.9));
                maxLimit.Points.Add(new DataPoint(timeStamp, 60.1));
            }

            plot.Series.Add(mean);
            plot.Series.Add(min);
            plot.Series.Add(max);
            plot.Series.Add(minLimit);
            plot.Series.Add(maxLimit);
            
            // Model is set only after all five series are in plot.
            this.Model = plot;
        }
    }
}
