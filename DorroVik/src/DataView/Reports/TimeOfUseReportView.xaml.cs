using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for TimeOfUseReportView.xaml
    /// </summary>
    public partial class TimeOfUseReportView : Grid
    {
        /// <summary>
        /// The rows are the fares grid, charts filling the remaining height, and comments.
        /// </summary>
        public TimeOfUseReportView()
        {
            InitializeComponent();
        }
    }
}
