/*
 * One row of the new-address grid: a serial number or serial range with its target address. Status
 * raises PropertyChanged so the row's status icon updates. The other properties do not announce
 * their changes.
 */
using System.ComponentModel;

namespace DorroVik.Controls {
    public class NewAddressItem : INotifyPropertyChanged {

        private STATUS_ADDRESS _status;
        public uint SerialNumber { get; set; }
        public uint ComAddress { get; set; }
        public uint LastSerialNumber { get; set; }

        public STATUS_ADDRESS Status {
            get => _status;
            set {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
