/*
 * A binding converter that keeps only the SerialNetworkData items of an
 * ObservableCollection<NetworkData>. It returns a deferred query, and ConvertBack is not
 * supported.
 */
using DorroVik.Projects.Networks;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DorroVik.Controls
{
    public class ValidNetworkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return (value as ObservableCollection<NetworkData>).Where(x => x is SerialNetworkData);
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
