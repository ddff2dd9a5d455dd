/*
 * Passes when the compared double is at most the double value of the TimeSelectionControl named by
 * Reference. Because resolution uses an as-cast, a field of another type leaves ReferenceField
 * null.
 */
using DorroVik.Controls;
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class TimeSelectionLessThanOrEqual : ParamRule
	{
		public string Reference { get; set; }

		[XmlIgnore]
		public TimeSelectionControl ReferenceField { get; set; }

		public override bool? Validate(object comparer)
		{
			return (double)comparer <= (double)(ReferenceField as IBindableField).ValueAsObject;
		}

		public override void RegisterDependencies(Param.Controls.IDependencySolver solver)
		{
			ReferenceField = solver.RetrieveField(Reference) as TimeSelectionControl;
		}
	}
}
