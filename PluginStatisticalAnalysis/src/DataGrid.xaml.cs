using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DorroVik.Data;

namespace PluginStatisticalAnalysis
{
    /// <summary>
    /// The plug-in's main area for one blob: the expression being entered (ending in the empty
    /// symbol where the next one goes), the blob's variables and the results evaluated so far. A
    /// double click puts a variable or a result into the expression where an operand may follow.
    /// </summary>
    public partial class DataGrid : Grid
    {
        internal DataGridLogic logic;

        public OperatorCollection Operators { get; } = new OperatorCollection();

        public ObservableCollection<EvaluatedExpression> Results { get; } = new ObservableCollection<EvaluatedExpression>();

        public DataGrid(SuperBlob blob)
        {
            InitializeComponent();
            logic = new DataGridLogic(blob);
            AliasGenerator.ResetCounters();

            ExpressionView.ItemsSource = new CompositeCollection { new CollectionContainer { Collection = Operators }, new EmptySymbol() };
            VariablesList.ItemsSource = logic.GetVariables();
            ResultsList.ItemsSource = Results;
        }

        /// <summary>
        /// Evaluates the expression; its result is named by AliasGenerator (a boolean vector
        /// cannot be kept), shown in VectorWindow when it is a vector, and listed. Errors are
        /// shown and the expression stays as entered.
        /// </summary>
        internal void Evaluate()
        {
            try
            {
                var expression = new EvaluatedExpression(Operators);
                expression.Alias = AliasGenerator.GetNextAlias(expression.Result.Type);

                if (expression.Result is Vector<float>)
                    new VectorWindow(expression) { Owner = Application.Current.MainWindow }.ShowDialog();

                Results.Add(expression);
                Operators.Clear();
            }
            catch (StatisticalAnalysisPluginException ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.ERROR_Erro);
            }
        }

        private void Member_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((sender as ListBox).SelectedItem is IMember member
                && (bool)new LastSymbolToBooleanConverter().Convert(Operators.ActualOperator, typeof(bool), GroupType.Constant, null))
            {
                Operators.Add(member);
            }
        }
    }
}
