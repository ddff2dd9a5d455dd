/*
 * Analyzer log download for a device with ten observation types, whose observation info comes from
 * its own register. EvaluateRegisterDateTime turns a record's first reading-block register into a
 * local timestamp. BinarySearch uses that timestamp to find a record by time, stepping around
 * records that read -1. Index n in GetM500ObservationIndex and flag bit n in ObservationList name
 * the same type, from Measures at 0 to Frequency at 9.
 */
using System;
using System.Collections.Generic;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using PnPAL.Register;

namespace DorroVik.Log.Sockets
{
    public class PQ700LogDownload : AnalyzerLogDownload
    {
		private const string ReadingBlockMilliRegister = "LMM leitura[1]";

        public PQ700LogDownload(LogSettings logSettings)
            : base(logSettings)
        {
        }

        protected override string ObservationInfoRegister
        {
            get { return "u32IndiceObservacao"; }
        }

        protected override int? GetM500ObservationIndex(ObservationType obsType)
        {
            switch (obsType)
            {
                case ObservationType.Measures:
                    return 0;
                case ObservationType.Harmonics:
                    return 1;
                case ObservationType.Flicker:
                    return 2;
                case ObservationType.Disturbances:
                    return 3;
                case ObservationType.Inrush:
                    return 4;
                case ObservationType.Cycle:
                    return 5;
                case ObservationType.Interharmonics:
                    return 6;
                case ObservationType.Waveform:
                    return 7;
                case ObservationType.Unbalance:
                    return 8;
                case ObservationType.Frequency:
                    return 9;
                default:
                    throw new Exception("Unexpected observation type.");
            }
        }
        #region BinarySearch

        /// <summary>
        /// Returns at once any probed index whose time equals target. Otherwise, for sorted
        /// readable times, it returns the smallest index not earlier than target, or last if none
        /// is. For example, with times 10, 20, 30, 40, 50 over 0..4 and target 35: mid 2 reads 30,
        /// so first becomes 3; mid 3 reads 40, so last becomes 3; and 3 is returned.
        /// </summary>
        public override int BinarySearch(int first, int last, DateTime target)
        {
            int possibleIndex = first;
            while (first < last)
            {
                // Truncation picks the lower middle, so mid stays below last and first = mid + 1
                // shrinks the range on every pass.
                possibleIndex = (int)((first + last) / 2.0);
                //dealing with the r/w freq when pq600 is opened.
                DateTime time;
                // Records that read -1 come back as the default DateTime, so the probe steps back
                // one index until a timestamp is read, but not below first.
                int midIndex = possibleIndex;
                do
                {
                    time = EvaluateRegisterDateTime(possibleIndex);
                    if (time == default(DateTime)) possibleIndex--;
                } while (time == default(DateTime) && possibleIndex >= first);

                // This happens only when every record from first to mid reads -1, so the left half
                // holds no usable time and the search moves past mid.
                if (time == default(DateTime))
                {
                    first = midIndex + 1;
                    continue;
                }

                if (time == target)
                    return possibleIndex;
                // last moves to the record actually read, but first moves from midIndex, so a
                // step-back never sends the search backwards.
                if (target < time)
                    last = possibleIndex;
                else
                    first = (midIndex + 1);
            }
            // The loop always leaves first equal to last. possibleIndex is returned only when
            // first was already above last on entry.
            if (first == last)
            {
                return last;
            }
            else
                return possibleIndex;
        }
        #endregion

        /// <summary>
        /// Selects the record's reading block and forces a fresh read of its first register. The -1
        /// marker yields default(DateTime), which BinarySearch treats as unreadable. Any other
        /// value is converted and shifted by the time zone offset, plus one more hour when daylight
        /// time is flagged.
        /// </summary>
        protected override DateTime EvaluateRegisterDateTime(int registerIndex)
        {
            //seleciona o bloco de leitura
            SetReadingRecord(registerIndex, false);

            Equipment.Registers[ReadingBlockFirstRegister].Invalidate();

            if (Equipment.Registers[ReadingBlockFirstRegister].Value == -1)
                return default(DateTime);

            DateTime time = PnPAL.DataConversionHub.HexToDateTime(Equipment.Registers[ReadingBlockFirstRegister].Value);

            if (!this.TimeZoneValue.IsDaylightTime)
                return time.Add(this.TimeZoneValue.TimeOffset);

            return time.Add(this.TimeZoneValue.TimeOffset).AddHours(1);
        }

        public override List<ObservationBase> ObservationList
        {
            get
            {
                List<ObservationBase> observationsToExport = new List<ObservationBase>();
                int observationFlags = this.GetAreaObservationFlags();
                // Flag bit n enables the type with index n in GetM500ObservationIndex. Flags
                // 0b1000000001 list measures and frequency.
                if ((observationFlags & (1 << 0)) != 0)
                    observationsToExport.Add(new MeasureObservation());
                if ((observationFlags & (1 << 1)) != 0)
                    observationsToExport.Add(new HarmonicsObservation());
                if ((observationFlags & (1 << 2)) != 0)
                    observationsToExport.Add(new FlickerObservation());
                if ((observationFlags & (1 << 3)) != 0)
                    observationsToExport.Add(new DisturbancesObservation());
                if ((observationFlags & (1 << 4)) != 0)
                    observationsToExport.Add(new InrushObservation());
                if ((observationFlags & (1 << 5)) != 0)
                    observationsToExport.Add(new CycleObservation());
                if ((observationFlags & (1 << 6)) != 0)
                    observationsToExport.Add(new InterharmonicsObservation());
                if ((observationFlags & (1 << 7)) != 0)
                    observationsToExport.Add(new WaveformObservation());
                if ((observationFlags & (1 << 8)) != 0)
                    observationsToExport.Add(new UnbalanceObservation());
                if ((observationFlags & (1 << 9)) != 0)
                    observationsToExport.Add(new FrequencyObservation());
                return observationsToExport;
            }
        }

    }
}
