/*
 * Shows harmonic readings as a WPF grid that stacks a table above an OxyPlot column chart, both
 * built from the same harmonic orders and phase list. The outer grid only forwards redraw and
 * reset calls to its two children. The chart rebuilds its category axis from the orders and adds
 * one column series per phase, putting a THD category first when requested. Redraws and mouse
 * handling on the chart share one lock, so the series are never handled while they are being
 * rebuilt.
 */
namespace DorroVik.Instantanea.Harmonics
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using OxyPlot.Wpf;
    using DorroVik.DataView.Charts;

    public class HarmonicHistogram : Grid, IHarmonicsChart
    {
        internal HarmonicsTable Table { get; private set; }

        internal HarmonicHistogramChart Chart { get; private set; }

        /// <summary>
        /// Leaves Table and Chart null, so RedrawHarmonicsHistogram and ResetPlot do nothing on an
        /// instance built this way.
        /// </summary>
        public HarmonicHistogram()
        {
        }

        public HarmonicHistogram(List<int> orders, List<HarmonicsPhase> phaseList, string PlotName, bool showTHD, bool showTable, bool showChart)
        {
            RowDefinitions.Clear();
            // Row 0 takes the table's own height and row 1 gives the chart the rest; a collapsed
            // child leaves its row to the other.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Table = new HarmonicsTable(orders, phaseList, PlotName, showTHD);
            Chart = new HarmonicHistogramChart(orders, PlotName, showTHD);
            Table.Visibility = showTable ? Visibility.Visible : Visibility.Collapsed;
            Chart.Visibility = showChart ? Visibility.Visible : Visibility.Collapsed;
            Grid.SetRow(this.Table, 0);
            Grid.SetRow(Chart, 1);
            this.Children.Add(Table);
            this.Children.Add(Chart);
        }

        public void RedrawHarmonicsHistogram(List<HarmonicsPhase> harmList, bool showTHD)
        {
            Chart?.RedrawHarmonicsHistogram(harmList, showTHD);
            Table?.RedrawHarmonicsHistogram(harmList, showTHD);
        }

        public System.Windows.UIElement GetUIContent()
        {
            return this;
        }

        public void ResetPlot(List<int> orders, List<HarmonicsPhase> harmList, string PlotName, bool showTHD)
        {
            Chart?.ResetPlot(orders, harmList, PlotName, showTHD);
            Table?.ResetPlot(orders, harmList, PlotName, showTHD);
        }
    }

    internal class HarmonicHistogramChart : Plot
    {
        private const string THDLabel = "THD";

        internal PlotModel plot { get; set; }

        /// <summary>
        /// Shared by OnMouseDown and RedrawHarmonicsHistogram, so a click is not handled while the
        /// series list is being cleared and refilled.
        /// </summary>
        private object _syncObject = new object();
        public HarmonicHistogramChart(List<int> orders, string PlotName, bool showTHD)
        {
            this.plot = new PlotModel { LegendPosition = LegendPosition.RightTop, LegendPlacement = LegendPlacement.Outside };

            this.plot.Axes.Add(new CategoryAxis { ItemsSource = this.GetXSource(orders, showTHD), LabelField = "Label", IsZoomEnabled = false, IsPanEnabled = false });
            // Percent scale that cannot pan or zoom below 0 or above 100, with no padding under
            // the lowest column.
            this.plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0, AbsoluteMinimum = 0, AbsoluteMaximum = 100, Title = "%" });

            this.Model = plot;

            this.Model.LegendPlacement = LegendPlacement.Outside;
            this.Model.LegendPosition = LegendPosition.RightTop;

            if (PlotName != null)
            {
                this.plot.Title = PlotName;
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            lock (_syncObject)
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Builds the category labels in the order given. With THD, an entry of index 0 labelled
        /// THD is added and the list is sorted by index, so orders [5, 3] become the categories
        /// THD, 3, 5. Without THD the orders keep their given order.
        /// </summary>
        private IEnumerable GetXSource(List<int> orders, bool showTHD = false)
        {
            List<TwoProperties<int, string>> sourceX = orders.Select(x => new TwoProperties<int, string>(x, x.ToString()))
                .ToList();

            if (showTHD)
            {
                sourceX.Add(new TwoProperties<int, string>(0, THDLabel));
                return sourceX.OrderBy(x => x.Index);
            }

            return sourceX;
        }

        private void AddSeries(HarmonicsPhase harm, bool showTHD)
        {
            // FilteredValues builds a new collection on each get, so adding THD here leaves the
            // phase's Values unchanged. A phase without a THD reading gets a NaN THD, which is not
            // drawn but keeps its columns under their orders.
            var value = harm.FilteredValues;

            if (showTHD && value != null)
            {
                value.Add(!string.IsNullOrEmpty(harm.THDAddress) && harm.THDValue != null ? harm.THDValue : new HarmonicsValue(0, double.NaN));
                // Sorting by index moves the THD value, which has index 0, to the front so it
                // lines up with the THD category from GetXSource.
                value = value.OrderBy(x => x.Index).ToObservableCollection<HarmonicsValue>();
            }
            // Adds full alpha to the numeric colour value, so a phase colour of 0x0000FF becomes
            // the opaque 0xFF0000FF.
            this.plot.Series.Add(new ColumnSeries
            {
                Title = harm.LocalizedName.StringLocalizavel(),
                ItemsSource = value,
                ValueField = "Value",
                ColumnWidth = 0.8,
                FillColor = OxyColor.FromUInt32(0xFF000000 + (uint)harm.ColumnColor),
                TrackerFormatString = HarmonicMemberChartView.TRACKER_FORMAT
            });
        }

        public void RedrawHarmonicsHistogram(List<HarmonicsPhase> harmList, bool showTHD)
        {
            lock (_syncObject)
            {
                // The model is detached while its series are replaced and reattached afterwards.
                // RefreshPlot(true) then asks the chart to refresh and read the new items sources.
                this.Model = null;
                this.plot.Series.Clear();
                foreach (var harm in harmList)
                {
                    this.AddSeries(harm, showTHD);
                }

                this.Model = plot;
                this.RefreshPlot(true);
            }
        }

        public System.Windows.UIElement GetUIContent()
        {
            return this;
        }

        public void ResetPlot(List<int> orders, List<HarmonicsPhase> harmList, string PlotName, bool showTHD)
        {
            // The title is set here even when PlotName is null. The axes are rebuilt so that a
            // changed order list gets new categories before the redraw.
            this.plot.Title = PlotName;
            this.plot.Axes.Clear();
            this.plot.Axes.Add(new CategoryAxis { ItemsSource = this.GetXSource(orders, showTHD), LabelField = "Label", IsZoomEnabled = false, IsPanEnabled = false });
            this.plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MinimumPadding = 0, AbsoluteMinimum = 0, AbsoluteMaximum = 100, Title = "%" });
            RedrawHarmonicsHistogram(harmList, showTHD);
        }
    }
}
