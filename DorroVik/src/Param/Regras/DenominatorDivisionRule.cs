/*
 * Passes when the integer in Numerator divides evenly by the field value: Numerator "60" accepts 4
 * and rejects 7, and null fails.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
    public class DenominatorDivisionRule : ParamRule
    {

        public string Numerator { get; set; }

        public override bool? Validate(object comparer)
        {
            if (comparer == null) return false;

            int val_ref = int.Parse(Numerator);
            int val_comp = (int)comparer;

            // A field value of 0 throws DivideByZeroException.
            if (val_ref % val_comp == 0)
                return true;
            else
                return false;
        }
    }
}
