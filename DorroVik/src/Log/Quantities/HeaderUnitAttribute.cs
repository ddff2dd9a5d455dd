/*
 * Attribute that holds one unit string on a field; only its constructor sets Unit.
 */
using System;

namespace DorroVik.Log.Quantities
{
	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderUnitAttribute : Attribute
	{
		public string Unit { get; private set; }
		public HeaderUnitAttribute(string unit)
			: base()
		{
			Unit = unit;
		}
	}
}
