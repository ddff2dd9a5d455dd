/*
 * Checks the field's integer value and each referenced field against ReferenceValue, index by
 * index. It returns false only when the field value and every referenced field equal their
 * ReferenceValue entries; any mismatch returns true. A null value fails, and zero references give
 * false.
 */
using System;
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class InvalidateWhenMultiCondition : ParamRule
    {
        [XmlIgnore]
        public IBindableField[] ReferenceFields;
        [XmlElement]
        public string[] Reference { get; set; }
        [XmlElement]
        public int[] ReferenceValue { get; set; }

        public override bool? Validate(object comparer)
        {
            int qtd = ReferenceFields.GetLength(0);

            bool ctrlAux = false;

            for (int i = 0; i < qtd; i++)
            {
                if (ReferenceFields[i] == null) throw new System.InvalidCastException("No register found.");

                int? val = (int?)ReferenceFields[i].ValueAsObject;
                int? valComparer = (int?)comparer;

                if (val == null || valComparer == null) return false;

                // Example: with ReferenceValue {2, 2}, field 2 with references 2 and 2 gives
                // false, and references 2 and 5 give true.
                if (valComparer == ReferenceValue[i])
                    ctrlAux |= !(val == ReferenceValue[i]);
                else
                    ctrlAux |= !(valComparer == ReferenceValue[i]);
            }

            return ctrlAux;
        }
        public override void RegisterDependencies(IDependencySolver solver)
        {
            int qtd = Reference.GetLength(0);
            ReferenceFields = new IBindableField[qtd];

            for (int i = 0; i < qtd; i++)
                ReferenceFields[i] = solver.RetrieveField(Reference[i]);
        }
    }
}
