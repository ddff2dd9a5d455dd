using System.Windows.Controls;

namespace DorroVik.DataView.Reports
{
	/// <summary>
	/// Interaction logic for OutageTableBottom.xaml
	/// </summary>
	public partial class OutageTableBottom : Grid
	{
		/// <summary>
		/// Draws a top border 2 units below the rows. It is added after each page's rows to close
		/// the table.
		/// </summary>
		public OutageTableBottom()
		{
			InitializeComponent();
		}
	}
}
