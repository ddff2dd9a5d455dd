/*
 * A WPF OxyPlot chart with a sample-index bottom axis and one or two value axes. Each quantity
 * becomes a LineSeries bound to its Values collection and keyed to the left or right axis through
 * ShowOnAxis. Series are added, removed or fully rebuilt by changing the shared PlotModel while it
 * is detached from the view and then reattaching it.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.DataView.Charts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DorroVik.Oscillography
{
    [Obfuscation(Feature = "renaming")]
    public class OscillographyChart : OxyPlot.Wpf.Plot
    {
        public PlotModel plot { get; set; }

        public OxyPlot.Wpf.Axis FirstAxis
        {
            get
            {
                if (Axes.Count > 0)
                    return this.Axes[0];
                else
                    return null;
            }
        }

        public OxyPlot.Wpf.Axis SecondAxis
        {
            get
            {
                if (Axes.Count > 0)
                    return this.Axes[0];
                else
                    return null;
            }
        }

        /// <summary>
        /// The left axis is required; the right axis is optional, and a series keyed to the
        /// secondary axis needs it. The bottom axis is capped at the first left-axis block's
        /// RequestLength, so all quantities are assumed to have that many samples.
        /// </summary>
        public OscillographyChart(OscillographyAxis leftAxis, OscillographyAxis rightAxis)
        {
            plot = new PlotModel();

            plot.LegendPosition = LegendPosition.RightTop;
            plot.LegendPlacement = LegendPlacement.Outside;

            if (leftAxis == null)
            {
                throw new Exception("Cannot initialize oscillography without a left axis.");
            }
            plot.Axes.Add(new LinearAxis()
            { 
                Position = AxisPosition.Bottom,
                AbsoluteMinimum = 0,
                AbsoluteMaximum = (double)leftAxis.OscillographyBlocks.First().RequestLength 
            });
            plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Left, Key = DorroVik.DataView.Charts.LineChartView.Axis.Primary.ToKey(), Title = Utils.StringLocalizavel(leftAxis.AxisName) });
            if (rightAxis != null)
            {
                plot.Axes.Add(new LinearAxis() { Position = AxisPosition.Right, Key = DorroVik.DataView.Charts.LineChartView.Axis.Secondary.ToKey(), Title = Utils.StringLocalizavel(rightAxis.AxisName) });
            }

            this.Model = plot;
        }

        public void AddSeries(Oscillography osc)
        {
            // The model is detached while its series change and reattached at the end, so the view
            // takes up the new series.
            Model = null;

            var series = new LineSeries
            {
                Title = Utils.StringLocalizavel(osc.QuantityName),
                CanTrackerInterpolatePoints = false,
                Color = OxyColor.FromUInt32(0xFF000000 + (uint)osc.Color),
                LineJoin = LineJoin.Round
            };
            // The series reads OscillographyValue.Index and Value by these property names, so
            // renaming those properties breaks the plot.
            series.ItemsSource = osc.Values;
            series.DataFieldX = "Index";
            series.DataFieldY = "Value";
            series.YAxisKey = osc.ShowOnAxis.ToKey();
            this.plot.Series.Add(series);

            this.Model = plot;
        }

        public void RemoveSeries(Oscillography osc)
        {
            Model = null;

            // Matches by localized title, so only the first series with that name is removed; two
            // quantities sharing a name cannot be told apart.
            Series s = this.plot.Series.Where(o => o.Title == Utils.StringLocalizavel(osc.QuantityName)).FirstOrDefault();
            if (s != null)
            {
                this.plot.Series.Remove(s);
            }

            Model = plot;
        }

        /// <summary>
        /// Clears every series and adds one per quantity in order. Call this after a read replaces
        /// each Values collection.
        /// </summary>
        public void RedrawOscillography(IEnumerable<Oscillography> oscList)
        {
            Model = null;
            plot.Series.Clear();

            foreach (var osc in oscList)
            {
                AddSeries(osc);
            }

            Model = plot;
        }
    }
}
