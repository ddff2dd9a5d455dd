/*
 * Holds one header's time-stamped values and finds the entries with the largest and smallest
 * value. It can be built from parallel value and date lists, or from a ready list that is stored
 * as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Reports
{
	public class ConformityData
	{
		public DorroVik.Log.Header Header { get; private set; }

		public string PrettyName
		{
			get
			{
				return ConformityReportLogic.DicTableNameHeader[Header.Phase];
			}
		}

		public List<LimitValue> Values { get; set; }

		public LimitValue MaxValue
		{
			get
			{
				if (Values == null)
				{
					return null;
				}
				// Returns the first entry in list order that holds the maximum, so ties go to the
				// earlier entry; an empty list makes First throw.
				return Values.First((LimitValue y) => y.Value == Values.Max((LimitValue x) => x.Value));
			}
		}

		public LimitValue MinValue
		{
			get
			{
				if (Values == null)
				{
					return null;
				}
				return Values.First((LimitValue y) => y.Value == Values.Min((LimitValue x) => x.Value));
			}
		}

		public ConformityData(DorroVik.Log.Header header, List<double> allValues, List<DateTime> allDates)
		{
			Header = header;
			Values = new List<LimitValue>();
			for (int i = 0; i < allValues.Count; i++)
			{
				// allDates must have at least as many items as allValues, and any extra dates are
				// ignored.
				Values.Add(new LimitValue(allValues[i], allDates[i]));
			}
		}

		public ConformityData(DorroVik.Log.Header header, List<LimitValue> values)
		{
			Header = header;
			Values = values;
		}
	}
}
