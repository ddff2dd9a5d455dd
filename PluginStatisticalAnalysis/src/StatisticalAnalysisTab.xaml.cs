using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik;
using DorroVik.Data;
using Fluent;

namespace PluginStatisticalAnalysis
{
    /// <summary>
    /// The plug-in's ribbon tab: opens a BLB into a DataGrid, enters the expression symbol by
    /// symbol and evaluates it. Each operator button shows its operator's label and is enabled
    /// only where the operator's group may follow the last symbol (LastSymbolToBooleanConverter).
    /// </summary>
    public partial class StatisticalAnalysisTab : RibbonTabItem, INotifyPropertyChanged
    {
        private readonly ChartTab chartTab;
        private DataGrid dataGrid;

        public DataGrid DataGrid
        {
            get => dataGrid;
            set
            {
                dataGrid = value;
                dataGrid.Operators.CollectionChanged += (s, e) => OnPropertyChanged(nameof(Type));
                OnPropertyChanged(nameof(Type));
            }
        }

        public GroupType Type => DataGrid?.Operators.ActualOperator ?? GroupType.Empty;
        internal Action<Grid> GridBuilder { get; set; }
        internal Action GridDestroyer { get; set; }

        public StatisticalAnalysisTab(ChartTab chartTab)
        {
            InitializeComponent();
            this.chartTab = chartTab;
            Header = Properties.Resources.PLUGIN_StatisticalAnalysis;
            chartTab.Header = Properties.Resources.LABEL_MinMaxAvgChart;
            chartTab.BotaoCriaGrafico.Header = Properties.Resources.LABEL_MinMaxAvgChart;
            OpenButton.Header = Properties.Resources.LABEL_OpenBlob;
            EvaluateButton.Header = Properties.Resources.LABEL_Evaluate;
            DeleteButton.Header = Properties.Resources.LABEL_DeleteSymbol;
            ScalarButton.Header = Properties.Resources.LABEL_Scalar;

            var converter = new LastSymbolToBooleanConverter();
            EnableAfter(ScalarButton, GroupType.Constant, converter);
            foreach (RibbonGroupBox group in Groups)
            {
                foreach (var item in group.Items)
                {
                    if (item is Fluent.Button button && button.Tag is OperatorType type)
                    {
                        OperatorBase op = OperatorCollection.Create(type);
                        button.Header = op.Label;
                        EnableAfter(button, op.Group, converter);
                    }
                }
            }
        }

        private void EnableAfter(FrameworkElement element, GroupType group, IValueConverter converter)
        {
            element.SetBinding(IsEnabledProperty, new Binding(nameof(Type)) { Source = this, Converter = converter, ConverterParameter = group });
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            PowerOpenDialog dlgOpen = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.BLB, Properties.Resources.LABEL_OpenBlob, false);
            if (dlgOpen.Execute != true)
                return;

            try
            {
                SuperBlob blob = SuperBlob.ProtoOpen(dlgOpen.FileName, true);
                if (blob == null)
                    return;
                DataGrid = new DataGrid(blob);
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.ERROR_Erro);
                return;
            }
            finally
            {
                // ProtoOpen puts up a busy status that nothing after it in this tab replaces.
                DorroVik.Utils.ClearStatus();
            }

            GridBuilder(DataGrid);
            chartTab.loadBlob(DataGrid);
        }

        private void Evaluate_Click(object sender, RoutedEventArgs e)
        {
            DataGrid?.Evaluate();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (DataGrid != null && DataGrid.Operators.Count > 0)
                DataGrid.Operators.RemoveAt(DataGrid.Operators.Count - 1);
        }

        private void Operator_Click(object sender, RoutedEventArgs e)
        {
            DataGrid.Operators.Add(OperatorCollection.Create((OperatorType)((FrameworkElement)sender).Tag));
        }

        private void Scalar_Click(object sender, RoutedEventArgs e)
        {
            if (float.TryParse(ScalarText.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out float value))
                DataGrid.Operators.Add(new Scalar(value));
            else
                MessageBox.Show(Properties.Resources.ERROR_InvalidNumber, Properties.Resources.ERROR_Erro);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
