/*
 * A group box for choosing a daylight-saving option, exposing the choice as the integer
 * DaylightSavingOption and deriving AtLeastOneSelected from it through a binding on itself. The
 * flag is true whenever the option is nonzero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik.StatusServices;

namespace DorroVik.TimeOfUse
{
    public partial class DaylightSavingTimeSelector : GroupBox
    {
        public static readonly DependencyProperty AtLeastOneSelectedProperty = DependencyProperty.Register("AtLeastOneSelected", typeof(bool), typeof(DaylightSavingTimeSelector), new PropertyMetadata(false));

        public static readonly DependencyProperty DaylightSavingOptionProperty = DependencyProperty.Register("DaylightSavingOption", typeof(int), typeof(DaylightSavingTimeSelector), new PropertyMetadata(0));

        /// <summary>
        /// A single stateless converter instance is shared by every selector.
        /// </summary>
        internal static IntToBoolConverter SavingOptionToAtLeastOneConverter = new IntToBoolConverter();

        public bool AtLeastOneSelected
        {
            get { return (bool)GetValue(AtLeastOneSelectedProperty); }
            set { SetValue(AtLeastOneSelectedProperty, value); }
        }

        public int DaylightSavingOption
        {
            get { return (int)GetValue(DaylightSavingOptionProperty); }
            set { SetValue(DaylightSavingOptionProperty, value); }
        }

        public DaylightSavingTimeSelector()
        {
            InitializeComponent();
            // The binding source is the control itself, so each change of DaylightSavingOption
            // recomputes AtLeastOneSelected: 0 gives false and 3 gives true.
            SetBinding(AtLeastOneSelectedProperty, new Binding { Source = this, Path = new PropertyPath(DaylightSavingOptionProperty), Converter = SavingOptionToAtLeastOneConverter });
        }
    }

    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxes to int, so a value that is not an int throws InvalidCastException.
            return (int)value != 0;
        }

        /// <summary>
        /// Conversion runs only from option to flag; pushing a value back through this converter
        /// throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
