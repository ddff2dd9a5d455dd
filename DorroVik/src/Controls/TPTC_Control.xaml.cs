/*
 * User control whose code only loads its XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace DorroVik.controls
{
    /// <summary>
    /// Interação lógica para TPTC_Control.xaml
    /// </summary>
    public partial class TPTC_Control : UserControl
    {
        public TPTC_Control()
        {
            InitializeComponent();
        }

        
    }
}
