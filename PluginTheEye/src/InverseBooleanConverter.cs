/*
 * WPF converter that negates a boolean; because negation undoes itself, ConvertBack just calls
 * Convert.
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
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                   System.Globalization.CultureInfo culture)
        {
            // Only bool or bool? targets are allowed; for a bool? target a null value throws when
            // .Value is read, and a non-boolean value throws on the cast below.
            if (targetType == typeof(bool?))
                value = ((bool?)value).Value;
            else if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
