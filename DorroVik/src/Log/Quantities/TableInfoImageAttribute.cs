/*
 * Attribute that attaches one image path string to a field; only its constructor sets ImagePath.
 */
using System;

namespace DorroVik.Log.Quantities
{
	[AttributeUsage(AttributeTargets.Field)]
	public class TableInfoImageAttribute : Attribute
	{
		public string ImagePath { get; private set; }

		public TableInfoImageAttribute(string imgPath)
			: base()
		{
			ImagePath = imgPath;
		}
		
	}
}
