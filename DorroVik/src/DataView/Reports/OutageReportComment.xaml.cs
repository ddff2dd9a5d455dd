using System.Windows.Controls;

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
