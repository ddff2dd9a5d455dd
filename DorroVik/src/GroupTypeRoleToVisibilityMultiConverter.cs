/*
 * Multi-binding converter that decides whether a control is shown from a group type, the user's
 * role in the domain and, optionally, the user's role in the group. The converter parameter picks
 * which of four rules applies; an unknown parameter yields Collapsed, and converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorroVik
{
    public class GroupTypeRoleToVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var groupType = (int)values[0];
            var roleInDomain = (int)values[1];
            // Stays -1 when only two values are bound, so the roleInGroup == 0 tests can then pass
            // only through groupType == 1.
            var roleInGroup = -1;
            if (values.Length == 3)
                roleInGroup = (int)values[2];
            switch ((string)parameter)
            {
                case "GroupAdminDomain":
                    // Example: groupType 0, roleInDomain 2 and only two bound values give
                    // roleInGroup -1, so the first test fails and the result is Collapsed; with
                    // groupType 1 the same inputs give Visible.
                    if ((roleInGroup == 0 || groupType == 1) && roleInDomain >= 2)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                case "SubadminDomain":
                    if (groupType == 0 && roleInDomain >= 1)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                case "AdminGroup":
                    if (groupType == 1 && roleInDomain >= 2)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                case "GroupDontCareDomain":
                    if (roleInGroup == 0 || groupType == 1)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
