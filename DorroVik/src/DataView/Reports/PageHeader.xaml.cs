/*
 * Code-behind for the page header grid; all content comes from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DorroVik.DataView.Reports
{
    public partial class PageHeader : Grid
    {
        public PageHeader()
        {
            InitializeComponent();
        }
    }
}
