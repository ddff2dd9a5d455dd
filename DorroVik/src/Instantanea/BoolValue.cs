/*
 * Shows a register as ON or OFF: a boxed int above zero is on, while zero, negatives and null are
 * off.
 */
using PnPAL;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class BoolValue : Grandeza
    {
        [XmlIgnore]
        protected bool _value;

        public override void UpdateValue( object value )
        {
            // A null reading compares as false through the lifted > operator.
            _value = (int?)value > 0;
            OnPropertyChanged("ValueAsString");
        }

        public override string ValueAsString
        {
            get { return _value == false ? "OFF" : "ON"; }
        }

        public override object ValueAsObject
        {
            get { return _value; }
        }

        public override int? DefaultValueAsHex
        {
            // Always encodes false, whatever the current reading.
            get { return PnPAL.DataConversionHub.BoolToHex(false); }
        }

        public override int? ValueAsHex
        {
            get
            {
                return PnPAL.DataConversionHub.BoolToHex(_value);
            }
        }

        protected override Grandeza DoSpecificClone()
        {
            return new BoolValue();
        }
    }
}
