/*
 * Reads the disturbances observation from a data blob and turns its qualifying records into Outage
 * objects with a start time and a duration. It throws FormatException when the blob lacks that
 * observation, is not in OK state, or lacks the start or duration headers. It also formats the
 * synchronization period from the blob's product area headers and holds the comment control shown
 * on the report's first page.
 */
using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Reports
{
	public class OutageReportLogic : IDataSource
	{
		const string NO_OUTAGES_FOUND = "Nenhuma falta de energia neste período.";

		const ulong SynchronizedHeader = 9223372055211278495UL;
		const ulong FirstSynchronizationTimeHeader = 9223407240018526368UL;
		const ulong LastSynchronizationTimeHeader = 9223407240555397280UL;

		DisturbancesObservation Observation;
		public string AreaName => DataSource.AreaName;
		public int SerialNumber => DataSource.SerialNumber;

		public int OutagesCount => Outages.Count;
		public OutageReportComment Comments { get; set; }

		public string Period
		{
			get
			{
				string retVal = DataSource.ProductAreaHeaders.FirstOrDefault(x => x.Header.HexValue == SynchronizedHeader).Data.ToString();
				DateTime start;
				DateTime? startTime;
				DateTime? endTime;
				// If the synchronized header's text is anything other than "Não" or "No", both
				// times get the time-zone offset plus one more hour; otherwise they get only the
				// offset. With an offset of -3 h, a stored 10:00 becomes 08:00 in the first case
				// and 07:00 in the second.
				if (retVal != "Não" && retVal != "No")
				{
					start = Convert.ToDateTime(DataSource.ProductAreaHeaders.First(x => x.Header.HexValue == FirstSynchronizationTimeHeader).Data);
					start = start.Add(DataSource.TimeZoneValue.TimeOffset);
					startTime = start.AddHours(1);

					start = Convert.ToDateTime(DataSource.ProductAreaHeaders.First(x => x.Header.HexValue == LastSynchronizationTimeHeader).Data);
					start = start.Add(DataSource.TimeZoneValue.TimeOffset);
					endTime = start.AddHours(1);
				}
				else
				{
					start = Convert.ToDateTime(DataSource.ProductAreaHeaders.First(x => x.Header.HexValue == FirstSynchronizationTimeHeader).Data);
					startTime = start.Add(DataSource.TimeZoneValue.TimeOffset);

					start = Convert.ToDateTime(DataSource.ProductAreaHeaders.First(x => x.Header.HexValue == LastSynchronizationTimeHeader).Data);
					endTime = start.Add(DataSource.TimeZoneValue.TimeOffset);
				}

				return $"{startTime} até {endTime}";
			}
		}

		public SuperBlob DataSource { get; set; }
		internal List<Outage> Outages { get; private set; }

		public OutageReportLogic(SuperBlob blob)
		{
			DataSource = blob;
			if ((blob.AvailableObservations & ObservationType.Disturbances) != ObservationType.Disturbances ||
				blob.State != ObservationBase.STATE.OK)
			{
				throw new FormatException("Invalid Observation.");
			}

			Comments = new OutageReportComment();
			InitializeLogic();
		}

		const string hdrStartMs = @"DistStartTimeMs";
		const string hdrID = @"DistCatID";
		const string hdrStart = @"TsDistStart";
		const string hdrDuration = @"DistDuration";

		private void InitializeLogic()
		{
			Observation = DataSource.Observations.Find(x => x.ObservationType == ObservationType.Disturbances) as DisturbancesObservation;
			var id = Observation.GetHeaderByName(hdrID);
			// When no TsDistStart header exists, the start time is read from the header named
			// tsNow.
			var start = Observation.GetHeaderByName(hdrStart) ?? Observation.GetHeaderByName(@"tsNow");
			var duration = Observation.GetHeaderByName(hdrDuration);
			if (start == null || duration == null)
			{
				throw new FormatException("Invalid Observation.");
			}

			// Only records whose category value equals 4 become outages, kept in record order.
			var outageRecs = Observation.Records.Where(x => ((Utils.EnumObject)x.Data[id.PositionInRawData]).Valor == 4u).ToList();
			Outages = outageRecs.ConvertAll(rec =>
			{
				var ret = new Outage { StartTime = (DateTime)rec.Data[start.PositionInRawData] };
				float d = (float)rec.Data[duration.PositionInRawData];
				// The stored value is scaled by 10,000,000 ticks, so it is taken as seconds: 2.5
				// becomes 25,000,000 ticks, which is 2.5 s.
				ret.Duration = new TimeSpan((long)(d * 10000000F));
				return ret;
			});
		}
	}
}
