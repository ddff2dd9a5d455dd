/*
 * Scales an integer register value for display and back again. The formula depends on how many
 * items the parameter list holds: one register acts as a multiplier, two registers form a ratio,
 * and a third item adds a divisor. The list is the one ParamIntTextBox builds for
 * MultiplesRegsDivision. Any other count returns the value unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DorroVik.Param.Converters
{
    internal class DivisionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var objects = parameter as List<object>;
            switch (objects.Count)
            {
                case 2:
                    {
                        var regBottom = objects.ElementAt(0) as PnPAL.Register.RegisterBase;
                        var regTop = objects.ElementAt(1) as PnPAL.Register.RegisterBase;
                        // The ratio is the first register divided by the second, and the float
                        // cast makes the division floating-point. For example, registers holding 1
                        // and 2 with a value of 250 give 125.
                        var div = ((float)regBottom.Value.Value / regTop.Value.Value);
                        return (int)value * div;
                    }
                case 3:
                    {
                        var regBottom = objects.ElementAt(0) as PnPAL.Register.RegisterBase;
                        var regTop = objects.ElementAt(1) as PnPAL.Register.RegisterBase;
                        var div = ((float)regBottom.Value.Value / regTop.Value.Value);
                        // A null third item counts as 1. For example, value 250, registers 1 and
                        // 2, and divisor 5 give 250 * 0.5 / 5 = 25.
                        var adjustValue = (objects.ElementAtOrDefault(2) != null)? (float)(objects.ElementAt(2)) : 1;
                        return ((int)value * div)/adjustValue;
                    }
                case 1:
                    {
                        var regMultiplier = objects.ElementAt(0) as PnPAL.Register.RegisterBase;
                        var multiplier = (float)(regMultiplier.Value.Value);
                        return (int)value * multiplier;
                    }
                default:
                    return value;
            }
        }
        
        /// <summary>
        /// Reverses Convert and rounds down to an int, so the incoming value must be a boxed float.
        /// For example, with ratio 0.5 and divisor 5, an input of 25 gives 25 / 0.5 * 5 = 250.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var objects = parameter as List<object>;
            switch (objects.Count)
            {
                case 1:
                    {
                        var regMultiplier = objects.ElementAt(0) as PnPAL.Register.RegisterBase;
                        var multiplier = (float)(regMultiplier.Value.Value);
                        // Math.Floor rounds toward negative infinity, so 7.9 becomes 7 and -0.5
                        // becomes -1.
                        return (int)Math.Floor(((float)value / multiplier));
                    }
                case 2:
                    {
                        var regBottom = objects.ElementAt(0) as PnPAL.Register.RegisterBase;
                        var regTop = objects.ElementAt(1) as PnPAL.Register.RegisterBase;
                        var div = (float)(regBottom.Value.Value) / (float)(regTop.Value.Value);

                        return (int)Math.Floor(((float)value / div));

                    }
                case 3:
                    {
                        var regBottom = objects.ElementAt(0) as PnPAL.Register.RegisterBase;
                        var regTop = objects.ElementAt(1) as PnPAL.Register.RegisterBase;
                        var adjustValue = (objects.ElementAtOrDefault(2) != null)? (float)(objects.ElementAt(2)) : 1;
                        var div = (float)(regBottom.Value.Value) / (float)(regTop.Value.Value);
                        return (int)Math.Floor(((float)value / div * adjustValue));
                    }
                default:
                    return value;
            }
        }
    }
}
