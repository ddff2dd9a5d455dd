/*
 * Passes when the compared PowerFactor control's Value is at least Reference; null fails.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class MinimumPowerFactorRule : ParamRule
	{
		public float Reference { get; set; }

		public override bool? Validate(object comparer)
		{
			if (comparer == null)
                return false;
            else
                return (comparer as DorroVik.Controls.PowerFactor).Value >= Reference;
		}
	}
}
