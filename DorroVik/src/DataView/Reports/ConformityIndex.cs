/*
 * Represents one index step with its centre value and the ConformityData gathered under it. It
 * also turns the index into a display label that is clamped at plus or minus 20.
 */
using DorroVik.Properties;

using System;
using System.Collections.Generic;

namespace DorroVik.DataView.Reports
{
	public class ConformityIndex
	{
		public int Index { get; set; }

		public double Centre { get; set; }

		public List<ConformityData> Values { get; set; }

		public string PrettyIndex
		{
			get
			{
				int index = Index;
				int limit = 20;
				if (Aneel.Default.PerUnit)
				{
					// In per-unit mode each step is 0.01 around 1.0: -5 gives "0.95", 20 gives
					// "1.20", and 25 gives ">1.20".
					double offset = (index > limit || index < -limit) ? limit * 0.01 : Math.Abs(index) * 0.01;
					string prefix = index < -limit ? "<" : (index > limit ? ">" : "");
					return string.Format("{1}{0:F2}", index < 0 ? 1.0 - offset : 1.0 + offset, prefix);
				}
				// In integer mode the ">" or "<" mark already appears at plus or minus 20: 20
				// gives " >20", 25 also gives " >20", and -3 gives "  -3" with a space as its
				// sign.
				string sign = index > limit - 1 ? ">" : (index < -(limit - 1) ? "<" : " ");
				return string.Format(" {0}{1}", sign, index > limit ? limit : (index < -limit ? -limit : index));
			}
		}

		public ConformityIndex(int index, double limit)
		{
			Index = index;
			Centre = limit;
			Values = new List<ConformityData>();
		}
	}
}
