/*
 * Turns a raw integer register into a fixed-point reading. Format picks how the boxed int is
 * reinterpreted, the result is divided by Scale, and the text shows as many decimals as Scale has
 * zeros. Defaults are Scale 1 and INT32, and the value starts as NaN, so it shows --- until the
 * first update.
 */
using PnPAL;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class ScaledInt : Grandeza
    {
        [XmlAttribute("Scale")]
        public int Scale { get; set; }
        [XmlIgnore]
        public float _value;

        [XmlAttribute("Format")]
        public string Format { get; set; }

        public ScaledInt()
        {
            Scale = 1;
            Format = "INT32";
            _value = float.NaN;
        }

        public override void UpdateValue( object value )
        {
            float tmp;
            // An unknown or null Format falls through to INT32; e.g. INT16 with Scale 10 turns
            // 65526 into -10 and then -1.0.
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

            // Scale 0 gives infinity or NaN here, which shows as ---.
            _value = (float)tmp / Scale;
            OnPropertyChanged("ValueAsString");
        }

        public override string ValueAsString
        {
            get
            {
                if( float.IsNaN(_value) || float.IsInfinity(_value) )
                {
                    return "---";
                }

                // Scales 1, 10, 100, 1000 and 10000 give 0 to 4 decimals. Any other Scale uses
                // four, e.g. Scale 2 with raw 7 shows 3.5000.
                switch( Scale )
                {
                    case 1:
                        return _value.ToString("0");

                    case 10:
                        return _value.ToString("0.0");

                    case 100:
                        return _value.ToString("0.00");

                    case 1000:
                        return _value.ToString("0.000");

                    case 10000:
                        return _value.ToString("0.0000");

                    default:
                        return _value.ToString("0.0000");
                }
            }
        }

        protected override Grandeza DoSpecificClone()
        {
            // Scale and Format are the only settings copied to the clone.
            return new ScaledInt() { Scale = Scale, Format = Format };
        }

        public override object ValueAsObject
        {
            get
            {
                return _value;
            }
        }

        public override int? ValueAsHex
        {
            get
            {
                return DataConversionHub.FloatToHex(_value);
            }
        }

        public override int? DefaultValueAsHex
        {
            get
            {
                return DataConversionHub.FloatToHex(float.NaN);
            }
        }
    }
}
