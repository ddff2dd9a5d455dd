/*
 * A one-way WPF value converter that maps a pair of integers to a boolean by looking it up in a
 * fixed 9 by 9 table. The bound value selects the row and the converter parameter selects the
 * column.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PluginStatisticalAnalysis
{
    public class LastSymbolToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both value and parameter must be boxed ints, or the casts throw. Each must lie in
            // the range 0 to 8, or the lookup throws IndexOutOfRangeException.
            return _symbolTable[(int)value, (int)parameter];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Row 0 and column 0 are entirely false, so an index of 0 on either side always converts
        /// to false.
        /// </summary>
        private bool[,] _symbolTable = new[,]
        {
            { false, false, false, false, false, false, false, false, false },
            { false, false, true,  false, false, false, true,  true,  true  },
            { false, false, true,  false, false, false, true,  true,  true  },
            { false, true,  false, true,  true,  true,  false, false, false },
            { false, false, true,  false, false, false, true,  true,  true  },
            { false, false, true,  false, false, false, true,  true,  true  },
            { false, false, true,  false, false, false, false, false, false },
            { false, false, true,  false, false, false, false, false, false },
            { false, true,  false, true,  true,  true,  false, false, false }
        };
    }
}
