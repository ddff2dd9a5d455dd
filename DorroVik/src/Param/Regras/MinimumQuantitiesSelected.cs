/*
 * Passes for a PrefixQuantitySelectorView whose SelectedQuantities exceeds ReferenceValue, or also
 * equals it when IsEqual is set; other objects fail. Example: 2 selected against 2 passes only
 * with IsEqual.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class MinimumQuantitiesSelected : ParamRule
	{
		public int ReferenceValue { get; set; }

		public bool IsEqual { get; set; }

		public override bool? Validate(object comparer)
		{
			if (comparer is PrefixQuantitySelectorView)
			{
				PrefixQuantitySelectorView Grandeza = comparer as PrefixQuantitySelectorView;
				return IsEqual ? Grandeza.SelectedQuantities >= ReferenceValue : Grandeza.SelectedQuantities > ReferenceValue;
			}
			else
				return false;
		}
	}
}
