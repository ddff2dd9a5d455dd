/*
 * Pairs a measured value with the time it was recorded; both can be changed after construction.
 */
using System;

namespace DorroVik.DataView.Reports
{
	public class LimitValue
	{
		public LimitValue(double val, DateTime time)
		{
			Value = val;
			TimeStamp = time;
		}

		public double Value { get; set; }

		public DateTime TimeStamp { get; set; }
	}
}
