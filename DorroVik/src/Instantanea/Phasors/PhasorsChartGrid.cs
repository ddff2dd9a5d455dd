/*
 * Lays out the phasor view as a WPF grid: an optional fixed-width quantities column beside an
 * optional chart column, with a 40-unit scale strip under the chart. The constructor records the
 * flags and builds the rows and columns. It then creates the quantities panel and the scale before
 * the chart, because the chart is given both. All three parts are created even when they are not
 * added to the grid, so Chart, Quantities and ScaleInfo are never null after construction.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorroVik.Controls.PhasorsScale;
namespace DorroVik.Instantanea.Phasors
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class PhasorsChartGrid : Grid, INotifyPropertyChanged
    {
        #region Class variables
        private bool _tableOn;
        private bool _chartOn;
        private bool _gridOn;
        #endregion

        #region Properties
        [System.Reflection.Obfuscation(Feature = "renaming")]
        public PhasorsChart Chart { get; set; }

        public PhasorsChartQuantities Quantities { get; set; }

        public PhasorsScale ScaleInfo { get; set; }
        #endregion

        #region Constructor
        public PhasorsChartGrid(bool gridOn, bool tableOn = true, bool chartOn = true)
        {
            // Backgroung e limpeza da grid
            this.Background = Brushes.White;

            _tableOn = tableOn;
            _chartOn = chartOn;
            _gridOn = gridOn;

            // Must come after the flag assignments, because InitializeGrid reads _tableOn and
            // _chartOn to decide which columns exist.
            InitializeGrid();

            // Instanciando o visualizador de quantitativos (antiga tabela)
            this.Quantities = new PhasorsChartQuantities();

            // Componente que exibe a informação de escala
            this.ScaleInfo = new PhasorsScale();

            // Instanciando e exibindo o gráfico (Chart)
            this.Chart = new PhasorsChart(Quantities, ScaleInfo, gridOn);
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Chart"));

            // The column index is shared between the parts. With the table on, quantities take
            // column 0 and the chart takes column 1; with it off, the chart moves to column 0.
            // This matches the columns created in InitializeGrid.
            int column = 0;

            if (tableOn)
            {
                SetColumn(this.Quantities, column++);
                Children.Add(this.Quantities);
            }

            if (chartOn)
            {
                SetColumn(this.Chart, column);
                Children.Add(this.Chart);

                // The scale sits in the second row under the chart, in the chart's column.
                SetRow(this.ScaleInfo, 1);
                SetColumn(this.ScaleInfo, column);
                Children.Add(this.ScaleInfo);
            }
        }
        #endregion

        #region Others
        public event PropertyChangedEventHandler PropertyChanged;

        private void InitializeGrid()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            base.Children.Clear();

            // Criando as colunas: 2 - Modo com tabela
            if (_tableOn)
                base.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(PhasorsChartQuantities.QUANTITIES_WIDTH) });
            // The chart column has default star width, so it takes whatever width the fixed
            // quantities column leaves.
            if (_chartOn)
                base.ColumnDefinitions.Add(new ColumnDefinition());

            // Criando as linhas
            base.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(100, GridUnitType.Star)
            });
            // Row 0 is star-sized, so the chart takes all the height left after this 40-unit scale
            // row.
            base.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40) });

        }
        #endregion
    }
}
