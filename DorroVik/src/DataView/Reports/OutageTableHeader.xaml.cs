using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
	/// <summary>
	/// Interaction logic for OutageTableHeader.xaml
	/// </summary>
	public partial class OutageTableHeader : Grid
	{
		/// <summary>
		/// Its column widths of 60, *, * and 120 match OutageElement, so the headings line up with
		/// the rows.
		/// </summary>
		public OutageTableHeader()
		{
			InitializeComponent();
		}
	}
}
