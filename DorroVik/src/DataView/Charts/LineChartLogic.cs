/*
 * Wraps a SuperBlob and the observation that was current when the instance was built, and answers
 * what a line chart needs to know about it. That covers which headers and quantity units can be
 * plotted, their labels and values, the record time range and the logging intervals. Static flag
 * checks decide whether an observation type falls within the plottable set. Equipment queries read
 * the blob's equipment ID, and GetNominalFrequency reads a product header. Observation can be set,
 * so every instance query reads whichever observation it holds at the time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using DorroVik.Properties;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using EquipmentCore;

namespace DorroVik.DataView.Charts
{
    using Header = DorroVik.Log.Header;

    [Obfuscation(Feature = "renaming")]
    public class LineChartLogic : IDataSource
    {
        /// <summary>
        /// Layout sizes for header buttons: ResizeButtons returns ITEM_WIDTH or ITEM_WIDTH +
        /// ADITIONAL_WIDTH, and ITEM_MAX_WIDTH is the label length in characters that triggers the
        /// wider size.
        /// </summary>
        public const int ITEM_HEIGHT = 22;
        public const int ITEM_WIDTH  = 70;

        public const int ADITIONAL_WIDTH = 30;
        public const int ITEM_MAX_WIDTH = 12;
        internal static readonly ObservationType SupportedObservationTypes = ObservationType.Measures | ObservationType.Harmonics | ObservationType.Flicker | ObservationType.Waveform | ObservationType.Cycle;
        internal static readonly ObservationType SupportedDefaultTypes = ObservationType.Measures | ObservationType.Harmonics;

        public SuperBlob DataSource { get; set; }
        /// <summary>
        /// Requires every flag of obs.ObservationType to be in SupportedObservationTypes and
        /// rejects null; for example, Measures | Harmonics passes.
        /// </summary>
        public static bool IsObservationSupported(ObservationBase obs)
        {
            return obs != null && (SupportedObservationTypes & obs.ObservationType) == obs.ObservationType;
        }

        /// <summary>
        /// Looser than IsObservationSupported: true when at least one flag overlaps, so a mask
        /// mixing Flicker with any flag outside the set passes here but fails there.
        /// </summary>
        public static bool IsAnyObservationSupported(ObservationType obs)
        {
            return (SupportedObservationTypes & obs) != 0;
        }

        public ObservationBase Observation { get; set; }
        /// <summary>
        /// Equipment IDs that EquipmentHasVariableInterval treats as logging at variable intervals.
        /// </summary>
        private List<int> _equipsWithVariableTimestamps = new List<int>
        {
            EquipmentUtils.PQ300, EquipmentUtils.PQ600, EquipmentUtils.PQ700, EquipmentUtils.PQA700, EquipmentUtils.MQ700
        };
        public LineChartLogic(SuperBlob SuperBlb)
        {
            DataSource = SuperBlb;
            // The value is discarded; the read is kept for whatever its getter does, and it
            // happens before GetCurrentObservation.
            _ = DataSource.AvailableObservations;
            Observation = DataSource.GetCurrentObservation();
        }

        /// <summary>
        /// Distinct units across the observation's headers, in first-seen order, leaving out the
        /// timestamp, none and seconds units.
        /// </summary>
        internal List<tagquantityunits> SelectQuantitys()
        {
            return Observation.Headers.Select(x => x.QuantityUnit).Distinct().Where(x =>
            {
                switch (x)
                {
                    case tagquantityunits.ID_QU_TIMESTAMP:
                    case tagquantityunits.ID_QU_NONE:
                    case tagquantityunits.ID_QU_SECONDS:
                        return false;
                    default:
                        return true;
                }
            }).ToList();
        }

        internal List<string> AllHeaders()
        {
            return Observation.Headers.Select(x => x.Name).ToList();
        }

        internal bool ExistsHeader(string header)
        {
            return Observation.Headers.FirstOrDefault(x => x.Name == header) != null;
        }

        internal List<string> AllHeaders(tagquantityunits quantity)
        {
            // Only numeric headers (int or float) of the given unit, leaving out the header with
            // the excluded HexValue.
            return Observation.Headers.Where(x => x.QuantityUnit == quantity && x.HexValue != 0x2E22034C60 && (x.Type == typeof(int) || x.Type == typeof(float))).Select(x => x.Name).ToList();
        }

        internal tagquantityunits GetQuantity(string header)
        {
            // When no header matches, FirstOrDefault gives the enum's default value instead of
            // throwing.
            return Observation.Headers.Where(x => x.Name == header).Select(y => y.QuantityUnit).FirstOrDefault();
        }

        internal DateTime GetLastRegister()
        {
            // Last and First throw InvalidOperationException when the observation has no records.
            return Observation.Records.Last().TimeStamp;
        }

        internal DateTime GetFirstRegister()
        {
            return Observation.Records.First().TimeStamp;
        }

        internal string GetFirstHeaderName()
        {
            return GetFirstHeader().Name;
        }

        internal Header GetFirstHeader()
        {
            // Skips the tsNow header; First throws when no other header exists, so HasValidHeaders
            // is the check to call beforehand.
            return Observation.Headers.Where(x => x.Name != "tsNow").First();
        }

        internal bool HasValidHeaders()
        {
            return Observation.Headers.Exists(x => x.Name != "tsNow");
        }

        public List<object> HeaderValues(string quantity, bool isValid = false)
        {
            // Looks the header up by name and throws if it is absent; isValid is passed through
            // unchanged to GetAllObjects.
            Header selectedHeader = Observation.GetHeaderByName(quantity);
            if (selectedHeader == null)
            {
                throw new Exception("Header not found.");
            }
            return Observation.GetAllObjects(selectedHeader, isValid);
        }

        public float GetInterval()
        {
            return Observation.LogInterval;
        }
        public float GetFirstLogInterval()
        {
            return Observation.FirstLogInterval;
        }
        internal string GetLabel(string HeaderName)
        {
            // First throws when no header has this name.
            return Observation.Headers.Where(x => x.Name == HeaderName).Select(x => x.Label).First();
        }

        internal bool IsValidQuantity(tagquantityunits NewQuantity)
        {
            return NewQuantity != tagquantityunits.ID_QU_TIMESTAMP;
        }

        internal bool IsValidInterval(DateTime InitialDate, DateTime EndDate)
        {
            // Both ends are inclusive: the range must lie within the observation's first and last
            // register and must not be reversed.
            return InitialDate >= Observation.FirstRegister && EndDate <= Observation.LastRegister && InitialDate <= EndDate;
        }

        internal string GetAreaName()
        {
            return DataSource.AreaName;
        }

        internal int ResizeButtons(List<string> s)
        {
            // With labels "Voltage L1" (10 characters) and "Current Neutral" (15 characters) the
            // result is 100, since 15 >= 12; if every label is shorter than 12, it is 70. Each
            // name goes through GetLabel, so an unknown name throws.
            string HigherStr = s.Select(x => GetLabel(x)).FirstOrDefault(y => y.Length >= ITEM_MAX_WIDTH);
            if (HigherStr != null)
            {
                return ITEM_WIDTH + ADITIONAL_WIDTH;
            }
            return ITEM_WIDTH;
        }

        internal string GetNameArea()
        {
            return DataSource.AreaName;
        }

        internal bool EquipmentHasResync()
        {
            return DataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQA700;
        }

        internal bool EquipmentHasVariableInterval()
        {
            // True for the resync model or for any ID in _equipsWithVariableTimestamps.
            return EquipmentHasResync() || _equipsWithVariableTimestamps.Contains(DataSource.EquipmentDescription.Equipamento.ID);
        }

        internal int GetNominalFrequency()
        {
            // Defaults to 60 when the blob has no nominal-frequency header; any stored value other
            // than the 60 Hz enum member gives 50.
            var prod = DataSource.GetProductAreaHeader(ProductHeaderType.NominalFreq);
            if (prod == null)
                return 60;
            if ((DorroVik.Log.Quantities.Quantities.NominalFrequency)prod.Data == DorroVik.Log.Quantities.Quantities.NominalFrequency._60Hertz)
                return 60;
            return 50;
        }
    }
}
