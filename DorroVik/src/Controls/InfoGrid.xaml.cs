/*
 * A Grid that exposes four dependency properties for its XAML or its callers to set or bind.
 * Horizontal defaults to centered alignment, while Size, TotalReg and Interval are strings that
 * default to empty. The constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Controls
{
    /// <summary>
    /// Lógica de interacción para InfoGrid.xaml
    /// </summary>
    public partial class InfoGrid : Grid
    {
        /// <summary>
        /// These are registered as dependency properties so that bindings, styles and XAML can
        /// supply the values. WPF sets such values without calling the CLR wrappers, so the
        /// wrappers must do nothing beyond GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty HorizontalProperty = DependencyProperty.Register("Horizontal",
            typeof(System.Windows.HorizontalAlignment), typeof(InfoGrid), new PropertyMetadata(HorizontalAlignment.Center));
        public System.Windows.HorizontalAlignment Horizontal
        {
            get { return (System.Windows.HorizontalAlignment)GetValue(HorizontalProperty); }
            set { SetValue(HorizontalProperty, value); }
        }
        /// <summary>
        /// Held as text rather than as a number, so the caller formats the value; an empty string
        /// is the value until one is set.
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size",
            typeof(string), typeof(InfoGrid), new PropertyMetadata(""));
        public string Size
        {
            get { return (string)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
        public static readonly DependencyProperty TotalRegProperty = DependencyProperty.Register("TotalReg",
            typeof(string), typeof(InfoGrid), new PropertyMetadata(""));
        public string TotalReg
        {
            get { return (string)GetValue(TotalRegProperty); }
            set { SetValue(TotalRegProperty, value); }
        }
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval",
            typeof(string), typeof(InfoGrid), new PropertyMetadata(""));
        public string Interval
        {
            get { return (string)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }
        public InfoGrid()
        {
            InitializeComponent();
        }
    }

}
