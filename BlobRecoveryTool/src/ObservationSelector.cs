/*
 * Holds one observation's metadata with its header lists and derives display values from it: a
 * name, its start and end times, and a byte size. The owner supplies two delegates, one mapping a
 * time to a record index and one receiving size updates; the bound viewer calls both and stores
 * itself in Viewer.
 */
using DorroVik;
using DorroVik.Log;
using DorroVik.Log.SD;
using DorroVik.Param;
using System;
using System.Collections.Generic;

namespace BlobRecoveryTool
{
	using Header = DorroVik.Log.Header;

	public class ObservationSelector
	{
		public ObservationSelector(EquipmentSDObservation obs, List<Header> hdrs, List<Header> imHeaders)
		{
			Headers = hdrs;
			ImmutableHeaders = imHeaders;
			ObservationInformation = obs;

		}

		public string ObservationName
		{
			get
			{
				return Utils.StringLocalizavel("Observacao:" + ObservationInformation.LocalizedName);
			}
		}

		public int ObservationSize
		{
			get
			{
				// Four bytes per header per record, so 3 headers and 100 records give 1200.
				return (int)((long)(Headers.Count * sizeof(int)) * ObservationInformation.TotalRecords);
			}
		}

		public DateTime MinimumTimestamp
		{
			get
			{
				return ObservationInformation.StartDateTime;
			}
		}

		public DateTime MaximumTimestamp
		{
			get
			{
				return ObservationInformation.EndDateTime;
			}
		}

		public EquipmentSDObservation ObservationInformation { get; private set; }

		public List<Header> Headers { get; set; }
		public List<Header> ImmutableHeaders { get; set; }

		public Func<ObservationSelector, DateTime, bool, int> FetchDateTimeIndex { get; set; }

		internal ObservationViewer Viewer;

		public Action<ObservationSelector, int> UpdateAreaSizeHandler { get; set; }
	}
}
