/*
 * Report header view whose constructor copies the four strings of a DigestHeaderInfo into private
 * fields before InitializeComponent, and whose read-only properties expose them to the XAML;
 * EquipmentID returns the equipment name.
 */
namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interação lógica para DigestReportHeader.xaml
    /// </summary>
    public partial class DigestReportHeader
    {
        private string _areaName;
        private string _equipName;
        private string _totalRecords;
        private string _period;

        public string AreaName { get { return _areaName; } }
        public string TotalRecords { get { return _totalRecords; } }
        public string Period { get { return _period; }}
        public string EquipmentID{ get { return _equipName; } }

        public DigestReportHeader(DigestHeaderInfo info)
        {
            _areaName = info.AreaName;
            _totalRecords = info.TotalRecords;
            _period = info.Period;
            _equipName = info.EquipmentName;

            InitializeComponent();
        }       
    }

    /// <summary>
    /// Plain carrier that callers fill and pass to the DigestReportHeader constructor; its values
    /// are copied once, so later edits to it don't reach the view.
    /// </summary>
    public class DigestHeaderInfo
    {
        public string AreaName { get; set; }
        public string EquipmentName { get; set; }
        public string TotalRecords { get; set; }
        public string Period { get; set; }
    }
}
