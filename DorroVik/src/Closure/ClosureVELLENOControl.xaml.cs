/*
 * Exposes the visibility switches and the ClosureData object of a closure view as WPF dependency
 * properties for its XAML. The class holds no logic beyond property access.
 */
namespace DorroVik.Closure
{
    using DorroVik.Closure.Data;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ClosureVELLENOControl.xaml
    /// </summary>
    public partial class ClosureVELLENOControl : UserControl, IClosureControl
    {
        /// <summary>
        /// Registered without metadata, so ShowGeneral and ShowMonthly default to false, the
        /// default value of bool.
        /// </summary>
        public static readonly DependencyProperty ShowGeneralProperty = DependencyProperty.Register(nameof(ShowGeneral), typeof(bool), typeof(ClosureVELLENOControl));
        public static readonly DependencyProperty ShowMonthlyProperty = DependencyProperty.Register(nameof(ShowMonthly), typeof(bool), typeof(ClosureVELLENOControl));
        /// <summary>
        /// ShowSwitchButton, ShowDay and ShowTime default to true through their PropertyMetadata.
        /// </summary>
        public static readonly DependencyProperty ShowSwitchButtonProperty = DependencyProperty.Register(nameof(ShowSwitchButton), typeof(bool), typeof(ClosureVELLENOControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowDayProperty = DependencyProperty.Register(nameof(ShowDay), typeof(bool), typeof(ClosureVELLENOControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowTimeProperty = DependencyProperty.Register(nameof(ShowTime), typeof(bool), typeof(ClosureVELLENOControl), new PropertyMetadata(true));

        /// <summary>
        /// No change callback is registered, so assigning ClosureData runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty ClosureDataProperty = DependencyProperty.Register(nameof(ClosureData), typeof(ClosureData), typeof(ClosureVELLENOControl));

        public ClosureVELLENOControl()
        {
            InitializeComponent();
        }

        public bool ShowGeneral
        {
            get { return (bool)GetValue(ShowGeneralProperty); }
            set { SetValue(ShowGeneralProperty, value); }
        }

        public bool ShowMonthly
        {
            get { return (bool)GetValue(ShowMonthlyProperty); }
            set { SetValue(ShowMonthlyProperty, value); }
        }

        public bool ShowSwitchButton
        {
            get { return (bool)GetValue(ShowSwitchButtonProperty); }
            // The CLR setter is private, but the dependency property field is public. Other code
            // and XAML can still set the value through SetValue or styles.
            private set { SetValue(ShowSwitchButtonProperty, value); }
        }

        public bool ShowDay
        {
            get { return (bool)GetValue(ShowDayProperty); }
            set { SetValue(ShowDayProperty, value); }
        }

        public bool ShowTime
        {
            get { return (bool)GetValue(ShowTimeProperty); }
            set { SetValue(ShowTimeProperty, value); }
        }

        public ClosureData ClosureData
        {
            get { return (ClosureData)GetValue(ClosureDataProperty); }
            set { SetValue(ClosureDataProperty, value); }
        }
    }
}
