/*
 * Shows a register as a localized flag: zero or null gives the STRING_Nao text and any other value
 * gives the STRING_Sim text. ValueAsHex returns the stored int unchanged, and the default encodes
 * as 0.
 */
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class DaylightSavingValue : Grandeza
    {
        [XmlIgnore]
        public int _value;

        public override void UpdateValue( object value )
        {
            // A null reading is stored as 0 and so shows the STRING_Nao text.
            _value = (int?)value ?? 0;
            OnPropertyChanged("ValueAsString");
        }

        protected override Grandeza DoSpecificClone()
        {
            return new DaylightSavingValue();
        }

        public override string ValueAsString
        {
            get
            {
                return _value != 0 ? Utils.StringLocalizavel("STRING_Sim") : Utils.StringLocalizavel("STRING_Nao");
            }
        }

        public override object ValueAsObject
        {
            get { return _value; }
        }

        public override int? ValueAsHex
        {
            get
            {
                return _value;
            }
        }

        public override int? DefaultValueAsHex
        {
            get
            {
                return 0;
            }
        }
    }
}
