/*
 * Passes when the compared DateTime is at or before Reference; null fails.
 */
using System;
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class MaximumDateRule : ParamRule
	{
		public DateTime Reference { get; set; }

		public override bool? Validate(object comparer)
		{
			if (comparer == null)
				return false;
			else
				return (DateTime)comparer <= Reference;
		}
	}
}
