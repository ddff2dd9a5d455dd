/*
 * Loads the minimum, average and maximum frequency series and their timestamps from the Measures
 * observation of a SuperBlob, and derives the values the frequency chart and transgression table
 * read. The constructor runs a fixed sequence: validate the blob, create the lists, load and trim
 * the data, then collect the records whose average falls outside 59.9 to 60.1 Hz. Each failure
 * reaches the caller as an exception from the constructor, so the caller gets either a loaded
 * object or none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Properties;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    public class ANEELFrequenciesReportLogic
    {
        private int _recordCount;
        private float _logInterval;
        private List<float> _minFrequencies;
        private List<float> _avgFrequencies;
        private List<float> _maxFrequencies;
        private List<DateTime> _timestamps;
        private float _minFrequency;
        private float _maxFrequency;

        public SuperBlob DataSource { get; set; }
        /// <summary>
        /// Each tuple is (timestamp, minimum, maximum, average). TransgressionTable reads them in
        /// that order and prints the average before the minimum and maximum.
        /// </summary>
        public List<(DateTime, float, float, float)> TrangressionRecords { get; private set; }
        public int RecordCount => _recordCount;
        public float LogInterval => _logInterval;
        public List<float> MinFrequencies => _minFrequencies;
        public List<float> AvgFrequencies => _avgFrequencies;
        public List<float> MaxFrequencies => _maxFrequencies;
        public List<DateTime> Timestamps => _timestamps;
        public float MinFrequency => _minFrequency;
        public float MaxFrequency => _maxFrequency;

        public ANEELFrequenciesReportLogic(SuperBlob blob)
        {
            DataSource = blob;
            ValidateDataSource();
            // The lists must exist before LoadData, which appends to them with AddRange.
            // TakeOnly1008Records may later replace them with trimmed copies.
            _minFrequencies = new List<float>();
            _avgFrequencies = new List<float>();
            _maxFrequencies = new List<float>();
            _timestamps = new List<DateTime>();
            LoadData();
            TrangressionRecords = GetInvalidRecords();
        }

        private void ValidateDataSource()
        {
            // Rejects blobs that lack measures or whose state is not OK. Also rejects blobs whose
            // original data had disturbances that are no longer available.
            if ((DataSource.AvailableObservations & ObservationType.Measures) != ObservationType.Measures || DataSource.State != ObservationBase.STATE.OK) throw new FormatException("Invalid Observation.");
            if ((DataSource.OriginalObservations & ObservationType.Disturbances) == ObservationType.Disturbances && (DataSource.AvailableObservations & ObservationType.Disturbances) != ObservationType.Disturbances) throw new TypeAccessException("Invalid Data.");
            // The result is discarded. First throws InvalidOperationException when no Measures
            // observation exists, so this line acts as one more check.
            DataSource.Observations.First(x => x.ObservationType == ObservationType.Measures);
        }

        private void LoadData()
        {
            // Selects the Measures observation so that GetCurrentObservation in the helpers below
            // reads from it.
            DataSource.Select(ObservationType.Measures);
            try
            {
                _minFrequencies.AddRange(GetValues(tagvaluetype.ID_SERIES_VALUE_TYPE_MIN));
                _maxFrequencies.AddRange(GetValues(tagvaluetype.ID_SERIES_VALUE_TYPE_MAX));
                _avgFrequencies.AddRange(GetValues(tagvaluetype.ID_SERIES_VALUE_TYPE_AVG));
                _timestamps.AddRange(GetDates());
            }
            catch
            {
                // Any failure is rethrown as FormatException. That includes no matching header in
                // GetFirstHeader, a value Convert.ToSingle rejects, or a date that is not a
                // DateTime.
                throw new FormatException("Invalid data");
            }
            // Trimming must happen before the count and extremes below, so that they describe only
            // the records kept.
            TakeOnly1008Records();
            _logInterval = DataSource.GetCurrentObservation().LogInterval;
            _recordCount = _timestamps.Count;
            // Max and Min throw on an empty list. This is outside the try, so that case is not
            // turned into a FormatException.
            _maxFrequency = _maxFrequencies.Max();
            _minFrequency = _minFrequencies.Min();
        }

        private List<float> GetValues(tagvaluetype type)
        {
            // Uses the first header that is a frequency in hertz with the requested value type,
            // and converts each stored object to float.
            return DataSource.GetCurrentObservation().GetAllObjects(GetFirstHeader(x =>
            x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_FREQUENCY
            && x.QuantityUnit == tagquantityunits.ID_QU_HERTZ
            && x.ValueType == type), true).ConvertAll(x => Convert.ToSingle(x));
        }

        private List<DateTime> GetDates()
        {
            // Uses the first header with a timestamp unit and the time value type. Each object is
            // cast directly to DateTime.
            return DataSource.GetCurrentObservation().GetAllObjects(GetFirstHeader(x => x.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_TIME), true).ConvertAll(date => (DateTime)date);
        }

        private Header GetFirstHeader(Func<Header, bool> predicate)
        {
            return DataSource.GetCurrentObservation().Headers.First(predicate);
        }

        private void TakeOnly1008Records()
        {
            // When the record setting is on and there are more than 1008 timestamps, the first
            // 1008 of each list are kept. Otherwise the date setting is checked, including when
            // the record setting is on but there are 1008 or fewer records.
            if (Aneel.Default.ANEEL1008Records && _timestamps.Count > 1008)
            {
                _timestamps = _timestamps.Take(1008).ToList();
                _minFrequencies = _minFrequencies.Take(1008).ToList();
                _avgFrequencies = _avgFrequencies.Take(1008).ToList();
                _maxFrequencies = _maxFrequencies.Take(1008).ToList();
            }
            else if(Aneel.Default.ANEEL1008RecordsDate)
            {
                // Both sides are compared with milliseconds truncated. If no timestamp matches,
                // FindIndex returns -1; Skip with a negative count skips nothing, so the first
                // 1008 records are kept.
                int index = _timestamps.FindIndex(x => Utils.TruncateMillisecond(x) == Utils.TruncateMillisecond(Aneel.Default.ANEEL1008Records_StartDate));
                // All four lists are cut with the same index and count, so their positions stay
                // aligned.
                _timestamps = _timestamps.Skip(index).Take(1008).ToList();
                _minFrequencies = _minFrequencies.Skip(index).Take(1008).ToList();
                _avgFrequencies = _avgFrequencies.Skip(index).Take(1008).ToList();
                _maxFrequencies = _maxFrequencies.Skip(index).Take(1008).ToList();
            }
        }

        internal int GetNominalFrequency()
        {
            var header = DataSource.GetProductAreaHeader(Log.Quantities.ProductHeaderType.NominalFreq);
            // With no header the frequency is taken as 60 Hz, _60Hertz gives 60 Hz and any other
            // value gives 50 Hz.
            if (header == null) return 60;
            return (Log.Quantities.Quantities.NominalFrequency)header.Data == Log.Quantities.Quantities.NominalFrequency._60Hertz ? 60 : 50;
        }

        public List<(DateTime, float, float, float)> GetInvalidRecords()
        {
            var records = new List<(DateTime, float, float, float)>();
            int index = 0;
            _avgFrequencies.ForEach(x=> {
                // index advances in step with ForEach, so each average is paired with the
                // timestamp, minimum and maximum at the same position. The tests are strict: an
                // average of 60.15 is added, but 60.10 is not.
                if (x > 60.1 || x < 59.9) records.Add((_timestamps[index], _minFrequencies[index], _maxFrequencies[index], _avgFrequencies[index]));
                index++;
            });
            return records;
        }
    }
}
