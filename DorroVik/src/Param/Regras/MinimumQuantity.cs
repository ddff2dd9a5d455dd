/*
 * When TypeControl is "DoubleListSelection", treats the referenced field as that control and
 * requires its destination list to hold at least Minimum items; any other TypeControl passes.
 */
using System;
using System.Xml.Serialization;
using DorroVik.Controls;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class MinimumQuantity : ParamRule
    {
        [XmlIgnore]
        private IBindableField ReferenceField;

        public string Reference { get; set; }
        public string TypeControl { get; set; }
        public int Minimum { get; set; }
        public string InvalidMessage { get; set; }

        public override bool? Validate(object comparer)
        {
            if (ReferenceField == null) throw new System.InvalidCastException("No register found.");

            // ** Carrega o campo como DoubleListSelection para ser possível ler a lista destino
            if (TypeControl == "DoubleListSelection")
            {
                // If the referenced field is not a DoubleListSelection, the as-cast gives null and
                // this line throws NullReferenceException.
                return ((object)ReferenceField as DoubleListSelection).listDestination.Items.Count >= Minimum;
            }

            return true;
        }

        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReferenceField = solver.RetrieveField(Reference);
        }
    }
}
