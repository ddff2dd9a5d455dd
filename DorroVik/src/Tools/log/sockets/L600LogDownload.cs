/*
 * Folds sub-second timestamp columns of a downloaded observation into their matching DateTime
 * columns. UpdateObservation finds each pair of columns, and ConcatenateTimeHeaders merges the
 * pair and removes the extra column from the headers and from every record.
 */
using DorroVik.Log.Quantities;
using DorroVik.Data;
using System;
using System.Linq;
using DorroVik.Log;
using DorroVik.Log.Sockets;

namespace DorroVik.tools.log.sockets
{
	using Header = DorroVik.Log.Header;

	/// <summary>
	/// Gerer o download do Log de Tensão dos Eventos de um L600 de versão 6.x
	/// </summary>
	class L600LogDownload : P600_2LogDownload
	{
		public L600LogDownload(LogSettings _logSettings) : base(_logSettings)
		{
		}

		#region Data Handling

		protected override void UpdateObservation(ObservationBase obs)
		{
			Header timeHeader = obs.GetHeaderByName("tsNow");
			// A millisecond timestamp header is preferred. If there is none, the microsecond one
			// is used, and the flag tells the merge which unit to add.
			Header millisecondHeader = obs.Headers.FirstOrDefault(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MILLI);
			bool hasMillisecondHeader = true;

			if(millisecondHeader == null)
			{
				millisecondHeader = obs.Headers.FirstOrDefault(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MICRO);
				hasMillisecondHeader = false;
			}

			ConcatenateTimeHeaders(obs, timeHeader, millisecondHeader, hasMillisecondHeader);

			//Caso de Distúrbio, tem que fazer esta troca para grandezas de tempo internas
			if (obs is DorroVik.Data.DisturbancesObservation)
			{
				// Event start times are always merged as milliseconds; disturbance logs may use
				// either of two header names.
				var distTimeHeader = obs.GetHeaderByName("TsDistStart") ?? obs.GetHeaderByName("DistStartTime");
				var distTimeMsHeader = obs.GetHeaderByName("TsDistStartMilli") ?? obs.GetHeaderByName("DistStartTimeMs");

				ConcatenateTimeHeaders(obs, distTimeHeader, distTimeMsHeader, true);
			}
			else if (obs is DorroVik.Data.InrushObservation)
			{
				var insrushTimeHeader = obs.GetHeaderByName("TsInrushStart");
				var insrushTimeMsHeader = obs.GetHeaderByName("TsInrushStartMilli");

				ConcatenateTimeHeaders(obs, insrushTimeHeader, insrushTimeMsHeader, true);
			}
			else if (obs is DorroVik.Data.RVCObservation)
			{
				var rvcTimeHeader = obs.GetHeaderByName("TsRVCStart");
				var rvcTimeMsHeader = obs.GetHeaderByName("TsRVCStartMilli");

				ConcatenateTimeHeaders(obs, rvcTimeHeader, rvcTimeMsHeader, true);
			}
		}

		private void ConcatenateTimeHeaders(ObservationBase obs, Header tsHeader, Header msHeader, bool hasMsHeader)
		{
			// Nothing changes unless both headers of the pair exist.
			if(tsHeader != null && msHeader != null)
			{
				tsHeader.HexValue = msHeader.HexValue; //U16 -> backward compability
				obs.Headers.Remove(msHeader);
				obs.ColumnsCount--;

				// Both raw positions are read before the headers are shifted, because the records
				// keep the old layout until their element is removed below.
				int timeHeaderPosition = tsHeader.PositionInRawData;
				int msHeaderPosition = msHeader.PositionInRawData;

				//Update headers 
				foreach (var header in obs.Headers)
				{
					// Headers after the removed column move one slot left to match the shortened
					// record arrays; with the sub-second column at 5, a header at 7 becomes 6 and
					// a header at 3 stays.
					if (header.PositionInRawData > msHeaderPosition)
					{
						header.PositionInRawData--;
						header.Position = header.PositionInRawData;
					}
				}

				//Update records
				foreach (var record in obs.Records)
				{
					DateTime dt = (DateTime)record.Data[timeHeaderPosition];
					Int32 ms = (Int32)record.Data[msHeaderPosition];

					if (hasMsHeader)
					{
						dt = dt.AddMilliseconds(ms);
					}
					else
					{
						// A tick is 100 ns, so microseconds times 10 gives ticks; 1500 µs adds
						// 15000 ticks, which is 1.5 ms.
						dt = dt.AddTicks(ms * 10L);
					}

					record.Data[timeHeaderPosition] = dt;

					// Only the main tsNow column also sets the record's own TimeStamp.
					if(tsHeader.Name == "tsNow")
					{
						record.TimeStamp = dt;
					}

					var auxList = record.Data.ToList();
					auxList.RemoveAt(msHeaderPosition);
					record.Data = auxList.ToArray();
				}

			}
		}
		#endregion
	}
}
