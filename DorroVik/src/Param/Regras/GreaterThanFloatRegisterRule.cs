/*
 * Passes when the compared float is greater than the float value of the field named by Reference,
 * or equal to it as well when OrEqual is true. A null comparer or an empty reference value fails.
 * Without a prior RegisterDependencies call it throws. Example: 5 against 5 fails unless OrEqual.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Param.Regras
{
	public class GreaterThanFloatRegisterRule : ParamRule
	{
		public string Reference { get; set; }

		[XmlIgnore]
		private IBindableField ReferenceField;

		public bool? OrEqual { get; set; }

		public override bool? Validate(object comparer)
		{
			if (comparer == null)
				return false;
			if (ReferenceField == null)
				throw new InvalidCastException("No register found.");
			float? ReferenceValue = (float?)ReferenceField.ValueAsObject;
			if (!ReferenceValue.HasValue)
				return false;

			return OrEqual.GetValueOrDefault() ? (float)comparer >= ReferenceValue.GetValueOrDefault() : (float)comparer > ReferenceValue.GetValueOrDefault();
		}

		public override void RegisterDependencies(Param.Controls.IDependencySolver solver)
		{
			ReferenceField = solver.RetrieveField(Reference);
		}
	}
}
