/*
 * One-way converter that shows a role number as text: it finds the "ROLE_" constant of Conventions
 * whose value equals the number and localizes that constant's name.
 */
using StandardsLibrary;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DorroVik
{
    public class RoleInGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            var roleId = (int)value;
            // Example: if a ROLE_ constant has the value 2, a bound 2 is shown as the localized
            // text for that constant's name.
            return Utils.StringLocalizavel(Conventions.BuildConstants("ROLE_", typeof(StandardsLibrary.Conventions)).Where(x => (int)x.Value == roleId).FirstOrDefault().Key);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
