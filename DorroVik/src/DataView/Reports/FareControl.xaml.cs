using System.Windows.Controls;



namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for FareControl.xaml
    /// </summary>
    public partial class FareControl : Grid
    {
        /// <summary>
        /// Four columns: the rtgColor swatch, then txtFareName, txtEnergyReactive and
        /// txtDemandActive.
        /// </summary>
        public FareControl()
        {
            this.InitializeComponent();
        }
    }
}
