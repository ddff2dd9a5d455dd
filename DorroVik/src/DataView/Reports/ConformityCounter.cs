/*
 * Sorts one header's limit values into adequate, precarious and critical lists and turns the list
 * sizes into percentages. DRP and DRC give each band's share of all values. FormatValue narrows
 * one band to the values on its high or low side of the ConformityReportLogic thresholds, then
 * renders that count as a share of the whole.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Reports
{
	public class ConformityCounter
	{
		public DorroVik.Log.Header Header { get; private set; }

		public List<LimitValue> Adequate { get; set; }

		public List<LimitValue> Precarious { get; set; }

		public List<LimitValue> Critical { get; set; }

		private int _amount
		{
			get
			{
				return Adequate.Count + Precarious.Count + Critical.Count;
			}
		}

		public double DRP
		{
			get
			{
				// The divisor becomes 1 when all three lists are empty, so the result is 0 rather
				// than NaN; for example, 3 precarious values out of 12 give 25.0.
				return Precarious.Count * 100.0 / (_amount != 0 ? _amount : 1);
			}
		}

		public double DRC
		{
			get
			{
				return Critical.Count * 100.0 / (_amount != 0 ? _amount : 1);
			}
		}

		public string PrettyName
		{
			get
			{
				return ConformityReportLogic.DicTableNameHeader[Header.Phase];
			}
		}

		public ConformityCounter(DorroVik.Log.Header header, IEnumerable<LimitValue> adequateValues, IEnumerable<LimitValue> precariousValues, IEnumerable<LimitValue> criticalValues)
		{
			Header = header;
			// ToList copies each input sequence into a new list, so later changes to the caller's
			// sequences do not change the counts.
			Adequate = adequateValues.ToList();
			Precarious = precariousValues.ToList();
			Critical = criticalValues.ToList();
		}

		internal string FormatValue(ConformityLimit limit, ConformityStatus status)
		{
			int total = Adequate.Count + Precarious.Count + Critical.Count;
			double precariousMax = ConformityReportLogic.PrecariousMaximum;
			double precariousMin = ConformityReportLogic.PrecariousMinimum;
			double adequateMax = ConformityReportLogic.AdequateMaximum;
			double adequateMin = ConformityReportLogic.AdequateMinimum;
			int count;
			if (status == ConformityStatus.Precarious)
			{
				// High counts values above AdequateMaximum up to and including PrecariousMaximum;
				// low counts values below AdequateMinimum down to and including PrecariousMinimum.
				count = Precarious.Count((LimitValue x) => limit == ConformityLimit.High
					? x.Value > adequateMax && x.Value <= precariousMax
					: x.Value < adequateMin && x.Value >= precariousMin);
			}
			else if (status == ConformityStatus.Critical)
			{
				count = Critical.Count((LimitValue x) => limit == ConformityLimit.High
					? x.Value >= precariousMax
					: x.Value <= precariousMin);
			}
			else
			{
				count = Adequate.Count((LimitValue x) => limit == ConformityLimit.High
					? x.Value >= adequateMax
					: x.Value <= adequateMin);
			}
			// The share is taken against all three lists, not only the chosen band: 2 matching
			// values out of 8 give "25.00 ( 2 )".
			double percent = total != 0 ? count * 100.0 / total : 0.0;
			return string.Format("{0:F2} ( {1} )", percent, count);
		}
	}
}
