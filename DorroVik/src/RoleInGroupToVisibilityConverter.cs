/*
 * One-way converter that shows a control only when the bound role is at least the minimum given as
 * the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorroVik
{
    public class RoleInGroupToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var role = (int)value;
            // The parameter must be a boxed int; a plain string parameter fails this cast.
            // Example: role 2 with minimum 2 gives Visible, role 1 gives Collapsed.
            var minRole = (int)parameter;
            return role >= minRole ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
