/*
 * Passes when the field value divides evenly by the integer in Denominator: Denominator "5"
 * accepts 15 and rejects 12, and null fails.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
    public class NumeratorDivisionRule : ParamRule
    {

        public string Denominator { get; set; }

        public override bool? Validate(object comparer)
        {
            if (comparer == null) return false;

            int val_comp = (int)comparer;
            int val_ref = int.Parse(Denominator);
            
            // A Denominator of "0" throws DivideByZeroException, and a non-numeric string throws
            // FormatException at parsing.
            if (val_comp % val_ref == 0)
                return true;
            else
                return false;
        }
    }
}
