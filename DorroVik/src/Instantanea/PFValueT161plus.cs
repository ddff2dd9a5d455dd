/*
 * Power factor variant whose raw integer is divided by Divider and shown with three decimals and
 * no suffix; e.g. 985 over 1000 gives 0.985.
 */
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class PFValueT161plus : PFValue
    {
        [XmlAttribute("Divider")]
        public int Divider { get; set; }

        public override string ValueAsString
        {
            get
            {
                if( float.IsNaN(_value) || float.IsInfinity(_value) )
                {
                    return "---";
                }

                return _value.ToString("F3") ?? "";
            }
        }

        public override void UpdateValue( object value )
        {
            // A missing Divider is 0, giving infinity or NaN, which shows as ---.
            this._value = (float)(int)value / Divider;
            _caractPF = string.Empty;
            OnPropertyChanged("ValueAsString");
        }
    }
}
