/*
 * Shows a register as a plain integer, using int.MinValue as the no-reading mark that displays as
 * --.
 */
using PnPAL;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class IntValue : Grandeza
    {
        [XmlIgnore]
        public int _value;

        protected override Grandeza DoSpecificClone()
        {
            return new IntValue();
        }

        public override void UpdateValue( object value )
        {
            // Null becomes 0, so a null reading shows 0 rather than --. A real reading of
            // int.MinValue also shows --.
            _value = (int?)value ?? 0;
            OnPropertyChanged("ValueAsString");
        }

        public override string ValueAsString
        {
            get { return _value == int.MinValue ? "--" : _value.ToString(); }
        }

        public override object ValueAsObject
        {
            get { return _value; }
        }

        public IntValue()
        {
            _value = int.MinValue;
        }

        public override int? ValueAsHex
        {
            get { return _value; }
        }

        public override int? DefaultValueAsHex
        {
            get { return 0; }
        }
    }
}
