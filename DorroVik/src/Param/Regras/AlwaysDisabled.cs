/*
 * A rule whose Validate returns false for every input.
 */
namespace DorroVik.Param.Regras
{
	public class AlwaysDisabled : ParamRule
	{
		public override bool? Validate(object comparer)
		{
			return false;
		}
	}
}
