/*
 * A selectable season entry for bound views: setting IsSelected always raises PropertyChanged,
 * even when the value is unchanged, and Clone copies ID, name and selection but no event
 * subscribers.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DorroVik.TimeOfUse
{
    public class SeasonDescriptor : INotifyPropertyChanged, ICloneable
    {
        public int ID { get; set; }

        public string Name { get; set; }

        private bool _isSelected { get; set; }

        public bool IsSelected { get { return _isSelected; } set { this._isSelected = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected")); } }
        public event PropertyChangedEventHandler PropertyChanged;

        public object Clone()
        {
            return new SeasonDescriptor() { ID = this.ID, IsSelected = this.IsSelected, Name = this.Name };
        }
    }
}
