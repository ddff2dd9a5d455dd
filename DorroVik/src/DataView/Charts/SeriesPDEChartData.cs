/*
 * Holds one named series of timestamped values, each covering an interval, and turns it into
 * OxyPlot line, rectangle-bar or step-area data. Either SetValuePoints or SetDatePoints creates
 * Points; the other then fills the same points by index. When IsLogBindedEnergy is set, values are
 * stored as running totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace DorroVik.DataView.Charts
{
    internal class SeriesPDEChartData
    {
        /// <summary>
        /// Bar heights and area heights are rounded to 4 decimals; line values are not.
        /// </summary>
        private const int DECIMAL_DIGITS = 4;
        
        internal string Name { get; private set; }
        internal string Label { get; private set; }
        internal PDEChartLogic.SeriesType Type { get; private set; }
        internal TimeSpan Interval { get; private set; }
        internal OxyColor Color { get; set; }
        internal bool IsLogBindedEnergy { get; private set; }

        internal class Point
        {
            public DateTime TimeStamp { get; set; }
            public double Value { get; set; }
        }

        internal List<Point> Points { get; set; }

        /// <summary>
        /// interval is in seconds; 900 gives a 15-minute span per point.
        /// </summary>
        public SeriesPDEChartData(string name, string label, PDEChartLogic.SeriesType type, float interval, bool isLogBindedEnergy)
        {
            Name = name;
            Label = label;
            Type = type;
            Interval = TimeSpan.FromSeconds(interval);
            IsLogBindedEnergy = isLogBindedEnergy;
        }

        /// <summary>
        /// Points must exist here; afterwards the next Set call rebuilds them.
        /// </summary>
        internal void Clear()
        {
            Points.Clear();
            Points = null;
        }

        /// <summary>
        /// Plots each point at its timestamp as-is, so NaN values pass through unchanged.
        /// </summary>
        internal void SetSeries(LineSeries LineSeries)
        {
            var value = 0D;
            double x;
            for (int i = 0; i < Points.Count; i++)
            {
                value = Points[i].Value;
                x = DateTimeAxis.ToDouble(Points[i].TimeStamp);

                LineSeries.Points.Add(new DataPoint(x, value));
            }
        }

        /// <summary>
        /// Each bar spans from TimeStamp - Interval to TimeStamp. Points must not be empty, since
        /// Points[0] is read first. With IsLogBindedEnergy, a bar's height adds the previous stored
        /// value to the current one: stored 1, 3, 6 gives heights 1, 4, 9.
        /// </summary>
        internal void SetSeries(RectangleBarSeries RectangleBarSeries)
        {
            double x1, x2;
            var oldValue = 0D;

            var first = DateTimeAxis.ToDouble(Points[0].TimeStamp);

            for (int i = 0; i < Points.Count; i++)
            {
                DateTime timeStamp = Points[i].TimeStamp;
                x1 = DateTimeAxis.ToDouble(timeStamp.Subtract(Interval));
                x2 = DateTimeAxis.ToDouble(timeStamp);
                if (!IsLogBindedEnergy)
                    oldValue = Math.Round(Points[i].Value, DECIMAL_DIGITS);
                else
                {
                    oldValue = Math.Round(Points[i].Value + ((i != 0) ? (Points[i - 1].Value) : 0.0), DECIMAL_DIGITS);
                }

                RectangleBarSeries.Items.Add(new RectangleBarItem(x1, 0, x2, oldValue) { Title = string.Format("{0} ({1})", RectangleBarSeries.Title, timeStamp) });
            }
        }

        /// <summary>
        /// Draws a step outline that starts at zero one interval before the first timestamp. Each
        /// point adds a flat top from TimeStamp - Interval to TimeStamp, and the outline returns to
        /// zero at the last timestamp. Points must not be empty.
        /// </summary>
        internal void SetSeries(AreaSeries areaSeries)
        {
            double x1, x2;
            var oldValue = 0D;

            var last = DateTimeAxis.ToDouble(Points.Last().TimeStamp);

            areaSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(Points.First().TimeStamp.Subtract(Interval)), 0));

            for (int i = 0; i < Points.Count; i++)
            {
                DateTime timeStamp = Points[i].TimeStamp;
                x1 = DateTimeAxis.ToDouble(timeStamp.Subtract(Interval));
                x2 = DateTimeAxis.ToDouble(timeStamp);
                oldValue = Math.Round(Points[i].Value, DECIMAL_DIGITS);

                areaSeries.Points.Add(new DataPoint(x1, oldValue));
                areaSeries.Points.Add(new DataPoint(x2, oldValue));
            }
            areaSeries.Points.Add(new DataPoint(last, 0));
        }

        internal void SetValuePoints(List<double> values, bool isEnergy = true)
        {
            // Turns the caller's list itself into running totals, for example [1, 2, 3] becomes
            // [1, 3, 6]. This is skipped when isEnergy is false.
            if (isEnergy && IsLogBindedEnergy)
            {
                for (int i = 1; i < values.Count; i++)
                {
                    values[i] += values[i - 1];
                }
            }

            if (Points == null)
            {
                Points = new List<Point>();
                foreach (var val in values)
                {
                    Points.Add(new Point() { Value = val, TimeStamp = DateTime.MinValue });
                }
            }
            else
            {
                // On later calls the counts must match, since values are copied by index.
                if (values.Count != Points.Count)
                    throw new ArgumentOutOfRangeException("Time header size is different than data header size");

                for (int i = 0; i < Points.Count; i++)
                {
                    Points[i].Value = values[i];
                }
            }
        }

        internal void SetDatePoints(List<DateTime> timeStamps)
        {
            if (Points == null)
            {
                Points = new List<Point>();
                foreach (var ts in timeStamps)
                {
                    // Values start as NaN until SetValuePoints fills them.
                    Points.Add(new Point() { TimeStamp = ts, Value = double.NaN });
                }
            }
            else
            {
                if (timeStamps.Count != Points.Count)
                    throw new ArgumentOutOfRangeException("Time header size is different than data header size");

                for (int i = 0; i < Points.Count; i++)
                {
                    Points[i].TimeStamp = timeStamps[i];
                }
            }
        }
    }
}
