/*
 * Passes when the field's double value is at most the referenced integer times Multiply times
 * PercentualLimit. Example: reference 100, Multiply 1.2 and PercentualLimit 0.5 give a limit of
 * 60, so 60 passes and 60.5 fails. A null reference fails.
 */
using System;
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class InvalidateIfGreater : ParamRule
    {
        [XmlIgnore]
        private IBindableField ReferenceField;

        public string Reference { get; set; }
        public double Multiply { get; set; }
        public double PercentualLimit { get; set; }
        public string InvalidMessage { get; set; }

        public override bool? Validate(object comparer)
        {
            if (ReferenceField == null) throw new System.InvalidCastException("No register found.");

            // Unboxing needs an actual double; a boxed int or float throws InvalidCastException.
            double val = (double)comparer;

            var refVal = (int?)ReferenceField.ValueAsObject;

            if (refVal == null) return false;

            double limit = (double)refVal * Multiply * PercentualLimit;

            if (val <= limit)
                return true;
            else
                return false;
        }

        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReferenceField = solver.RetrieveField(Reference);
        }
    }
}
