/*
 * Reports whether a set of voltage limits is correctly ordered for the chosen unit, and returns
 * false on any error.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DorroVik
{
    class VoltageConformityValuesConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // By the control's binding order, positions 1 to 5 hold PrecariousInferior,
                // AdequateInferior, NominalValue, AdequateSuperior and PrecariousSuperior.
                int MODE = (int)values[0];
                double precSup = (double)values[1];
                double adeqSup = (double)values[2];
                double nominal = (double)values[3];
                double adeqInf = (double)values[4];
                double precInf = (double)values[5];
                if (MODE == 0) //Percentage
                {
                    // Percent: limits 92, 95, 105 and 108 pass, because 0 <= 92 <= 95 <= 100 <=
                    // 105 <= 108 and the nominal is not negative.
                    return ((0 <= precSup && precSup <= adeqSup && adeqSup <= 100) && (100 <= adeqInf && adeqInf <= precInf) && nominal >= 0);
                }
                else //MODE == 1, Volts
                {
                    // Any mode other than 0 is checked in volts, with the nominal in place of 100;
                    // limits 202, 209, 231 and 238 against a nominal of 220 pass.
                    return ((0 <= precSup && precSup <= adeqSup && adeqSup <= nominal) && (nominal <= adeqInf && adeqInf <= precInf));
                }
            }
            catch
            { //Any error just don't show the green "ok" arrow.
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
