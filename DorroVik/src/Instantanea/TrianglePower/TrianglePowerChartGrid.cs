/*
 * A white grid that places the quantities table and the triangle power chart side by side. Flags
 * given at construction decide which parts are added, and InitializeGrid creates one column per
 * enabled part. Columns are filled from left to right, so the chart moves to column 0 when the
 * table is off.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.Instantanea.TrianglePower
{
    [Obfuscation(Feature = "renaming")]
    public class TrianglePowerChartGrid : Grid
    {
        [Obfuscation(Feature = "renaming")]
        public TrianglePowerChart Chart { get; set; }
        public TrianglePowerQuantities Quantities { get; set; }

        private bool _quantitiesEnabled = true;
        private bool _chartEnabled = true;

        public TrianglePowerChartGrid(bool gridOn, bool tableOn  = true, bool chartOn = true)
        {
            this.Background = Brushes.White;
            _quantitiesEnabled = tableOn;
            _chartEnabled = chartOn;
            // Both controls are created even when disabled, and the chart is built with this
            // quantities control.
            Quantities = new TrianglePowerQuantities();

            /// Inicialize Chart
            Chart = new TrianglePowerChart(Quantities, gridOn);

            // This call must follow the flag assignments above, because InitializeGrid reads the
            // flags to decide the columns.
            InitializeGrid();

            int column = 0;
            if (_quantitiesEnabled)
            {
                SetColumn(Quantities, column++);
                this.Children.Add(Quantities);
            }
            if (_chartEnabled)
            {
                SetColumn(Chart, column);
                this.Children.Add(Chart);
            }
        }

        private void InitializeGrid()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;

            this.Children.Clear();

            // The table column uses the fixed width of TrianglePowerQuantities, and the chart
            // column takes all remaining space.
            if (_quantitiesEnabled)
                this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(TrianglePowerQuantities.QUANTITIES_WIDTH) });
            if (_chartEnabled)
                this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
        }
    }
}
