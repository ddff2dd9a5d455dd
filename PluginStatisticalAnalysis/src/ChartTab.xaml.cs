/*
 * Ribbon tab that enables its chart button only when a loaded grid's data source yields headers,
 * and on click hands a min/max/average chart view to the ChartMaker callback. A static flag shared
 * by all instances decides whether a click re-sends the last chart or builds a new one, so
 * loadBlob must run before a chart can be built.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fluent;

namespace PluginStatisticalAnalysis
{
    public partial class ChartTab : RibbonTabItem
    {
        /// <summary>
        /// Static, so every ChartTab shares it; the constructor sets it to 1.
        /// </summary>
        public static int exists;
        private MinMaxAvgChartView chart;
        private ChartLogic logic;

        public DataGrid DataGrid { get; set; }
        /// <summary>
        /// Falls back to GroupType.Empty when no grid is loaded.
        /// </summary>
        public GroupType Type => DataGrid?.Operators.ActualOperator ?? GroupType.Empty;
        public Action<object> ChartMaker { get; set; }
        internal Action<Grid> GridBuilder { get; set; }
        internal Action GridDestroyer { get; set; }

        public ChartTab()
        {
            InitializeComponent();
            IsEnabled = false;
            exists = 1;
        }

        public void loadBlob(DataGrid d)
        {
            DataGrid = d;
            try
            {
                logic = new ChartLogic(d.logic.DataSource);
            }
            catch (FormatException)
            {
                // A format failure leaves logic and the enabled state as any earlier load set
                // them.
                return;
            }

            if (logic.Headers.Count() > 0)
            {
                BotaoCriaGrafico.IsEnabled = true;
                IsEnabled = true;
            }
            else
            {
                BotaoCriaGrafico.IsEnabled = false;
                IsEnabled = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (exists == 0)
            {
                // At 0, the previously built chart is re-sent without rebuilding, and it may still
                // be null.
                ChartMaker(new object[] { chart });
                exists = 1;
                return;
            }
            // The null check covers a click before any load succeeded.
            if (logic != null && logic.Headers.Count() > 0)
            {
                chart = new MinMaxAvgChartView(DataGrid.logic.DataSource, this);
                ChartMaker(new object[] { chart });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
