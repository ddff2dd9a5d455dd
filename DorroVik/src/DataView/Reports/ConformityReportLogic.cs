/*
 * Builds a voltage conformity report from the measures observation of a SuperBlob, driven by
 * settings in Aneel.Default. Update chooses the area info and loads per-phase average voltage
 * series in LoadData. Depending on the settings, LoadData trims the series to 1008 records, starts
 * them at a configured timestamp, drops event-flagged records or corrects them for delivery-point
 * voltage drop. In the monthly template Update then aligns the series to whole 1008-sample blocks
 * and averages per-block percentages. EvaluateRanges buckets each series into 41 bands of 1% of
 * nominal, and EvaluateCounters splits it into adequate, precarious and critical sets, which
 * Status reads. Most getters read Aneel.Default directly, and two write back to it: the drop
 * coefficient resets an out-of-range value, and the connection check can switch the connection
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorroVik.Data;
using DorroVik.Log;
using eq = DorroVik.MemoriaMassa.MemoriaMassaM500;
using PowerReport.Data;
using DorroVik.Properties;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// State lives in _data, TableIndex, TableCounter and AreaInfo, all rebuilt together by Update;
    /// _data is null until Update has run, so SelectedData and the tables are only usable after
    /// InitializeLogic or Refresh.
    /// </summary>
    public class ConformityReportLogic : PowerReportLogic
    {
        /// <summary>
        /// Exact series length IsAneel requires, and the cap LoadData applies when a 1008-record
        /// mode is on.
        /// </summary>
        public const int MAX_ANEEL = 1008;
        /// <summary>
        /// Number of 1%-of-nominal bands on each side of nominal in TableIndex; the outermost band
        /// on each side is open-ended.
        /// </summary>
        public const int MAX_DEGREES = 20;
        /// <summary>
        /// LogInterval value that IsAneel requires of the observation.
        /// </summary>
        public const int MIN_INTERVAL = 600;
        /// <summary>
        /// Multiplier for line-to-line phases when LoadData subtracts the conductor voltage drop.
        /// </summary>
        private const double SqrtOf3 = 1.732051;

        /// <summary>
        /// Only average-valued series are used as voltage sources, here and in _isInvalidPhases.
        /// </summary>
        private readonly tagvaluetype _type = tagvaluetype.ID_SERIES_VALUE_TYPE_AVG;

        /// <summary>
        /// Label prefixes that SelectedData matches: connection mode 1 keeps labels starting with
        /// WYE, mode 0 keeps those starting with DELTA.
        /// </summary>
        private const string WYE = "V";
        private const string DELTA = "U";
        /// <summary>
        /// Header name of the timestamp column read alongside each voltage series.
        /// </summary>
        private const string _tsNow = "tsNow";
        /// <summary>
        /// Values of Aneel.Default.SelectedIndexFilterEventRecord; FILTER_NONE matches no branch in
        /// LoadData, so no records are removed.
        /// </summary>
        private const int FILTER_NONE = 0;
        private const int FILTER_MOMENTARY = 1;
        private const int FILTER_TEMPORARY = 2;
        private const int FILTER_LONG_DURATION = 3;
        
        /// <summary>
        /// Month window for FilterSeriesToMonthlyPeriod, start inclusive and end exclusive; it
        /// stays at its default until InitializeMonthlyPeriodFromBlobStart sets it.
        /// </summary>
        private DateTime monthlyPeriodStart;
        private DateTime monthlyPeriodEndExclusive;
        /// <summary>
        /// Index of the first record whose timestamp matches the configured start date, set in
        /// Update and passed to CreateAreaInfo; FindIndex leaves -1 when nothing matches.
        /// </summary>
        private int? StartRecordIndex = null;

        /// <summary>
        /// Block size shared by the monthly alignment, the per-block averages and the 1008-record
        /// area info.
        /// </summary>
        private const int SamplesPerFullBlock = 1008;

        public static bool IsMonthlyTemplate => Aneel.Default.MonthlyReportTemplate;
        public DateTime MonthStart { get; private set; }
        public DateTime MonthEndExclusive { get; private set; }

        public PowerReport.Data.Table AreaInfo { get; set; }
        public List<ConformityIndex> TableIndex { get; set; }
        public List<ConformityCounter> TableCounter { get; set; }
        private List<ConformityData> _data { get; set; }
        /// <summary>
        /// Recomputed on every access from _data and the current settings, so changing Fase1,
        /// Fase2, Fase3 or ConnectionMode changes the result without a reload. A connection mode
        /// other than 0 or 1 gives an empty prefix, and every label starts with that.
        /// </summary>
        public IEnumerable<ConformityData> SelectedData
        {
            get
            {
                var connectionMode = Aneel.Default.ConnectionMode;
                var Unit = connectionMode == 1 ? WYE : connectionMode == 0 ? DELTA : "";
                return _data.Where(x => AvailableHeader(x.Header) && x.Header.Label.StartsWith(Unit));
            }
        }
        /// <summary>
        /// Width of one TableIndex band: 1% of nominal, e.g. 2.2 for a nominal of 220.
        /// </summary>
        private double _step => NominalValue / 100;
        /// <summary>
        /// These flags form a priority chain: the monthly template disables all of them,
        /// ANEEL1008Records beats the start-date mode, and both of those exclude the last two.
        /// UseValidAndInvalidRecords and AllowFilterEventRecords can be true together, and LoadData
        /// then takes the event-filter path.
        /// </summary>
        public static bool Is1008Records => !Aneel.Default.MonthlyReportTemplate && Aneel.Default.ANEEL1008Records;
        public static bool Is1008RecordsFromDate => !Aneel.Default.MonthlyReportTemplate && !Aneel.Default.ANEEL1008Records && Aneel.Default.ANEEL1008RecordsDate;
        public static bool UseValidAndInvalidRecords => !Aneel.Default.MonthlyReportTemplate && !Aneel.Default.ANEEL1008Records && !Aneel.Default.ANEEL1008RecordsDate && Aneel.Default.UseValidAndInvalidRecords;
        public static bool AllowFilterEventRecords => !Aneel.Default.MonthlyReportTemplate && !Aneel.Default.ANEEL1008Records && !Aneel.Default.ANEEL1008RecordsDate && Aneel.Default.AllowFilterEventRecords;
        public static double DeliveryPointVoltageDropCoef
        {
            get
            {
                // Converts the percentage setting into a multiplier, e.g. 1.5 gives 0.985. A
                // setting of 3 gives 0.97, below the floor, and a negative setting gives a
                // coefficient above 1; both write 0 back into the setting and return 1.0, which
                // leaves voltages unchanged.
                var DeliveryPointVoltageDropCoef = 1.0 - Aneel.Default.DeliveryPointVoltageDropValue / 100.0;

                if (DeliveryPointVoltageDropCoef < 0.98 || DeliveryPointVoltageDropCoef >= 1.0)
                { 
                    Aneel.Default.DeliveryPointVoltageDropValue = 0.0;
                    DeliveryPointVoltageDropCoef = 1.0;
                }

                return DeliveryPointVoltageDropCoef;
            }
        }

        public ConnectionType ConnectionMode => (ConnectionType)Aneel.Default.ConnectionMode;
        public DeliveryPointVoltageDropMode DeliveryPointVoltageDropMode => (DeliveryPointVoltageDropMode)Aneel.Default.DeliveryPointVoltageDropMode;
        public DeliveryPointVoltageDropWireMaterial DeliveryPointVoltageDropWireMaterial => (DeliveryPointVoltageDropWireMaterial)Aneel.Default.DeliveryPointVoltageDropWireMaterial;
        /// <summary>
        /// Resistivity used in the conductor-drop formula of LoadData; any material other than
        /// copper or aluminum yields 1.0.
        /// </summary>
        public double ConductorResistivity
        {
            get
            {
                switch (DeliveryPointVoltageDropWireMaterial)
                {
                    case DeliveryPointVoltageDropWireMaterial.Copper: return 0.0168;
                    case DeliveryPointVoltageDropWireMaterial.Aluminum: return 0.0265;
                    default: return 1.0;
                }
            }
        }

        public static ConfigureValuesMode ConfigureMode => (ConfigureValuesMode)Aneel.Default.ConfigureValuesMode;
        public static double NominalValue => Aneel.Default.NominalVoltage;
        /// <summary>
        /// In Unit mode the limit settings are absolute voltages; otherwise they are percentages of
        /// nominal, e.g. nominal 220 and a setting of 92 give 202.4. The three limits below follow
        /// the same rule.
        /// </summary>
        public static double AdequateMinimum => ConfigureMode == ConfigureValuesMode.Unit ? Aneel.Default.AdequateMinimum : Aneel.Default.NominalVoltage * Aneel.Default.AdequateMinimum / 100;
        public static double AdequateMaximum => ConfigureMode == ConfigureValuesMode.Unit ? Aneel.Default.AdequateMaximum : Aneel.Default.NominalVoltage * Aneel.Default.AdequateMaximum / 100;
        public static double PrecariousMinimum => ConfigureMode == ConfigureValuesMode.Unit ? Aneel.Default.PrecariousMinimum : Aneel.Default.NominalVoltage * Aneel.Default.PrecariousMinimum / 100;
        public static double PrecariousMaximum => ConfigureMode == ConfigureValuesMode.Unit ? Aneel.Default.PrecariousMaximum : Aneel.Default.NominalVoltage * Aneel.Default.PrecariousMaximum / 100;

        /// <summary>
        /// Passes the mode and the raw, unconverted limit settings to
        /// VoltageConformityValuesConverter and casts its result to bool; Refresh refuses to run
        /// when this is false.
        /// </summary>
        public bool _isValidRanges => (bool)new VoltageConformityValuesConverter().Convert(new object[] { ConfigureMode,
                                                                                                          Aneel.Default.PrecariousMinimum,
                                                                                                          Aneel.Default.AdequateMinimum,
                                                                                                          Aneel.Default.NominalVoltage,
                                                                                                          Aneel.Default.AdequateMaximum,
                                                                                                          Aneel.Default.PrecariousMaximum}, null, null, null);

        /// <summary>
        /// True when the current observation has a RecordValidation header; InitializeLogic rejects
        /// blobs without one.
        /// </summary>
        private bool _hasRecordValidation => blob.GetCurrentObservation().HasHeader(blob.GetCurrentObservation().GetHeaderByName("RecordValidation"));
        /// <summary>
        /// This check has side effects. When the current connection mode selects no series, it
        /// switches the setting: 1 becomes 0 and any other value becomes 1. If the new mode yields
        /// series, the switch stays in Aneel.Default and Update reloads. Otherwise the original
        /// mode is restored and the connection counts as invalid.
        /// </summary>
        private bool _isInvalidConnection
        {
            get
            {
                var connectionMode = Aneel.Default.ConnectionMode;
                if (SelectedData.Count() > 0)
                    return false;

                Aneel.Default.ConnectionMode = connectionMode == 1 ? 0 : 1;
                if (SelectedData.Count() > 0)
                {
                    Update();
                    return false;
                }
                Aneel.Default.ConnectionMode = connectionMode;
                return true;
            }
        }
        /// <summary>
        /// True when there is no current observation or no average volt header on an enabled phase,
        /// the same test that IsSelectedVoltageHeader applies.
        /// </summary>
        public bool _isInvalidPhases { get { var observation = blob?.GetCurrentObservation(); if (observation == null) return true; return !observation.Headers.Where(header => header.ValueType == _type && header.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && header.QuantityUnit == tagquantityunits.ID_QU_VOLTS).Any(header => AvailableHeader(header)); } }
        
        /// <summary>
        /// True only when DRC is 0.5, DRP is 3.0, and the four limit settings and nominal voltage
        /// equal the row TabelaANEEL returns for the selected table index. Every comparison is
        /// exact.
        /// </summary>
        private bool _isValidTableAneel
        {
            get
            {
                var tabela = TabelaANEEL.RetrieveSelectedTable(Aneel.Default.TabelaIndex);
                return (float)0.5 == Aneel.Default.DRC &&
                    (float)3.0 == Aneel.Default.DRP &&
                    tabela.LimAdequadoInf == Aneel.Default.AdequateMinimum &&
                    tabela.LimAdequadoSup == Aneel.Default.AdequateMaximum &&
                    tabela.LimPrecarioBaixoInf == Aneel.Default.PrecariousMinimum &&
                    tabela.LimPrecarioAltoSup == Aneel.Default.PrecariousMaximum &&
                    tabela.TensaoNominal == Aneel.Default.NominalVoltage;
            }
        }
        /// <summary>
        /// Requires every loaded series, selected or not, to hold exactly MAX_ANEEL values, the log
        /// interval to equal MIN_INTERVAL and the settings to match the selected table; an empty
        /// _data passes the first test.
        /// </summary>
        public bool IsAneel { get { var observation = blob.GetCurrentObservation(); return _data.All(x => x.Values.Count == MAX_ANEEL) && observation.LogInterval == MIN_INTERVAL && _isValidTableAneel; } }
        /// <summary>
        /// Set by AlignSeriesToMonthlyFullBlocks in the monthly template and zeroed by Update
        /// otherwise.
        /// </summary>
        public int MonthlyFullBlockCount { get; private set; }
        public int MonthlyTotalValidSamples { get; private set; }

        /// <summary>
        /// Sets the window to the calendar month of the first record, from midnight on the 1st up
        /// to, but excluding, the 1st of the next month. With no records the window spans all
        /// DateTime values; since DateTime.MinValue equals default(DateTime),
        /// FilterSeriesToMonthlyPeriod re-runs this on each call in that case.
        /// </summary>
        private void InitializeMonthlyPeriodFromBlobStart()
        {
            var records = blob.GetCurrentObservation().Records;
            if (records == null || records.Count == 0)
            {
                monthlyPeriodStart = DateTime.MinValue;
                monthlyPeriodEndExclusive = DateTime.MaxValue;
                return;
            }

            DateTime start = records[0].TimeStamp;
            monthlyPeriodStart = new DateTime(start.Year, start.Month, 1, 0, 0, 0);
            monthlyPeriodEndExclusive = monthlyPeriodStart.AddMonths(1);
        }

        /// <summary>
        /// Keeps only points inside the month window and rebuilds both lists in step, so index i of
        /// timestamps still matches index i of values. Does nothing outside the monthly template,
        /// and expects values to be at least as long as timestamps.
        /// </summary>
        private void FilterSeriesToMonthlyPeriod(ref List<DateTime> timestamps, ref List<double> values)
        {
            if (!Aneel.Default.MonthlyReportTemplate) return;

            if (monthlyPeriodStart == default(DateTime))
                InitializeMonthlyPeriodFromBlobStart();

            var filteredTimestamps = new List<DateTime>(timestamps.Count);
            var filteredValues = new List<double>(values.Count);

            for (int i = 0; i < timestamps.Count; i++)
            {
                var ts = timestamps[i];

                if (ts >= monthlyPeriodStart && ts < monthlyPeriodEndExclusive)
                {
                    filteredTimestamps.Add(ts);
                    filteredValues.Add(values[i]);
                }
            }

            timestamps = filteredTimestamps;
            values = filteredValues;
        }

        /// <summary>
        /// Must run after LoadData and before ComputeMonthlyDrpDrcAveragesFromPreparedSeries, which
        /// reads MonthlyFullBlockCount blocks from each selected series.
        /// </summary>
        private void AlignSeriesToMonthlyFullBlocks()
        {
            // Ordena cada série no tempo.
            foreach (var data in _data)
            {
                if (data.Values != null && data.Values.Count > 0)
                {
                    // Sorting first makes the blocks cut below consecutive in time, whatever order
                    // the records were loaded in.
                    data.Values = data.Values
                        .OrderBy(values => values.TimeStamp)
                        .ToList();
                }
            }

            // Calcula o número de blocos completos de 1008 mostras por fase
            int minFullBlocks = int.MaxValue;
            bool anyDatum = false;

            // The block count is the minimum over selected phases: e.g. 3100, 2500 and 4000 values
            // give 3, 2 and 3 blocks, so 2 blocks and 2016 samples.
            foreach (var data in SelectedData)
            {
                anyDatum = true;
                int blocks = (data.Values != null ? data.Values.Count : 0) / SamplesPerFullBlock;
                if (blocks < minFullBlocks) minFullBlocks = blocks;
            }

            // With no selected phase the count is 0, so nothing is trimmed below.
            if (!anyDatum) minFullBlocks = 0;
            if (minFullBlocks == int.MaxValue) minFullBlocks = 0;

            MonthlyFullBlockCount = minFullBlocks;
            MonthlyTotalValidSamples = minFullBlocks * SamplesPerFullBlock;

            // When some selected phase has fewer than 1008 samples, every series keeps all its
            // values and the monthly averages come out as zeros.
            if (MonthlyTotalValidSamples <= 0)
                return;

            // Corta cada série para exatamente MonthlyTotalValidSamples mostras
            // (descartando o bloco/parciais no fim)
            foreach (var data in _data)
            {
                // Cuts every loaded series to at most MonthlyTotalValidSamples, including phases
                // that SelectedData hides; shorter series are left as they are.
                if (data.Values == null) continue;
                if (data.Values.Count > MonthlyTotalValidSamples)
                    data.Values = data.Values.Take(MonthlyTotalValidSamples).ToList();
            }
        }

        /// <summary>
        /// Per-phase result of ComputeMonthlyDrpDrcAveragesFromPreparedSeries: the mean of the
        /// per-block percentages.
        /// </summary>
        public sealed class MonthlyDrpDrcAverage
        {
            public Header Header { get; set; }
            public double DrpAverage { get; set; }
            public double DrcAverage { get; set; }
        }

        public List<MonthlyDrpDrcAverage> MonthlyDrpDrcAveragesByPhase { get; private set; }

        /// <summary>
        /// For each selected phase and each 1008-sample block, counts the values in the precarious
        /// bands and those outside the precarious limits. Each count becomes a percentage of 1008,
        /// and the percentages are averaged over blocks. E.g. 30 precarious values in block one and
        /// none in block two give 2.976% and 0%, averaging 1.488%.
        /// </summary>
        public List<MonthlyDrpDrcAverage> ComputeMonthlyDrpDrcAveragesFromPreparedSeries()
        {
            var results = new List<MonthlyDrpDrcAverage>();

            int blocks = MonthlyFullBlockCount;
            if (blocks <= 0)
            {
                foreach (var data in SelectedData)
                    results.Add(new MonthlyDrpDrcAverage { Header = data.Header, DrcAverage = 0.0, DrpAverage = 0.0 });

                return results;
            }

            const int spb = SamplesPerFullBlock; // blocos são compostos por 10min (1008 mostras)

            foreach (var data in SelectedData)
            {
                var values = data.Values;
                // Phases with less than one block get zeros rather than a partial result.
                if (values == null || values.Count < spb)
                {
                    results.Add(new MonthlyDrpDrcAverage { Header = data.Header, DrcAverage = 0.0, DrpAverage = 0.0 });
                    continue;
                }

                double sumDrpPercent = 0.0;
                double sumDrcPercent = 0.0;

                for (int b = 0; b < blocks; b++)
                {
                    int start = b * spb;
                    int end = start + spb; // exclusivo

                    int countDrp = 0;
                    int countDrc = 0;

                    for (int i = start; i < end; i++)
                    {
                        double v = values[i].Value;

                        // Precarious is [PrecariousMinimum, AdequateMinimum) or (AdequateMaximum,
                        // PrecariousMaximum], and critical is anything outside the precarious
                        // limits, matching EvaluateCounters; the limits are re-read from settings
                        // for each value.
                        bool inDrp =
                            (v >= PrecariousMinimum && v < AdequateMinimum) ||
                            (v > AdequateMaximum && v <= PrecariousMaximum);

                        bool outDrc = (v < PrecariousMinimum) || (v > PrecariousMaximum);

                        if (inDrp) countDrp++;
                        if (outDrc) countDrc++;
                    }

                    sumDrpPercent += 100.0 * countDrp / spb;
                    sumDrcPercent += 100.0 * countDrc / spb;
                }

                results.Add(new MonthlyDrpDrcAverage
                {
                    Header = data.Header,
                    DrpAverage = sumDrpPercent / blocks,
                    DrcAverage = sumDrcPercent / blocks
                });
            }

            return results;
        }
        private ConformityStatus Status
        {
            get
            {
                // Critical is tested first, so one phase at or over the DRC limit reports Critical
                // even when another phase is only over DRP; a value equal to the limit counts as
                // over.
                if (TableCounter.Exists(x => x.DRC >= Aneel.Default.DRC))
                    return ConformityStatus.Critical;
                else if (TableCounter.Exists(x => x.DRP >= Aneel.Default.DRP))
                    return ConformityStatus.Precarious;
                return ConformityStatus.Adequate;
            }
        }

        /// <summary>
        /// Reads the product area header DisturbanceUdin and converts its data to an int.
        /// </summary>
        public int EquipmentVoltageReference => Convert.ToInt32(blob.GetProductAreaHeader(DorroVik.Log.Quantities.ProductHeaderType.DisturbanceUdin).Data);

        /// <summary>
        /// Builds the localization key from the enum name, e.g. CONFORMITY_Critical.
        /// </summary>
        public string LocalizedStatus => Utils.StringLocalizavel(string.Format("CONFORMITY_{0}", Status.ToString()));

        public ConformityReportLogic(SuperBlob blob) : base(blob) { }

        /// <summary>
        /// Throws FormatException for a blob without measures, or for one whose load yields no
        /// series, no enabled voltage phase, no connection mode with data, or no RecordValidation
        /// header. The checks short-circuit in that order, and _isInvalidConnection may change the
        /// connection setting and reload before _hasRecordValidation is read.
        /// </summary>
        protected override void InitializeLogic()
        {
            if ((blob.AvailableObservations & ObservationType.Measures) == ObservationType.Measures)
            {
                Update();
                if ( _data.Count == 0 || _isInvalidPhases || _isInvalidConnection || !_hasRecordValidation)
                    throw new FormatException();
            }
            else throw new FormatException();
        }

        /// <summary>
        /// Static maps from each of the six tagphase values to a localized string, built once with
        /// the class.
        /// </summary>
        public static Dictionary<tagphase, string> DicCounterNameHeader = new Dictionary<tagphase, string> {
            {
                tagphase.ID_PHASE_AN, Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseA")
            },
            {
                tagphase.ID_PHASE_BN, Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseB")
            },
            {
                tagphase.ID_PHASE_CN, Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseC")
            },
            {
                tagphase.ID_PHASE_AB, Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaA")
            },
            {
                tagphase.ID_PHASE_BC, Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaB")
            },
            {
                tagphase.ID_PHASE_CA, Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaC")
            }
        };
        public static Dictionary<tagphase, string> DicTableNameHeader = new Dictionary<tagphase, string> {
            {
                tagphase.ID_PHASE_AN, Utils.StringLocalizavel("REPORT_Van")
            },
            {
                tagphase.ID_PHASE_BN, Utils.StringLocalizavel("REPORT_Vbn")
            },
            {
                tagphase.ID_PHASE_CN, Utils.StringLocalizavel("REPORT_Vcn")
            },
            {
                tagphase.ID_PHASE_AB, Utils.StringLocalizavel("REPORT_Uab")
            },
            {
                tagphase.ID_PHASE_BC, Utils.StringLocalizavel("REPORT_Ubc")
            },
            {
                tagphase.ID_PHASE_CA, Utils.StringLocalizavel("REPORT_Uca")
            }
        };

        /// <summary>
        /// Builds one ConformityData per selected voltage header, applies the configured record
        /// selection and delivery-point correction, and returns the list sorted by header name. If
        /// the measures observation cannot be selected the list is empty, and InitializeLogic turns
        /// that into a FormatException.
        /// </summary>
        private List<ConformityData> LoadData()
        {
            var list = new List<ConformityData>();

            if (blob.Select(ObservationType.Measures))
            {
                // Seleciona Headers válidos
                var headers = blob.GetCurrentObservation()
                    .Headers
                    .Where(IsSelectedVoltageHeader);
                

                // Header de timestamp
                var tsNow = blob.GetCurrentObservation().GetHeaderByName(_tsNow);

                List<double> allValues = null;
                List<DateTime> allTimestamps = null;

                // Resistance term for the conductor-drop mode: length times resistivity, divided
                // by wire count times cross-section, e.g. 100 * 0.0168 / (1 * 10) = 0.168. It is
                // computed in every mode but used only by ConductorParameters.
                double VDrop = Aneel.Default.DeliveryPointVoltageDropWireLength * ConductorResistivity / (Aneel.Default.DeliveryPointVoltageDropNumberOfWires * Aneel.Default.DeliveryPointVoltageDropWireCrossSection);

                // The event-filter path reads Records directly instead of through GetAllObjects,
                // so the 1008-record and start-date limits do not apply here.
                if (AllowFilterEventRecords)
                {
                    // Only phase-to-neutral event headers are consulted, and a record flagged on
                    // any of these three phases is dropped from every series.
                    tagphase[] phases = new tagphase[3] {
                        tagphase.ID_PHASE_AN,
                        tagphase.ID_PHASE_BN,
                        tagphase.ID_PHASE_CN
                    };

                    Header recordEventHdr = null;
                    var filteredRecords = new List<LogRecord>();
                    var removedRecords = new List<LogRecord>();

                    var eventHeaders = blob.GetCurrentObservation().Headers.Where(x => x.Type == typeof(eq.RecordVoltageEvents)).ToList();

                    for (int phaseIndex = 0; phaseIndex < phases.Length; phaseIndex++)
                    {
                        var phase = phases[phaseIndex];

                        recordEventHdr = eventHeaders.Find(y => y.Type == typeof(eq.RecordVoltageEvents) && y.Phase == phase);

                        // Each filter level collects the records whose event value on this phase
                        // equals one of three fixed codes.
                        if (Aneel.Default.SelectedIndexFilterEventRecord == FILTER_MOMENTARY)
                            filteredRecords.AddRange(blob.GetCurrentObservation().Records.Where(x => ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 8u || ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 2u || ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 4u));
                        else if (Aneel.Default.SelectedIndexFilterEventRecord == FILTER_TEMPORARY)
                            filteredRecords.AddRange(blob.GetCurrentObservation().Records.Where(x => ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 2048u || ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 512u || ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 1024u));
                        else if (Aneel.Default.SelectedIndexFilterEventRecord == FILTER_LONG_DURATION)
                            filteredRecords.AddRange(blob.GetCurrentObservation().Records.Where(x => ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 524288u || ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 131072u || ((Utils.EnumObject)x.Data[recordEventHdr.PositionInRawData]).Valor == 262144u));
                    }

                    // A record flagged on several phases was added once per phase; Distinct keeps
                    // one copy, so the removal loop below handles each record once.
                    filteredRecords = filteredRecords.Distinct().ToList();

                    // Despite its name, removedRecords ends up holding the records left after the
                    // flagged ones are taken out. These feed every series below, so all of them
                    // stay the same length and aligned by index.
                    removedRecords = blob.GetCurrentObservation().Records.ToList();

                    foreach (var record in filteredRecords)
                    {
                        removedRecords.Remove(record);
                    }
                    foreach (var header in headers)
                    {
                        // Voltage samples are stored as float and widened to double.
                        allValues = removedRecords.Select(x => x.Data[header.PositionInRawData]).Select(x => (double)(float)x).ToList();
                        allTimestamps = removedRecords.Select(x => x.Data[tsNow.PositionInRawData]).Select(x => (DateTime)x).ToList();

                        // Percentage mode scales each sample by DeliveryPointVoltageDropCoef, e.g.
                        // 220 * 0.985 = 216.7.
                        if(DeliveryPointVoltageDropMode ==  DeliveryPointVoltageDropMode.Percentage) {
                            for (int i = 0; i < allValues.Count; i++)
                                allValues[i] = allValues[i] * DeliveryPointVoltageDropCoef;
                        }
                        else if(DeliveryPointVoltageDropMode == DeliveryPointVoltageDropMode.ConductorParameters)
                        {
                            Header currentHeader = null;
                            Header pfHeader = null;
                            double coef = 1.0;
                            // Line-to-line phases use the current and power factor of their first
                            // phase and scale the drop by SqrtOf3; a phase outside the six leaves
                            // both headers null.
                            switch (header.Phase)
                            {
                                case tagphase.ID_PHASE_AN :
                                    coef = 1.0;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIa");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFa");
                                    break;
                                case tagphase.ID_PHASE_BN:
                                    coef = 1.0;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIb");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFb");
                                    break;
                                case tagphase.ID_PHASE_CN:
                                    coef = 1.0;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIc");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFc");
                                    break;
                                case tagphase.ID_PHASE_AB:
                                    coef = SqrtOf3;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIa");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFa");
                                    break;
                                case tagphase.ID_PHASE_BC:
                                    coef = SqrtOf3;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIb");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFb");
                                    break;
                                case tagphase.ID_PHASE_CA:
                                    coef = SqrtOf3;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIc");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFc");
                                    break;
                            }

                            // Current and power factor come from the same kept records, so index i
                            // matches voltage sample i.
                            var Is = removedRecords.Select(x => x.Data[currentHeader.PositionInRawData]).Select(x => (double)(float)x).ToList();
                            var pfs = removedRecords.Select(x => x.Data[pfHeader.PositionInRawData]).Select(x => (double)(float)x).ToList();

                            // Subtracts coef * I * VDrop * PF, e.g. 220 - 1.0 * 50 * 0.168 * 0.9 =
                            // 212.44.
                            for (int i = 0; i < allValues.Count; i++)
                                allValues[i] = allValues[i] - coef * Is[i] * VDrop * pfs[i];
                        }

                        var data = new ConformityData(header, allValues, allTimestamps);
                        list.Add(data);
                    }
                } else
                    foreach (var header in headers)
                    {
                        // Values and timestamps come from two GetAllObjects calls with the same
                        // second argument, and each truncation below is applied to both lists so
                        // they stay in step.
                        allValues = blob.GetCurrentObservation().GetAllObjects(header, !UseValidAndInvalidRecords).Select(x => (float)x).Select(x => (double)x).ToList();
                        allTimestamps = blob.GetCurrentObservation().GetAllObjects(tsNow, !UseValidAndInvalidRecords).Select(x => (DateTime)x).ToList();

                        if (Is1008Records)
                        {
                            allTimestamps = allTimestamps.Take(MAX_ANEEL).ToList();
                            allValues = allValues.Take(MAX_ANEEL).ToList();
                        }

                        // This local is separate from the StartRecordIndex field that Update sets.
                        // When no timestamp matches the start date after
                        // Utils.TruncateMillisecond, FindIndex gives -1, and Skip with a negative
                        // count skips nothing.
                        int StartRecordIndex = 0;
                        if (Is1008RecordsFromDate)
                        {
                            StartRecordIndex = allTimestamps.FindIndex(x => Utils.TruncateMillisecond(x) == Utils.TruncateMillisecond(Aneel.Default.ANEEL1008Records_StartDate));
                            allTimestamps = allTimestamps.Skip(StartRecordIndex).Take(MAX_ANEEL).ToList();
                            allValues = allValues.Skip(StartRecordIndex).Take(MAX_ANEEL).ToList();
                        }

                        if (DeliveryPointVoltageDropMode == DeliveryPointVoltageDropMode.Percentage)
                        {
                            for (int i = 0; i < allValues.Count; i++)
                                allValues[i] = allValues[i] * DeliveryPointVoltageDropCoef;
                        }
                        else if (DeliveryPointVoltageDropMode == DeliveryPointVoltageDropMode.ConductorParameters)
                        {
                            Header currentHeader = null;
                            Header pfHeader = null;
                            double coef = 1.0;
                            switch (header.Phase)
                            {
                                case tagphase.ID_PHASE_AN:
                                    coef = 1.0;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIa");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFa");
                                    break;
                                case tagphase.ID_PHASE_BN:
                                    coef = 1.0;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIb");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFb");
                                    break;
                                case tagphase.ID_PHASE_CN:
                                    coef = 1.0;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIc");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFc");
                                    break;
                                case tagphase.ID_PHASE_AB:
                                    coef = SqrtOf3;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIa");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFa");
                                    break;
                                case tagphase.ID_PHASE_BC:
                                    coef = SqrtOf3;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIb");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFb");
                                    break;
                                case tagphase.ID_PHASE_CA:
                                    coef = SqrtOf3;
                                    currentHeader = blob.GetCurrentObservation().GetHeaderByName("AvgIc");
                                    pfHeader = blob.GetCurrentObservation().GetHeaderByName("AvgPFc");
                                    break;
                            }

                            // Current and power factor are skipped by the same start index, so
                            // element i lines up with voltage sample i; they are not cut to 1008
                            // because the loop only runs over allValues.Count.
                            var Is = blob.GetCurrentObservation().GetAllObjects(currentHeader, !UseValidAndInvalidRecords).Select(x => (float)x).Select(x => (double)x).ToList().Skip(StartRecordIndex).ToList();
                            var pfs = blob.GetCurrentObservation().GetAllObjects(pfHeader, !UseValidAndInvalidRecords).Select(x => (float)x).Select(x => (double)x).ToList().Skip(StartRecordIndex).ToList();

                            for (int i = 0; i < allValues.Count; i++)
                                allValues[i] = allValues[i] - coef * Is[i] * VDrop * pfs[i];
                        }

                        var data = new ConformityData(header, allValues, allTimestamps);
                        list.Add(data);
                    }
            }

            // Sorting by header name keeps the phase order the same across reloads.
            return list.OrderBy(x => x.Header.Name).ToList();
        }
        /// <summary>
        /// Average-valued volt headers on an enabled phase.
        /// </summary>
        private bool IsSelectedVoltageHeader(Header x) { return x.ValueType == _type && x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.QuantityUnit == tagquantityunits.ID_QU_VOLTS && AvailableHeader(x); }

        /// <summary>
        /// Recomputes the counters for the selected phases and returns the largest DRP for type 0
        /// or the largest DRC for type 1. Other types and an empty selection return 0, and so does
        /// a maximum below 0, because the search starts at 0.
        /// </summary>
        public double GetIndicatorMax(int type)
        {
            var response = 0.0;
            var counters = new List<ConformityCounter>();

            foreach (var data in SelectedData)
            {
                var adequate = data.Values.Where(x => x.Value >= AdequateMinimum && x.Value <= AdequateMaximum);
                var precarious = data.Values.Where(x => ((x.Value >= PrecariousMinimum && x.Value < AdequateMinimum) || (x.Value > AdequateMaximum && x.Value <= PrecariousMaximum)));
                var critical = data.Values.Where(x => x.Value < PrecariousMinimum || x.Value > PrecariousMaximum);

                counters.Add(new ConformityCounter(data.Header, adequate, precarious, critical));
            }

            foreach (var data in counters)
            {
                switch (type)
                {
                    case 0:
                        if (data.DRP > response)
                            response = data.DRP;
                        break;
                    case 1:
                        if (data.DRC > response)
                            response = data.DRC;
                        break;
                }
            }

            return response;
        }
        /// <summary>
        /// Each indicator above its limit adds its excess times a factor: 3 for DRP, and for DRC 3,
        /// 5 or 7 as TabelaIndex is below 1, 1 to 2, or 3 and above. E.g. limits 3 and 0.5, table
        /// 2, drp 5 and drc 1 give 2*3 + 0.5*5 = 8.5; an indicator at or under its limit adds 0.
        /// </summary>
        public double GetCompensation()
        {
            double drp = GetIndicatorMax(0), drc = GetIndicatorMax(1), drpFactor = (drp <= Aneel.Default.DRP ? 0 : 3), drcFactor = (drc <= Aneel.Default.DRC ? 0 : (Aneel.Default.TabelaIndex >= 3 ? 7 : (Aneel.Default.TabelaIndex >= 1 ? 5 : 3)));
            return ((drp - Aneel.Default.DRP) * drpFactor) + ((drc - Aneel.Default.DRC) * drcFactor);
        }

        internal SuperBlob GetDataSource() => blob;
        /// <summary>
        /// Maps AN and AB to Fase1, BN and BC to Fase2, and CN and CA to Fase3; any other phase is
        /// unavailable.
        /// </summary>
        private bool AvailableHeader(Header x) => x.Phase == tagphase.ID_PHASE_AN || x.Phase == tagphase.ID_PHASE_AB ? Aneel.Default.Fase1 : x.Phase == tagphase.ID_PHASE_BN || x.Phase == tagphase.ID_PHASE_BC ? Aneel.Default.Fase2 : (x.Phase == tagphase.ID_PHASE_CN || x.Phase == tagphase.ID_PHASE_CA) && Aneel.Default.Fase3;

        /// <summary>
        /// Reloads only when the limit settings pass the converter check and an enabled voltage
        /// phase exists; otherwise it throws InvalidOperationException and leaves the previous
        /// tables in place.
        /// </summary>
        internal override void Refresh()
        {
            if (_isValidRanges && !_isInvalidPhases)
                Update();
            else throw new InvalidOperationException();
        }
        /// <summary>
        /// Rebuilds in a fixed order: area info, series, monthly alignment, then TableIndex and
        /// TableCounter. The last two read SelectedData, so they see the trimmed series.
        /// </summary>
        private void Update()
        {
            // Reads the raw settings instead of the priority properties, so the start-date mode is
            // tested before ANEEL1008Records and the monthly template does not bypass these
            // branches; in the monthly template the area info is replaced below.
            if (Aneel.Default.ANEEL1008RecordsDate)
            {                
                StartRecordIndex = blob.GetCurrentObservation().Records.FindIndex(x => Utils.TruncateMillisecond(x.TimeStamp) == Utils.TruncateMillisecond(Aneel.Default.ANEEL1008Records_StartDate));                
                AreaInfo = PowerReportUtils.CreateAreaInfo(blob, (int)StartRecordIndex, SamplesPerFullBlock, true);
            }
            else if(Aneel.Default.ANEEL1008Records)
            {
                AreaInfo = PowerReportUtils.CreateAreaInfo(blob, SamplesPerFullBlock, true);
            }
            else if (Aneel.Default.UseValidAndInvalidRecords)
            {
                AreaInfo = PowerReportUtils.CreateAreaInfo(blob, -1, false);
            }
            else
            {
                AreaInfo = PowerReportUtils.CreateAreaInfo(blob, -1, true);
            }

            _data = LoadData();

            // Trims the series to whole blocks, computes the per-block averages from the trimmed
            // data, and sizes the area info to the kept sample count.
            if (Aneel.Default.MonthlyReportTemplate)            
            {
                AlignSeriesToMonthlyFullBlocks();
                MonthlyDrpDrcAveragesByPhase = ComputeMonthlyDrpDrcAveragesFromPreparedSeries();

                AreaInfo = PowerReportUtils.CreateAreaInfo(blob, MonthlyTotalValidSamples, true);
            }
            else
            {
                // Clears the monthly results so an earlier monthly run leaves no values behind.
                MonthlyFullBlockCount = 0;
                MonthlyTotalValidSamples = 0;
                MonthlyDrpDrcAveragesByPhase = null;
            }

            EvaluateRanges();
            EvaluateCounters();
        }
        /// <summary>
        /// Builds 41 bands of width _step around nominal, sorted by Index from -20 to 20. With
        /// nominal 220 and step 2.2, band 1 is [221.1, 223.3) labelled 222.2, band 0 is the open
        /// interval (218.9, 221.1), and band -1 is (216.7, 218.9] labelled 217.8. The bounds are
        /// contiguous and never overlap, so 221.1 falls in band 1 and 218.9 in band -1.
        /// </summary>
        private void EvaluateRanges()
        {
            //Create TableIndex
            TableIndex = new List<ConformityIndex>();
            for (int j = MAX_DEGREES; j > 0; j--)
            {
                // Band 20 has no upper bound, so it also holds every value above the band-19
                // range.
                var sup = j == MAX_DEGREES ? double.MaxValue : ((NominalValue) + ((2 * j) + 1) * _step / 2);
                var inf = ((NominalValue) + ((2 * (j - 1)) + 1) * _step / 2);

                var cindex = new ConformityIndex(j, ((NominalValue) + (j * _step)));
                foreach (var datum in SelectedData)
                {
                    var next = datum.Values.Where(x => x.Value >= inf && x.Value < sup).ToList();
                    cindex.Values.Add(new ConformityData(datum.Header, next));
                }
                TableIndex.Add(cindex);
            }

            //Create TableIndex as Zero
            ConformityIndex zindex = new ConformityIndex(0, NominalValue);
            foreach (var datum in SelectedData)
            {
                var next = datum.Values.Where(x => x.Value < (NominalValue) + _step / 2 && x.Value > (NominalValue) - _step / 2).ToList();
                zindex.Values.Add(new ConformityData(datum.Header, next));
            }
            TableIndex.Add(zindex);

            //Create TableIndex Negatives
            for (int j = -1; j >= -20; j--)
            {
                // For j = -20, j - 1 is below -MAX_DEGREES, so the lower bound becomes
                // double.MinValue and the band has no floor.
                var inf = (j - 1 >= (-MAX_DEGREES)) ? ((NominalValue - _step / 2) + (_step * j)) : double.MinValue;
                var sup = (NominalValue) + (_step * j) + _step / 2;

                var cindex = new ConformityIndex(j, sup - _step / 2);
                foreach (var datum in SelectedData)
                {
                    var next = datum.Values.Where(x => (x.Value > inf && x.Value <= sup)).ToList();
                    cindex.Values.Add(new ConformityData(datum.Header, next));
                }
                TableIndex.Add(cindex);
            }

            TableIndex = TableIndex.OrderBy(x => x.Index).ToList();
        }
        /// <summary>
        /// Splits each selected phase's values into adequate [AdequateMinimum, AdequateMaximum],
        /// precarious and critical sets; Status reads the resulting counters.
        /// </summary>
        private void EvaluateCounters()
        {
            TableCounter = new List<ConformityCounter>();
            foreach (var data in SelectedData)
            {
                var adequate = data.Values.Where(x => x.Value >= AdequateMinimum && x.Value <= AdequateMaximum);
                var precarious = data.Values.Where(x => ((x.Value >= PrecariousMinimum && x.Value < AdequateMinimum) || (x.Value > AdequateMaximum && x.Value <= PrecariousMaximum)));
                var critical = data.Values.Where(x => x.Value < PrecariousMinimum || x.Value > PrecariousMaximum);

                TableCounter.Add(new ConformityCounter(data.Header, adequate, precarious, critical));
            }
        }
    }
}
