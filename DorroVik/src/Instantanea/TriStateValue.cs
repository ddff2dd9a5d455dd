/*
 * Shows two register flags as a pair of ON/OFF words, built on BoolValue's display of one flag.
 */
using PnPAL;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class TriStateValue : BoolValue
    {
        [XmlAttribute]
        public string SecondBoolRegister { get; set; }
        private bool _secondValue;

        protected override Grandeza DoSpecificClone()
        {
            return new TriStateValue() { SecondBoolRegister = SecondBoolRegister };
        }

        public override void UpdateValue( object value )
        {
            var tmp = (object[])value;
            var firstValue = (int?)tmp[0];
            var secondValue = (int?)tmp[1];

            // The input is an object[] of two int?. tmp[1] fills the base flag, shown second, and
            // tmp[0] fills the flag shown first, so [1, 0] reads ON OFF. A null element throws.
            _value = secondValue.Value > 0;
            _secondValue = firstValue.Value > 0;

            OnPropertyChanged("ValueAsString");
        }

        public override string ValueAsString
        {
            get { return $"{(_secondValue ? "ON" : "OFF")} {base.ValueAsString}"; }
        }
    }
}
