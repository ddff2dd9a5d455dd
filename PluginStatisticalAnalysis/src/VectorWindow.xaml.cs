/*
 * Dialog that shows a float vector result: its three quartiles, each element by index, and an
 * editable name. The properties bound by the XAML are filled from the evaluated expression before
 * the XAML loads. The button or the Enter key writes the name back as the expression's alias only
 * if it starts with a letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PluginStatisticalAnalysis {
    /// <summary>
    /// Interaction logic for VectorWindow.xaml
    /// </summary>
    public partial class VectorWindow : Window {
        /// <summary>
        /// This text is shown in place of any NaN, both in the quartiles and in the element list.
        /// </summary>
        private const string NAN = "---";

        #region Properties

        public EvaluatedExpression Expression { get; set; }

        public string Quartile1 { get; set; }

        public string Quartile2 { get; set; }

        public string Quartile3 { get; set; }

        public Dictionary<string, string> Values { get; set; }

        public string VectorName { get; set; }

        #endregion

        public VectorWindow(EvaluatedExpression exp) {
            // These are plain auto-properties that raise no change notifications, so they are set
            // before InitializeComponent creates the bindings that read them.
            InitializeBindingDependencies(exp);
            InitializeComponent();
        }

        private void InitializeBindingDependencies(EvaluatedExpression expression) {
            Expression = expression;

            // The result is expected to be a Vector<float>; the as cast yields null for anything
            // else.
            Vector<float> v = (expression.Result as Vector<float>);

            int valuesCount = v.Values.Count();

            if(valuesCount == 1) {
                float value = v.Values.First();

                Quartile1 = Single.IsNaN(value) ? NAN : value.ToString();
                Quartile2 = Single.IsNaN(value) ? NAN : value.ToString();
                Quartile3 = Single.IsNaN(value) ? NAN : value.ToString();
            }
            else if (valuesCount == 2) {
                // With two values, Q1 and Q3 are the smallest and largest values.
                float value = v.Values.Min();

                Quartile1 = Single.IsNaN(value) ? NAN : value.ToString();

                MedianOperator mOp = new MedianOperator();
                float median = (mOp.Evaluate(v) as Scalar).Value;

                Quartile2 = Single.IsNaN(median) ? NAN : median.ToString();

                float lastValue = v.Values.Max();

                Quartile3 = Single.IsNaN(lastValue) ? NAN : lastValue.ToString();
            }
            else {
                MedianOperator mOp = new MedianOperator();
                float median = (mOp.Evaluate(v) as Scalar).Value;

                Quartile2 = Single.IsNaN(median) ? NAN : median.ToString();

                var vOrdered = v.Values.OrderBy(x => x);

                // The index is (n + 1)/4 truncated, minus one. For n = 7 that is 2 - 1 = 1, the
                // second smallest value; for n = 4 it is (int)1.25 - 1 = 0. NaN sorts before every
                // number, so a NaN can be picked here.
                float Q1 = vOrdered.ElementAt(
                    (int)(0.25 * (vOrdered.Count() + 1)) - 1);

                Quartile1 = Single.IsNaN(Q1) ? NAN : Q1.ToString();

                // Likewise (int)(0.75(n + 1)) - 1: n = 7 gives 5, the sixth value, and n = 4 gives
                // (int)3.75 - 1 = 2.
                float Q3 = vOrdered.ElementAt(
                    (int)(0.75 * (vOrdered.Count() + 1)) - 1);

                Quartile3 = Single.IsNaN(Q3) ? NAN : Q3.ToString();
            }
            

            Values = new Dictionary<string, string>();

            for (int i = 0; i < v.Values.Count(); i++) {
                string value = Single.IsNaN(v.Values[i]) ? NAN : v.Values[i].ToString();

                // Keys are the bracketed indices "[0]", "[1]" and so on, so they never collide.
                // Values use the current culture's float format.
                Values.Add(String.Format("[{0}]", i), value);
            }

            VectorName = expression.Alias;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Char.IsLetter accepts any Unicode letter. An empty name, or one that does not start
            // with a letter, leaves the window open and shows an error.
            if (!String.IsNullOrEmpty(VectorName) && Char.IsLetter(VectorName.First())) {
                Expression.Alias = VectorName;

                Close();
            }
            else {
                MessageBox.Show(Properties.Resources.ERROR_ErroNomeInvalidoComecarLetra, Properties.Resources.ERROR_Erro);
            }
        }

        private void Window_KeyDown_1(object sender, KeyEventArgs e) {
            // Return is the Enter key. KeyEventArgs is a RoutedEventArgs, so the click handler
            // runs the same name check.
            if(e.Key == Key.Return) {
                Button_Click(sender, e);
            }
        }
    }
}
