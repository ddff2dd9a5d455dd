/*
 * Analyzer log download for a device with thirteen observation types, including mains signalling
 * at two rates, RVC and frequency. It reads timestamps from the first reading-block register of a
 * selected record and searches records by time with its own copy of the PQ700 search logic.
 * GetM500ObservationIndex and ObservationList share one numbering: index n is flag bit n, from
 * Measures at 0 to Frequency at 12, so the two lists must change together.
 */
using System;
using System.Collections.Generic;
using DorroVik.Core;
using DorroVik.Data;
using PnPAL.Register;

namespace DorroVik.Log.Sockets
{
    public class PQA700LogDownload : AnalyzerLogDownload
    {
        private const string ReadingBlockMilliRegister = "LMM leitura[1]";

        public PQA700LogDownload(LogSettings logSettings)
            : base(logSettings)
        {
        }

        protected override string ObservationInfoRegister
        {
            get { return "u32IndiceObservacao"; }
        }

        #region GetM500ObservationIndex

        /// <summary>
        /// Any type without an index here throws instead of returning null, so a caller never sees
        /// an empty result.
        /// </summary>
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
                case ObservationType.MainsSignalling3s:
                    return 9;
                case ObservationType.MainsSignalling200ms:
                    return 10;
                case ObservationType.Rvc:
                    return 11; 
                case ObservationType.Frequency:
                    return 12;
                default:
                    throw new Exception("Unexpected observation type.");
            }
        }
        #endregion
        #region BinarySearch

        /// <summary>
        /// Returns at once an index whose time equals target. Otherwise, for sorted readable times,
        /// it returns the smallest index whose time is not earlier than target, or last if no
        /// record is later. For example, with times 10, 20, 30 over 0..2 and target 25: mid 1 reads
        /// 20, so first becomes 2, the range closes and 2 is returned.
        /// </summary>
        public override int BinarySearch(int first, int last, DateTime target)
        {
            int possibleIndex = first;
            while (first < last)
            {
                // Casting the half to int truncates, so mid stays below last and first = mid + 1
                // never passes last.
                possibleIndex = (int)((first + last) / 2.0);
                int midIndex = possibleIndex;
                //dealing with the r/w freq when pq600 is opened.
                DateTime time;
                // A default DateTime means the record read -1, so the probe steps back one record
                // until a readable timestamp is found, but not below first.
                do
                {
                    // For example, if mid 6 reads -1 and record 5 is readable, record 5's time
                    // drives the comparison. A later move right still starts at 7, because it uses
                    // midIndex.
                    time = EvaluateRegisterDateTime(possibleIndex);
                    if (time == default(DateTime)) possibleIndex--;
                } while (time == default(DateTime) && possibleIndex >= first);

                // Reached only when no record from first to mid is readable, so the left half is
                // skipped.
                if (time == default(DateTime))
                {
                    first = midIndex + 1;
                    continue;
                }
                if (time == target)
                    return possibleIndex;
                if (target < time)
                    last = possibleIndex;
                else
                    first = (midIndex + 1);
            }
            // The loop leaves first equal to last, so last is the usual result. possibleIndex is
            // returned only when first started above last.
            if (first == last)
            {
                return last;
            }
            else
                return possibleIndex;
        }
        #endregion
        #region EvaluateRegisterValue

        /// <summary>
        /// Selects the record's block and rereads its first register. The -1 marker yields
        /// default(DateTime), which BinarySearch treats as unreadable. Other values are converted
        /// and shifted by the time zone offset, plus one extra hour when daylight time is reported.
        /// </summary>
        protected override DateTime EvaluateRegisterDateTime(int registerIndex)
        {
            //seleciona o bloco de leitura
            this.SetReadingRecord(registerIndex, false);

            Equipment.Registers[ReadingBlockFirstRegister].Invalidate();
            if (Equipment.Registers[ReadingBlockFirstRegister].Value == -1)
                return default(DateTime);

            DateTime time = PnPAL.DataConversionHub.HexToDateTime(Equipment.Registers[ReadingBlockFirstRegister].Value);

            if (!this.TimeZoneValue.IsDaylightTime)
                return time.Add(this.TimeZoneValue.TimeOffset);

            return time.Add(this.TimeZoneValue.TimeOffset).AddHours(1);
        }
        #endregion
        #region ObservationList

        public override List<ObservationBase> ObservationList
        {
            get
            {
                List<ObservationBase> observationsToExport = new List<ObservationBase>();
                // Bit n of the area flags enables type n. For example, flags 0x1201 set bits 0, 9
                // and 12, listing measures, 3 s mains signalling and frequency.
                int observationFlags = this.GetAreaObservationFlags();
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
                    observationsToExport.Add(new MainsSignalling3sObservation());
                if ((observationFlags & (1 << 10)) != 0)
                    observationsToExport.Add(new MainsSignalling200msObservation());
                if ((observationFlags & (1 << 11)) != 0)
                    observationsToExport.Add(new RVCObservation());
                if ((observationFlags & (1 << 12)) != 0)
                    observationsToExport.Add(new FrequencyObservation());
                return observationsToExport;
            }
        }
        #endregion
    }
}
