/*
 * Turns the Measures observation of a SuperBlob into power-factor phasors at one record time, and
 * moves that time through the records. The constructor validates the blob and selects the
 * observation, then InitializeHeaders resolves the value and characteristic headers once.
 * GetPhasorsAt and both AdvanceInTime overloads then read those parallel lists and the cached
 * timestamp query. CurrentDate is the shared cursor: AdvanceInTime moves it only onto an existing
 * record timestamp, and CanAdvance and CanRecede bound it by FirstRecord and LastRecord. Each
 * phasor angle comes from PowerFactorToAngle, which maps a power factor and its characteristic
 * onto a 0–360 degree circle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Charts
{
    public class PFPhasorChartLogic
    {
        #region constants
        /// <summary>
        /// Header holding each record's timestamp; AdvanceInTime(Direction) reads it at a
        /// neighbouring record index.
        /// </summary>
        private const string TIMESTAMP_NAME = @"tsNow";

        private const string AVG_PF_PHASE_A_NAME = @"AvgPFa";
        private const string AVG_PF_PHASE_B_NAME = @"AvgPFb";
        private const string AVG_PF_PHASE_C_NAME = @"AvgPFc";
        private const string AVG_PF_PHASE_TOTAL_NAME = @"AvgPF";
        private const string PF_PHASE_A_NAME = "PFa";
        private const string PF_PHASE_B_NAME = "PFb";
        private const string PF_PHASE_C_NAME = "PFc";
        private const string PF_PHASE_TOTAL_NAME = "PF";

        /// <summary>
        /// One row per power-factor quantity: InitializeHeaders reads column 0 as the value header
        /// name and column 1 as the header giving its characteristic. Row order sets phasor order,
        /// which matters because GetPhasorsAt may borrow the previous found row's characteristic.
        /// </summary>
        private static readonly string[,] HEADER_NAMES = new string[,]
        {
            { AVG_PF_PHASE_TOTAL_NAME   , @"AvgLC", @"Pavg", @"Qavg"    }
            ,{ AVG_PF_PHASE_A_NAME      , @"AvgLCa", @"PanAvg", @"QanAvg"    }
            ,{ AVG_PF_PHASE_B_NAME      , @"AvgLCb", @"PbnAvg", @"QbnAvg"    }
            ,{ AVG_PF_PHASE_C_NAME      , @"AvgLCc", @"PcnAvg", @"QcnAvg"    }
            ,{ PF_PHASE_TOTAL_NAME      , @"LC" , @"P"  , @"Q"      }
            ,{ PF_PHASE_A_NAME          , @"LCa", @"Pan", @"Qan"    }
            ,{ PF_PHASE_B_NAME          , @"LCb", @"Pbn", @"Qbn"    }
            ,{ PF_PHASE_C_NAME          , @"LCc", @"Pcn", @"Qcn"    },
        };
        #endregion

        /// <summary>
        /// Keyed by the column 0 names of HEADER_NAMES and looked up by the header's Name. The view
        /// colours phasors by this type, so averaged and instantaneous values of one phase share a
        /// colour.
        /// </summary>
        private Dictionary<string, DorroVik.Instantanea.Phasors.SupportedPhasors> _phasorTypes = new Dictionary<string, DorroVik.Instantanea.Phasors.SupportedPhasors>
        {
            { AVG_PF_PHASE_A_NAME, DorroVik.Instantanea.Phasors.SupportedPhasors.VaN }
            ,{ AVG_PF_PHASE_B_NAME, DorroVik.Instantanea.Phasors.SupportedPhasors.VbN }
            ,{ AVG_PF_PHASE_C_NAME, DorroVik.Instantanea.Phasors.SupportedPhasors.VcN }
            ,{ AVG_PF_PHASE_TOTAL_NAME, DorroVik.Instantanea.Phasors.SupportedPhasors.VNG }
            ,{ PF_PHASE_A_NAME, DorroVik.Instantanea.Phasors.SupportedPhasors.VaN }
            ,{ PF_PHASE_B_NAME, DorroVik.Instantanea.Phasors.SupportedPhasors.VbN }
            ,{ PF_PHASE_C_NAME, DorroVik.Instantanea.Phasors.SupportedPhasors.VcN }
            ,{ PF_PHASE_TOTAL_NAME, DorroVik.Instantanea.Phasors.SupportedPhasors.VNG }
        };

        private DorroVik.Data.ObservationBase _observation;
        private IEnumerable<DateTime> _timestamps;
        private List<DorroVik.Log.Header> _valueHeaders;
        private List<DorroVik.Log.Header> _characteristicsHeaders;
        private bool _hasHeaders;

        /// <summary>
        /// Fixed length given to every phasor; the view sizes its magnitude axis and reference
        /// lines from it.
        /// </summary>
        public int Magnitude { get { return 100; } }

        public DorroVik.Data.ObservationBase Observation
        {
            get { return _observation; }
            private set { _observation = value; }
        }

        public DorroVik.Data.SuperBlob DataSource { get; private set; }

        public DateTime CurrentDate { get; set; }

        public DateTime FirstRecord { get; private set; }
        public DateTime LastRecord { get; private set; }
        public float LogInterval { get; private set; }

        /// <summary>
        /// Order matters: ValidateDataSource must set Observation before Records is read. An
        /// observation with no records makes First() throw InvalidOperationException. CurrentDate
        /// starts at the first record.
        /// </summary>
        public PFPhasorChartLogic(DorroVik.Data.SuperBlob blob)
        {
            DataSource = blob;
            ValidateDataSource();
            FirstRecord = Observation.Records.First().TimeStamp;
            LastRecord = Observation.Records.Last().TimeStamp;
            LogInterval = Observation.LogInterval;
            CurrentDate = FirstRecord;

            InitializeHeaders();
        }

        private void ValidateDataSource()
        {
            // Requires the Measures flag and a blob in the OK state; anything else throws
            // FormatException.
            if ((DataSource.AvailableObservations & DorroVik.Data.ObservationType.Measures) != DorroVik.Data.ObservationType.Measures
                        || DataSource.State != DorroVik.Data.ObservationBase.STATE.OK)
            {
                throw new FormatException("Invalid observation.");
            }

            if (DataSource.Select(DorroVik.Data.ObservationType.Measures))
            {
                Observation = DataSource.GetCurrentObservation();
            }
        }

        private void InitializeHeaders()
        {
            if (!_hasHeaders)
            {
                // Deferred LINQ query: each Contains call in GetPhasorsAt and AdvanceInTime
                // enumerates Records again.
                _timestamps = Observation.Records.Select(x => x.TimeStamp);
                _valueHeaders = new List<DorroVik.Log.Header>();
                _characteristicsHeaders = new List<DorroVik.Log.Header>();
                for (int i = 0, h = HEADER_NAMES.GetLength(0); i < h; i++)
                {
                    DorroVik.Log.Header header = Observation.GetHeaderByName(HEADER_NAMES[i, 0]);
                    // Rows whose value header is absent are skipped whole, keeping _valueHeaders
                    // and _characteristicsHeaders index-aligned; the characteristic entry itself
                    // can still be null.
                    if (header != null)
                    {
                        _valueHeaders.Add(header);
                        _characteristicsHeaders.Add(Observation.GetHeaderByName(HEADER_NAMES[i, 1]));
                    }
                }
                _hasHeaders = true;
            }
        }

        /// <summary>
        /// Yields one phasor per value header with a non-null value at exactly destination; a time
        /// that is not a record timestamp gives an empty list.
        /// </summary>
        internal IEnumerable<DorroVik.Instantanea.Phasors.PhasorRepresentation> GetPhasorsAt(DateTime destination)
        {
            List<DorroVik.Instantanea.Phasors.PhasorRepresentation> result = new List<DorroVik.Instantanea.Phasors.PhasorRepresentation>();
            if (_timestamps.Contains(destination))
            {
                for (int i = 0, j = _valueHeaders.Count; i < j; i++)
                {
                    object objPF = Observation.GetObject(_valueHeaders[i], destination);
                    if (objPF != null)
                    {
                        DorroVik.MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500 characteristic;
                        float pfValue = Convert.ToSingle(objPF);
                        // The characteristic is chosen by index in the filtered lists. With no
                        // characteristic header, -1 is cast to the enum. A value below 0.1,
                        // including any negative one, at an index above 0 takes index i-1's
                        // characteristic, or -1 if that header is null. Otherwise the row uses its
                        // own characteristic. Example: a value of 0.05 at index 2 uses the
                        // characteristic read from index 1's header.
                        characteristic = (DorroVik.MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500)
                        (_characteristicsHeaders[i] == null
                        ? -1
                        : (pfValue < .1f && i > 0
                            ? (_characteristicsHeaders[i-1] != null
                                ? (int)((Utils.EnumObject)Observation.GetObject(_characteristicsHeaders[i-1], destination)).Valor
                                : -1)
                            : (int)((Utils.EnumObject)Observation.GetObject(_characteristicsHeaders[i], destination)).Valor));
                        DorroVik.Instantanea.Phasors.PhasorRepresentation phasor = new DorroVik.Instantanea.Phasors.PhasorRepresentation
                        (Magnitude, PowerFactorToAngle(pfValue, characteristic), _valueHeaders[i].Label, "", "", _phasorTypes[_valueHeaders[i].Name])
                        {
                            PhasorMagnitude = Magnitude
                        };
                        result.Add(phasor);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Places |pf| next to 270 degrees, where pf 1 lands. CAP, or None with a negative pf, goes
        /// below as 180 + |pf|·90; anything else goes above as 360 - |pf|·90. A negative pf with a
        /// characteristic other than None is then turned by 180. Examples: CAP 0.92 gives 262.8;
        /// another characteristic at 0.92 gives 277.2; that one at -0.5 gives 315 - 180 = 135; None
        /// at -0.5 gives 225.
        /// </summary>
        private double PowerFactorToAngle(float pfValue, DorroVik.MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500 characteristic)
        {
            float value = Math.Abs(pfValue);
            double degreesPerUnity = 90, _180 = 180;
            double result;
            result = DorroVik.MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500.CAP == characteristic
                || (   DorroVik.MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500.None == characteristic
                    && pfValue < 0)
                        ? _180 + value * degreesPerUnity
                        : 2 * _180 - value * degreesPerUnity;
            if (pfValue < 0 && DorroVik.MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500.None != characteristic)
            {
                result -= _180;
            }
            return result;
        }

        public bool CanAdvance()
        {
            return CurrentDate < LastRecord;
        }

        public bool CanRecede()
        {
            return CurrentDate > FirstRecord;
        }

        /// <summary>
        /// A missing NominalFreq header or _60Hertz gives 60; any other value gives 50.
        /// </summary>
        internal int GetNominalFrequency()
        {
            DorroVik.Log.ProductHeaderData header = DataSource.GetProductAreaHeader(DorroVik.Log.Quantities.ProductHeaderType.NominalFreq);
            int result;
            if (header == null)
            {
                result = 60;
            }
            else
            {
                if ((DorroVik.Log.Quantities.Quantities.NominalFrequency)header.Data == DorroVik.Log.Quantities.Quantities.NominalFrequency._60Hertz)
                {
                    result = 60;
                }
                else
                {
                    result = 50;
                }
            }

            return result;
        }

        /// <summary>
        /// Moves CurrentDate onto a record timestamp near destination, or leaves it unchanged if
        /// none qualifies. An exact match is taken directly; otherwise a tolerance window is
        /// searched in the direction of travel.
        /// </summary>
        internal void AdvanceInTime(DateTime destination)
        {
            if (destination != CurrentDate)
            {
                if (_timestamps.Contains(destination))
                {
                    CurrentDate = destination;
                    return;
                }
                //else we have to find the record closest to destination
                float logInterval = Observation.LogInterval;
                int nominalFrequency = GetNominalFrequency();
                // Windows derive from 85% of nominal frequency. For 60 Hz: realFrequency 51,
                // minVariation 12/51 ≈ 0.235 s, one cycle ≈ 0.0196 s, and for a 1 s log interval
                // maxVariation ≈ 0.980 s. For 50 Hz, 10/42.5 also gives ≈ 0.235 s.
                float realFrequency = nominalFrequency * 0.85f;
                int secondsTolerance = nominalFrequency == 60 ? 12 : 10;
                TimeSpan maxVariation = TimeSpan.FromSeconds(logInterval - (1 / (realFrequency)));
                TimeSpan minVariation = TimeSpan.FromSeconds((double)(secondsTolerance / realFrequency));
                TimeSpan _oneCycleMaxVariation = TimeSpan.FromSeconds(1 / realFrequency);
                DateTime candidate;
                // Destination counts as backward unless it is later than CurrentDate minus one
                // cycle (log intervals under 1 s) or minus minVariation (otherwise).
                if (!(logInterval < 1.0f ? destination > CurrentDate - _oneCycleMaxVariation
                                        : destination > CurrentDate - minVariation))
                {
                    // Backward: the last timestamp within ±maxVariation of destination and
                    // strictly before CurrentDate. For intervals of 60.1 s or more, it uses
                    // ±minVariation with no CurrentDate bound. Nothing is chosen when CanRecede is
                    // false.
                    candidate = CanRecede()
                    ? logInterval < 60.1
                            ? _timestamps.LastOrDefault(x => x >= destination - maxVariation && x <= destination + maxVariation && x < CurrentDate)
                            : _timestamps.LastOrDefault(x => x >= destination - minVariation && x <= destination + minVariation)
                    : default(DateTime);
                }
                else
                {
                    // Forward mirror: the first timestamp in the window and, for intervals under
                    // 60.1 s, strictly after CurrentDate.
                    candidate = CanAdvance()
                    ? logInterval < 60.1
                            ? _timestamps.FirstOrDefault(x => x >= destination - maxVariation && x <= destination + maxVariation && x > CurrentDate)
                            : _timestamps.FirstOrDefault(x => x >= destination - minVariation && x <= destination + minVariation)
                    : default(DateTime);
                }

                // default(DateTime) means the search found nothing, so CurrentDate stays put.
                if (candidate != default(DateTime))
                {
                    CurrentDate = candidate;
                }
            }
        }

        /// <summary>
        /// Steps one record by index, limited by CanAdvance and CanRecede, reads that record's
        /// tsNow value and routes it through the DateTime overload. Nothing changes when
        /// CurrentDate has no record position or the step is blocked.
        /// </summary>
        internal void AdvanceInTime(Direction direction)
        {
            int? currentIndex = Observation.PositionInRecord(CurrentDate);
            if (currentIndex.HasValue)
            {
                DorroVik.Log.Header header = Observation.Headers.First(x => x.Name == TIMESTAMP_NAME);
                int newIndex = direction == Direction.Positive && CanAdvance()
                    ? currentIndex.Value + 1
                    : (direction == Direction.Negative && CanRecede() ? currentIndex.Value - 1 : currentIndex.Value);
                if (newIndex != currentIndex.Value)
                {
                    AdvanceInTime(Convert.ToDateTime(Observation.GetObject(header, newIndex)));
                }
            }
        }

    }
}
