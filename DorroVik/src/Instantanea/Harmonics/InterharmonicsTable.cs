/*
 * Shows the same phases as the chart in a grid: a phase-name column, an optional TID column and
 * one text column per order, with one row per phase. ResetPlot rebuilds both columns and rows,
 * while RedrawInterharmonicsHistogram refreshes only the rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Controls;
using System.Windows;

namespace DorroVik.Instantanea.Harmonics
{
    internal class InterharmonicsTable : DataGrid, IInterharmonicsChart
    {
        private const string TIDLabel = "TID";
        private const string NaNLabel = "---";
        private DataTable dt;

        public InterharmonicsTable(List<int> list, List<InterharmonicsPhase> harmList, string plotName, bool showTID)
        {
            this.CanUserReorderColumns = false;
            this.CanUserAddRows = false;
            this.CanUserDeleteRows = false;
            this.CanUserSortColumns = false;

            dt = new DataTable();
            // Columns and rows are built before ItemsSource is set, so the grid binds already
            // filled; ResetPlot rebinds after a column rebuild.
            ResetPlot(list, harmList, plotName, showTID);

            this.ItemsSource = dt.DefaultView;
        }

        public void RedrawInterharmonicsHistogram(List<InterharmonicsPhase> harmList, bool showTID)
        {
            // Only the rows are replaced and the columns set by ResetPlot stay, so showTID must
            // match the value used there.
            dt.Rows.Clear();
            harmList.ForEach(h => AddSeries(h, showTID));
        }
        private void AddSeries(InterharmonicsPhase h, bool showTID)
        {
            if (h.FilteredValues != null)
            {
                List<object> val = new List<object>();
                val.Add(h.LocalizedName.StringLocalizavel());
                // Readings are formatted with up to two decimals, so 3.14159 shows as 3.14. A
                // missing or NaN TID shows as ---.
                if (showTID) val.Add(h.TIDValue != null && !double.IsNaN(h.TIDValue.Value) ? h.TIDValue.Value.ToString("0.##") : NaNLabel);
                // Cells fill the columns by position, so FilteredValues must hold the orders in
                // column order. DataRowCollection.Add throws when there are more values than
                // columns.
                val = val.Concat(h.FilteredValues.Select(x => x.Value.ToString("0.##"))).ToList();
                dt.Rows.Add(val.ToArray());
            }
        }
        public UIElement GetUIContent()
        {
            return this;
        }

        public void ResetPlot(List<int> orders, List<InterharmonicsPhase> harmList, string PlotName, bool showTID)
        {
            dt.Columns.Clear();
            dt.Columns.Add(new DataColumn() { ColumnName = "HARMONICOS_Fase".StringLocalizavel(), Caption = "HARMONICOS_Fase".StringLocalizavel() });
            if (showTID)
                dt.Columns.Add(new DataColumn() { Caption = TIDLabel, ColumnName = TIDLabel });
            orders.ForEach(i => dt.Columns.Add(new DataColumn() { Caption = i.ToString(), ColumnName = i.ToString() }));
            RedrawInterharmonicsHistogram(harmList, showTID);

            // Setting ItemsSource to null first forces a rebind even though the same view is
            // assigned again, so the grid picks up the new column set.
            this.ItemsSource = null;
            this.ItemsSource = dt.DefaultView;
        }
    }
}
