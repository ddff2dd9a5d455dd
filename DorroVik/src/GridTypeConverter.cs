/*
 * One-way WPF converter that turns an integer group type into a localized label: 0 uses the
 * "GROUPS_Dominio" key, 1 uses "GROUPS_Grupo", and any other number falls back to
 * "GROUPS_Indefinido".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorroVik
{
    public class GridTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int; any other type fails this cast.
            switch ((int)value)
            {
                case 0: return Utils.StringLocalizavel("GROUPS_Dominio");
                case 1: return Utils.StringLocalizavel("GROUPS_Grupo");
            }
            return Utils.StringLocalizavel("GROUPS_Indefinido");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
