/*
 * Shows a distortion reading as a raw integer divided by DivideBy, or by 10 when DivideBy is 0,
 * with two decimals. It shows --- when the raw value equals NaNValue.
 */
using System.Xml.Serialization;
using PnPAL;

namespace DorroVik.Instantanea
{
    public class THDValue : Grandeza
    {
        [XmlIgnore]
        private float _value;

        [XmlIgnore]
        private int _originalValue;

        [XmlAttribute("DivideBy")]
        public int DivideBy { get; set; }

        [XmlAttribute("IsShort")]
        public bool IsShort { get; set; }

        [XmlAttribute("NaNValue")]
        public int NaNValue { get; set; }

        private const int STANDARD_DIVISION_VALUE = 10;

        protected override Grandeza DoSpecificClone()
        {
            return new THDValue() { DivideBy = DivideBy, IsShort = IsShort, NaNValue = NaNValue };
        }

        public override void UpdateValue( object value )
        {
            // With IsShort, bit 15 set means a negative 16-bit value, so it is sign-extended; e.g.
            // 65535 becomes -1. NaNValue is compared after this step.
            if( IsShort && ( ( int )value & 32768 ) != 0 )
            {
                value = (int)(short)(int)value;
            }

            _originalValue = (int)value;
            _value = (float)(int)value / ( DivideBy != 0 ? DivideBy : STANDARD_DIVISION_VALUE );
            OnPropertyChanged("ValueAsString");
        }

        public override string ValueAsString
        {
            get
            {
                // NaNValue defaults to 0, so without the attribute a raw 0 shows ---, as does the
                // state before the first update. E.g. raw 253 shows 25.30.
                if( float.IsNaN(_value) == false && _originalValue != NaNValue )
                {
                    return _value.ToString("F2");
                }

                return "---";
            }
        }

        public override object ValueAsObject
        {
            get { return _value; }
        }

        public override int? ValueAsHex
        {
            get { return DataConversionHub.FloatToHex(_value); }
        }

        public override int? DefaultValueAsHex
        {
            get { return DataConversionHub.FloatToHex(float.NaN); }
        }
    }
}
