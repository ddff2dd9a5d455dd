/*
 * Wraps one Outage for display as a report row, exposing its one-based index, its start and end as
 * text, and its duration. Outage derives EndTime by adding Duration to StartTime.
 */
using System;

namespace DorroVik.DataView.Reports
{
	/// <summary>
	/// Interaction logic for OutageElement.xaml
	/// </summary>
	public partial class OutageElement
	{
		private Outage _outage;
		private int _index;

		public int OutageIndex => _index;

		public string OutageStart => _outage.StartTime.ToString();

		public string OutageEnd => _outage.EndTime.ToString();

		public TimeSpan Duration => _outage.Duration;

		public OutageElement(Outage o, int i)
		{
			_outage = o;
			_index = i;
			InitializeComponent();
		}
	}

	public class Outage
	{
		public DateTime StartTime { get; internal set; }

		public DateTime EndTime => StartTime.Add(Duration);

		public TimeSpan Duration { get; internal set; }
	}
}
