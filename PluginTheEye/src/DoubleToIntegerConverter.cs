/*
 * WPF converter between double and int: Convert truncates toward zero, so 3.9 becomes 3 and -3.9
 * becomes -3, and ConvertBack widens an int to double; a value of any other type, null included,
 * yields 1 in either direction.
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
    public class DoubleToIntegerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            return value is double ? (int)(double)value : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            return value is int ? (double)(int)value : 1;
        }
    }
}
