using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.Log;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace PluginStatisticalAnalysis
{
    /// <summary>
    /// Chart of the minimum, average and maximum of one quantity of a blob along its records,
    /// opened in DorroVik's chart area as an IUnknownChart. The grid holds the quantity selector,
    /// which the host puts in its ribbon.
    /// </summary>
    public class MinMaxAvgChartView : Grid, IUnknownChart
    {
        private readonly ChartLogic logic;
        private readonly PlotModel plot = new PlotModel();
        private readonly ComboBox quantities = new ComboBox { MinWidth = 200 };

        public MinMaxAvgChartView(SuperBlob blob, ChartTab tab)
        {
            logic = new ChartLogic(blob);
            LocalizedName = $"{Properties.Resources.LABEL_MinMaxAvgChart} - {Path.GetFileName(logic.blobname)}";

            plot.Axes.Add(new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                Minimum = DateTimeAxis.ToDouble(logic.GetFirstRegister()),
                Maximum = DateTimeAxis.ToDouble(logic.GetLastRegister())
            });
            plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

            quantities.ItemsSource = logic.GetHeaderNames();
            quantities.SelectionChanged += (s, e) => Draw(quantities.SelectedIndex);
            Children.Add(quantities);
            quantities.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the logic's series with the headers of the chosen quantity and draws them against
        /// the records' time stamps.
        /// </summary>
        private void Draw(int index)
        {
            CompleteHeaders headers = logic.Headers[index];
            List<object> time = logic.HeaderValues("tsNow");

            logic.MinSeries = Values(headers.min);
            logic.AvgSeries = Values(headers.avg);
            logic.MaxSeries = Values(headers.max);

            plot.Series.Clear();
            plot.Series.Add(Line(Properties.Resources.LABEL_Minimum, logic.MinSeries, time));
            plot.Series.Add(Line(Properties.Resources.LABEL_Average, logic.AvgSeries, time));
            plot.Series.Add(Line(Properties.Resources.LABEL_Maximum, logic.MaxSeries, time));
            plot.Axes[1].Title = $"{headers.name} ({logic.GetQuantity(headers.avg.Name)})";
            plot.InvalidatePlot(true);

            UpdateChart?.Invoke(this, EventArgs.Empty);
        }

        private List<float> Values(Header header)
        {
            return logic.HeaderValues(header.Name).Select(x => Convert.ToSingle(x)).ToList();
        }

        private static LineSeries Line(string title, List<float> values, List<object> time)
        {
            var line = new LineSeries { Title = title };
            for (int i = 0; i < values.Count && i < time.Count; i++)
                line.Points.Add(new DataPoint(DateTimeAxis.ToDouble((DateTime)time[i]), values[i]));
            return line;
        }

        #region IUnknownChart Members

        public EventHandler UpdateChart { get; set; }

        public Action<Axis, double, double> ZoomHandler { get; set; }

        public Func<ChartView.ColoredElementCollection> RetrieveColoredElementCollection { get; set; }

        public void SendControls(object[] Controls)
        {
        }

        public string LocalizedName { get; set; }

        public object Plot
        {
            get => plot;
            set { }
        }

        public void UpdateUI()
        {
        }

        #endregion
    }
}
