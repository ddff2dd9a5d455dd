using System.Windows.Controls;
using PowerSave.Report;
using PowerSave;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for OutageReportComment.xaml
    /// </summary>
    public partial class OutageReportComment : Grid
    {
        /// <summary>
        /// Creates the stkComments panel holding the txtComments text block.
        /// </summary>
        public OutageReportComment()
        {
            this.InitializeComponent();
        }
    }
}
