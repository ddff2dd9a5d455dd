/*
 * Combines two registers into one FloatValue reading: the first is taken as a plain integer, and
 * the second is float bits used as a multiplier.
 */
using PnPAL;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class FloatMultValue : FloatValue
    {
        protected override Grandeza DoSpecificClone()
        {
            return new FloatMultValue() { Cast = Cast, GreekModifierOffset = GreekModifierOffset, Normalize = Normalize, SignificantDigits = SignificantDigits, TreatAsInteger = TreatAsInteger };
        }

        public override void UpdateValue( object value )
        {
            var tmp_value1 = ( value as int?[] )[0];
            var tmp_value2 = ( value as int?[] )[1];

            var valor = (float)tmp_value1.Value;
            var mult = DataConversionHub.HexToFloat(tmp_value2);
            // The product is re-encoded to bits so the base decodes it again and applies its
            // normalization; e.g. 1234 times a multiplier of 0.01 gives 12.34.
            base.UpdateValue(DataConversionHub.FloatToHex(valor * mult));
        }
    }
}
