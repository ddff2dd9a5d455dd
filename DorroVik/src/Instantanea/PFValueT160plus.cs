/*
 * Power factor variant that decodes its input with DataConversionHub.HexToFloat and drops the
 * suffix. It shows three decimals, or --- for NaN and infinity.
 */
using PnPAL;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class PFValueT160plus : PFValue
    {
        public override string ValueAsString
        {
            get
            {
                if( float.IsNaN(_value) || float.IsInfinity(_value) )
                {
                    return "---";
                }

                // F3 rounds, e.g. 0.9876 shows 0.988.
                return _value.ToString("F3") ?? "";
            }
        }

        public override void UpdateValue( object value )
        {
            _value = DataConversionHub.HexToFloat(value);
            _caractPF = string.Empty;
            OnPropertyChanged("ValueAsString");
        }
    }
}
