/*
 * Passes when the compared int is at most Reference; null fails.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class MaximumIntRule : ParamRule
	{
		public int Reference { get; set; }

		public override bool? Validate(object comparer)
		{
			if (comparer == null)
				return false;
			else
				return (int)comparer <= Reference;
		}
	}
}
