/*
 * Supplies interharmonic values to the column chart. It accepts only a data source offering
 * interharmonic observations in OK state, indexes that observation's headers by frequency and
 * phase, and turns one frequency row into a chart entry for the current record date. AssignDefault
 * sizes the header table and picks defaults, GetHeaders fills it for voltage or current, and
 * AddOrder reads the three phase values at CurrentDate.
 */
using DorroVik.Data;

using DorroVik.Log;
using DorroVik.Properties;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorroVik.DataView.Charts {
    using Header = DorroVik.Log.Header;

    public class InterharmonicsChartLogic : HarmonicMemberChartLogic {
        private const string TID = "TID";

        public InterharmonicsChartLogic(SuperBlob blob, ChartType chartType) : base (blob, chartType) {
            AssignDefault();
        }

        protected override void ValidateDataSource() {
            // Both the interharmonics flag and OK state are required; if Select returns false,
            // Observation is left unchanged.
            if ((DataSource.AvailableObservations & ObservationType.Interharmonics) != ObservationType.Interharmonics ||
                DataSource.State != ObservationBase.STATE.OK) {
                throw new FormatException("Invalid observation.");
            }
            if (DataSource.Select(ObservationType.Interharmonics))
                Observation = DataSource.GetCurrentObservation();
        }

        protected override void AssignDefault() {
            // Largest channel frequency over every header, cast to int; an empty header list makes
            // Max throw InvalidOperationException before the check below.
            TotalHarmonics = (from Header x in Observation.Headers
                       select (int)x.ChannelFrequency).Max();
            if (TotalHarmonics <= 0)
                throw new FormatException("Invalid registers.");

            // With HarmonicType setting 0, value type 0 is chosen when plain value series exist
            // and 1 otherwise; with any other setting, 1 is chosen when average series exist and 0
            // otherwise.
            SelectedValueType = Settings.Default.HarmonicType == 0 ?
                                !HasValueType(Log.tagvaluetype.ID_SERIES_VALUE_TYPE_VAL) ? 1 : 0 :
                                HasValueType(Log.tagvaluetype.ID_SERIES_VALUE_TYPE_AVG) ? 1 : 0;

            // One row per frequency from 0 to TotalHarmonics and one column per phase, so a
            // maximum frequency of 50 gives 51 rows.
            Headers = new Header[TotalHarmonics + 1, 3];

            CurrentDate = FirstRecord;
            MaxHarmonic = Settings.Default.NumHarmonicos;

            CurrentParity = Parity.Both;
        }

        internal override bool HasValueType(tagvaluetype type) {
            return Observation.Headers.Exists(x =>
                x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_IHRMS &&
                x.ValueType == type);
        }

        protected override void GetHeaders(HarmonicType type) {
            // Keeps interharmonic RMS headers away from frequency 0, TID headers at frequency 0
            // and TID RMS headers for all harmonics.
            foreach (Header h in (from Header x in Observation.Headers
                                  where (x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_IHRMS &&
                                        x.ChannelFrequency != 0) ||
                                        (x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TID &&
                                        x.ChannelFrequency == 0) ||
                                        (x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TID_RMS &&
                                        x.ChannelFrequency == tagchannelfrequency.ID_HARM_ALL)
                                  select x)) {
                // Of those, only headers of the selected value type and of the requested voltage
                // or current quantity are stored; a later match for the same frequency and phase
                // replaces an earlier one.
                if (h.ValueType == _valueType &&
                    (type == HarmonicType.Voltage && h.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE ||
                     type == HarmonicType.Current && h.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT))
                {
                    // Phase is 1-based, so phases 1 to 3 map to columns 0 to 2.
                    Headers[(int) h.ChannelFrequency, (int) h.Phase - 1] = h;
                }
            }
        }

        internal override void AddOrder(int index, Collection<HarmonicLevel> newData) {
#pragma warning disable IDE0059 // unnecessary assignment of a value
            float value = 0.0f;
#pragma warning restore IDE0059 // unnecessary assignment of a value

            // A channel with no header falls back to the boxed 0.0f and plots as 0, while a header
            // whose GetObject returns null gives NaN.
            object valueChannelA = Headers[index, 0] != null ? 
                Observation.GetObject(Headers[index, 0], CurrentDate) : value;

            object valueChannelB = Headers[index, 1] != null ?
                Observation.GetObject(Headers[index, 1], CurrentDate) : value;

            object valueChannelC = Headers[index, 2] != null ?
                Observation.GetObject(Headers[index, 2], CurrentDate) : value;

            // Row 0 is labelled TID and follows ShowTotalDistortion; every other row is labelled
            // by its number and starts visible.
            newData.Add(new Interharmonic() {
                Label = (index == 1 ? "1" : (index == 0 ? TID : index.ToString())),
                IndexHarmonic = index,
                ChannelA = valueChannelA != null ? Convert.ToDouble(valueChannelA) : double.NaN,
                ChannelB = valueChannelB != null ? Convert.ToDouble(valueChannelB) : double.NaN,
                ChannelC = valueChannelC != null ? Convert.ToDouble(valueChannelC) : double.NaN,
                IsVisible = index == 0 ? ShowTotalDistortion : true
            });
        }

        public class Interharmonic : HarmonicLevel {}
    }
}
