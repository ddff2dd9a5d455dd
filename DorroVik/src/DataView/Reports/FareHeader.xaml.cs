/*
 * Builds a fare header grid whose optional columns are shown or hidden by two flags. The demand
 * check runs second, so when hasDemand is false txt2D ends up collapsed even if the first check
 * made it visible.
 */
using System.Windows;
using System.Windows.Controls;



namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interaction logic for FareHeader.xaml
    /// </summary>
    public partial class FareHeader : Grid
    {
        public FareHeader(bool hasMoreThanOneColumn, bool hasDemand)
        {
            InitializeComponent();
            if (hasMoreThanOneColumn)
            {
                this.txt2D.Visibility = this.txt2E.Visibility = txt2F.Visibility = Visibility.Visible;
            }
            if (!hasDemand)
            {
                this.txt2C.Visibility = this.txt2D.Visibility = Visibility.Collapsed;
            }
        }
    }
}
