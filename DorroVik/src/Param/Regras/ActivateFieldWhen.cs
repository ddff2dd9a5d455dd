/*
 * Compares several referenced fields with expected integers and combines the matches with AND, or
 * with OR when OrRule is set. RegisterDependencies must run first to resolve the names in
 * References into ReferenceFields. Validate then returns true when the combination holds and null
 * otherwise.
 */
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class ActivateFieldWhen : ParamRule
    {
        [XmlIgnore]
        public IBindableField[] ReferenceFields;
        
        [XmlElement]
        public string[] References { get; set; }
        [XmlElement]
        public int[] ReferencesValues { get; set; }
        public bool OrRule { get; set; }

        public override bool? Validate(object comparer)
        {
            int qtd = ReferenceFields.GetLength(0);

            // True is the identity for AND and false for OR, so zero references give true under
            // AND and null under OR.
            bool ctrl = !OrRule;

            for (int i = 0; i < qtd; i++)
            {
                if (ReferenceFields[i] == null) throw new System.InvalidCastException("No register found.");

                var valorAtual = (int?)ReferenceFields[i].ValueAsObject;
                // A field with no value ends evaluation with null, the same result as a failed
                // condition.
                if (valorAtual == null) return null;

                if (OrRule)
                    ctrl |= valorAtual.Value == ReferencesValues[i];
                else
                    ctrl &= valorAtual.Value == ReferencesValues[i];
            }

            if (ctrl == true)
                return true;
            else
                return null;
        }
        public override void RegisterDependencies(IDependencySolver solver)
        {
            int qtd = References.GetLength(0);
            // Validate reads ReferencesValues at the same indexes, so it needs at least this many
            // entries.
            ReferenceFields = new IBindableField[qtd];

            for (int i = 0; i < qtd; i++)
                ReferenceFields[i] = solver.RetrieveField(References[i]);
        }
    }
}
