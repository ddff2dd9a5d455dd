/*
 * A user control whose code only loads its XAML content in the constructor; it has no other logic.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Controls
{
    /// <summary>
    /// Interaction logic for DateIntervalPicker.xaml
    /// </summary>
    public partial class DateIntervalPicker : UserControl
    {
        public DateIntervalPicker()
        {
            InitializeComponent();
        }
    }
}
