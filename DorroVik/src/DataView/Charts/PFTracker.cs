/*
 * A tracker hit whose text is Text when set. Otherwise it is the series' tracker format, or a
 * default, filled with the series title, the axis titles and the values, with the Y value
 * relabeled by PFAxis.FormatValueForTracker.
 */
using System;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace DorroVik.DataView.Charts
{
    public class PFTracker : TrackerHitResult
    {
        /// <summary>
        /// Placeholders {0} to {4} receive the series title, X title, X value, Y title and Y label,
        /// in the order they are passed to StringHelper.Format below.
        /// </summary>
        private const string DefaultFormatString = "{0}\n{1}: {2}\n{3}: {4}";
        public PFTracker(Series series, DataPoint dp, ScreenPoint sp, object item = null, string text = null)
        {
            Series = series;
            PlotModel = series?.PlotModel;
            DataPoint = dp;
            Position = sp;
            Item = item;
            Text = text;
        }

        /// <summary>The axes of the series, for the tooltip text.</summary>
        private new Axis XAxis => (Series as XYAxisSeries)?.XAxis;
        /// <summary>
        /// Null when the series is not an XYAxisSeries; ToString then falls back to "Y" and the raw
        /// coordinate.
        /// </summary>
        private new Axis YAxis => (Series as XYAxisSeries)?.YAxis;

        public override String ToString()
        {
            if (this.Text != null)
            {
                return this.Text;
            }

            // get tracker format string from the series
            var trackerFormatString = DefaultFormatString;
            if (Series != null && !string.IsNullOrEmpty(Series.TrackerFormatString))
            {
                trackerFormatString = Series.TrackerFormatString;
            }

            string xAxisTitle = XAxis?.Title ?? "X";
            string yAxisTitle = YAxis?.Title ?? "Y";
            
            object xvalue = XAxis != null ? XAxis.GetValue(DataPoint.X) : DataPoint.X;
            object yvalue = YAxis != null ? YAxis.GetValue(DataPoint.Y) : DataPoint.Y;
            // The label depends on PFAxis's current static flags, and the boxed value must be a
            // double for this cast to succeed.
            yvalue = PFAxis.FormatValueForTracker((double)yvalue);
            
            var s = StringHelper.Format(PlotModel.ActualCulture, trackerFormatString, Item, Series.Title, xAxisTitle, xvalue, yAxisTitle, yvalue, Item);
            return s.Trim();
        }
    }
}
