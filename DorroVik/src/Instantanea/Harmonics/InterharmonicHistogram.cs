/*
 * Stacks an interharmonics table above a column chart in a two-row grid, and forwards every redraw
 * or reset to both so they show the same phases and orders. The full constructor builds both
 * children from the same orders and phase list. Each child can be collapsed on its own through
 * showTable and showChart. GetUIContent hands back the grid itself as the element to display.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Wpf;

namespace DorroVik.Instantanea.Harmonics
{
    public class InterharmonicHistogram : Grid, IInterharmonicsChart
    {
        internal InterharmonicsTable Table { get; private set; }
        internal InterharmonicHistogramChart Chart { get; private set; }

        public InterharmonicHistogram() { }
        public InterharmonicHistogram(List<int> orders, List<InterharmonicsPhase> phaseList, string PlotName, bool showTID, bool showTable, bool showChart)
        {
            // Row 0 sizes to the table's height, and row 1 gives the chart all the remaining
            // space.
            this.RowDefinitions.Clear();
            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            Table = new InterharmonicsTable(orders, phaseList, PlotName, showTID);
            Chart = new InterharmonicHistogramChart(orders, PlotName, showTID);

            Table.Visibility = showTable ? Visibility.Visible : Visibility.Collapsed;
            Chart.Visibility = showChart ? Visibility.Visible : Visibility.Collapsed;

            SetRow(Table, 0);
            SetRow(Chart, 1);

            Children.Add(Table);
            Children.Add(Chart);
        }

        public void RedrawInterharmonicsHistogram(List<InterharmonicsPhase> harmList, bool showTID)
        {
            // The null checks cover the parameterless constructor, which creates neither child.
            if (Chart != null)
                Chart.RedrawInterharmonicsHistogram(harmList, showTID);
            if (Table != null)
                Table.RedrawInterharmonicsHistogram(harmList, showTID);
        }

        public System.Windows.UIElement GetUIContent()
        {
            return this;
        }

        public void ResetPlot(List<int> orders, List<InterharmonicsPhase> harmList, string PlotName, bool showTID)
        {
            if (Chart != null)
                Chart.ResetPlot(orders, harmList, PlotName, showTID);
            if (Table != null)
                Table.ResetPlot(orders, harmList, PlotName, showTID);
        }
    }
}
