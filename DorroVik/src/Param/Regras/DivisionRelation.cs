/*
 * Divides the field value by a referenced field, or by the ratio of two referenced fields when
 * OptionalReference is set. It then compares the quotient with ReferenceValue.
 * RegisterDependencies resolves the names and must run before Validate. OperationType ">" needs
 * the quotient to be at least ReferenceValue; any other string needs it to be at most
 * ReferenceValue.
 */
using System;
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class DivisionRelation : ParamRule
    {
        [XmlIgnore]
        private IBindableField ReferenceField;
        [XmlIgnore]
        private IBindableField SecondReferenceField;

        public string Reference { get; set; }
        public string OptionalReference { get; set; }
        public double ReferenceValue { get; set; }
        public string OperationType { get; set; }
        public string InvalidMessage { get; set; }

        public override bool? Validate(object comparer)
        {
            if (comparer == null) return false;

            if (ReferenceField == null) throw new System.InvalidCastException("No register found.");

            double? div = null;
            // Example: a reference of 200 and a second reference of 4 give a divisor of 50, so a
            // field value of 100 yields a quotient of 2.
            if(SecondReferenceField != null)
                div = Convert.ToDouble(ReferenceField.ValueAsObject) / Convert.ToDouble(SecondReferenceField.ValueAsObject);
            else
                div = Convert.ToDouble(ReferenceField.ValueAsObject);

            if (OperationType == ">")
            {
                // Double division by zero gives infinity or NaN instead of throwing, and NaN makes
                // both comparisons false.
                if (Convert.ToDouble(comparer) / (double)div >= ReferenceValue)
                    return true;
                else
                    return false;
            }
            else
            {
                if (Convert.ToDouble(comparer) / (double)div <= ReferenceValue)
                    return true;
                else
                    return false;   
            }
        }

        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReferenceField = solver.RetrieveField(Reference);
            // A null OptionalReference leaves SecondReferenceField null, so Validate uses the
            // single-reference branch.
            if(OptionalReference != null)
                SecondReferenceField = solver.RetrieveField(OptionalReference);
        }
    }
}
