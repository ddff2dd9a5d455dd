/*
 * Total-row view holding a label and a float value, exposed read-only to the XAML; Value is "-"
 * for NaN and otherwise the number with two decimals, e.g. 3.14159 gives "3.14".
 */
namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interação lógica para DigestReportTotalItem.xaml
    /// </summary>
    public partial class DigestReportTotalItem
    {
        private float _value;
        private string _label;

        public string Label
        {
            get { return _label; }
        }
        public string Value
        {
            get { return float.IsNaN(_value) ? "-" : _value.ToString("N2"); }
        }

        public DigestReportTotalItem(string label, float value)
        {
            _label = label;
            _value = value;

            InitializeComponent();
        }
    }
}
