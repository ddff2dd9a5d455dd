using System.Windows;
using System.Windows.Controls;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for DoubleTextChecked.xaml
    /// </summary>
    public partial class DoubleTextChecked : UserControl
    {
        #region Properties
        // Using a DependencyProperty as the backing store for Name.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RegisterNameProperty =
            DependencyProperty.Register("RegisterName", typeof(string), typeof(DoubleTextChecked), new PropertyMetadata(""));

        /// <summary>
        /// FrameworkElement already has a Name property, and this one does not replace it.
        /// </summary>
        public string RegisterName
        {
            // Bindings and XAML set the dependency property directly and skip this wrapper, so it
            // should hold nothing beyond GetValue and SetValue.
            get { return (string)GetValue(RegisterNameProperty); }
            set { SetValue(RegisterNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RegisterValueProperty =
            DependencyProperty.Register("RegisterValue", typeof(string), typeof(DoubleTextChecked), new PropertyMetadata(""));

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string RegisterValue
        {
            get { return (string)GetValue(RegisterValueProperty); }
            set { SetValue(RegisterValueProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsExportable.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsExportableProperty =
            DependencyProperty.Register("IsExportable", typeof(bool), typeof(DoubleTextChecked), new PropertyMetadata(false));

        /// <summary>
        /// Starts false; a row is marked for export only once this is set.
        /// </summary>
        public bool IsExportable
        {
            get { return (bool)GetValue(IsExportableProperty); }
            set { SetValue(IsExportableProperty, value); }
        }
        #endregion
        /// <summary>
        /// All defaults come from the property metadata; the constructor only loads the XAML.
        /// </summary>
        public DoubleTextChecked()
        {

            InitializeComponent();
        }
    }
}
