/*
 * Draws the samples of the selected data points as line series on an OxyPlot chart, with one
 * shared date-time axis and value axes keyed by each point's Axis. BuildPlotModel creates the
 * model, adds the points already selected and subscribes to the handler's SelectedPoints
 * collection. Later Add and Remove events add series, or remove them together with their colors
 * and any axis left empty. UpdateSeriesAndAxes then moves series between axes, reloads their
 * points from each point's Samples and sets the visible time window. Colors come from a static
 * ColorSeries shared by every instance, and should_resetCurrentMin carries state from one update
 * to the next.
 */
using EquipmentCore;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DorroVik.DataView.Charts;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace PluginTheEye
{
    public class TrendingView : OxyPlot.Wpf.Plot
    {
        private TheEyeLogic handler;
        private MultiViewGrid mvGrid;
        /// <summary>
        /// Title and key of the time axis; a value axis whose key would equal it gets "Magnitude"
        /// appended instead.
        /// </summary>
        private const string pmTAG = "Atmosphere";
        /// <summary>
        /// Static, so every TrendingView draws from and releases to the same color pool.
        /// </summary>
        static ColorSeries colors = new ColorSeries(ColorArrayTypes.KeepTrackOfUsedColors);
        /// <summary>
        /// When true, the next windowed update sets the time axis minimum outright instead of only
        /// letting it grow.
        /// </summary>
        private bool should_resetCurrentMin = false;
        public TrendingView(TheEyeLogic handler, MultiViewGrid grid)
        {
            this.mvGrid = grid;
            this.handler = handler;
            // Clears the used-color tracking shared with every other instance, not just this one.
            colors.ResetUsedColors();
        }
        internal void BuildPlotModel(bool showGrid)
        {
            Model = new PlotModel();
            Model.Axes.Add(new DateTimeAxis() { Title = pmTAG, Key = pmTAG });
            // Removing before adding keeps repeated calls from attaching the handler twice.
            handler.SelectedPoints.CollectionChanged -= trendingPointsChanged;
            handler.SelectedPoints.CollectionChanged += trendingPointsChanged;
            Model.LegendOrientation = LegendOrientation.Horizontal;
            Model.LegendPosition = LegendPosition.BottomCenter;
            Model.LegendPlacement = LegendPlacement.Outside;
            if (showGrid)
                Model.Axes[0].MajorGridlineStyle = LineStyle.Dash;
            foreach (DataEntry point in handler.SelectedPoints)
                addTrendingPoint(point);
        }
        private void trendingPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Takes the shared TheEyeCharts lock around the change to the model.
            lock(TheEyeCharts.trendingViewLock)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (object point in e.NewItems)
                        addTrendingPoint(point as DataEntry);
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                    foreach (object item in e.OldItems)
                    {
                        DataEntry point = item as DataEntry;
                        LineSeries serie = getLineSeries(point.Name);
                        if (serie != null)
                        {
                            // Returns the series color to the shared pool so a later series can
                            // take it.
                            colors.ReleaseColor(serie.Color);
                            Model.Series.Remove(serie);
                            Axis axis = getAxis(serie.YAxisKey);
                            // An axis is dropped only after its last series is gone; other series
                            // keyed to it keep it.
                            if (getAxisSeries(serie.YAxisKey).Count == 0)
                                Model.Axes.Remove(axis);
                        }
                    }
                else
                    throw new InvalidOperationException();
                // Forces the control to pick up the changed series and axes.
                value_changed();
            }
        }
        /// <summary>
        /// Collects the series whose YAxisKey equals the given axis key.
        /// </summary>
        private List<LineSeries> getAxisSeries(string axis)
        {
            List<LineSeries> list = new List<LineSeries>();
            foreach (Series serie in Model.Series)
            {
                LineSeries ls = serie as LineSeries;
                if (ls.YAxisKey != axis)
                    continue;
                list.Add(ls);
            }
            return list;
        }
        private Axis getAxis(string key)
        {
            foreach (Axis axis in Model.Axes)
                if (axis.Key == key)
                    return axis;
            return null;
        }
        /// <summary>
        /// Finds a series by its Tag, which addTrendingPoint sets to the data point's Name.
        /// </summary>
        private LineSeries getLineSeries(string key)
        {
            foreach (Series series in Model.Series)
                if ((string)series.Tag == key)
                    return series as LineSeries;
            return null;
        }
        private void addTrendingPoint(DataEntry dp)
        {
            LineSeries serie = new LineSeries();
            serie.Color = colors.ElementAt(dp.Index);
            // Uses the header of the analog point bound to this name as the legend title, falling
            // back to the raw name.
            AnalogPoint target = handler.AnalogPoints.FirstOrDefault(e => e.BindingRegister == dp.Name);
            serie.Title = target != null ? target.HeaderName : dp.Name;
            serie.Tag = dp.Name;
            serie.XAxisKey = pmTAG;
            serie.CanTrackerInterpolatePoints = false;
            string axisKey = dp.Axis.ToString();
            // For example, an Axis value of "Atmosphere" becomes the key "AtmosphereMagnitude".
            if (axisKey == pmTAG)
                axisKey += "Magnitude";
            // Points with the same Axis share one value axis; a new one is created only for an
            // unseen key.
            if (getAxis(axisKey) == null)
                createLinearAxis(axisKey);
            serie.YAxisKey = axisKey;
            Model.Series.Add(serie);
        }
        /// <summary>
        /// Assigning null and then the same model makes the Plot control treat it as a new model
        /// and redraw.
        /// </summary>
        private void value_changed()
        {
            PlotModel original = Model;
            Model = null;
            Model = original;
        }
        /// <summary>
        /// Places the new axis at the lowest tier where the left side is free, else the right side,
        /// trying left first at each tier. With the time axis and one left axis at tier 0, the next
        /// axis goes right at tier 0, and the one after that goes left at tier 1. A given tier
        /// overrides the computed tier but not the side. If no free slot is found, the axis goes
        /// left at tier 0.
        /// </summary>
        private void createLinearAxis(string title, int? tier = null)
        {
            AxisPosition position = AxisPosition.Left;
            int height = 0;
            for (int i = 0; i < Model.Axes.Count; i++)
            {
                if (checkPositionTier(AxisPosition.Left, i))
                {
                    position = AxisPosition.Left;
                    height = i;
                    break;
                }
                else if (checkPositionTier(AxisPosition.Right, i))
                {
                    position = AxisPosition.Right;
                    height = i;
                    break;
                }
            }
            Model.Axes.Add(new LinearAxis { Position = position, Title = title, Key = title, PositionTier = !tier.HasValue ? height : tier.Value });
        }
        private bool checkPositionTier(AxisPosition position, int tier) => Model.Axes.FirstOrDefault(e => e.Position == position && e.PositionTier == tier) == null;
        /// <summary>
        /// Returns the highest PositionTier among the axes, or -1 when there are none.
        /// </summary>
        private int maxY()
        {
            int max = -1;
            foreach (Axis axis in Model.Axes)
                if (axis.PositionTier > max)
                    max = axis.PositionTier;
            return max;
        }
        internal bool GetResetCurrentMin() => should_resetCurrentMin;
        internal void SetResetCurrentMin(bool value) { should_resetCurrentMin = value; }
        internal void UpdateSeriesAndAxes()
        {
			foreach (DataEntry dp in handler.SelectedPoints)
			{
				LineSeries serie = getLineSeries(dp.Name);
				if(serie != null)
				{
                    string axisKey = dp.Axis.ToString();
                    if (axisKey == pmTAG)
                        axisKey += "Magnitude";
                    // The point's Axis has changed since its series was placed.
                    if (serie.YAxisKey != axisKey)
                    {
                        Axis oldAxis = getAxis(serie.YAxisKey);
                        var oldAxisPoints = getAxisSeries(serie.YAxisKey); int? position = oldAxis.PositionTier;
                        // If this series was the old axis's only one, that axis is removed and its
                        // tier is reused. Otherwise the tier is recomputed for the new axis.
                        if (oldAxisPoints.Count == 1 && oldAxisPoints.Contains(serie))
                            Model.Axes.Remove(oldAxis);
                        else
                            position = null;
                        var newAxis = getAxis(axisKey);
                        if (newAxis == null)
                            createLinearAxis(axisKey, position);
                        serie.YAxisKey = axisKey;
                        value_changed();
                    }
                    var collection = dp.Samples;
					// Locks the sample collection while its entries are copied into the series.
					lock(collection)
					{
                        serie.Points.Clear();
						foreach (RegEntry entry in dp.Samples)
							serie.Points.Add(new DataPoint(DateTimeAxis.ToDouble(entry.Moment), entry.Value));
					}
				}
			}
            ((IPlotModel)Model).Update(true);
            // When AS_X is false, the time axis shows a window that ends at the newest sample of
            // the first selected point and spans about PointCount samples.
            if (!mvGrid.AS_X)
            {
                var pmAxis = getAxis(pmTAG);
				try
				{
                    var target = mvGrid.Handler.SelectedPoints.FirstOrDefault();
                    if (target != null)
                    {
                        // With at least PointCount samples, the window starts at the sample
                        // PointCount back from the end; otherwise it starts at the first sample.
                        var point = target.Samples.Count >= mvGrid.PointCount
                                    ? target.Samples.ElementAtOrDefault(target.Samples.Count - mvGrid.PointCount)
                                    : target.Samples.FirstOrDefault();
                        if (point != null)
                        {
                            var lastRegEntry = mvGrid.Handler.SelectedPoints.First().Samples.Last();
                            var nextMaxValue = lastRegEntry.Moment;
                            pmAxis.Maximum = DateTimeAxis.ToDouble(nextMaxValue);
                            if (target.Samples.Count() < 3)
                                SetResetCurrentMin(true);
                            // With fewer samples than PointCount, the window width is extrapolated
                            // from the average spacing. For example, 10 samples spread over 9000
                            // ms with PointCount 50 give 9000 / 10 * 50 = 45000 ms before the
                            // newest sample.
                            double nextMinValue =
                                target.Samples.Count < mvGrid.PointCount
                                    ? DateTimeAxis.ToDouble(nextMaxValue.Subtract(new TimeSpan(0, 0, 0, 0, (int)((nextMaxValue - point.Moment).TotalMilliseconds / target.Samples.Count * mvGrid.PointCount))))
                                    : DateTimeAxis.ToDouble(point.Moment);
                            if (GetResetCurrentMin())
                            {
                                pmAxis.Minimum = nextMinValue;
                                SetResetCurrentMin(false);
                            }
                            else
                                pmAxis.Minimum = Math.Max(double.IsNaN(pmAxis.Minimum) ? 0 : pmAxis.Minimum, nextMinValue);
                        }
                    }
				} catch { SetResetCurrentMin(true); }
                // Clears any view range so the Minimum and Maximum set above take effect.
                pmAxis.Reset();
            }
            else
            {
                var pmAxis = getAxis(pmTAG);
                // When AS_X is true, the time axis spans all of its data instead.
                pmAxis.Maximum = pmAxis.DataMaximum;
                pmAxis.Minimum = pmAxis.DataMinimum;
                pmAxis.Reset();
            }
            // When AS_Y is true, every value axis is reset, and the time axis is reset only when
            // AS_X is also true.
            if (mvGrid.AS_Y)
            {
                foreach (var axis in Model.Axes)
                    if (axis.Key != pmTAG || mvGrid.AS_X)
                        Reset(axis);
            }
            // Redraws without updating the data again, since Update already ran above.
            Model.InvalidatePlot(false);
        }
    }
}
