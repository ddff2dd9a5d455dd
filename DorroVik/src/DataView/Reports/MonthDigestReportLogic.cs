/*
 * Builds a monthly power-quality conformity digest from one SuperBlob and exposes the results as
 * read-only arrays and flags for a report. The constructor first requires a Measures log interval
 * of 600. It then runs five independent sections: voltage, unbalance, flicker, harmonics and
 * disturbances. Each of the first four splits valid records into four consecutive blocks of up to
 * 1008 and computes per-block figures, while disturbances are binned into a level-by-duration
 * matrix and reduced to an impact factor. Helpers call DataSource.Select to change the blob's
 * current observation, so properties that read GetCurrentObservation depend on the last selection
 * made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Properties;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    public class MonthDigestReportLogic
    {
        /// <summary>
        /// Only averaged series are taken as voltage inputs in GetVoltageHeaders.
        /// </summary>
        private readonly tagvaluetype _type = tagvaluetype.ID_SERIES_VALUE_TYPE_AVG;
        private readonly string _timestampHdrName = "tsNow";

        /// <summary>
        /// Label prefixes that voltage headers must start with: this one for wye connections,
        /// _deltaType for any other connection mode.
        /// </summary>
        private readonly string _wyeType = "V";
        private readonly string _deltaType = "U";
        /// <summary>
        /// Per-block harmonic limits: rows are total, even, odd and THD3 distortion (the order
        /// HarmonicsConformity reads them), and columns are indexed by DisturbancesNominalVoltage,
        /// so only settings 0 to 2 are valid.
        /// </summary>
        private readonly float[,] _globalThd95 =
        { { 10, 8, 5 }, { 2.5f, 2, 1 }, { 7.5f, 6, 4 }, { 6.5f, 5, 3 } };

        /// <summary>
        /// For _drp, _drc and _fd95, index 0 holds the configured or fixed limit and indexes 1 to 4
        /// hold the four record blocks.
        /// </summary>
        private readonly float[] _drp = new float[5];
        private readonly float[] _drc = new float[5];
        private readonly float[] _fd95 = new float[5];
        /// <summary>
        /// One PhaseIndicator per record block, each created with its Limit in the matching
        /// conformity method; entries stay null if that method throws before filling them.
        /// </summary>
        private readonly PhaseIndicator[] _pst95 = new PhaseIndicator[4];
        private readonly PhaseIndicator[] _dtt95 = new PhaseIndicator[4];
        private readonly PhaseIndicator[] _dttp95 = new PhaseIndicator[4];
        private readonly PhaseIndicator[] _dtti95 = new PhaseIndicator[4];
        private readonly PhaseIndicator[] _dtt395 = new PhaseIndicator[4];
        private readonly float[] _fi = new float[2];
        private readonly WeekInformation[] _weekInfos = new WeekInformation[4];
        /// <summary>
        /// Both modes are read from settings on every access, so a changed setting affects the next
        /// calculation without rebuilding anything.
        /// </summary>
        public static ConfigureValuesMode ConfigureMode => (ConfigureValuesMode)Properties.Aneel.Default.ConfigureValuesMode;
        public static ConnectionType ConnectionMode => (ConnectionType)Properties.Aneel.Default.ConnectionMode;

        /// <summary>
        /// In Percentage mode the stored setting is a percent of NominalVoltage, e.g. 220 V nominal
        /// and 93 gives 204.6; in any other mode the setting is used as an absolute value.
        /// </summary>
        public static double AdequateMinimum => ConfigureMode != ConfigureValuesMode.Percentage ? Properties.Aneel.Default.AdequateMinimum : Properties.Aneel.Default.NominalVoltage * Properties.Aneel.Default.AdequateMinimum / 100;
        public static double AdequateMaximum => ConfigureMode != ConfigureValuesMode.Percentage ? Properties.Aneel.Default.AdequateMaximum : Properties.Aneel.Default.NominalVoltage * Properties.Aneel.Default.AdequateMaximum / 100;
        public static double PrecariousMinimum => ConfigureMode != ConfigureValuesMode.Percentage ? Properties.Aneel.Default.PrecariousMinimum : Properties.Aneel.Default.NominalVoltage * Properties.Aneel.Default.PrecariousMinimum / 100;
        public static double PrecariousMaximum => ConfigureMode != ConfigureValuesMode.Percentage ? Properties.Aneel.Default.PrecariousMaximum : Properties.Aneel.Default.NominalVoltage * Properties.Aneel.Default.PrecariousMaximum / 100;

        public SuperBlob DataSource { get; private set; }

        #region DataProperties

        public float[] Drp { get { return _drp; } }
        public float[] Drc { get { return _drc; } }
        public float[] Fd95 { get { return _fd95; } }
        public PhaseIndicator[] Pst95 { get { return _pst95; } }
        public PhaseIndicator[] Dtt95 { get { return _dtt95; } }
        public PhaseIndicator[] Dttp95 { get { return _dttp95; } }
        public PhaseIndicator[] Dtti95 { get { return _dtti95; } }
        public PhaseIndicator[] Dtt395 { get { return _dtt395; } }
        public float[] Fi { get { return _fi; } }
        /// <summary>
        /// Falls back to a fixed Portuguese text when no equipment is described.
        /// </summary>
        public String EquipName => DataSource.EquipmentDescription.Equipamento == null ? "Dados não disponíveis" : DataSource.EquipmentDescription.Equipamento.Name;
        public String Model => DataSource.EquipmentDescription.Modelo == null ? " " : DataSource.EquipmentDescription.Modelo.Name;
        /// <summary>
        /// Prefers the extended serial; otherwise a zero numeric serial is shown as "-".
        /// </summary>
        public String Serial => (DataSource.ExtendedSerialNumber ?? (DataSource.SerialNumber == 0 ? "-" : DataSource.SerialNumber.ToString()));
        public String AreaName => DataSource.AreaName;
        public String Period
        {
            // Selects the Measures observation as a side effect, which also changes what
            // LogInterval and ValidRecords read afterwards.
            get
            {
                DataSource.Select(ObservationType.Measures);
                return String.Format(@"{0} {1} {2}", DataSource.GetCurrentObservation().FirstRegister, Utils.StringLocalizavel("Faltas_PreposicaoAte"), DataSource.GetCurrentObservation().LastRegister);
            }
        }
        /// <summary>
        /// Reads the disturbance Udin product header and converts its data to an int; a missing or
        /// non-numeric value makes this getter throw.
        /// </summary>
        public int Udin => Convert.ToInt32(DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin).Data);
        /// <summary>
        /// Both LogInterval and ValidRecords read whichever observation was selected last, which
        /// after construction is not necessarily Measures.
        /// </summary>
        public float LogInterval => DataSource.GetCurrentObservation().LogInterval;
        public int ValidRecords => (DataSource.GetCurrentObservation().Records.Count((x => x.IsValid)));
        public WeekInformation[] WeekInfos { get { return _weekInfos; } }
        public bool HasVoltageConformity { get; private set; }
        public bool HasUnbalanceConformity { get; private set; }
        public bool HasFlickerConformity { get; private set; }
        public bool HasHarmonicsConformity { get; private set; }
        public bool HasDisturbancesConformity { get; private set; }

        #endregion DataProperties

        /// <summary>
        /// The constructor does all calculation up front; callers only read properties afterwards.
        /// </summary>
        public MonthDigestReportLogic(SuperBlob blob)
        {
            DataSource = blob;

            // Every block starts as "---" with zero records, so blocks that SetWeekDates or
            // SetPqWeekDates never reach still render.
            for (int i = 0; i < _weekInfos.Length; i++)
            {
                _weekInfos[i] = new WeekInformation() { Period = "---", PqPeriod = "---", ValidRecords = 0 };
            }

            // Validate is outside any try block, so a wrong log interval makes the constructor
            // itself throw.
            Validate();

            // Each section is isolated: any exception only clears its own Has flag, and arrays it
            // had already written keep their partial values.
            try
            {
                VoltageConformity();
                HasVoltageConformity = true;
            }
            catch
            {
                HasVoltageConformity = false;
            }
            try
            {
                UnbalanceConformity();
                HasUnbalanceConformity = true;
            }
            catch
            {
                HasUnbalanceConformity = false;
            }
            try
            {
                FlickerConformity();
                HasFlickerConformity = true;
            }
            catch
            {
                HasFlickerConformity = false;
            }
            try
            {
                HarmonicsConformity();
                HasHarmonicsConformity = true;
            }
            catch
            {
                HasHarmonicsConformity = false;
            }
            try
            {
                DisturancesConformity();
                HasDisturbancesConformity = true;
            }
            catch
            {
                HasDisturbancesConformity = false;
            }
        }

        private void Validate()
        {
            // Select also sets the current observation used by the following GetCurrentObservation
            // call.
            DataSource.Select(ObservationType.Measures);

            if (DataSource.GetCurrentObservation().LogInterval == 600) return;

            throw new InvalidOperationException();
        }

        #region Voltage Conformity Functions
        private void VoltageConformity()
        {
            // Blocks come from the Measures observation; SetWeekDates records their spans and
            // counts in _weekInfos.
            var records = GetWeeklyRecords(ObservationType.Measures);
            SetWeekDates(records);

            var headers = GetVoltageHeaders();

            // Index 0 carries the configured DRP and DRC limits next to the measured percentages.
            _drp[0] = Properties.Aneel.Default.DRP;
            _drc[0] = Properties.Aneel.Default.DRC;

            // Percentages use the worst phase's counts over the block size, e.g. 30 precarious
            // records of 1008 gives about 2.98; an empty block divides 0 by 0 and yields NaN.
            for (int i = 1; i < 5; i++)
            {
                var calculationResult = CalculateVoltageConformity(records[i - 1], headers);
                _drp[i] = calculationResult.Item1 * 100f / records[i - 1].Count;
                _drc[i] = calculationResult.Item2 * 100f / records[i - 1].Count;
            }
        }

        /// <summary>
        /// Returns a lazy query over the Measures headers, or null when that observation cannot be
        /// selected; the caller's foreach then throws and voltage conformity is marked absent.
        /// </summary>
        private IEnumerable<Header> GetVoltageHeaders()
        {
            // Voltage labels start with the wye prefix for wye connections and with the delta
            // prefix otherwise.
            var startingUnit = ConnectionMode == ConnectionType.Wye ? _wyeType : _deltaType;
            var phases = GetPhases();

            if (!DataSource.Select(ObservationType.Measures)) return null;

            var retVal =
                DataSource.GetCurrentObservation().Headers.Where(
                    x =>
                    x.ValueType == _type && x.QuantityUnit == tagquantityunits.ID_QU_VOLTS &&
                    x.Label.StartsWith(startingUnit) && phases.Contains(x.Phase));

            return retVal;
        }

        /// <summary>
        /// Only phases switched on in settings are included, mapped to phase-to-neutral for wye and
        /// phase-to-phase otherwise, so the result may be empty.
        /// </summary>
        private IEnumerable<tagphase> GetPhases()
        {
            var phases = new List<tagphase>();
            if (Properties.Aneel.Default.Fase1) phases.Add(ConnectionMode == ConnectionType.Wye ? tagphase.ID_PHASE_AN : tagphase.ID_PHASE_AB);
            if (Properties.Aneel.Default.Fase2) phases.Add(ConnectionMode == ConnectionType.Wye ? tagphase.ID_PHASE_BN : tagphase.ID_PHASE_BC);
            if (Properties.Aneel.Default.Fase3) phases.Add(ConnectionMode == ConnectionType.Wye ? tagphase.ID_PHASE_CN : tagphase.ID_PHASE_CA);
            return phases;
        }

        /// <summary>
        /// Classifies each record of each phase header and returns the largest precarious and
        /// critical counts across phases, not their sums.
        /// </summary>
        private Tuple<int, int> CalculateVoltageConformity(IEnumerable<LogRecord> records, IEnumerable<Header> headers)
        {
            int maxPrecarious = 0, maxCritical = 0;

            foreach (Header hdr in headers)
            {
                // Each record's raw value at the header's position is converted to float; the lazy
                // sequence is enumerated once per Count.
                var voltage_values = records.Select(x => Convert.ToSingle(x.Data[hdr.PositionInRawData]));

                // Precarious covers [PrecariousMinimum, AdequateMinimum) and (AdequateMaximum,
                // PrecariousMaximum]; values inside [AdequateMinimum, AdequateMaximum] count in
                // neither tally.
                var countPrecariousInner = voltage_values.Count(x => (x >= PrecariousMinimum && x < AdequateMinimum) || ((x > AdequateMaximum) && x <= PrecariousMaximum));
                var countCritical = voltage_values.Count(x => (x < PrecariousMinimum) || (x > PrecariousMaximum));

                if (maxPrecarious < countPrecariousInner)
                    maxPrecarious = countPrecariousInner;
                if (maxCritical < countCritical)
                    maxCritical = countCritical;
            }

            return new Tuple<int, int>(maxPrecarious, maxCritical);
        }
        #endregion

        #region Unbalance Conformity Functions

        private void UnbalanceConformity()
        {
            // Prefers a dedicated Unbalance observation when the blob has one, otherwise looks for
            // the unbalance series inside Measures.
            var ust_type = ((DataSource.AvailableObservations & ObservationType.Unbalance) == ObservationType.Unbalance)
                ? ObservationType.Unbalance
                : ObservationType.Measures;

            var records = GetWeeklyRecords(ust_type);
            var hdr = GetUnbalanceHeader(ust_type);

            // Fixed limit: 3 when DisturbancesNominalVoltage is 0, otherwise 2.
            _fd95[0] = (Properties.Aneel.Default.DisturbancesNominalVoltage == 0) ? 3 : 2;
            for (int i = 1; i < 5; i++)
            {
                // If no header is found, hdr is null and the selector throws, but only when the
                // block has records, since an empty block returns NaN before the selector runs.
                _fd95[i] = Calculate95Max(records[i - 1].Select(x => Convert.ToSingle(x.Data[hdr.PositionInRawData])));
            }
        }

        /// <summary>
        /// Picks the first averaged voltage series with the S2S1 characteristic, or null if none or
        /// if the observation cannot be selected.
        /// </summary>
        private Header GetUnbalanceHeader(ObservationType type)
        {
            if (!DataSource.Select(type)) return null;

            var hdr =
               DataSource.GetCurrentObservation().Headers.FirstOrDefault(
                   x =>
                       x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_S2S1 &&
                       x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE &&
                       x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG);

            return hdr;
        }
        #endregion

        #region Flicker Conformity Functions

        private void FlickerConformity()
        {
            // Flicker blocks come from the Flicker observation; GetWeeklyRecords throws if the
            // blob has none.
            var records = GetWeeklyRecords(ObservationType.Flicker);
            var hdrs = GetFlickerHeaders();

            for (int i = 0; i < 4; i++)
            {
                // Limit is 1 for DisturbancesNominalVoltage 0, 1.5 for 1 and 2 for any other
                // value.
                _pst95[i] = new PhaseIndicator() { Limit = Properties.Aneel.Default.DisturbancesNominalVoltage == 0 ? 1 : (Properties.Aneel.Default.DisturbancesNominalVoltage == 1 ? 1.5f : 2) };
            }

            for (int i = 0; i < 4; i++)
            {
                foreach (Header hdr in hdrs)
                {
                    var x = Calculate95Max(records[i].Select(y => Convert.ToSingle(y.Data[hdr.PositionInRawData])));
                    // Phases AN or AB, BN or BC and CN or CA are stored, and any other phase is ignored.
                    // When both a VAL and an AVG header exist for one phase, the later header
                    // overwrites the earlier.
                    switch (hdr.Phase)
                    {
                        case tagphase.ID_PHASE_AN:
                        case tagphase.ID_PHASE_AB:
                            _pst95[i].Va = x;
                            break;

                        case tagphase.ID_PHASE_BN:
                        case tagphase.ID_PHASE_BC:
                            _pst95[i].Vb = x;
                            break;

                        case tagphase.ID_PHASE_CN:
                        case tagphase.ID_PHASE_CA:
                            _pst95[i].Vc = x;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps Pst series in per-unit for enabled phases, either instantaneous or averaged,
        /// excluding the line-to-neutral average.
        /// </summary>
        private IEnumerable<Header> GetFlickerHeaders()
        {
            var phases = GetPhases();

            if (!DataSource.Select(ObservationType.Flicker)) return null;

            var retVal =
               DataSource.GetCurrentObservation().Headers.Where(
                   x =>
                   (x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL ||
                    x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG)
                      && x.Phase != tagphase.ID_PHASE_LN_AVE
                      && x.QuantityUnit == tagquantityunits.ID_QU_PERUNIT
                      && phases.Contains(x.Phase)
                      && x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_FLKR_PST);

            return retVal;
        }

        #endregion

        #region Harmonics Conformity Functions

        private void HarmonicsConformity()
        {
            // Harmonics block spans are stored in PqPeriod and PqValidRecords, separate from the
            // Measures spans.
            var records = GetWeeklyRecords(ObservationType.Harmonics);
            SetPqWeekDates(records);
            var hdrs = GetHarmonicsHeaders();

            for (int i = 0; i < 4; i++)
            {
                // An out-of-range DisturbancesNominalVoltage throws IndexOutOfRangeException here
                // and marks harmonics as absent.
                _dtt95[i] = new PhaseIndicator() { Limit = _globalThd95[0, Properties.Aneel.Default.DisturbancesNominalVoltage] };
                _dttp95[i] = new PhaseIndicator() { Limit = _globalThd95[1, Properties.Aneel.Default.DisturbancesNominalVoltage] };
                _dtti95[i] = new PhaseIndicator() { Limit = _globalThd95[2, Properties.Aneel.Default.DisturbancesNominalVoltage] };
                _dtt395[i] = new PhaseIndicator() { Limit = _globalThd95[3, Properties.Aneel.Default.DisturbancesNominalVoltage] };

                foreach (Header hdr in hdrs)
                {
                    var x = Calculate95Max(records[i].Select(y => Convert.ToSingle(y.Data[hdr.PositionInRawData])));

                    // Headers whose name contains "THD3" are kept out of total THD; such a header
                    // reaches the THD3 branch only with the RMS characteristic, and a THD3 header
                    // with plain total THD matches no branch.
                    if (!hdr.Name.Contains("THD3") && (hdr.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD_RMS || hdr.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD))
                    {
                        switch (hdr.Phase)
                        {
                            case tagphase.ID_PHASE_AN:
                            case tagphase.ID_PHASE_AB:
                                _dtt95[i].Va = x;
                                break;

                            case tagphase.ID_PHASE_BN:
                            case tagphase.ID_PHASE_BC:
                                _dtt95[i].Vb = x;
                                break;

                            case tagphase.ID_PHASE_CN:
                            case tagphase.ID_PHASE_CA:
                                _dtt95[i].Vc = x;
                                break;
                        }
                    }
                    else if (hdr.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_EVEN_THD)
                    {
                        switch (hdr.Phase)
                        {
                            case tagphase.ID_PHASE_AN:
                            case tagphase.ID_PHASE_AB:
                                _dttp95[i].Va = x;
                                break;

                            case tagphase.ID_PHASE_BN:
                            case tagphase.ID_PHASE_BC:
                                _dttp95[i].Vb = x;
                                break;

                            case tagphase.ID_PHASE_CN:
                            case tagphase.ID_PHASE_CA:
                                _dttp95[i].Vc = x;
                                break;
                        }
                    }
                    else if (hdr.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_ODD_THD)
                    {
                        switch (hdr.Phase)
                        {
                            case tagphase.ID_PHASE_AN:
                            case tagphase.ID_PHASE_AB:
                                _dtti95[i].Va = x;
                                break;

                            case tagphase.ID_PHASE_BN:
                            case tagphase.ID_PHASE_BC:
                                _dtti95[i].Vb = x;
                                break;

                            case tagphase.ID_PHASE_CN:
                            case tagphase.ID_PHASE_CA:
                                _dtti95[i].Vc = x;
                                break;
                        }
                    }
                    else if (hdr.Name.Contains("THD3") && hdr.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD_RMS)
                    {
                        switch (hdr.Phase)
                        {
                            case tagphase.ID_PHASE_AN:
                            case tagphase.ID_PHASE_AB:
                                _dtt395[i].Va = x;
                                break;

                            case tagphase.ID_PHASE_BN:
                            case tagphase.ID_PHASE_BC:
                                _dtt395[i].Vb = x;
                                break;

                            case tagphase.ID_PHASE_CN:
                            case tagphase.ID_PHASE_CA:
                                _dtt395[i].Vc = x;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects averaged voltage series for enabled phases whose channel frequency truncates to
        /// 0; the THD kind is sorted out later by characteristic and name.
        /// </summary>
        private IEnumerable<Header> GetHarmonicsHeaders()
        {
            var phases = GetPhases();

            if (!DataSource.Select(ObservationType.Harmonics)) return null;

            var retVal =
               DataSource.GetCurrentObservation().Headers.Where(
                   x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE
                   && (int)x.ChannelFrequency == 0
                   && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG
                   && phases.Contains(x.Phase));

            return retVal;
        }

        #endregion

        #region Disturbances Conformity
        private void DisturancesConformity()
        {

            // Setting 0 leaves both impact factors as NaN and skips the disturbance report
            // entirely.
            if (Properties.Aneel.Default.DisturbancesNominalVoltage == 0)
            {
                _fi[0] = float.NaN;
                _fi[1] = float.NaN;

                return;
            }

            var retVal = new ANEELDisturbancesReportLogic(DataSource);

            // Returns early when every level is NaN or the list is empty, leaving _fi at its
            // initial zeros.
            if (retVal.Disturbances.All(x => float.IsNaN(x.QuantityLevelPU.Value))) return;

            // Rows are the 12 level bands of GetLevelRange and columns the 7 duration bands of
            // GetDurationRange, both shifted to zero-based indexes.
            var disturbanceMatrix = new int[12, 7];

            for (int i = 0; i < 12; ++i)
            {
                for (int j = 0; j < 7; ++j)
                {
                    var levelRange = GetLevelRange(i + 1);
                    var durantionRange = GetDurationRange(j + 1);
                    // Levels are matched as (min, max]; durations are [min, max] in the first
                    // column, (min, max) in the last, and (min, max] otherwise. E.g. 0.75 pu for
                    // 250 ms lands in row 4, column 1.
                    if (j == 0)
                    {
                        disturbanceMatrix[i, j] = retVal.Disturbances.Count(
                            x => x.QuantityLevelPU > levelRange.Item1 && x.QuantityLevelPU <= levelRange.Item2 &&
                                 x.Duration.Value.TotalMilliseconds >= durantionRange.Item1 &&
                                 x.Duration.Value.TotalMilliseconds <= durantionRange.Item2);
                    }
                    else if (j == 6)
                    {
                        disturbanceMatrix[i, j] = retVal.Disturbances.Count(
                            x => x.QuantityLevelPU > levelRange.Item1 && x.QuantityLevelPU <= levelRange.Item2 &&
                                 x.Duration.Value.TotalMilliseconds > durantionRange.Item1 &&
                                 x.Duration.Value.TotalMilliseconds < durantionRange.Item2);
                    }
                    else
                    {
                        disturbanceMatrix[i, j] = retVal.Disturbances.Count(
                            x => x.QuantityLevelPU > levelRange.Item1 && x.QuantityLevelPU <= levelRange.Item2 &&
                                 x.Duration.Value.TotalMilliseconds > durantionRange.Item1 &&
                                 x.Duration.Value.TotalMilliseconds <= durantionRange.Item2);
                    }
                }
            }

            CalculateImpactFactor(disturbanceMatrix);
        }

        /// <summary>
        /// Maps a one-based row to a per-unit level band; out-of-range rows give null. Bands run
        /// from above 1.15 down to 0.1 and below, with nothing between 0.9 and 1.10, so events
        /// there fall in no row.
        /// </summary>
        private Tuple<float, float> GetLevelRange(int row)
        {
            if (row > 12 || row < 1) return null;
            float min = 0, max = 0;
            switch (row)
            {
                case 1:
                    min = 1.15f;
                    max = float.PositiveInfinity;
                    break;

                case 2:
                    min = 1.10f;
                    max = 1.15f;
                    break;

                case 3:
                    min = .85f;
                    max = .9f;
                    break;

                case 4:
                    min = .8f;
                    max = .85f;
                    break;

                case 5:
                    min = .7f;
                    max = .8f;
                    break;

                case 6:
                    min = .6f;
                    max = .7f;
                    break;

                case 7:
                    min = .5f;
                    max = .6f;
                    break;

                case 8:
                    min = .4f;
                    max = .5f;
                    break;

                case 9:
                    min = .3f;
                    max = .4f;
                    break;

                case 10:
                    min = .2f;
                    max = .3f;
                    break;

                case 11:
                    min = .1f;
                    max = .2f;
                    break;

                case 12:
                    min = float.NegativeInfinity;
                    max = .1f;
                    break;
            }

            return new Tuple<float, float>(min, max);
        }

        /// <summary>
        /// Maps a one-based column to a duration band in milliseconds, from 16.666 up to 180000;
        /// out-of-range columns give null.
        /// </summary>
        private Tuple<double, double> GetDurationRange(int col)
        {
            if (col > 7 || col < 1) return null;
            double min = 0, max = 0;
            switch (col)
            {
                case 1:
                    min = 16.666; max = 100;
                    break;

                case 2:
                    min = 100; max = 300;
                    break;

                case 3:
                    min = 300; max = 600;
                    break;

                case 4:
                    min = 600; max = 1000;
                    break;

                case 5:
                    min = 1000; max = 3000;
                    break;

                case 6:
                    min = 3000; max = 60000;
                    break;

                case 7:
                    min = 60000; max = 180000;
                    break;
            }

            return new Tuple<double, double>(min, max);
        }

        private void CalculateImpactFactor(int[,] matrix)
        {
            if (Properties.Aneel.Default.DisturbancesNominalVoltage == 0)
            {
                _fi[0] = float.NaN;
                _fi[1] = float.NaN;
            }

            // Index 0 is always reported as 1, next to the computed factor in index 1.
            _fi[0] = 1;

            try
            {
                float value = 0;
                // Weights are applied by loop index: 0 to pOutLv2, .04 to pOutLv0, .07 to pInGr4,
                // .15 to pInGr3, .25 to pInGr2, .36 to pInGr1, .07 to pOutLv1, .02 to pOutLv4 and
                // .04 to pOutLv5.
                var weights = new[] { 0f, .04f, .07f, .15f, .25f, .36f, .07f, .02f, .04f };

                // pOutLv4 and pOutLv5 split rows 0 and 1 at column 3. Across all nine groups,
                // every one of the 84 matrix cells is counted exactly once.
                var pOutLv4 = matrix[0, 0] + matrix[0, 1] + matrix[0, 2] + matrix[1, 0] + matrix[1, 1] +
                              matrix[1, 2];

                var pOutLv5 = matrix[0, 3] + matrix[0, 4] + matrix[0, 5] + matrix[0, 6] + matrix[1, 3] + matrix[1, 4] +
                              matrix[1, 5] +
                              matrix[1, 6];

                // Row 2 entirely plus row 3 columns 0 to 2; with weight 0 these counts never
                // change the result.
                var pOutLv2 = matrix[2, 0] + matrix[2, 1] + matrix[2, 2] + matrix[2, 3] + matrix[2, 4] + matrix[2, 5] +
                              matrix[2, 6] +
                              matrix[3, 0] + matrix[3, 1] + matrix[3, 2];

                var pOutLv1 = matrix[3, 3] + matrix[3, 4] + matrix[3, 5] + matrix[3, 6] +
                              matrix[4, 3] + matrix[4, 4] + matrix[4, 5] + matrix[4, 6];

                // pOutLv0 and pInGr4 take only the shortest duration column: rows 4 and 5, and
                // rows 6 and 7.
                var pOutLv0 = matrix[4, 0] + matrix[5, 0];

                var pInGr4 = matrix[6, 0] + matrix[7, 0];
                // Columns 1 and 2 of rows 4 to 7, while pInGr2 takes columns 0 to 2 of rows 8 to
                // 11.
                var pInGr3 = matrix[4, 1] + matrix[4, 2] + matrix[5, 1] + matrix[5, 2] + matrix[6, 1] + matrix[6, 2] +
                             matrix[7, 1] + matrix[7, 2];

                var pInGr2 = matrix[8, 0] + matrix[8, 1] + matrix[8, 2] + matrix[9, 0] + matrix[9, 1] + matrix[9, 2] +
                             matrix[10, 0] + matrix[10, 1] + matrix[10, 2] +
                             matrix[11, 0] + matrix[11, 1] + matrix[11, 2];

                // Columns 3 to 6 of rows 5 to 11, the group with the largest weight.
                var pInGr1 = matrix[5, 3] + matrix[5, 4] + matrix[5, 5] + matrix[5, 6] + matrix[6, 3] + matrix[6, 4] +
                             matrix[6, 5] + matrix[6, 6] + matrix[7, 3] + matrix[7, 4] + matrix[7, 5] + matrix[7, 6] +
                             matrix[8, 3] + matrix[8, 4] + matrix[8, 5] + matrix[8, 6] +
                             matrix[9, 3] + matrix[9, 4] + matrix[9, 5] + matrix[9, 6] + matrix[10, 3] + matrix[10, 4] +
                             matrix[10, 5] +
                             matrix[10, 6] + matrix[11, 3] + matrix[11, 4] + matrix[11, 5] + matrix[11, 6];

                for (int i = 0; i < 9; ++i)
                {
                    switch (i)
                    {
                        case 0:
                            value += pOutLv2 * weights[i];
                            break;

                        case 1:
                            value += pOutLv0 * weights[i];
                            break;

                        case 2:
                            value += pInGr4 * weights[i];
                            break;

                        case 3:
                            value += pInGr3 * weights[i];
                            break;

                        case 4:
                            value += pInGr2 * weights[i];
                            break;

                        case 5:
                            value += pInGr1 * weights[i];
                            break;

                        case 6:
                            value += pOutLv1 * weights[i];
                            break;

                        case 7:
                            value += pOutLv4 * weights[i];
                            break;

                        case 8:
                            value += pOutLv5 * weights[i];
                            break;
                    }
                }

                // The weighted sum is normalised by 2.13 for setting 1 and by 1.42 otherwise, e.g.
                // 3 events in pInGr2 plus 1 in pOutLv0 gives 0.79, and 0.79 / 2.13 ≈ 0.371.
                _fi[1] = (Properties.Aneel.Default.DisturbancesNominalVoltage == 1) ? (value) / 2.13f : (value) / 1.42f;
            }
            catch
            {
                _fi[1] = float.NaN;
            }
        }

        #endregion Disturbances Conformity

        #region DateTimes

        /// <summary>
        /// A period is written only for blocks with at least two records, so single-record and
        /// empty blocks keep "---" while their record count is still stored.
        /// </summary>
        private void SetWeekDates(List<LogRecord>[] records)
        {
            for (int i = 0; i < 4; i++)
            {
                if (records[i].Count > 1)
                {
                    _weekInfos[i].Period = GetPeriodString(records[i].First().TimeStamp, records[i].Last().TimeStamp);
                }
                _weekInfos[i].ValidRecords = records[i].Count;
            }
        }

        private void SetPqWeekDates(List<LogRecord>[] records)
        {
            for (int i = 0; i < 4; i++)
            {
                if (records[i].Count > 1)
                {
                    _weekInfos[i].PqPeriod = GetPeriodString(records[i].First().TimeStamp, records[i].Last().TimeStamp);
                }
                _weekInfos[i].PqValidRecords = records[i].Count;
            }
        }

        private string GetPeriodString(DateTime startDate, DateTime endDate)
        {
            return string.Format(@"{0} {1} {2}", startDate, Utils.StringLocalizavel("Faltas_PreposicaoAte"), endDate);
        }

        /// <summary>
        /// Takes up to 1008 valid records, in stored order, whose timestamp is strictly after
        /// minTime; it throws if the blob has no observation of the requested type.
        /// </summary>
        private List<LogRecord> Get1008Records(ObservationType type, DateTime minTime)
        {
            return new List<LogRecord>(DataSource.Observations.First(x => x.ObservationType == type).Records.Where(x => x.IsValid && x.TimeStamp > minTime).Take(1008));
        }

        /// <summary>
        /// Each block starts after the last timestamp of the previous one, and an empty block makes
        /// all later blocks empty. E.g. 3000 valid records split into 1008, 1008 and 984, leaving
        /// the fourth block empty.
        /// </summary>
        private List<LogRecord>[] GetWeeklyRecords(ObservationType type)
        {
            var records = Get1008Records(type, DateTime.MinValue);
            var records2 = (records.Count > 0) ? Get1008Records(type, records.Last().TimeStamp) : new List<LogRecord>();
            var records3 = (records2.Count > 0) ? Get1008Records(type, records2.Last().TimeStamp) : new List<LogRecord>();
            var records4 = (records3.Count > 0) ? Get1008Records(type, records3.Last().TimeStamp) : new List<LogRecord>();

            return new[] { records, records2, records3, records4 };
        }
        #endregion

        /// <summary>
        /// Returns the largest value left after dropping the top 5 percent; an empty input gives
        /// NaN.
        /// </summary>
        private float Calculate95Max(IEnumerable<float> records)
        {
            if (!records.Any()) return float.NaN;

            var percent = (float)0.95;

            // E.g. 1008 values: 1008 × 0.95 truncates to 957, so 51 values are dropped and the
            // 52nd largest is returned.
            var outlyingValues = records.Count() - (int)(records.Count() * percent);
            var recordList = new List<float>(records);

            for (int i = 0; i < outlyingValues; ++i)
            {
                // Each pass removes one occurrence of the current maximum, so duplicates are
                // dropped one at a time.
                recordList.Remove(recordList.Max());
            }
            return recordList.Max();
        }
    }
}
