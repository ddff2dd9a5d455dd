/*
 * Code-behind for a XAML-defined Grid. The constructor only loads the markup through
 * InitializeComponent, so all content and layout of this min/max header come from the XAML.
 */
using System.Windows;
using System.Windows.Controls;



using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using DorroVik.DataView.Charts;
using OxyPlot;
namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for DigestReportMinMaxHeader.xaml
    /// </summary>
    public partial class DigestReportMinMaxHeader : Grid
    {
        public DigestReportMinMaxHeader()
        {
            this.InitializeComponent();
        }
    }
}
