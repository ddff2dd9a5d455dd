/*
 * ValidAlphabet is used unchanged as a regular expression, which can match anywhere in the value
 * unless it is anchored; an empty or null pattern fails.
 */
using System.Text.RegularExpressions;

namespace DorroVik.Param.Regras
{
	public class ValidateCharsetRule : ParamRule
	{
		public string ValidAlphabet { get; set; }

		public override bool? Validate(object comparer)
		{
			string value = (string)comparer;
			if (!string.IsNullOrEmpty(ValidAlphabet))
			{
				Regex r = new Regex(string.Format("{0}", ValidAlphabet));
				return r.IsMatch(value);
			}
			else
				return false;
		}
	}
}
