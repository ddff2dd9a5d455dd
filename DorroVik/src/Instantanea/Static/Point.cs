/*
 * A single value cell: BindingName and ColumnName come from XML, while Value is skipped by the
 * serializer, filled at runtime and announced through PropertyChanged so bound text blocks update.
 */
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.Static
{
    public class Point : INotifyPropertyChanged
    {
        public string BindingName { get; set; }
        public string ColumnName { get; set; }
        private string _value;
        [XmlIgnore, Obfuscation(Feature = "renaming")]
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
