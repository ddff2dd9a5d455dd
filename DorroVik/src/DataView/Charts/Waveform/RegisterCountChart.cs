/*
 * Draws register samples as a line chart, plotting each sample at its position in the record and
 * marking a trigger sample with a vertical dashed line. RegisterCountLogic searches the blob's
 * product area headers for one with a fixed hex value and stores that header's data as
 * TriggerIndex, or -1 when no header matches. The chart constructor creates this logic before
 * anything else, because InitializeChart reads both the record count and the trigger index from
 * it. It then sets the document title and path tooltip and creates the primary line. Drawing fills
 * a series with index/value points and attaches a timestamp to each point for the tracker.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;

namespace DorroVik.DataView.Charts.Waveform
{
    public class RegisterCountLogic : LineChartLogic
    {
        public int TriggerIndex { get; private set; }

        public RegisterCountLogic(Data.SuperBlob blob) : base(blob)
        {
            // FirstOrDefault returns null when no header carries this value; if several carry it,
            // only the first counts.
            var dataTrigger = blob.ProductAreaHeaders.FirstOrDefault(x => x.Header.HexValue == 9223372036938661888ul);
            // -1 means "no trigger", and InitializeChart adds the annotation only when the value
            // differs from it.
            TriggerIndex = dataTrigger != null ? (int)dataTrigger.Data : -1;
        }
    }

    public class RegisterCountChart : LineChartView, IUnknownChart
    {
        public RegisterCountChart() { }

        public RegisterCountChart(Data.SuperBlob blob)
        {
            // Must be assigned before InitializeChart, which reads the data source and
            // TriggerIndex through this handler.
            _LineChartHandler = new RegisterCountLogic(blob);

            InitializeChart();
            InitializeDocumentContent(Utils.StringLocalizavel("CHART_WaveformChart"));
            ((FrameworkElement)this.DocumentContent).ToolTip = blob.GetPath();
            CreateChartLine(null, Axis.Primary, true);
        }
        private void InitializeChart()
        {
            Colors = new ColorSeries();
            plot = new PlotModel();

            LinearAxis PrimaryX = new LinearAxis
            {
                AbsoluteMinimum = 0,
                AbsoluteMaximum = _LineChartHandler.DataSource.GetCurrentObservation().Records.Count,
                Position = AxisPosition.Bottom,
            };
            plot.Axes.Add(PrimaryX);

            plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, Key = Axis.Primary.ToKey() });
            plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Right, Key = Axis.Secondary.ToKey() });

            var trigger = (_LineChartHandler as RegisterCountLogic).TriggerIndex;
            if (trigger != -1)
            {
                // The line sits at the trigger's sample index; for example, TriggerIndex 120 draws
                // it at X = 120.
                plot.Annotations.Add(new LineAnnotation
                {
                    Color = OxyColors.Black,
                    Text = "Trigger",
                    X = trigger,
                    Type = LineAnnotationType.Vertical,
                    LineStyle = LineStyle.Dash,
                    StrokeThickness = 3
                });
            }
        }

        protected override bool GetWindowSliderEnabled()
        {
            return false;
        }

        public override void Drawing(DataPointSeries LineSeries, string Header)
        {
            var frames_interval = _LineChartHandler.GetInterval();

            // Values and timestamps are paired by index, so allTimeStamp needs at least as many
            // entries as allData.
            var allData = _LineChartHandler.HeaderValues(Header, false);
            var allTimeStamp = _LineChartHandler.HeaderValues("tsNow", false);

            // In the tracker text, {0} is the series title, {3} the Y axis title and {4} the Y
            // value shown with three decimals, while {Timestamp} is read from the point's item.
            LineSeries.TrackerFormatString = "{0}\n{Timestamp:dd/MM/yyyy HH:mm:ss.ffffff}\n{3}: {4:F3}";
            // An empty table throws here, before allData[0] is read.
            if (allData.Count == 0)
                throw new FormatException("table is empty");

            // X is the sample index, not the time, so sample i is drawn at X = i even when the
            // timestamps are unevenly spaced.
            LineSeries.Points.Add(new WaveformPoint(0, Convert.ToDouble(allData[0]), Convert.ToDateTime(allTimeStamp[0])));
            for (int i = 1; i < (allData).Count; i++)
                LineSeries.Points.Add(new WaveformPoint(i, Convert.ToDouble(allData[i]), Convert.ToDateTime(allTimeStamp[i])));
            // OxyPlot 2.0's tracker reads {Timestamp} from the series' ItemsSource item; the same points are drawn from it.
            LineSeries.ItemsSource = LineSeries.Points.Select((p, i) => new WaveformPoint(p.X, p.Y, Convert.ToDateTime(allTimeStamp[i]))).ToList();
        }

        public string LocalizedName { get; set; }
        public object Plot
        {
            get
            {
                // Plot returns the chart control itself, and assigning to it has no effect.
                return this;
            }
            set { }
        }
        public EventHandler UpdateChart { get; set; }
        public Action<OxyPlot.Axes.Axis, double, double> ZoomHandler { get; set; }
        public Func<ColoredElementCollection> RetrieveColoredElementCollection { get; set; }
        public void SendControls(object[] controls)
        {
        }

        /// <summary>
        /// Lets a series turn each item into a DataPoint through GetDataPoint while keeping
        /// Timestamp readable for the tracker format.
        /// </summary>
        internal class WaveformPoint : IDataPointProvider
        {
            /// <summary>
            /// The series' Points hold the position, its ItemsSource the point with its timestamp.
            /// </summary>
            public static implicit operator DataPoint(WaveformPoint point) => new DataPoint(point.X, point.Y);

            /// <summary>
            /// Uses the implicit conversion above, so the timestamp is not carried into the
            /// DataPoint.
            /// </summary>
            public DataPoint GetDataPoint() => this;

            public double X { get; set; }
            public double Y { get; set; }
            [Obfuscation(Feature = "renaming")]
            public DateTime Timestamp { get; set; }

            public WaveformPoint(double x, double y, DateTime time)
            {
                X = x;
                Y = y;
                Timestamp = time;
            }
        }
    }
}
