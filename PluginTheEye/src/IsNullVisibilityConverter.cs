/*
 * WPF converter that turns a null check into a Visibility, using Collapsed rather than Hidden; it
 * works one way only, so ConvertBack throws.
 */
using DorroVik;
using DorroVik.Core;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using PnPAL.Register;
using PnPAL;

namespace PluginTheEye
{
    public class IsNullVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A parameter that is not a boxed bool, such as the string "False" from XAML, counts
            // as true: true shows non-null values, and false shows only null.
            bool boolParameter = (parameter as bool?) ?? true;
            bool booleanValue = (value == null);
            if (boolParameter)
                booleanValue = !booleanValue;
            return booleanValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
