/*
 * Only when the field value equals Value does it require the referenced field to be at least
 * Comparer; any other field value passes, and null on either side fails.
 */
using System;
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class InvalidateFieldGreater : ParamRule
    {
        [XmlIgnore]
        private IBindableField ReferenceField;
        public string Reference { get; set; }
        public double Value { get; set; }
        public int Comparer { get; set; }
        public string InvalidMessage { get; set; }

        public override bool? Validate(object comparer)
        {
            if (ReferenceField == null) throw new System.InvalidCastException("No register found.");
            
            var val1 = (int?)ReferenceField.ValueAsObject;
            var val2 = (int?)comparer;

            if (val1 == null || val2 == null) return false;

            // Example: with Value 3 and Comparer 10, field 3 fails with reference 8 and passes
            // with reference 12, and field 4 always passes.
            if (val2 == Value)
            {
                return val1 >= Comparer;
            }
            else
            {
                return true;
            }
        }

        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReferenceField = solver.RetrieveField(Reference);
        }
    }
}
