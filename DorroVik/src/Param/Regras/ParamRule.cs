/*
 * Abstract base for every parameter validation rule. In the rules that derive from it, false means
 * the check failed and true means it passed, while some rules return null as a third outcome.
 * RegisterDependencies does nothing by default; rules that read other fields override it to
 * resolve them by name through IDependencySolver before Validate is called. The XmlInclude list
 * lets XmlSerializer read and write each concrete rule through a ParamRule-typed member, so a new
 * rule class must be added there to be serialized that way.
 */
using System.Windows;
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	[XmlInclude(typeof(MaximumIntRule))]
	[XmlInclude(typeof(GreaterThanIntRegisterRule))]
	[XmlInclude(typeof(LowerThanIntRegisterRule))]
	[XmlInclude(typeof(MinimumIntRule))]
	[XmlInclude(typeof(MaximumFloatRule))]
	[XmlInclude(typeof(MinimumFloatRule))]
	[XmlInclude(typeof(IgnoreFieldWhen))]
	[XmlInclude(typeof(TimeSelectionLessThanOrEqual))]
	[XmlInclude(typeof(InvalidateIfGreater))]
	[XmlInclude(typeof(InvalidateFieldGreater))]
	[XmlInclude(typeof(InvalidateIfAnyTrue))]
	[XmlInclude(typeof(MinimumQuantity))]
	[XmlInclude(typeof(IgnoreValueFieldWhen))]
	[XmlInclude(typeof(InvalidateWhenMultiCondition))]
	[XmlInclude(typeof(InvalidateWhenAndCondition))]
	[XmlInclude(typeof(GreaterThanDateTimeRegister))]
	[XmlInclude(typeof(DivisionRelation))]
	[XmlInclude(typeof(GreaterThanFloatRegisterRule))]
	[XmlInclude(typeof(MinimumPowerFactorRule))]
	[XmlInclude(typeof(GreaterThanPFRegisterRule))]
	[XmlInclude(typeof(WarningMessage))]
	[XmlInclude(typeof(StartsWithStringRule))]
	[XmlInclude(typeof(EndsWithStringRule))]
	[XmlInclude(typeof(ValidateCharsetRule))]
	[XmlInclude(typeof(ActivateFieldWhen))]
	[XmlInclude(typeof(DoNotCommitResultRule))]
	[XmlInclude(typeof(AlwaysDisabled))]
	[XmlInclude(typeof(MinimumDateRule))]
	[XmlInclude(typeof(IntegerRangesRule))]
	[XmlInclude(typeof(MaximumDateRule))]
	[XmlInclude(typeof(MinimumQuantitiesSelected))]
	[XmlInclude(typeof(MaximumQuantitiesSelected))]
	[XmlInclude(typeof(NumeratorDivisionRule))]
	[XmlInclude(typeof(DenominatorDivisionRule))]
	[XmlInclude(typeof(MathRule))]
	[XmlInclude(typeof(ValidateIPAddressesRule))]
	[XmlInclude(typeof(DoNotCommitResultRuleWhen))]
	abstract public class ParamRule
	{
		// The comparer's type depends on the rule: int, float, DateTime, string or a control view.
		abstract public bool? Validate(object comparer);

		virtual public void RegisterDependencies(Controls.IDependencySolver solver) { }
	}
}
