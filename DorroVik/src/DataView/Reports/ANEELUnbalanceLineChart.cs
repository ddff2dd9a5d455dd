/*
 * Draws voltage unbalance over time for an ANEEL report. The values and timestamps of an
 * ANEELUnbalanceReportLogic are plotted as a red line against a date axis, with a dashed line at
 * the unbalance limit for each timestamp. The left axis range and step come from the data's lowest
 * and highest values. Its number format comes from that step, or from the FDDecimal preference.
 * Axes are built before the series, and both read the lists taken from the logic object in
 * InitializeFields.
 */
using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.Log.Quantities; //Quntities of Units
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using LineStyle = OxyPlot.LineStyle; //Because there's a LineStyle on OxyPlot Library....

namespace DorroVik.DataView.Reports
{
    public class ANEELUnbalanceLineChart : LineChartView
    {
        private List<double> _unbData = new List<double>();
        private List<DateTime> _timeStamps = new List<DateTime>();
        private double _refVoltage;
        ANEELUnbalanceReportLogic _logic = new ANEELUnbalanceReportLogic();

        /// <summary>
        /// Builds nothing; the logic's ClearData uses this form as an empty placeholder.
        /// </summary>
        public ANEELUnbalanceLineChart()
        {
        }

        public ANEELUnbalanceLineChart(ANEELUnbalanceReportLogic logic)
        {
            _logic = logic;
            // Needs at least one record, because AddAxes reads First/Last and Max/Min,
            // which throw on empty lists.
            InitializeFields();
        }

        private void InitializeFields()
        {
            // These fields refer to the logic object's own lists, not copies.
            _unbData = _logic.UnbData;
            _timeStamps = _logic.TimeStamps;
            _refVoltage = _logic.UnbLimit;
            this.plot = new PlotModel();
            AddAxes();
            CreateSeries();
        }
        
        private void AddAxes()
        {
            double[] aMaxMin = CalculateBestMaxMinAxis();
            double aMax = aMaxMin[0];
            double aMin = aMaxMin[1];
            double aStep = aMaxMin[2];
            double aMinorStep = aMaxMin[3];

            string stringFormat = FindBestStringFormat(aStep);


            plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Minimum = aMin,
                Maximum = aMax,
                MinorStep = aMinorStep,
                MajorStep = aStep,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Title = "Desequilíbrio de tensão",
                Unit = "%",
                TextColor = OxyColors.Black,
                Key = "YAxis",
                StringFormat = stringFormat,
                IsZoomEnabled = false,
                IsPanEnabled = false
            });

            // The absolute limits come from the first and last timestamp entries, not from their
            // minimum and maximum.
            plot.Axes.Add(new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                AbsoluteMinimum = DateTimeAxis.ToDouble(_timeStamps.First()),
                AbsoluteMaximum = DateTimeAxis.ToDouble(_timeStamps.Last()),
                IntervalType = DateTimeIntervalType.Milliseconds,
                StringFormat = "dd/MM HH:mm",
                Title = Utils.StringLocalizavel("REPORT_DateTime"),
                TextColor = OxyColors.Black,
                IsZoomEnabled = false,
                IsPanEnabled = false
            });
        }

        /// <summary>
        /// Returns {max, min, major step, minor step}, spanning the data from its lowest to its
        /// highest value. Flat data is widened by 10 %, so all values of 1.5 give 1.35 to 1.65 with
        /// step 0.15. All zeros leave the step at 0.
        /// </summary>
        private double[] CalculateBestMaxMinAxis()
        {
            double aMax = _unbData.Max();
            double aMin = _unbData.Min();
            double aStep;

            // For example, data from 0.5 to 2.5 gives a major step of 0.2 and a minor step of
            // 0.05.
            aStep = (aMax - aMin) / 10;
            if (aMax == aMin)
            {
                aStep = aMax / 10;
                aMin -= (aMin / 10);
                aMax += (aMax / 10);
            }

            return new double[] { aMax, aMin, aStep, aStep / 4 };
        }

        private string FindBestStringFormat(double step)
        {
            // A zero step, as all-zero data gives, is replaced by 1, because multiplying 0 by 10
            // would never reach 1.
            double test = step > 0 ? step : 1;
            int count = 0;
            string aStringFormat = "F1";

            if (Aneel.Default.FDAutoScale)
            {
                // Counts the multiplications by 10 needed to reach 1. A step of 0.15 needs one and
                // gives F1; 0.02 needs two and gives F2.
                while (test < 1)
                {
                    count++;
                    test *= 10;
                }

                // A step of 1 or more leaves count at 0 and falls to the default F4.
                switch (count)
                {
                    case 1:
                        aStringFormat = "F1";
                        break;
                    case 2:
                        aStringFormat = "F2";
                        break;
                    case 3:
                        aStringFormat = "F3";
                        break;
                    default:
                        aStringFormat = "F4";
                        break;
                }
            }
            else
            {
                // Gives F0 to F6 from the FDDecimal setting, or F2 for values outside 0..6.
                aStringFormat = _logic.CheckDecimalPreference(true);
            }
            return aStringFormat;
        }

        /// <summary>
        /// Reads the interval and record count from the source's current observation, not from the
        /// trimmed lists. An interval of 30 gives Seconds and 300 gives Minutes. An interval of 600
        /// or more gives Days whatever the record count.
        /// </summary>
        private DateTimeIntervalType FindBestInterval()
        {
            float _logInterval = _logic.DataSource.GetCurrentObservation().LogInterval;

            if (_logic.DataSource.GetCurrentObservation().Records.Count > 124 && _logInterval >= 600)
                return DateTimeIntervalType.Days;
            else if ( _logInterval < 60)
                    return DateTimeIntervalType.Seconds;
            else if(_logInterval < 600)
                return DateTimeIntervalType.Minutes;
            else
                return DateTimeIntervalType.Days;
        }

        private void CreateSeries()
        {
            Model = null;

            LineSeries lineUnb = new LineSeries { Color = OxyPlot.OxyColors.Red, StrokeThickness = 1, Title = "FD%" };
            LineSeries Line2 = new LineSeries { Color = OxyPlot.OxyColors.Black, StrokeThickness = 1, Title = "Limite" };


            try
            {
                // The loop runs over the timestamps, so extra unbalance values are ignored. A
                // shorter unbalance list makes ElementAt throw, which the catch reports as
                // IndexOutOfRangeException.
                for (int x = 0; x < _timeStamps.Count; x++)
                {
                    DataPoint dp2;
                    DataPoint dp = new DataPoint(DateTimeAxis.ToDouble(_timeStamps.ElementAt(x)), _unbData.ElementAt(x));
                    lineUnb.Points.Add(dp);

                    // The limit line gets one point per timestamp at the constant limit, so it
                    // spans exactly the data's time range.
                    dp2 = new DataPoint(DateTimeAxis.ToDouble(_timeStamps.ElementAt(x)), _refVoltage);
                    Line2.Points.Add(dp2);
                }
            }
            catch
            {
                throw new IndexOutOfRangeException("Lists count do not match");
            }
            Line2.LineStyle = OxyPlot.LineStyle.Dash;

            // No axis keys are set, so both series use the plot's default horizontal and vertical
            // axes.
            plot.Series.Add(lineUnb);
            plot.Series.Add(Line2);
            plot.Title = "Tendência FD%";
            Model = plot;
        }
    }
}
