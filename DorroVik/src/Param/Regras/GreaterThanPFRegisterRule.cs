/*
 * Checks the field's PowerFactor against a minimum held in a referenced field, which
 * RegisterDependencies resolves. A mismatch in characteristic is settled by the minimum's
 * characteristic alone. Matching characteristics fall to a numeric comparison, with OrEqual
 * selecting the inclusive form.
 */
using System.Xml.Serialization;
using DorroVik.Controls;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class GreaterThanPFRegisterRule : ParamRule
    {
        [XmlIgnore]
        private IBindableField ReferenceField;
        public string Reference { get; set; }
        public bool? OrEqual { get; set; }
        public string InvalidMessage { get; set; }
        public override bool? Validate(object comparer)
        {
            if (comparer == null) return false;

            if (ReferenceField == null) throw new System.InvalidCastException("No register found.");

            var mínimo = ReferenceField.ValueAsObject as PowerFactor;
            if (mínimo == null) return false;

            // A comparer that is not a PowerFactor makes this access throw NullReferenceException.
            if (mínimo.Characteristic != (comparer as PowerFactor).Characteristic)
            {
                // A minimum of i passes every other characteristic, c fails them all, and r passes
                // only c; any other characteristic falls through to the numeric test.
                switch (mínimo.Characteristic)
                {
                    case PFType.i:
                        return true;
                    case PFType.c:
                        return false;
                    case PFType.r:
                        return (comparer as PowerFactor).Characteristic == PFType.c;
                    default:
                        break;
                }
            }

            // For c values a smaller number passes, for others a larger one. Example: minimum c
            // 0.95 accepts c 0.90, and minimum r 0.92 accepts r 0.92 only when OrEqual is true.
            if (OrEqual == true)
            {
                if ((comparer as PowerFactor).Characteristic == PFType.c)
                    return (comparer as PowerFactor).Value <= mínimo.Value;
                else
                    return (comparer as PowerFactor).Value >= mínimo.Value;
            }
            else
            {
                if ((comparer as PowerFactor).Characteristic == PFType.c)
                    return (comparer as PowerFactor).Value < mínimo.Value;
                else
                    return (comparer as PowerFactor).Value > mínimo.Value;
            }
        }
        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReferenceField = solver.RetrieveField(Reference);
        }
    }
}
