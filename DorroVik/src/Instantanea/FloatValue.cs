/*
 * Holds a float reading and scales it for display with an SI prefix. UpdateValue decodes the
 * input, optionally normalizes it into the range 1 to 1000 while stepping a prefix exponent, and
 * saturates exponents outside p to P. ValueAsString renders the scaled number cut to a fixed count
 * of characters, and ValueAsHex undoes the prefix to encode the full value. T161pFloatValue
 * divides a raw integer before normalization, and VoltageLegacy renames itself from its group's
 * IsDelta flag before delegating.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using PnPAL;

namespace DorroVik.Instantanea
{
    public class FloatValue : Grandeza
    {
        [XmlIgnore]
        protected float _value;

        [XmlIgnore]
        private string _greekModifier;

        // Dicionário de fatores de correção para normalizar o prefixo apresentado assim como o grandeza
        private static Dictionary<int, string> GreekModifiersDict = new Dictionary<int, string>()
        {
            { -4, "p" },
            { -3, "n" },
            { -2, "u" },
            { -1, "m" },
            {  0, string.Empty},
            {  1, "k" },
            {  2, "M" },
            {  3, "G" },
            {  4, "T" },
            {  5, "P" }
        };

        public override void UpdateValue( object value )
        {
            float tmpSignalValue;

            // A boxed float is used as is; anything else must unbox to int? and is decoded as
            // float bits.
            if( value is float )
            {
                tmpSignalValue = (float)value;
            }
            else
            {
                tmpSignalValue = PnPAL.DataConversionHub.HexToFloat((int?)value);
            }

            var greekModifierTemp = GreekModifierOffset;

            // normalização da grandeza para exibição
            if( tmpSignalValue != 0 && !float.IsNaN(tmpSignalValue) && !float.IsInfinity(tmpSignalValue) )
            {
                // caso o flag seja falso, mantém o sinal no valor presente no attr GreekModifierOffset
                if( Normalize == true )
                {
                    // Values above 1000 are divided until they are at most 1000; e.g. 12345678
                    // becomes 12.345678 with exponent +2, shown as M. Exactly 1000 and exactly 1
                    // are left alone.
                    if( Math.Abs(tmpSignalValue) > 1 )
                    {
                        while( Math.Abs(tmpSignalValue) > 1000 )
                        {
                            tmpSignalValue /= 1000;
                            greekModifierTemp += 1;
                        }
                    }
                    else if( Math.Abs(tmpSignalValue) < 1 )
                    {
                        // Values below 1 are multiplied up; e.g. 0.0042 becomes 4.2 with exponent
                        // -1, shown as m.
                        while( Math.Abs(tmpSignalValue) < 1 )
                        {
                            tmpSignalValue *= 1000;
                            greekModifierTemp -= 1;
                        }
                    }
                }
            }
            else
            {
                // Zero, NaN and infinity drop the offset, so zero always shows with no prefix.
                greekModifierTemp = 0;
            }

            if( float.IsNaN(tmpSignalValue) || float.IsInfinity(tmpSignalValue) )
            {
                _greekModifier = string.Empty;
            }
            else
            {
                // caso o valor de correção calculado não esteja dentro do intervalo, saturar o resultado das medições afim de evitar
                // valores divergentes. positivos para máx e negativos para min
                if( GreekModifiersDict.ContainsKey(greekModifierTemp) )
                {
                    // With Normalize false, this is the prefix of GreekModifierOffset.
                    _greekModifier = GreekModifiersDict[ greekModifierTemp ];
                }
                else
                {
                    // An exponent below p saturates the value to 0, and one above P saturates it
                    // to NaN, which displays as ---. With Normalize false, this also happens when
                    // GreekModifierOffset alone is out of range.
                    if( greekModifierTemp < 0 )
                    {
                        tmpSignalValue = 0;
                    }
                    else
                    {
                        tmpSignalValue = float.NaN;
                    }

                    _greekModifier = string.Empty;
                }
            }

            _value = tmpSignalValue;
            OnPropertyChanged("ValueAsString");
            OnPropertyChanged("GreekModifier");
        }

        [XmlAttribute("Cast")]
        public bool Cast { get; set; }

        [XmlAttribute("GreekModifierOffset")]
        public int GreekModifierOffset { get; set; }

        [XmlAttribute("Normalize")]
        public bool Normalize { get; set; }

        [XmlAttribute("SignificantDigits")]
        public int SignificantDigits { get; set; }

        [XmlAttribute("TreatAsInteger")]
        public bool TreatAsInteger { get; set; }

        [XmlIgnore]
        public override string GreekModifier
        {
            get { return _greekModifier; }
        }

        public override string ValueAsString
        {
            get
            {
                if( float.IsNaN(_value) || float.IsInfinity(_value) )
                {
                    return "---";
                }

                // TreatAsInteger truncates toward zero, e.g. -3.7 shows -3.
                if( TreatAsInteger )
                {
                    return ( (int)_value ).ToString();
                }

                if( _value < 0 )
                {
                    if( Cast == false )
                    {
                        // F3 rounds to three decimals, then the string is cut to
                        // SignificantDigits+2 characters, one extra for the minus sign.
                        return string.Format(CultureInfo.CurrentCulture, "{0:F3}", _value).Substring(0, SignificantDigits + 2);
                    }

                    return _value.ToString();
                }

                if( Cast == false )
                {
                    // The extra character covers the decimal separator; e.g. 12.345678 formats as
                    // 12.346 and is cut to 12.34 with the default of 4. F3 output has at least
                    // five characters, so 4 always fits; a larger setting needs a longer number or
                    // Substring throws.
                    return string.Format(CultureInfo.CurrentCulture, "{0:F3}", _value).Substring(0, SignificantDigits + 1);
                }

                return _value.ToString();
            }
        }

        public override object ValueAsObject
        {
            get { return this._value; }
        }

        /// <summary>
        /// The value starts as NaN, so it shows --- until the first update.
        /// </summary>
        public FloatValue()
        {
            Normalize = true;
            GreekModifierOffset = 0;
            SignificantDigits = 4;
            TreatAsInteger = false;
            _value = float.NaN;
        }

        public override int? ValueAsHex
        {
            get
            {
                // Converte a grandeza com acréscimo do prefixo presente atualmente para prefixos unitários
                return PnPAL.DataConversionHub.FloatToHex(_value * (float)Math.Pow(10, 3 * GreekModifiersDict.FirstOrDefault(x => x.Value == this.GreekModifier).Key));
            }
        }

        public override int? DefaultValueAsHex
        {
            get { return PnPAL.DataConversionHub.FloatToHex(float.NaN); }
        }

        protected override Grandeza DoSpecificClone()
        {
            return new FloatValue() { Cast = Cast, GreekModifierOffset = GreekModifierOffset, Normalize = Normalize, SignificantDigits = SignificantDigits, TreatAsInteger = TreatAsInteger };
        }
    }

    public class T161pFloatValue : FloatValue
    {
        [XmlAttribute("Divider")]
        public int Divider { get; set; }

        public override void UpdateValue( object value )
        {
            // Divider is 0 when the attribute is absent, which makes the result infinite or NaN,
            // so the value shows ---. The float result takes the float path in the base.
            float tmpValue = (float)(int)value / Divider;
            base.UpdateValue(tmpValue);
        }
    }

    public class VoltageLegacy : FloatValue
    {
        [XmlIgnore]
        internal BlocoLegacy Parent { get; set; }

        [XmlAttribute("DeltaName")]
        public string DeltaName { get; set; }

        [XmlAttribute("StarName")]
        public string StarName { get; set; }

        public override void UpdateValue( object value )
        {
            // Reads IsDelta from the GrupoLegacy two levels up, so the group must have read the
            // wiring value earlier in the same pass, and Parent must be set before the first
            // update.
            this._name = Parent.Parent.IsDelta ? DeltaName : StarName;
            OnPropertyChanged("LocalizedName");

            base.UpdateValue(value);
        }
    }
}
