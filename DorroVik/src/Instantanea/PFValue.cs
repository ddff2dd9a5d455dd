/*
 * Shows a power factor with a suffix taken from a PFValueHolder. The Value bits are decoded as a
 * float, and Charact picks i for 1, c for 2, and nothing for 0, null or any other code.
 */
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class PFValue : FloatValue
    {
        [XmlIgnore]
        protected string _caractPF;

        [XmlAttribute("PFCharacteristic")]
        public string PFCharacteristic { get; set; }

        public override string ValueAsString
        {
            // An empty suffix still leaves a trailing space after the number.
            get { return $"{base.ValueAsString} {_caractPF}"; }
        }

        public override void UpdateValue( object value )
        {
            var tmpValue = value as PFValueHolder;
            // The value is stored directly, so FloatValue's normalization and prefix handling are
            // skipped. A NaN reading gets no suffix.
            _value = PnPAL.DataConversionHub.HexToFloat(tmpValue.Value);
            _caractPF = float.IsNaN(_value) ? string.Empty : ToPFChar(tmpValue.Charact);
            OnPropertyChanged("ValueAsString");
        }

        private string ToPFChar( int? charactPF )
        {
            if( charactPF != null )
            {
                switch( charactPF )
                {
                    case 0:
                        return string.Empty;

                    case 1:
                        return "i";

                    case 2:
                        return "c";
                }
            }

            return string.Empty;
        }
    }
}
