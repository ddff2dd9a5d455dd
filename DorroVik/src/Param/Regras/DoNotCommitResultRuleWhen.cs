/*
 * Returns a three-way result from the referenced field: false when it has no value, true when it
 * differs from ReferenceValue, and null when it equals it. ReferenceField is only set by
 * RegisterDependencies, which must run before Validate.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class DoNotCommitResultRuleWhen : DoNotCommitResultRule
	{
		public string Reference { get; set; }

		[XmlIgnore]
		private IBindableField ReferenceField;

		public int ReferenceValue { get; set; }

		public override bool? Validate(object comparer)
		{
			int? v = (int?)ReferenceField.ValueAsObject;

			if (!v.HasValue)
				return false;

			if (v != ReferenceValue)
				return true;

			return null;
		}

		public override void RegisterDependencies(Param.Controls.IDependencySolver solver)
		{
			ReferenceField = solver.RetrieveField(Reference);
		}
	}
}
