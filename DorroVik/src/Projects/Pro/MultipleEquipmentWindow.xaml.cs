/*
 * A WPF window that exposes two lists to its XAML bindings: the shared EquipmentList.Default
 * equipment and a collection of connected meters. It raises PropertyChanged so the bindings
 * refresh when either list is replaced. One converter casts EquipmentData to CustomListViewItem
 * for display. The other paints an equipment green when a connected meter has the same definition
 * and serial number, and red otherwise.
 */
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Projects.Equipments;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace DorroVik.Projects.Pro
{
    /// <summary>
    /// Interaction logic for MultipleEquipmentWindow.xaml
    /// </summary>
    public partial class MultipleEquipmentWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public ObservableCollection<Meter> ConnectedEquipments { get; set; }

        private System.Collections.Generic.IEnumerable<EquipmentData> _Equipments;

        public System.Collections.Generic.IEnumerable<EquipmentData> Equipments
        {
            get { return _Equipments; }
            set
            {
                // This is a reference comparison, so assigning the same collection again raises no
                // notification. That is why UpdateList raises "Equipments" explicitly afterwards.
                if (value != _Equipments)
                {
                    _Equipments = value;
                    NotifyPropertyChanged("Equipments");
                }
            }
        }

        public MultipleEquipmentWindow(ObservableCollection<Core.Meter> ConnectedEquipments)
        {
            this.ConnectedEquipments = ConnectedEquipments;
            // UpdateList runs before InitializeComponent, so both lists are already set when the
            // bindings are first created. At that point PropertyChanged has no subscribers yet.
            UpdateList(ConnectedEquipments);
            InitializeComponent();
        }

        internal void UpdateList(ObservableCollection<DorroVik.Core.Meter> connEqs)
        {
            ConnectedEquipments = connEqs;
            Equipments = EquipmentList.Default.Equipments;
            NotifyPropertyChanged("Equipments");
            NotifyPropertyChanged("ConnectedEquipments");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String name)
        {
            // Copying the handler to a local means the last subscriber detaching between the null
            // check and the call cannot cause a NullReferenceException.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }

    public class EquipmentDataToCustomListViewItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Uses the explicit EquipmentData-to-CustomListViewItem conversion. A bound value of
            // any other type throws InvalidCastException.
            return (CustomListViewItem)(EquipmentData)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ConnectedEquipmentToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] must be the equipment and values[1] the connected-meter collection.
            // Anything else falls through to red.
            var e = values[0] as EquipmentData;
            var list = values[1] as ObservableCollection<Meter>;

            // A meter matches only when both hold: the equipment definition equals the meter's
            // Descriptor cast to EquipInfo, and the serial numbers are equal.
            if (e != null && list != null)
                foreach (var eq in list)
                    if (e.equipDef.Equals(eq.Descriptor as EquipInfo) && e.SerialNumber == eq.SerialNo)
                        return System.Windows.Media.Brushes.Green;

            return System.Windows.Media.Brushes.Red;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
