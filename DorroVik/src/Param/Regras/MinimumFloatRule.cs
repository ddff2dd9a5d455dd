/*
 * Passes when the compared float is at least Reference; null fails.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class MinimumFloatRule : ParamRule
	{
		public float Reference { get; set; }

		public override bool? Validate(object comparer)
		{
			if (comparer == null)
				return false;
			else
				return (float)comparer >= Reference;
		}
	}
}
