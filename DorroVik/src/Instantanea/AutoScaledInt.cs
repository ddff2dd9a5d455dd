/*
 * Holds one meter reading as a float. It is filled either by reinterpreting a boxed int according
 * to the Format attribute, or through UpdateValueAutoScale from a 16-bit mantissa and a decimal
 * exponent taken together. Each update raises a ValueAsString change notification. The value is
 * shown with two decimals and encoded back through DataConversionHub.FloatToHex.
 */
using System;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class AutoScaledInt : Grandeza
    {
        [XmlIgnore]
        public float _value;

        [XmlAttribute("Format")]
        public string Format { get; set; }

        public override string ValueAsString
        {
            get { return _value.ToString("0.00"); }
        }

        public override object ValueAsObject
        {
            get { return _value; }
        }

        public override int? ValueAsHex
        {
            get { return PnPAL.DataConversionHub.FloatToHex(_value); }
        }

        public override int? DefaultValueAsHex
        {
            get { return PnPAL.DataConversionHub.FloatToHex(_value); }
        }

        public void UpdateValueAutoScale( object value, object constant )
        {
            ushort tmp_value = (ushort)(int)value;
            ushort tmp_constant = (ushort)(int)constant;
            // Both inputs keep only their low 16 bits, and the mantissa is read in ten-thousandths
            // and scaled by ten to the power of the constant; e.g. value 12345 and constant 3 give
            // 1.2345 × 1000 = 1234.5.
            float calcValue = (tmp_value / 10000f) * (float)Math.Pow(10, tmp_constant);
            _value = calcValue;

            OnPropertyChanged("ValueAsString");
        }

        public override void UpdateValue( object value )
        {
            float tmp;
            // An unknown or null Format falls through to INT32. INT16 turns 65535 into -1, and
            // UINT32 turns -1 into 4294967295.
            switch( this.Format )
            {
                case "UINT16":
                    tmp = (ushort)(int)value;
                    break;
                case "INT16":
                    tmp = (short)(int)value;
                    break;
                case "UINT32":
                    tmp = (uint)(int)value;
                    break;
                case "INT32":
                default:
                    tmp = (int)value;
                    break;
            }

            _value = tmp;
            OnPropertyChanged("ValueAsString");
        }

        protected override Grandeza DoSpecificClone()
        {
            return new AutoScaledInt() { Format = Format };
        }
    }
}
