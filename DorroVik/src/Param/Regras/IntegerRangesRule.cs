/*
 * Passes when an int lies in any range listed in Ranges.
 */
using System;

namespace DorroVik.Param.Regras
{
	public class IntegerRangesRule : ParamRule
	{
		public string Ranges { get; set; }

		public override bool? Validate(object comparer)
		{
			if (!(comparer is int))
				return false;

			int Value = (int)comparer;
			// Items are separated by ';' and each is one value or an inclusive "start-end".
			// Example: "1;5-10" passes for 7 and 1 but not for 3. Items that do not parse are
			// skipped, so "-3" splits into an empty part and never matches.
			foreach (var range in Ranges.Split(';'))
			{
				int target;
				string[] RangeParts = range.Split('-');
				if (RangeParts.Length == 1 && int.TryParse(RangeParts[0], out target) && target == Value)
					return true;
				int start;
				int end;
				if (RangeParts.Length == 2 && int.TryParse(RangeParts[0], out start) && int.TryParse(RangeParts[1], out end) && start <= Value && Value <= end)
					return true;
			}
			return false;
		}
	}
}
