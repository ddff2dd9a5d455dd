/*
 * Passes only when the field's DateTime is strictly later than the DateTime in the referenced
 * field, which RegisterDependencies resolves. Equal times fail, and so does a missing or
 * non-DateTime value on either side.
 */
using System;
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class GreaterThanDateTimeRegister : ParamRule
    {
        [XmlIgnore]
        public IBindableField ReferenceField;

        [XmlElement]
        public string Reference { get; set; }
        public string InvalidMessage { get; set; }

        public override bool? Validate(object comparer)
        {
            DateTime? referencia = ReferenceField.ValueAsObject as DateTime?;
            DateTime? comparado = comparer as DateTime?;

            return referencia != null && comparado != null ? referencia < comparado : false;
        }

        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReferenceField = solver.RetrieveField(Reference);
        }
    }
}
