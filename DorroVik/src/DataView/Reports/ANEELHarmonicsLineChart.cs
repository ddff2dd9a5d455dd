/*
 * Draws THD for phases A, B and C over time, plus a dashed horizontal reference line, from data
 * held by an ANEELHarmonicsReportLogic. The constructor takes the logic's THD lists and timestamps
 * and looks up the THD95 reference for the report's nominal voltage. It then builds the plot, the
 * axes and the series in that order. The Y range depends on both the THD values and the reference,
 * so the reference must be known before AddAxes runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.DataView.Charts;
using DorroVik.Log;

namespace DorroVik.DataView.Reports
{
    public class ANEELHarmonicsLineChart : LineChartView
    {
        public List<AvaliablePhase> availablePhases { get; set; }
        private List<double> _thdA = new List<double>();
        private List<double> _thdB = new List<double>();
        private List<double> _thdC = new List<double>();
        private List<DateTime> _timeStamps = new List<DateTime>();
        private tagquantityunits YAxisUnit;
        private tagquantityunits XAxisUnit;
        /// <summary>
        /// Holds the THD95 reference for the nominal voltage. It sets the height of the dashed line
        /// and bounds the Y axis.
        /// </summary>
        private double _refVoltage;

        public ANEELHarmonicsLineChart() { }

        public ANEELHarmonicsLineChart(ANEELHarmonicsReportLogic logic)
        {
            InitializeFields(logic);
        }

        private void InitializeFields(ANEELHarmonicsReportLogic logic)
        {
            _thdA = logic.ThdA;
            _thdB = logic.ThdB;
            _thdC = logic.ThdC;

            _timeStamps = logic.TimeStamps;

            YAxisUnit = tagquantityunits.ID_QU_PERCENT;
            XAxisUnit = tagquantityunits.ID_QU_TIMESTAMP;

            try
            {
                _refVoltage = ANEELHarmonicsReportLogic.getThd95RefValue(ANEELHarmonicsReportLogic.Thd95Type.Thd95, logic.ReportSettings.NominalVoltage, true);
            }
            catch
            {
                // Any failure in the lookup becomes a KeyNotFoundException, and no plot is built.
                throw new KeyNotFoundException("THD element not found");
            }

            plot = new PlotModel();
            plot.LegendPlacement = LegendPlacement.Outside;
            AddAxes();
            CreateSeries();
        }

        private void AddAxes()
        {
            // The top of Y is the largest THD of any phase, or the reference if that is larger,
            // plus 1. For example, a peak THD of 3.2 with a reference of 8 gives 9. Max throws if
            // a phase list is empty.
            double yMaxValue = _thdA.Max();
            yMaxValue = Math.Max(yMaxValue, Math.Max(_thdB.Max(), _thdC.Max()));
            yMaxValue = yMaxValue > _refVoltage ? yMaxValue : _refVoltage;
            yMaxValue = yMaxValue + 1;

            // The bottom of Y is the smallest THD truncated to an integer, minus 1, and never
            // below 0. For example, 2.7 gives 2 and then 1, while 0.4 gives 0.
            double yMinValue = (int)_thdA.Min();
            yMinValue = Math.Min(yMinValue, Math.Min((int)_thdB.Min(), (int)_thdC.Min()));

            yMinValue = yMinValue - 1 >= 0 ? yMinValue - 1 : 0;

            // For example, a peak of 20 with a reference of 8 gives a top of 21, which is capped
            // to 16. A top of 9 with the same reference stays 9.
            if (yMaxValue >= _refVoltage * 2) 
                yMaxValue = _refVoltage * 2;

            plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                AbsoluteMinimum = 0,
                Minimum = yMinValue,
                Maximum = yMaxValue,
                AbsoluteMaximum = yMaxValue,
                AxisTickToLabelDistance = 1,
                Tag = "YAxis",
                MinorStep = 0.5,
                MajorStep = 1,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Title = ChartView.GetHeaderUnit(YAxisUnit, true),
                TextColor = OxyColors.Black,
                IsZoomEnabled = false,
                IsPanEnabled = false,
            });

            // The X limits come from the first and last timestamps, so the list is read as being
            // in time order. Tick lines and labels are drawn in white.
            plot.Axes.Add(new DateTimeAxis()
            {
                Position = AxisPosition.Bottom,
                AbsoluteMinimum = DateTimeAxis.ToDouble(_timeStamps.First()),
                AbsoluteMaximum = DateTimeAxis.ToDouble(_timeStamps.Last()),
                Title = "Registros",
                AxisTickToLabelDistance = 0,
                TicklineColor = OxyColors.White,
                IsZoomEnabled = false,
                TextColor = OxyColors.White,
                IsPanEnabled = false,
            });

            plot.Background = OxyColors.Transparent;
        }

        private void CreateSeries()
        {
            this.Model = null;

            var thdAField = new LineSeries { Color = OxyColors.Blue, StrokeThickness = 1, Title = "DTT Fase A" };
            var thdBField = new LineSeries { Color = OxyColors.Red, StrokeThickness = 1, Title = "DTT Fase B" };
            var thdCField = new LineSeries { Color = OxyColors.Green, StrokeThickness = 1, Title = "DTT Fase C" };
            var refDT = new LineSeries { Color = OxyColors.Black, StrokeThickness = 1, Title = "Ref. DTT95%" };

            try
            {
                // The loop runs over the timestamps. Each THD list must have at least that many
                // entries, or ElementAt throws and the catch reports a count mismatch. Any extra
                // THD values are not drawn.
                for (int i = 0; i < _timeStamps.Count; i++)
                {
                    double timestamp = DateTimeAxis.ToDouble(_timeStamps.ElementAt(i));
                    DataPoint thdAPoint = new DataPoint(timestamp, _thdA.ElementAt(i));
                    thdAField.Points.Add(thdAPoint);

                    DataPoint thdBPoint = new DataPoint(timestamp, _thdB.ElementAt(i));
                    thdBField.Points.Add(thdBPoint);

                    DataPoint thdCPoint = new DataPoint(timestamp, _thdC.ElementAt(i));
                    thdCField.Points.Add(thdCPoint);

                    // The reference point repeats _refVoltage at every timestamp, which draws a
                    // horizontal line.
                    DataPoint referenceValueDT = new DataPoint(timestamp, _refVoltage);
                    refDT.Points.Add(referenceValueDT);
                }
            }
            catch
            {
                throw new IndexOutOfRangeException("Timestamp count and THD count do not match");
            }

            refDT.LineStyle = LineStyle.Dash;

            plot.Series.Add(thdAField);
            plot.Series.Add(thdBField);
            plot.Series.Add(thdCField);
            plot.Series.Add(refDT);
            this.Model = plot;
        }
    }

}
