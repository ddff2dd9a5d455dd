/*
 * Display item that pairs a fixed label with a float value and exposes both to the XAML as
 * read-only strings; a NaN value shows as "-", and any other value shows with two decimals.
 */
namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interação lógica para DigestReportEnergyItem.xaml
    /// </summary>
    public partial class DigestReportEnergyItem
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

        public DigestReportEnergyItem(string label, float value)
        {
            _label = label;
            _value = value;

            InitializeComponent();
        }
    }
}
