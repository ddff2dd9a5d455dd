/*
 * While a referenced integer field equals ReferenceValue, rejects the single value
 * InvalidParameter and returns null for any other. When the reference differs it returns true, and
 * a null reference returns false.
 */
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class IgnoreValueFieldWhen : ParamRule
    {
        [XmlIgnore]
        private IBindableField ReferenceField;
        public string Reference { get; set; }
        public int ReferenceValue { get; set; }
        public int InvalidParameter { get; set; }
        public string InvalidMessage { get; set; }
        
        public override bool? Validate(object comparer)
        {
            if (ReferenceField == null) throw new System.InvalidCastException("Register not found.");

            int? val = (int?)ReferenceField.ValueAsObject;
            if (val == null) return false;

            if (val == ReferenceValue)
            {
                // The field value must be a boxed int; null or another type throws here.
                if ((int)comparer == InvalidParameter)
                    return false;
                else
                    return null;
            }
            else
                return true;
        }
        public override void RegisterDependencies(IDependencySolver solver)
        {
            // Must run before Validate, which throws while ReferenceField is unset.
            ReferenceField = solver.RetrieveField(Reference);
        }
    }
}
