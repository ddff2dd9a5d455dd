/*
 * Builds a WPF report page for voltage-unbalance data from a blob. The constructor wraps the blob
 * in ANEELUnbalanceReportLogic, and every later step reads from that one object. Both OxyPlot
 * charts are added only when the logic reports the data as drawable. The header text, the
 * average/maximum/95th value table and the reference limit are filled in every case. The comment
 * panel's visibility is the single state behind the IReportWithComments members.
 */
using DorroVik.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for ANEELUnbalanceReportView.xaml
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public partial class ANEELUnbalanceReportView : Grid, IReportWithComments
    {
        private const double GRAPH_WIDTH = 700;
        private const double GRAPH_HEIGHT = 300;
        private ANEELUnbalanceReportLogic _logic;

        public string AreaName => _logic.DataSource.AreaName;
        /// <summary>
        /// Falls back to a fixed Portuguese "data not available" message when the equipment entry
        /// is null.
        /// </summary>
        private string EquipName
        {
            get
            {
                if (_logic.DataSource.EquipmentDescription.Equipamento == null)
                    return "Dados não disponíveis";

                return _logic.DataSource.EquipmentDescription.Equipamento.Name;
            }
        }

        /// <summary>
        /// Returns a single space rather than an empty string when there is no model, which keeps
        /// the spacing of the joined header text.
        /// </summary>
        private string GetModel() => _logic.DataSource.EquipmentDescription.Modelo != null ?
            _logic.DataSource.EquipmentDescription.Modelo.Name :
            " ";

        /// <summary>
        /// Prefers the extended serial; otherwise uses the numeric serial, and shows "-" when it is
        /// 0.
        /// </summary>
        private string Serial => _logic.DataSource.ExtendedSerialNumber ??
                                (_logic.DataSource.SerialNumber != 0 ? $"{_logic.DataSource.SerialNumber}" : "-");

        /// <summary>
        /// Uses strict "greater than" checks on truncated values. For example, 90 s gives 1 min,
        /// 3600 s gives "60 min" because 60 / 60 is not above 1, and 7200 s gives "2 h".
        /// </summary>
        private string AdjustTime(float seconds)
        {
            if (seconds / 60 > 1)
            {
                int minutes = (int)seconds / 60;
                if (minutes / 60 > 1)
                {
                    int hours = minutes / 60;
                    return $"{hours} h";
                }
                return $"{minutes} min";
            }
            return $"{seconds:0.##} s";
        }

        public ANEELUnbalanceReportView(SuperBlob blob)
        {
            InitializeComponent();
            _logic = new ANEELUnbalanceReportLogic(blob);
            if (_logic.IsChartDrawable)
            {
                DrawUnbChart();
                DrawDistributionChart();
            }
            WriteBlobInformation();
            DrawMaxAvgTable();
            GetRefLimit();
            txtProdist.Text = $"{Utils.StringLocalizavel("PARAM_RelatorioDesequilibrio_Prodist")} {Utils.StringLocalizavel("PARAM_Prodist")}";
        }

        private void DrawMaxAvgTable()
        {
            string decimalPreference = _logic.CheckDecimalPreference(false);
            // Pass i = 1 builds the label column and pass i = 2 builds the value column. Each pass
            // places a two-row grid in row 0 of gridIndValues at column i.
            for (int i = 1; i <= 2; i++)
            {
                Grid table = new Grid();
                table.RowDefinitions.Add(new RowDefinition());
                table.RowDefinitions.Add(new RowDefinition());
                for (int j = 0; j < 2; j++)
                {
                    var cell = new TextBlock
                    {
                        Text = i == 1 ?
                        j == 0 ? "Média" : "Máximo" :
                        j == 0 ? string.Format(decimalPreference, _logic.UnbData.Average()) :
                        string.Format(decimalPreference, _logic.UnbData.Max()),
                        HorizontalAlignment = HorizontalAlignment.Center
                    };
                    Grid.SetColumn(cell, i);
                    Grid.SetRow(cell, j);
                    table.Children.Add(cell);
                }
                var border = new Border
                {
                    BorderThickness = i == 1 ? new Thickness(1, 1, 0, 0) : new Thickness(1, 1, 1, 0),
                    BorderBrush = Brushes.Black,
                    Child = table
                };
                border.SetValue(Grid.ColumnProperty, i);
                border.SetValue(Grid.RowProperty, 0);
                gridIndValues.Children.Add(border);
            }

            // Row 1 holds an empty bordered cell under the labels and the 95th value under the
            // numbers.
            Border leftBorder = new Border();
            leftBorder.BorderThickness = new Thickness(1, 1, 0, 1);
            leftBorder.BorderBrush = Brushes.Black;
            leftBorder.SetValue(Grid.ColumnProperty, 1);
            leftBorder.SetValue(Grid.RowProperty, 1);
            gridIndValues.Children.Add(leftBorder);

            Border rightBorder = new Border();
            rightBorder.BorderThickness = new Thickness(1, 1, 1, 1);
            rightBorder.BorderBrush = Brushes.Black;
            TextBlock tb95 = new TextBlock();
            rightBorder.SetValue(Grid.ColumnProperty, 2);
            rightBorder.SetValue(Grid.RowProperty, 1);
            tb95.Text = string.Format(decimalPreference, _logic.Unb95);
            tb95.HorizontalAlignment = HorizontalAlignment.Center;
            rightBorder.Child = tb95;
            gridIndValues.Children.Add(rightBorder);
        }

        private void WriteBlobInformation()
        {
            txtAreaName.Text = AreaName;
            txtNumSerie.Text = EquipName + " " + GetModel() + " " + Serial;
            txtIntRegistros.Text = $"{_logic.LogInterval}";
            // Uses the first and last timestamps as the period bounds, so TimeStamps must hold at
            // least one entry.
            txtPeriodDate.Text = $"{_logic.TimeStamps.First()} {Utils.StringLocalizavel("Faltas_PreposicaoAte")} {_logic.TimeStamps.Last()}";
            txtTotalRecords.Text = $"{_logic.RecordCount}";
        }

        private void GetRefLimit()
        {
            // A nominal-voltage setting of 0 selects 3; any other value selects 2. It is shown
            // with two decimals in the current culture, such as "3.00" or "3,00".
            double refLimit;
            if (Properties.Aneel.Default.DisturbancesNominalVoltage == 0)
                refLimit = 3;
            else
                refLimit = 2;
            txtReferenceFDVal.Text = refLimit.ToString("F2", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Both chart methods size their plots with the same width and height constants, and they
        /// run only when IsChartDrawable is true.
        /// </summary>
        private void DrawUnbChart()
        {
            OxyPlot.Wpf.Plot plot = new OxyPlot.Wpf.Plot();
            plot.Background = Brushes.Transparent;
            plot.Model = _logic.UnbChart.plot;
            plot.Width = GRAPH_WIDTH;
            plot.Height = GRAPH_HEIGHT;
            gridUnbChart.Children.Add(plot);
        }

        private void DrawDistributionChart()
        {
            OxyPlot.Wpf.Plot plot = new OxyPlot.Wpf.Plot();
            plot.Background = Brushes.Transparent;
            plot.Model = _logic.DistributionChart.plot;
            plot.Width = GRAPH_WIDTH;
            plot.Height = GRAPH_HEIGHT;
            gridDistChart.Children.Add(plot);
        }

        /// <summary>
        /// Shows the comment panel and replaces its text, which makes IsCommentEnabled return true.
        /// </summary>
        public void ReloadWithComments(string comments)
        {
            stkComments.Visibility = Visibility.Visible;
            txtComments.Text = comments;
        }

        /// <summary>
        /// Collapses the panel but keeps its text, so GetCurrentComments still returns the last
        /// comments.
        /// </summary>
        public void HideComments()
        {
            stkComments.Visibility = Visibility.Collapsed;
        }

        public string GetCurrentComments()
        {
            return txtComments.Text;
        }

        public bool IsCommentEnabled
        {
            get
            {
                return stkComments.Visibility == Visibility.Visible;
            }
        }
    }
}
