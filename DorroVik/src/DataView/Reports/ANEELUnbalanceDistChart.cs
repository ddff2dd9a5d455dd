/*
 * Builds a histogram of voltage unbalance values for an ANEEL report. The values from an
 * ANEELUnbalanceReportLogic are counted into 0.1 % wide bins from 0 up to the FDLimitStep setting,
 * plus one last bin for everything above that. The counts are drawn as columns against the left
 * axis. A cumulative line over the same bins uses the right axis, scaled 0 to 100 %. That line and
 * a vertical limit marker are placed against a hidden top axis measured in percent. The
 * constructor that takes a logic object runs a fixed order: clamp the setting, bin the data while
 * building the axes, then build the series from those bins.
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
using System.Windows;

namespace DorroVik.DataView.Reports
{
    public class ANEELUnbalanceDistChart : LineChartView
    {
        /// <summary>
        /// After InitializeFields this refers to the logic object's own UnbData list, not a copy.
        /// </summary>
        private List<double> _unbData = new List<double>();
        /// <summary>
        /// Holds the count per bin, filled only by FindYAxisMax; _stepList holds each bin's lower
        /// edge at the same index. Both are only appended to, so the binning must run once per
        /// instance.
        /// </summary>
        private List<int> _distribution = new List<int>();
        private List<double> _stepList = new List<double>();
        private int _recordCount;
        private double _refVoltage;
        ANEELUnbalanceReportLogic _logic = new ANEELUnbalanceReportLogic();
        private tagquantityunits YSecondaryAxisUnit;
        private tagquantityunits XAxisUnit;


        /// <summary>
        /// Runs no set-up, so no plot, axes or series are created.
        /// </summary>
        public ANEELUnbalanceDistChart()
        {
        }

        public ANEELUnbalanceDistChart(ANEELUnbalanceReportLogic logic)
        {
            _logic = logic;
            InitializeFields();
        }

  
        private void InitializeFields()
        {
            _unbData = _logic.UnbData;
            _refVoltage = _logic.UnbLimit;
            _recordCount = _logic.UnbData.Count;
            XAxisUnit = tagquantityunits.ID_QU_PERCENT;
            YSecondaryAxisUnit = tagquantityunits.ID_QU_PERCENT;
            this.plot = new PlotModel();
            // Must run before AddAxes, because both the binning loop and the hidden top axis read
            // FDLimitStep.
            CheckFDStepLimit();
            AddAxes();
            CreateSeries();
        }

        /// <summary>
        /// Clamps FDLimitStep to 3..5 and writes it back into the settings, so later readers see
        /// the clamped value too. For example, 7 becomes 5 and 2 becomes 3.
        /// </summary>
        private void CheckFDStepLimit()
        {
            if (Aneel.Default.FDLimitStep > 5)
                Aneel.Default.FDLimitStep = 5;
            else if (Aneel.Default.FDLimitStep < 3)
                Aneel.Default.FDLimitStep = 3;
        }
        
        private void AddAxes()
        {
            double axisMaxX = Aneel.Default.FDLimitStep;
            double axisMinStep = 0.1;
            // Also fills _distribution and _stepList, which the category labels below and
            // CreateSeries both depend on.
            int max = FindYAxisMax();
            double axisSecondaryMax = 100;
            string[] stepCat; 
            var stepStr = new List<string>();


            foreach (var item in _stepList)
            {
                // Each label is a bin's lower edge with one decimal, so 0.3 shows as "0.3".
                stepStr.Add(String.Format("{0:0.0}", item));
            }
            stepCat = stepStr.ToArray();


            // Column i is drawn at category index i, so each label lines up with its bin's count.
            var catAxis = new CategoryAxis
            {
                Position = AxisPosition.Bottom,
                ItemsSource = stepCat,
                Angle = -90,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                Key = "catAxis",
                Unit = "%"
            };

            plot.Axes.Add(catAxis);

            // max / 10d is zero only when max is 0. In that case the integer divisions in the loop
            // also give 0, and the loop ends once decrement drops to 0.
            double seperatorPrimaryAxis = max / 10d;
            int decrement = 10;

            while(seperatorPrimaryAxis == 0 && decrement > 0)
            {
                seperatorPrimaryAxis = max / decrement;
                decrement /= 2;
            }

            // With no counted records, let the axis choose its own step.
            if (seperatorPrimaryAxis == 0)
                seperatorPrimaryAxis = double.NaN;

            plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Minimum = 0,
                Maximum = max,
                MajorStep = seperatorPrimaryAxis,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dot,
                Title = "Registros",
                Unit = "#",
                Key = Axis.Primary.ToString(),
                TextColor = OxyColors.Black,
                IsZoomEnabled = false,
                IsPanEnabled = false
            });

            // This hidden axis runs from 0 to FDLimitStep in percent. The cumulative line and the
            // limit marker use it as their x axis, so they are placed by percent value rather than
            // by category index.
            plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Top,
                Minimum = 0,
                Maximum = axisMaxX,
                MajorStep = axisMinStep,
                Title = ChartView.GetHeaderUnit(XAxisUnit, true),
                Angle = -90,
                Key = "linAxis",
                IsAxisVisible = false,
                TextColor = OxyColors.White,
                IsZoomEnabled = false,
                IsPanEnabled = false
            });

            plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Right,
                Minimum = 0,
                Maximum = axisSecondaryMax,
                MajorStep = 20,
                Title = ChartView.GetHeaderUnit(YSecondaryAxisUnit, false),
                Unit = "%",
                Key = Axis.Secondary.ToString(),
                TextColor = OxyColors.Black,
                IsZoomEnabled = false,
                IsPanEnabled = false
            });
        }

        /// <summary>
        /// Sweeps range from 0 in steps of 0.1, counting values v with range &lt;= v &lt; range +
        /// 0.1. It then adds a final bin for all values at or above where the sweep stopped; a
        /// value of 0.25 lands in the bin starting at 0.2. Values below 0 fall in no bin. The
        /// largest bin count is returned and becomes the left axis maximum.
        /// </summary>
        private int FindYAxisMax()
        {
            float step = 0.1f;
            double range = 0;
            int _currentCount = 0;
            int _maxCount = 0;

            while (range < Aneel.Default.FDLimitStep)
            {
                _currentCount = _unbData.Count(x => x < (range + step) && x >= range);
                _distribution.Add(_currentCount);
                _stepList.Add(range);
                if (_maxCount < _currentCount)
                {
                    _maxCount = _currentCount;
                }
                range += step;
            }

            _currentCount = _unbData.Count(x => x >= range);
            _distribution.Add(_currentCount);
            _stepList.Add(range);
            if (_maxCount < _currentCount)
            {
                _maxCount = _currentCount;
            }
            return _maxCount;
        }

        private void CreateSeries()
        {
            // Model is cleared while the series are rebuilt and set back to the finished plot at
            // the end.
            Model = null;

            ColumnSeries barDist = new ColumnSeries
            {
                Title = "Contagem"
            };

            LineSeries lineDist = new LineSeries { Color = OxyPlot.OxyColors.Blue, StrokeThickness = 1, Title = "FD95% acumulado" };
            
            try
            {
                for (int x = 0; x < _distribution.Count; x++)
                {
                    ColumnItem ci = new ColumnItem(_distribution.ElementAt(x), x);
                    barDist.Items.Add(ci);
                    
                    // Each line point pairs a bin's lower edge with the share of all records in
                    // that bin and the bins before it.
                    DataPoint dp = new DataPoint(_stepList.ElementAt(x), SumAccumulatedDist(x));
                    lineDist.Points.Add(dp);
                }
            }
            catch
            {
                // Any failure in the loop, such as lists of unequal length, surfaces as this
                // exception.
                throw new IndexOutOfRangeException("Lists count do not match");
            }

            #region Vertical Line indentifies Voltage level
            
            double nomVoltage;
            // Setting 0 puts the marker at 3 % and any other value at 2 %. These are the same
            // values the logic's UnbLimits table gives for settings 0 to 2.
            if (Aneel.Default.DisturbancesNominalVoltage == 0) nomVoltage = 3;
            else nomVoltage = 2;
            
            LineAnnotation line = new LineAnnotation();
            line.ClipByYAxis = true;
            line.Type = LineAnnotationType.Vertical;
            line.X = nomVoltage;
            line.Color = OxyColors.Black;
            line.XAxisKey = "linAxis";
            line.Layer = AnnotationLayer.AboveSeries;
            plot.Annotations.Add(line);
            #endregion
            // Columns count against the left axis. The line uses the right axis for y and the
            // hidden percent axis for x.
            barDist.YAxisKey = Axis.Primary.ToString();
            lineDist.YAxisKey = Axis.Secondary.ToString();
            lineDist.XAxisKey = "linAxis";
            plot.Series.Add(barDist);
            plot.Series.Add(lineDist);

            plot.Title = "Distribuição acumulada FD95%";
            plot.Background = OxyColors.Transparent;
            Model = plot;
        }
        
        /// <summary>
        /// Divides the running sum of bins 0..index by the total, as a percent. Counts 2, 3, 5 at
        /// index 1 give (2 + 3) * 100 / 10 = 50. With no records the total is 0 and the result is
        /// NaN.
        /// </summary>
        private double SumAccumulatedDist(int index)
        {
            int _valuesum = _distribution.Sum();
            double _accum = 0;
            for(int i = 0; i <= index; i++)
            {
                _accum += _distribution.ElementAt(i);
            }
            return _accum * 100 / _valuesum;
        }
    }
}
