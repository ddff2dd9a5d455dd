/*
 * Passes only for a ParamMQTTQuantitySelectorView whose SelectedQuantities is at most
 * ReferenceValue; every other object, including null, fails. Example: 4 selected against 4 passes.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class MaximumQuantitiesSelected : ParamRule
	{
		public int ReferenceValue { get; set; }

		public override bool? Validate(object comparer)
        {
            if (comparer is tools.param.ParamMQTTQuantitySelectorView)
            {
                tools.param.ParamMQTTQuantitySelectorView Grandeza = (comparer as tools.param.ParamMQTTQuantitySelectorView);
                return Grandeza.SelectedQuantities <= ReferenceValue;
            }
            else
                return false;
		}
	}
}
