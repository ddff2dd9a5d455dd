/*
 * Supplies the data for a harmonics bar chart of one observation. It checks that the source holds
 * usable harmonics, sizes a table of headers by harmonic order and phase, and fills it with
 * percentage headers for voltage or current. Each order then becomes a Harmonic bar with three
 * phase values at the current date. AssignDefault runs from the constructor after the base
 * constructor and reads Observation, so Observation must already be set by then; GetHeaders fills
 * the table, and AddOrder reads from it.
 */
using DorroVik.Log;
using System;
using System.Collections.ObjectModel;
using DorroVik.Data;
using DorroVik.Param;
using OxyPlot;
using DorroVik.Properties;
using System.Linq;
using OxyPlot.Series;

namespace DorroVik.DataView.Charts
{
    using Header = DorroVik.Log.Header;

    public class HarmonicsChartLogic : HarmonicMemberChartLogic
    {
        public HarmonicsChartLogic(SuperBlob blob, ChartType chartType) : base(blob, chartType) { AssignDefault(); }

        /// <summary>
        /// Bar label for row 0, which holds the order-0 total-distortion headers.
        /// </summary>
        private const string HarmonicTHD = "THD";

        /// <summary>
        /// Throws unless harmonics are available and the blob is in the OK state. Observation is
        /// only replaced when Select succeeds.
        /// </summary>
        protected override void ValidateDataSource()
        {
            if (!DataSource.AvailableObservations.HasFlag(ObservationType.Harmonics) || DataSource.State != ObservationBase.STATE.OK)
                throw new FormatException("Invalid observation.");

            if (DataSource.Select(ObservationType.Harmonics))
                Observation = DataSource.GetCurrentObservation();
        }

        protected override void AssignDefault()
        {
            // The highest channel frequency among all headers sets the table size. An observation
            // with no headers makes Max throw, and a result of zero or less throws
            // FormatException.
            TotalHarmonics = Observation.Headers.Select(x => (int)x.ChannelFrequency).Max();
            if (TotalHarmonics <= 0)
                throw new FormatException("Invalid registers.");
            // With HarmonicType set to 0, the index is 1 only when no VAL harmonic-RMS header
            // exists, otherwise 0. With any other setting, it is 1 when AVG harmonic-RMS headers
            // exist, otherwise 0.
            SelectedValueType = (Settings.Default.HarmonicType == 0 ? !HasValueType(tagvaluetype.ID_SERIES_VALUE_TYPE_VAL) : HasValueType(tagvaluetype.ID_SERIES_VALUE_TYPE_AVG)) ? 1 : 0;
            // Row 0 holds the order-0 totals and rows 1 to TotalHarmonics hold each order, with
            // one column per phase. A highest order of 50 gives a 51×3 table.
            Headers = new Header[TotalHarmonics + 1, 3];
            CurrentDate = FirstRecord;
            MaxHarmonic = Settings.Default.NumHarmonicos;
            CurrentParity = Parity.Both;
        }

        /// <summary>
        /// Only harmonic-RMS headers count here; totals and interharmonics of that value type do
        /// not.
        /// </summary>
        internal override bool HasValueType(tagvaluetype type) => Observation.Headers.Exists(x => x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_HRMS && x.ValueType == type);

        protected override void GetHeaders(HarmonicType type)
        {
            // Keeps percentage value-log headers other than K-factor ones. These are per-order
            // harmonic and interharmonic RMS at nonzero orders, plus order-0 THD, THD RMS and TID
            // RMS, with names containing THD3, THDe or THDo left out.
            foreach (var header in Observation.Headers.Where(x => ((x.QuantityUnit == tagquantityunits.ID_QU_PERCENT && !x.Name.Contains("KFactor"))
                && ((x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_HRMS && x.ChannelFrequency != 0 && x.QuantityType == tagquantitytype.ID_QT_VALUELOG)
                || (x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD_RMS && x.ChannelFrequency == 0 && x.QuantityType == tagquantitytype.ID_QT_VALUELOG && !(x.Name.Contains("THD3") || x.Name.Contains("THDe") || x.Name.Contains("THDo")))
                || (x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD && x.ChannelFrequency == 0 && x.QuantityType == tagquantitytype.ID_QT_VALUELOG && !(x.Name.Contains("THD3") || x.Name.Contains("THDe") || x.Name.Contains("THDo")))
                || (x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_IHRMS && x.ChannelFrequency != 0 && x.QuantityType == tagquantitytype.ID_QT_VALUELOG)
                || (x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TID_RMS && x.ChannelFrequency == 0 && x.QuantityType == tagquantitytype.ID_QT_VALUELOG))
                )).ToList())
            {
                // Of those, only headers with the selected value type and the measured quantity
                // matching type are stored.
                if (header.ValueType == _valueType
                    && (type == HarmonicType.Voltage && header.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE
                    || type == HarmonicType.Current && header.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT))
                {
                    // Phases 1 to 3 map to columns 0 to 2, and the order never exceeds
                    // TotalHarmonics because that is the maximum over all headers. A later header
                    // with the same order and phase replaces an earlier one, so row 0 ends with
                    // whichever total comes last.
                    Headers[(int)header.ChannelFrequency, (int)header.Phase - 1] = header;
                }
            }
        }

        internal override void AddOrder(int index, Collection<HarmonicLevel> newData)
        {
            // A phase with no header contributes a boxed 0 and so a zero bar. A header whose
            // lookup at CurrentDate returns null gives NaN instead.
            float zero = 0f;
            var channelA = Headers[index, 0] != null ? Observation.GetObject(Headers[index, 0], CurrentDate) : zero;
            var channelB = Headers[index, 1] != null ? Observation.GetObject(Headers[index, 1], CurrentDate) : zero;
            var channelC = Headers[index, 2] != null ? Observation.GetObject(Headers[index, 2], CurrentDate) : zero;
            // Row 0 is labelled THD and shown only when ShowTotalDistortion is set. Every other
            // row is labelled with its order number and is always visible.
            newData.Add(new Harmonic
            {
                Label = index == 0 ? HarmonicTHD : (index == 1 ? "1" : index.ToString()),
                IndexHarmonic = index,
                ChannelA = channelA != null ? Convert.ToDouble(channelA) : double.NaN,
                ChannelB = channelB != null ? Convert.ToDouble(channelB) : double.NaN,
                ChannelC = channelC != null ? Convert.ToDouble(channelC) : double.NaN,
                IsVisible = index == 0 ? ShowTotalDistortion : true
            });
        }

        /// <summary>
        /// Concrete HarmonicLevel with no members of its own, used for every bar this logic adds.
        /// </summary>
        public class Harmonic : HarmonicLevel
        { }
    }
}
