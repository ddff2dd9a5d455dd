using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class IgnoreFieldWhen : ParamRule
    {
        [XmlIgnore]
        private IBindableField ReferenceField;
        public string Reference { get; set; }
        public int ReferenceValue { get; set; }
        public bool? NotEqual { get; set; }
        
        /// <summary>
        /// Returns null (ignore) when the field equals ReferenceValue, or with NotEqual true when
        /// it differs from it instead. Otherwise returns true. A null field value gives false.
        /// </summary>
        public override bool? Validate(object comparer)
        {
            if (ReferenceField == null) throw new System.InvalidCastException("Register not found.");

            int? valor = (int?)ReferenceField.ValueAsObject;
            if (valor == null) return false;

            if (NotEqual == true)
            {
                if (valor != ReferenceValue)
                    return null;
                else
                    return true;
            }
            else
            {
                if (valor == ReferenceValue)
                    return null;
                else
                    return true;
            }
        }
        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReferenceField = solver.RetrieveField(Reference);
        }
    }
}
