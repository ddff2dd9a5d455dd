/*
 * Read-only WPF grid that shows harmonic values as a table: one row per phase, a phase-name
 * column, an optional THD column and one column per harmonic order. ResetPlot rebuilds the columns
 * and then the rows. RedrawHarmonicsHistogram rebuilds only the rows, so its data must fit the
 * current columns. Both write into one DataTable whose default view the grid displays.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System;
using System.Linq;

namespace DorroVik.Instantanea.Harmonics
{
    class HarmonicsTable : DataGrid, IHarmonicsChart {

        private const string THDLabel = "THD";
        private const string NaNLabel = "---";

        private DataTable dt;

        /// <summary>
        /// Turns off reordering, adding, deleting and sorting, so the grid only displays what the
        /// table holds.
        /// </summary>
        public HarmonicsTable(List<int> list, List<HarmonicsPhase> harmList, String plotName, bool showTHD)
        {
            this.CanUserReorderColumns = false;
            this.CanUserAddRows = false;
            this.CanUserDeleteRows = false;
            this.CanUserSortColumns = false;
            this.dt = new DataTable();            
            ResetPlot(list, harmList, plotName, showTHD);

            // The grid binds to the table's live view, so later row rebuilds show without
            // rebinding; ResetPlot rebinds after a column rebuild.
            this.ItemsSource = dt.DefaultView;

        }

        /// <summary>
        /// Clears every row before adding new ones, so repeated calls replace the table's contents
        /// instead of adding to them.
        /// </summary>
        public void RedrawHarmonicsHistogram(List<HarmonicsPhase> harmList, bool showTHD) {
            dt.Rows.Clear();
            
            harmList.ForEach(h => { AddSeries(h, showTHD); });

        }

        /// <summary>
        /// Phases whose FilteredValues is null get no row. Values use the "0.##" format, so 3.14159
        /// shows as 3.14 and 2.0 as 2.
        /// </summary>
        private void AddSeries(HarmonicsPhase h, bool showTHD) {
            if(h.FilteredValues != null) { 
                List<object> li = new List<object>();
                li.Add(h.LocalizedName.StringLocalizavel());
                if (showTHD) {
                    // A missing or NaN THD shows as "---". Pass the same showTHD that ResetPlot
                    // used, or every value in the row shifts by one column.
                    li.Add(h.THDValue != null && !double.IsNaN(h.THDValue.Value) ? h.THDValue.Value.ToString("0.##") : NaNLabel);
                }
                // The number of values must not exceed the number of order columns, or
                // DataTable.Rows.Add throws. Fewer values leave the trailing cells without a
                // value.
                li = li.Concat(h.FilteredValues.Select(x => x.Value.ToString("0.##"))).ToList();
                dt.Rows.Add(li.ToArray());
            }
        }

        public UIElement GetUIContent() {
            return this;
        }

        /// <summary>
        /// Each order becomes a column named by its number, so a repeated order makes DataTable
        /// throw DuplicateNameException. Columns are rebuilt before the rows so the new rows match
        /// the new schema.
        /// </summary>
        public void ResetPlot(List<int> orders, List<HarmonicsPhase> harmList, String PlotName, bool showTHD) {
            dt.Columns.Clear();
                       
            dt.Columns.Add(new DataColumn { ColumnName = "HARMONICOS_Fase".StringLocalizavel(), Caption = "HARMONICOS_Fase".StringLocalizavel() });
            if (showTHD) {
                dt.Columns.Add(new DataColumn { Caption = THDLabel, ColumnName = THDLabel });
            }

            foreach (int i in orders)
                dt.Columns.Add(new DataColumn { Caption = i.ToString(), ColumnName = i.ToString() });

            RedrawHarmonicsHistogram(harmList, showTHD);

            // Setting null first makes the next assignment a real change, so the grid regenerates
            // its columns. Assigning the same view again on its own would not.
            this.ItemsSource = null;
            this.ItemsSource = dt.DefaultView;
        }
    }
}
