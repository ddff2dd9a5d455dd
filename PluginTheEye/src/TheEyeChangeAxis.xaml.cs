/*
 * A dialog that edits an AnalogPoint's axis through newname. The new value is copied back only on
 * OK or Enter, so closing the window any other way leaves Axis unchanged.
 */
using System.Windows;
using System.Windows.Input;

namespace PluginTheEye {
    /// <summary>
    /// Interaction logic for TheEyeChangeAxis.xaml
    /// </summary>
    public partial class TheEyeChangeAxis : Window {
        public TheEyeChangeAxis(AnalogPoint entry) {
            AnalogData = entry;
            newname = AnalogData.Axis;
            InitializeComponent();
        }
        public AnalogPoint AnalogData { get; set; }
        public string newname { get; set; }
        private void btnOk_Click(object sender, RoutedEventArgs e) {
            AnalogData.Axis = newname;
            Close();
        }
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            // Only the Return key confirms the dialog. Other keys pass through without any action.
            if (e.Key == Key.Return) {
                btnOk_Click(sender, e);
            }
        }
    }
}
