/*
 * Plots frequency data from a data blob as three line series (maximum in red, average in green,
 * minimum in blue), all on the primary axis of a line chart. The constructor builds the chart
 * logic and adds each series through CreateChartLine. That method registers a colour entry for the
 * series and can trigger AutoFit. The host must call FeedViewWithControls to hand over the ribbon
 * and filter controls before UpdateUI runs, because UpdateUI fills those controls and copies the
 * visible X range into the date filters. AutoFit keeps the primary Y axis at a fixed band unless
 * the data falls outside it.
 */
using Fluent;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.Controls;
using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Axis = DorroVik.DataView.Charts.LineChartView.Axis;

namespace DorroVik.DataView.Charts
{
    public class FrequencyChart : LineChartView
    {
        /// <summary>
        /// Series keys with their axes, in the same order as plot.Series. AutoFit pairs them by
        /// index.
        /// </summary>
        private KeyValuePair<string, Axis>[] values;

        // ------------------- ASSOCIATED ITEMS ------------------- //
        private DropDownButton selectorQuantities;
        private DropDownButton selectorSecondaryQuantities;
        private InRibbonGallery galleryQuantities;
        private InRibbonGallery gallerySecondaryQuantities;
        protected Xceed.Wpf.Toolkit.DateTimePicker dtStartFilter, dtFinalFilter;
        protected AmplitudeFilter AmpFilter1, AmpFilter2;
        private ItemsControl ddbChangeColor;
        private ToggleButton btnHabilitarGrid;

        /// <summary>
        /// Stays false until the first UpdateUI. It selects the filter reset path and whether
        /// EnabledRight is passed for the secondary axis.
        /// </summary>
        private bool _initialized;
        private KeyValuePair<string, Axis>[] FreqValues = new KeyValuePair<string, Axis>[]
        {
            new KeyValuePair<string, Axis>("FreqMax", Axis.Primary),
            new KeyValuePair<string, Axis>("FreqAvg", Axis.Primary),
            new KeyValuePair<string, Axis>("FreqMin", Axis.Primary)
        };

        public FrequencyChart(SuperBlob blob)
        {
            _LineChartHandler = new LineChartLogic(blob);
            InitializeChart();
            InitializeDocumentContent(Utils.StringLocalizavel("HINTS_Titulo_GraficoFrequencia"));
            DocumentContent.ToolTip = blob.GetPath();
            CreateFrequencyChart(FreqValues);
        }

        /// <summary>
        /// Needs at least three entries, and all three keys must exist in the data headers.
        /// Otherwise it throws FormatException before any line is drawn.
        /// </summary>
        protected void CreateFrequencyChart(KeyValuePair<string, Axis>[] val)
        {
            List<string> headers = _LineChartHandler.AllHeaders();
            values = val;
            if (values.All(x => headers.Contains(x.Key)))
            {
                CreateChartLine(val[0].Key, OxyColors.Red, val[0].Value);
                CreateChartLine(val[1].Key, OxyColors.Green, val[1].Value);
                CreateChartLine(val[2].Key, OxyColors.Blue, val[2].Value);
            }
            else
                throw new FormatException();
        }

        // -------------------- PUBLIC METHODS -------------------- //
        public override void UpdateUI()
        {
            PopulateAxisOptions(selectorQuantities, selectorSecondaryQuantities, galleryQuantities, gallerySecondaryQuantities);
            PopulateSeriesOptions(galleryQuantities, Axis.Primary, EnabledLeft);
            // On the first call, null is passed in place of EnabledRight.
            PopulateSeriesOptions(gallerySecondaryQuantities, Axis.Secondary, _initialized ? EnabledRight : (tagquantityunits?)null);

            if (ddbChangeColor != null)
                ddbChangeColor.ItemsSource = ColorableElements;

            // The first call resets the filter and then loads the date pickers. Later calls only
            // copy the current X range into them.
            ModifyFilters(_initialized);
            _initialized = true;

            // AmpFilter1 and AmpFilter2 must already be set by FeedViewWithControls.
            AmpFilter1.InitializeFilter(this);
            AmpFilter2.InitializeFilter(this);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.A)
                AutoFit();
            else
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Controls are read by position: indexes 0–3 are the selectors and galleries, 4–5 the date
        /// pickers, 6–7 the amplitude filters and 8 the colour list. A control of the wrong type
        /// becomes null through the `as` cast.
        /// </summary>
        public override void FeedViewWithControls(params object[] controls)
        {
            selectorQuantities = controls[0] as DropDownButton;
            selectorSecondaryQuantities = controls[1] as DropDownButton;
            galleryQuantities = controls[2] as InRibbonGallery;
            gallerySecondaryQuantities = controls[3] as InRibbonGallery;

            dtStartFilter = controls[4] as Xceed.Wpf.Toolkit.DateTimePicker;
            dtFinalFilter = controls[5] as Xceed.Wpf.Toolkit.DateTimePicker;
            AmpFilter1 = controls[6] as AmplitudeFilter;
            AmpFilter2 = controls[7] as AmplitudeFilter;
            ddbChangeColor = controls[8] as ItemsControl;

            IsGridVisible = true;
            SetGrid(IsGridVisible);
            AmpFilter1.InitializeFilter(this);
            AmpFilter2.InitializeFilter(this);
        }

        /// <summary>
        /// Redimensiona o grafico para se encaixar no tamanho padrão.
        /// </summary>
        public override void AutoFit()
        {
            bool extendBounds = false;
            // The primary range starts as this band and is only widened to take in the data.
            double minValue = 58.8;
            double maxValue = 61.2;

            // Does nothing while the series count differs from the key count. For example, while
            // the constructor adds lines, the automatic fit after the first line sees 1 series
            // against 3 keys and returns.
            if (values != null && plot.Series.Count != values.Count())
            {
                return;
            }

            ResetAllAxes();
            OxyPlot.Axes.Axis axisType = plot.Axes[1];
            axisType.IntervalLength = 75;
            axisType.AxisTitleDistance = 8;
            axisType.AxisTickToLabelDistance = 5;
            
            OxyPlot.Axes.Axis axis1 = plot.Axes[2];

            // PRIMARY
            double minY = minValue;
            double maxY = maxValue;

            // SECONDARY
            double minValue2 = double.MaxValue;
            double maxValue2 = double.MinValue;

            for (int i = 0; i < values.Count(); ++i)
            {
                if (values[i].Value == Axis.Primary)
                {
                    minY = Math.Min(MinimoYDaSerie((LineSeries)plot.Series[i]), minY);
                    maxY = Math.Max(MaximoYDaSerie((LineSeries)plot.Series[i]), maxY);
                }
                else
                {
                    minValue2 = Math.Min(MinimoYDaSerie((LineSeries)plot.Series[i]), minValue2);
                    maxValue2 = Math.Max(MaximoYDaSerie((LineSeries)plot.Series[i]), maxValue2);
                }
            }

            // Padding applies only when the data went past the band. Example: data from 58.0 to
            // 61.0 gives a range of 58.0–61.2 and a span of 3.2, so the axis is zoomed to
            // 57.68–61.52.
            if (maxY > maxValue || minY < minValue)
            {
                extendBounds = true;
            }

            double increment = maxY - minY;
            double increment2 = maxValue2 - minValue2;

            int numberOfIncrements = 10;
            double increment10Percent = increment / numberOfIncrements;
            double increment10Percent2 = increment2 / numberOfIncrements;
            if (!extendBounds)
            {
                Zoom(axisType, minY, maxY);
            }
            else
            {
                Zoom(axisType, minY - increment10Percent, maxY + increment10Percent);
            }
            // This holds only when at least one secondary series was scanned. The range is padded
            // by 10% below, and by the full span plus 20% above.
            if (minValue2 <= maxValue2)
                Zoom(axis1, minValue2 - increment10Percent2, maxValue2 + increment2 + (2 * increment10Percent2));
        }

        private void ModifyFilters(bool Selector)
        {
            if (Selector)
            {
                // Date pickers mirror the chart's current X bounds.
                dtStartFilter.Value = actualAxisXMin;
                dtFinalFilter.Value = actualAxisXMax;
            }
            else
            {
                Restart_Filter();
                Reloaded_Filter();
            }
        }
        private void Reloaded_Filter()
        {
            dtStartFilter.Value = actualAxisXMin;
            dtFinalFilter.Value = actualAxisXMax;
        }
        private void Restart_Filter()
        {
            RestartFilter();
            Reloaded_Filter();
        }
        public void CreateChartLine(string h, OxyColor color, Axis? axis = null)
        {
            // A null name falls back to the first header in the data.
            string header = h == null ? _LineChartHandler.GetFirstHeaderName() : h;
            // The model is detached while the series is built, and both branches below attach it
            // again.
            Model = null;

            LineSeries series = new LineSeries
            {
                Title = header,
                CanTrackerInterpolatePoints = false,
                Color = color,
                LineJoin = LineJoin.Round
            };
            // OxyPlot tracker placeholders: {0} is the series title, {2} the X value and {4} the Y
            // value, shown with three decimals.
            series.TrackerFormatString = "{0}: \n X: {2} \n Y: {4:N3}";

            // The callback redraws the plot whenever this element's colour changes.
            LineSeriesColoredElement colorable = new LineSeriesColoredElement(header, color, series, () => { plot.InvalidatePlot(true); });
            ColorableElements.Add(colorable);

            Drawing(series, header);

            if (axis != null)
            {
                // Binds the series to the chosen Y axis and sets that axis's unit from the
                // header's quantity.
                series.YAxisKey = axis.Value.ToKey();
                Axis axisValue = (Axis)axis;
                SetAxisUnit(axisValue, _LineChartHandler.GetQuantity(header));
            }

            // A header already on the chart is not added a second time.
            if (!ContainSeries(header))
            {
                plot.Series.Add(series);
                Model = plot;
                SetMinMaxZoom(series);

                SubtitlePositioning();

                if (Properties.Settings.Default.AutomaticAutoFit == true)
                    AutoFit();
            }
            else
            {
                Model = plot;
            }
            // Runs whether or not the series was newly added.
            AssignZones(series);
        }
    }
}
