/*
 * Draws one colored column series per phase on a category axis of harmonic orders, with an
 * optional TID category, against a 0 to 100 percent value axis. The constructor and ResetPlot
 * build the axes from the order list. RedrawInterharmonicsHistogram rebuilds the series from each
 * phase's filtered values. Columns land on categories by position, so the value order in each
 * series must match the label order that GetXSource produces. Redraws and mouse presses share one
 * lock.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Wpf;

using DorroVik.DataView.Charts;

namespace DorroVik.Instantanea.Harmonics
{
    internal class InterharmonicHistogramChart : Plot
    {
        private const string TIDLabel = "TID";
        internal PlotModel plot { get; set; }
        /// <summary>
        /// Both RedrawInterharmonicsHistogram and OnMouseDown hold this lock, so mouse handling
        /// does not run in the middle of a series rebuild.
        /// </summary>
        private object _syncObject = new object();

        public InterharmonicHistogramChart(List<int> orders, string PlotName, bool showTID)
        {
            plot = new PlotModel()
            {
                LegendPosition = LegendPosition.RightTop,
                LegendPlacement = LegendPlacement.Outside
            };

            plot.Axes.Add(new CategoryAxis()
            {
                ItemsSource = GetXSource(orders, showTID),
                LabelField = "Label",
                IsZoomEnabled = false,
                IsPanEnabled = false,
            });
            // The value axis cannot be panned or zoomed past 0 to 100 percent, and a
            // MinimumPadding of 0 keeps the columns starting at the axis floor.
            plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                AbsoluteMinimum = 0,
                AbsoluteMaximum = 100,
                Title = "%",
            });

            this.Model = plot;
            this.Model.LegendPlacement = LegendPlacement.Outside;
            this.Model.LegendPosition = LegendPosition.RightTop;

            if (PlotName != null)
                plot.Title = PlotName;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            lock (_syncObject)
                base.OnMouseDown(e);
        }

        private IEnumerable GetXSource(List<int> orders, bool showTID = false)
        {
            // Labels follow the orders in the sequence given. Index is kept only for the TID sort
            // below.
            var XSource = orders.Select(x => new { Index = x, Label = x.ToString() }).ToList();
            if (showTID)
            {
                // TID takes index 0 so the sort puts it first; for example, orders 3 and 5 with
                // TID give the labels TID, 3, 5.
                XSource.Add(new { Index = 0, Label = TIDLabel });
                return XSource.OrderBy(x => x.Index);
            }
            return XSource;
        }

        private void AddSeries(InterharmonicsPhase harm, bool showTID)
        {
            ObservableCollection<InterharmonicsValue> values = harm.FilteredValues;
            // FilteredValues is a fresh copy, so adding TID here leaves the phase's Values
            // unchanged. Values are re-sorted to match the sorted category labels. A phase without
            // a TID reading gets a NaN TID, which is not drawn but keeps its columns under their
            // orders.
            if (showTID && values != null)
            {
                values.Add(!string.IsNullOrEmpty(harm.TIDAddress) && harm.TIDValue != null ? harm.TIDValue : new InterharmonicsValue(0, double.NaN));
                values = values.OrderBy(x => x.Index).ToObservableCollection();
            }

            plot.Series.Add(new ColumnSeries()
            {
                Title = harm.LocalizedName.StringLocalizavel(),
                ItemsSource = values,
                ValueField = "Value",
                ColumnWidth = 0.8,
                FillColor = OxyColor.FromUInt32(0xFF000000 + (uint)harm.ColumnColor),
                TrackerFormatString = HarmonicMemberChartView.TRACKER_FORMAT,
            });
        }

        public void RedrawInterharmonicsHistogram(List<InterharmonicsPhase> harmList, bool showTID)
        {
            lock (_syncObject)
            {
                // The model is detached while the series are cleared and re-added. It is then
                // reattached and refreshed with the data-update flag set, so each ItemsSource is
                // read again.
                this.Model = null;

                plot.Series.Clear();

                harmList.ForEach(h => AddSeries(h, showTID));

                this.Model = plot;
                this.RefreshPlot(true);
            }
        }

        public System.Windows.UIElement GetUIContent()
        {
            return this;
        }

        public void ResetPlot(List<int> orders, List<InterharmonicsPhase> harmList, string PlotName, bool showTID)
        {
            // The axes are replaced rather than edited, because the category labels depend on both
            // the orders and whether TID is shown. The series are then rebuilt to fit the new
            // axes.
            plot.Title = PlotName;

            plot.Axes.Clear();
            plot.Axes.Add(new CategoryAxis()
            {
                ItemsSource = GetXSource(orders, showTID),
                LabelField = "Label",
                IsZoomEnabled = false,
                IsPanEnabled = false,
            });
            plot.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                MinimumPadding = 0,
                AbsoluteMinimum = 0,
                AbsoluteMaximum = 100,
                Title = "%",
            });

            RedrawInterharmonicsHistogram(harmList, showTID);
        }
    }
}
