/*
 * Builds the data behind a harmonic-distortion report from a SuperBlob's harmonics observation,
 * driven by the Aneel.Default settings. The constructor checks the blob and selects the harmonics
 * observation. It can drop invalid records, then loads per-phase voltage THD series (total, even,
 * odd and a multiple-of-three characteristic), timestamps and per-phase current statistics stored
 * as K-factor values into private fields. It then trims the series to a window of MIN_RECORDS
 * entries and creates the line chart with this instance. Callers read the lists, averages and
 * maxima through properties. GetThd95Array gives, per phase, the value left after discarding the
 * top 5% of each series, for comparison with getThd95RefValue.
 */
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Holds all loaded series as mutable instance state, so every public reader depends on the
    /// constructor having run LoadData and UseOnly1008 in that order.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public class ANEELHarmonicsReportLogic
    {

        /// <summary>
        /// Window length used by both trimming branches of UseOnly1008 and reported as
        /// QuantityOfRecords in the settings.
        /// </summary>
        public const int MIN_RECORDS = 1008;
        public const int MIN_INTERVAL_SECONDS = 600;

        /// <summary>
        /// Read only by getThd95RefValue. The row is chosen by Thd95Type in declaration order
        /// (Thd95, Thde95, Thdo95, Thd395) and the column by the integer value of the
        /// VoltageReference. With three columns, a reference whose integer value lies outside 0..2
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static readonly double[,] globalThd95 = new double[,]   { {   10,  8,  5 },
                                                                         {  2.5,  2,  1 },
                                                                         {  7.5,  6,  4 },
                                                                         {  6.5,  5,  3 } };

        /// <summary>
        /// The order of the cases matches the order of the rows in globalThd95.
        /// </summary>
        public enum Thd95Type
        {
            Thd95,
            Thde95,
            Thdo95,
            Thd395            
        }

        /// <summary>
        /// Picks which phase's four series GetThd95MaxList copies.
        /// </summary>
        private enum Phase
        {
            A,
            B,
            C
        }

        /// <summary>
        /// Selects the quantity characteristic GetHeader filters on: All maps to total THD and
        /// MultipleOfThree maps to ID_QC_TOTAL_THD_RMS.
        /// </summary>
        private enum THDType
        {
            All,
            Even,
            Odd,
            MultipleOfThree
        }

        /// <summary>
        /// Set only by the start-date branch of UseOnly1008 to the index of the matching timestamp.
        /// It stays null when the record-count trim runs or no trim applies.
        /// </summary>
        public int? StartRecordsIndex = null;

        /// <summary>
        /// Set by LoadData. Even and odd become true together once all nine optional series load,
        /// and all three become false if any of those loads throws.
        /// </summary>
        public bool HasThdEven = false;
        public bool HasThdOdd = false;
        public bool HasThd3 = false;

        /// <summary>
        /// Filled by GetKFactor with the average and maximum of each phase's series. ClearValues
        /// sets them to 0, and a failed load sets all six to NaN.
        /// </summary>
        private double _kFactorIaAvg;
        private double _kFactorIbAvg;
        private double _kFactorIcAvg;
        private double _kFactorIaMax;
        private double _kFactorIbMax;
        private double _kFactorIcMax;

        /// <summary>
        /// Only global limits exist, so isGlobal false gives NaN, as does a type outside the four
        /// cases. Example: Thde95 with a reference whose integer value is 2 reads globalThd95[1,
        /// 2].
        /// </summary>
        public static double getThd95RefValue(Thd95Type type, VoltageReference refVoltage, bool isGlobal)
        {
            int r = (int)refVoltage;
            if(isGlobal)
            {
                switch(type)
                {
                    case Thd95Type.Thd95:
                        return globalThd95[0, r];
                    case Thd95Type.Thde95:
                        return globalThd95[1, r];
                    case Thd95Type.Thdo95:
                        return globalThd95[2, r];
                    case Thd95Type.Thd395:
                        return globalThd95[3, r];
                    default:
                        return double.NaN;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Each failed check throws its own exception type. FormatException means harmonics are
        /// unavailable or the blob state isn't OK. TypeAccessException means the
        /// original-versus-available mismatch. InvalidOperationException means the harmonics
        /// observation has no valid record.
        /// </summary>
        public void IsValidSuperBlob()
        {
            if (!DataSource.AvailableObservations.HasFlag(ObservationType.Harmonics) || DataSource.State != ObservationBase.STATE.OK)
                throw new FormatException("Invalid Observation.");

            if (DataSource.OriginalObservations.HasFlag(ObservationType.Harmonics) && !DataSource.AvailableObservations.HasFlag(ObservationType.Harmonics)) 
                throw new TypeAccessException("Invalid Data.");
           
            if (!ValidateDataSource())
                throw new InvalidOperationException("Invalid Records.");
        }
        
        /// <summary>
        /// First throws InvalidOperationException when the blob has no harmonics observation, so a
        /// false result means only that the observation holds no valid record.
        /// </summary>
        private bool ValidateDataSource()
        {
            var data = DataSource.Observations.Where(x => x.ObservationType == ObservationType.Harmonics).First();

            // Invalid records stay in the shared data source; the report reads only the valid
            // ones.
            if (!data.Records.Any(x => x.IsValid)) return false;

            return true;
        }

        /// <summary>
        /// A phase counts only when it is enabled in the Aneel settings and its named header exists
        /// in the measures observation. The check passes if at least one phase qualifies.
        /// </summary>
        public void ValidatePhases()
        {
            var pA = Aneel.Default.Fase1 && PhaseAExists;
            var pB = Aneel.Default.Fase2 && PhaseBExists;
            var pC = Aneel.Default.Fase3 && PhaseCExists;

            if (!pA && !pB && !pC)
                throw new ArgumentException("Invalid Selected Phases.");
        }


        /// <summary>
        /// Searches the measures observation, not the harmonics one, for the header named by
        /// NomeFase1. First throws InvalidOperationException when the blob has no measures
        /// observation; PhaseBExists and PhaseCExists work the same way with NomeFase2 and
        /// NomeFase3.
        /// </summary>
        public bool PhaseAExists
        { 
            get 
            {             
                var data = DataSource.Observations.Where(x => x.ObservationType == ObservationType.Measures).First();
                return data.HasHeader(Aneel.Default.NomeFase1, true);
            } 
        }

        public bool PhaseBExists
        {
            get
            {
                var data = DataSource.Observations.Where(x => x.ObservationType == ObservationType.Measures).First();
                return data.HasHeader(Aneel.Default.NomeFase2, true);
            }
        }

        public bool PhaseCExists
        {
            get
            {
                var data = DataSource.Observations.Where(x => x.ObservationType == ObservationType.Measures).First();
                return data.HasHeader(Aneel.Default.NomeFase3, true);
            }
        }

        /// <summary>
        /// Unlike the phase properties, this searches the harmonics observation.
        /// </summary>
        private bool ExistsHeader(string headerName)
        {
            var data = DataSource.Observations.Where(x => x.ObservationType == ObservationType.Harmonics).First();
            return data.HasHeader(headerName, true);
        }

        /// <summary>
        /// Replacing the blob after construction doesn't reload anything; the series already sit in
        /// lists built by ConvertObjListToDouble.
        /// </summary>
        public SuperBlob DataSource { get; set; }
        public ANEELHarmonicsSettings ReportSettings { get; set; }
        public ANEELHarmonicsLineChart ThdChart { get; set; }

        /// <summary>
        /// One series per phase for each THD kind, filled by LoadData and trimmed by UseOnly1008.
        /// Both trimming branches cut every list at the same indexes, so entry i stays aligned with
        /// _timeStamps[i] as long as all lists start with equal length.
        /// </summary>
        private List<double> _thdA = new List<double>();
        private List<double> _thdB = new List<double>();
        private List<double> _thdC = new List<double>();

        private List<double> _thdEvenA = new List<double>();
        private List<double> _thdEvenB = new List<double>();
        private List<double> _thdEvenC = new List<double>();

        private List<double> _thdOddA = new List<double>();
        private List<double> _thdOddB = new List<double>();
        private List<double> _thdOddC = new List<double>();

        private List<double> _thd3A = new List<double>();
        private List<double> _thd3B = new List<double>();
        private List<double> _thd3C = new List<double>();

        private List<DateTime> _timeStamps = new List<DateTime>();

        /// <summary>
        /// Order matters here. Validation must precede Select, invalid records must be removed
        /// before LoadData reads the series, and trimming must run before the chart is built so the
        /// chart sees only the kept window. Exceptions from validation, a missing total THD header
        /// or trimming escape the constructor.
        /// </summary>
        public ANEELHarmonicsReportLogic(SuperBlob blob)
        {
            DataSource = blob;

            IsValidSuperBlob();

            DataSource.Select(ObservationType.Harmonics);

            if (Aneel.Default.ShowOnlyValidRec)
            {
                // RemoveAll changes the observation's own record list, so the series loaded next
                // come only from valid records.
                DataSource.GetCurrentObservation().Records.RemoveAll(x => !x.IsValid);
            }

            ReportSettings = LoadSettings();
            ClearValues();
            LoadData();

            UseOnly1008();

            ThdChart = new ANEELHarmonicsLineChart(this);
        }

        /// <summary>
        /// QuantityOfRecords mirrors MIN_RECORDS, and the nominal voltage comes from the saved
        /// preference.
        /// </summary>
        private ANEELHarmonicsSettings LoadSettings()
        {
            return new ANEELHarmonicsSettings
            {
                NominalVoltage = ReadNominalVoltagePreference(),
                HistogramSteps = 40,
                QuantityOfRecords = MIN_RECORDS
            };
        }

        /// <summary>
        /// Setting values other than 0, 1 or 2 fall back to LowVoltage, the same as 0.
        /// </summary>
        private VoltageReference ReadNominalVoltagePreference()
        {
            switch (Aneel.Default.DisturbancesNominalVoltage)
            {
                case 0:
                    return VoltageReference.LowVoltage;
                case 1:
                    return VoltageReference.MediumVoltage;
                case 2:
                    return VoltageReference.HighVoltage;
                default:
                    return VoltageReference.LowVoltage;
            }
        }

        /// <summary>
        /// Uses the value from the blob's DisturbanceUdin product header unless manual voltage is
        /// chosen or that header is absent. In either of those cases the Aneel NominalVoltage
        /// setting is cast to int.
        /// </summary>
        public int GetUdin()
        {
            if (DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin) != null && !Aneel.Default.ManualVoltage)
            {
                return (int)DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin).Data;
            }
            else
            {
                return (int)Aneel.Default.NominalVoltage;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no timestamps were loaded. After
        /// UseOnly1008, this and GetEndDate give the bounds of the kept window.
        /// </summary>
        public DateTime GetStartDate()
        {
            return _timeStamps.First();
        }

        public DateTime GetEndDate()
        {
            return _timeStamps.Last();
        }

        /// <summary>
        /// Counts phase A's total THD list, the same list UseOnly1008 and GetThd95Array use as the
        /// reference length.
        /// </summary>
        public int GetTotalRecords()
        {
            return _thdA.Count();
        }

        /// <summary>
        /// These return the live lists, so a caller that changes them also changes later counts,
        /// maxima and GetThd95Array results. Max throws InvalidOperationException on an empty list.
        /// </summary>
        public List<double> ThdA { get { return _thdA; } }
        public double ThdMaxA { get { return _thdA.Max(); } }

        public List<double> ThdB { get { return _thdB; } }
        public double ThdMaxB { get { return _thdB.Max(); } }

        public List<double> ThdC { get { return _thdC; } }
        public double ThdMaxC { get { return _thdC.Max(); } }

        /// <summary>
        /// Averages and maxima are recomputed on every read. Average and Max throw
        /// InvalidOperationException on an empty list, so check HasThdEven, HasThdOdd or HasThd3
        /// first.
        /// </summary>
        public double ThdEvenA { get { return _thdEvenA.Average(); } }
        public double ThdEvenMaxA { get { return _thdEvenA.Max(); } }

        public double ThdEvenB { get { return _thdEvenB.Average(); } }
        public double ThdEvenMaxB { get { return _thdEvenB.Max(); } }

        public double ThdEvenC { get { return _thdEvenC.Average(); } }
        public double ThdEvenMaxC { get { return _thdEvenC.Max(); } }

        public double ThdOddA { get { return _thdOddA.Average(); } }
        public double ThdOddMaxA { get { return _thdOddA.Max(); } }

        public double ThdOddB { get { return _thdOddB.Average(); } }
        public double ThdOddMaxB { get { return _thdOddB.Max(); } }

        public double ThdOddC { get { return _thdOddC.Average(); } }
        public double ThdOddMaxC { get { return _thdOddC.Max(); } }

        public double Thd3A { get { return _thd3A.Average(); } }
        public double Thd3MaxA { get { return _thd3A.Max(); } }

        public double Thd3B { get { return _thd3B.Average(); } }
        public double Thd3MaxB { get { return _thd3B.Max(); } }

        public double Thd3C { get { return _thd3C.Average(); } }
        public double Thd3MaxC { get { return _thd3C.Max(); } }

        /// <summary>
        /// These read NaN when GetKFactor failed and 0 when the harmonics observation couldn't be
        /// selected.
        /// </summary>
        public double KFactorIaAvg { get { return _kFactorIaAvg; } }
        public double KFactorIbAvg { get { return _kFactorIbAvg; } }
        public double KFactorIcAvg { get { return _kFactorIcAvg; } }
        public double KFactorIaMax { get { return _kFactorIaMax; } }
        public double KFactorIbMax { get { return _kFactorIbMax; } }
        public double KFactorIcMax { get { return _kFactorIcMax; } }

        public List<DateTime> TimeStamps { get { return _timeStamps; } }

        private void LoadData()
        {
            // When Select fails, the lists stay as ClearValues left them and the flags keep their
            // defaults.
            if (DataSource.Select(ObservationType.Harmonics))
            {
                var count = DataSource.GetCurrentObservation().Records.Count;
                var headerA = GetHeader(tagphase.ID_PHASE_AN, THDType.All);
                var headerB = GetHeader(tagphase.ID_PHASE_BN, THDType.All);
                var headerC = GetHeader(tagphase.ID_PHASE_CN, THDType.All);
                var headerTs = DataSource.GetCurrentObservation().GetHeaderByName("tsNow");

                // The total-THD series are read outside the try, so a missing total THD header
                // throws out of the constructor. The even, odd and multiple-of-three series below
                // are optional.
                _thdA = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerA, true));
                _thdB = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerB, true));
                _thdC = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerC, true));

                // Each timestamp object is cast to DateTime directly, so a value of another type
                // throws InvalidCastException.
                _timeStamps = DataSource.GetCurrentObservation().GetAllObjects(headerTs, true).ConvertAll(date => (DateTime)date);

                // Collect data of even, odd and multiple-of-three order harmonics.
                try
                {
                    var headerEvenA = GetHeader(tagphase.ID_PHASE_AN, THDType.Even);
                    var headerEvenB = GetHeader(tagphase.ID_PHASE_BN, THDType.Even);
                    var headerEvenC = GetHeader(tagphase.ID_PHASE_CN, THDType.Even);

                    var headerOddA = GetHeader(tagphase.ID_PHASE_AN, THDType.Odd);
                    var headerOddB = GetHeader(tagphase.ID_PHASE_BN, THDType.Odd);
                    var headerOddC = GetHeader(tagphase.ID_PHASE_CN, THDType.Odd);

                    var header3A = GetHeader(tagphase.ID_PHASE_AN, THDType.MultipleOfThree);
                    var header3B = GetHeader(tagphase.ID_PHASE_BN, THDType.MultipleOfThree);
                    var header3C = GetHeader(tagphase.ID_PHASE_CN, THDType.MultipleOfThree);

                    _thdEvenA = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerEvenA, true));
                    _thdEvenB = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerEvenB, true));
                    _thdEvenC = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerEvenC, true));

                    _thdOddA = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerOddA, true));
                    _thdOddB = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerOddB, true));
                    _thdOddC = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerOddC, true));

                    _thd3A = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(header3A, true));
                    _thd3B = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(header3B, true));
                    _thd3C = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(header3C, true));

                    HasThdEven = true;
                    HasThdOdd = true;

                    // True only when phase A's multiple-of-three series has a positive sum, so an
                    // all-zero series counts as absent. Phases B and C aren't looked at.
                    HasThd3 = _thd3A.Sum() > 0;

                }
                catch
                {
                    // A failure partway through can leave some of the nine lists filled; only
                    // these flags mark the series as unusable.
                    HasThdEven = false;
                    HasThdOdd = false;
                    HasThd3 = false;
                }

                // Runs whether or not the optional series loaded.
                GetKFactor();
            }
        }

        /// <summary>
        /// The bitwise test accepts any header whose characteristic bits all lie inside the
        /// requested characteristic, not only an exact match. First throws
        /// InvalidOperationException when no header matches.
        /// </summary>
        private Header GetHeader(tagphase phase, THDType type)
        {
            tagquantitycharacteristic characteristic;

            switch (type)
            {
                case THDType.Odd:
                    characteristic = tagquantitycharacteristic.ID_QC_ODD_THD;
                    break;
                case THDType.Even:
                    characteristic = tagquantitycharacteristic.ID_QC_EVEN_THD;
                    break;
                case THDType.MultipleOfThree:
                    characteristic = tagquantitycharacteristic.ID_QC_TOTAL_THD_RMS;
                    break;
                default:
                    characteristic = tagquantitycharacteristic.ID_QC_TOTAL_THD;
                    break;
            }

            // If the observation has any average-type header, only average headers are considered;
            // otherwise the value type is ignored.
            if (DataSource.GetCurrentObservation().Headers.Where(x => x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).Any())
            {

                return DataSource.GetCurrentObservation().Headers.First(x => x.Phase == phase &&
                                                                                         x.ChannelFrequency == tagchannelfrequency.ID_HARM_ALL &&
                                                                                         x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE &&
                                                                                         x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG &&
                                                                                         (x.QuantityCharacteristic & characteristic) == x.QuantityCharacteristic);
            }
            else
            {

                return DataSource.GetCurrentObservation().Headers.First(x => x.Phase == phase &&
                                                                                         x.ChannelFrequency == tagchannelfrequency.ID_HARM_ALL &&
                                                                                         x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE &&
                                                                                         (x.QuantityCharacteristic & characteristic) == x.QuantityCharacteristic);
            }

        }

        /// <summary>
        /// Reads per-phase current headers with the total THD characteristic, the ID_QU_WATTS unit
        /// and the average value type. A missing header, or an empty series that makes Average
        /// throw, sets all six values to NaN, not just the failing phase's.
        /// </summary>
        private void GetKFactor()
        {
            try
            {
                var headerA = DataSource.GetCurrentObservation().Headers.Where(x => x.Phase == tagphase.ID_PHASE_AN && x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD && x.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT && x.QuantityUnit == tagquantityunits.ID_QU_WATTS && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).First();
                var headerB = DataSource.GetCurrentObservation().Headers.Where(x => x.Phase == tagphase.ID_PHASE_BN && x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD && x.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT && x.QuantityUnit == tagquantityunits.ID_QU_WATTS && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).First();
                var headerC = DataSource.GetCurrentObservation().Headers.Where(x => x.Phase == tagphase.ID_PHASE_CN && x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD && x.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT && x.QuantityUnit == tagquantityunits.ID_QU_WATTS && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).First();

                var kFactorIa = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerA, true));
                var kFactorIb = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerB, true));
                var kFactorIc = ConvertObjListToDouble(DataSource.GetCurrentObservation().GetAllObjects(headerC, true));

                _kFactorIaAvg = kFactorIa.Average();
                _kFactorIbAvg = kFactorIb.Average();
                _kFactorIcAvg = kFactorIc.Average();

                _kFactorIaMax = kFactorIa.Max();
                _kFactorIbMax = kFactorIb.Max();
                _kFactorIcMax = kFactorIc.Max();
            }
            catch
            {
                _kFactorIaAvg = double.NaN;
                _kFactorIbAvg = double.NaN;
                _kFactorIcAvg = double.NaN;
                _kFactorIaMax = double.NaN;
                _kFactorIbMax = double.NaN;
                _kFactorIcMax = double.NaN;
            }
        }

        /// <summary>
        /// Leaves _timeStamps and the Has flags untouched. LoadData later replaces the lists by
        /// assignment rather than filling these instances.
        /// </summary>
        private void ClearValues()
        {
            _thdA.Clear();
            _thdB.Clear();
            _thdC.Clear();

            _thd3A.Clear();
            _thd3B.Clear();
            _thd3C.Clear();

            _thdEvenA.Clear();
            _thdEvenB.Clear();
            _thdEvenC.Clear();

            _thdOddA.Clear();
            _thdOddB.Clear();
            _thdOddC.Clear();

            _kFactorIaAvg = 0;
            _kFactorIaMax = 0;
            _kFactorIbAvg = 0;
            _kFactorIbMax = 0;
            _kFactorIcAvg = 0;
            _kFactorIcMax = 0;
        }

        /// <summary>
        /// The two branches exclude each other. The start-date window applies only when the
        /// record-count trim doesn't run, which includes the case where ANEEL1008Records is set but
        /// there are at most MIN_RECORDS entries.
        /// </summary>
        private void UseOnly1008()
        {
            var size = MIN_RECORDS;

            try
            {
                // keeps only the first records.
                if (Aneel.Default.ANEEL1008Records && _thdA.Count > size)
                {
                    // The amount to cut is taken from phase A's total THD, not from each list.
                    // This assumes every loaded list has one entry per valid record. For
                    // example, 1500 valid records drop 492 entries starting at index 1008. A
                    // shorter list makes RemoveRange throw, which the catch below turns into an
                    // ArgumentException.
                    var rangeToRemove = _thdA.Count - size;

                    // Each group is trimmed only if its phase A list has entries, so optional
                    // series that failed to load are skipped.
                    if (_thdA.Count > 0)
                    {
                        _thdA.RemoveRange(size, rangeToRemove);
                        _thdB.RemoveRange(size, rangeToRemove);
                        _thdC.RemoveRange(size, rangeToRemove);
                    }

                    if (_thd3A.Count > 0)
                    {
                        _thd3A.RemoveRange(size, rangeToRemove);
                        _thd3B.RemoveRange(size, rangeToRemove);
                        _thd3C.RemoveRange(size, rangeToRemove);
                    }

                    if (_thdEvenA.Count > 0)
                    {
                        _thdEvenA.RemoveRange(size, rangeToRemove);
                        _thdEvenB.RemoveRange(size, rangeToRemove);
                        _thdEvenC.RemoveRange(size, rangeToRemove);
                    }

                    if (_thdOddA.Count > 0)
                    {
                        _thdOddA.RemoveRange(size, rangeToRemove);
                        _thdOddB.RemoveRange(size, rangeToRemove);
                        _thdOddC.RemoveRange(size, rangeToRemove);
                    }

                    if (_timeStamps.Count > 0)
                    {
                        _timeStamps.RemoveRange(size, rangeToRemove);
                    }
                }
                // applies a restriction based on a start date.
                else if (Aneel.Default.ANEEL1008RecordsDate)
                {
                    // Milliseconds are truncated on both sides, so the saved start date matches a
                    // timestamp to the second. Example: a match at index 200 keeps entries 200 to
                    // 1207. If nothing matches, FindIndex gives -1, and Skip with a negative count
                    // skips nothing, so the first MIN_RECORDS entries are kept.
                    StartRecordsIndex = _timeStamps.FindIndex(x => Utils.TruncateMillisecond(x) == Utils.TruncateMillisecond(Aneel.Default.ANEEL1008Records_StartDate));
                   
                    // Take stops early on short lists, so fewer than MIN_RECORDS entries after the
                    // start give a shorter window rather than an exception.
                    _timeStamps = _timeStamps.Skip(StartRecordsIndex.Value).Take(size).ToList();

                    if (_thdA.Any())
                    {
                        _thdA = _thdA.Skip(StartRecordsIndex.Value).Take(size).ToList();
                        _thdB = _thdB.Skip(StartRecordsIndex.Value).Take(size).ToList();
                        _thdC = _thdC.Skip(StartRecordsIndex.Value).Take(size).ToList();
                    }

                    if (_thd3A.Any())
                    {
                        _thd3A = _thd3A.Skip(StartRecordsIndex.Value).Take(size).ToList();
                        _thd3B = _thd3B.Skip(StartRecordsIndex.Value).Take(size).ToList();
                        _thd3C = _thd3C.Skip(StartRecordsIndex.Value).Take(size).ToList();
                    }

                    if (_thdEvenA.Any())
                    {
                        _thdEvenA = _thdEvenA.Skip(StartRecordsIndex.Value).Take(size).ToList();
                        _thdEvenB = _thdEvenB.Skip(StartRecordsIndex.Value).Take(size).ToList();
                        _thdEvenC = _thdEvenC.Skip(StartRecordsIndex.Value).Take(size).ToList();
                    }

                    if (_thdOddA.Any())
                    {
                        _thdOddA = _thdOddA.Skip(StartRecordsIndex.Value).Take(size).ToList();
                        _thdOddB = _thdOddB.Skip(StartRecordsIndex.Value).Take(size).ToList();
                        _thdOddC = _thdOddC.Skip(StartRecordsIndex.Value).Take(size).ToList();
                    }
                }
            }
            catch
            {
                // Any failure in either branch becomes this ArgumentException with a fixed
                // message, and the original exception isn't attached.
                throw new ArgumentException("Couldn't remove values from list");
            }
        }

        /// <summary>
        /// The count dropped from every series comes from phase A's total THD count: index is the
        /// floor of 95% of it, and the rest is removed. Example: 1008 entries give index 957 (from
        /// 957.6) and 51 removed, so each result is the 52nd largest value. The result holds three
        /// lists, for phases A, B and C. Each list has four values in the order total, even, odd,
        /// multiple-of-three.
        /// </summary>
        public object[] GetThd95Array()
        {            
            var thd95 = new List<double>();
            var thdEven95 = new List<double>();
            var thdOdd95 = new List<double>();

            var percent = 0.95;

            var index = (int)(_thdA.Count * percent);
            var countToRemove = _thdA.Count - index;

            thd95 = GetThd95MaxList(Phase.A, countToRemove);
            thdEven95 = GetThd95MaxList(Phase.B, countToRemove);
            thdOdd95 = GetThd95MaxList(Phase.C, countToRemove);

            return new object[] { thd95, thdEven95, thdOdd95 };
        }

        public List<double> ConvertObjListToDouble(List<Object> objList)
        {
            List<double> returnList = new List<double>();
            foreach (var obj in objList)
            {
                returnList.Add(Convert.ToDouble(obj));
            }
            return returnList;
        }

        /// <summary>
        /// Removes the largest value countToRemove times, one occurrence each time, and returns the
        /// largest value left. Example: [7, 7, 5, 3] with countToRemove 1 drops one 7 and returns
        /// 7. The given list is modified, so callers must pass a copy.
        /// </summary>
        private double GetThd95Max(List<double> list, int countToRemove)
        {
            for (var i = 0; i < countToRemove; i++)
            {
                var max = list.Max();
                list.Remove(max);
            }

            return list.Max();
        }

        /// <summary>
        /// Copies the phase's four series into temporary lists so GetThd95Max can remove values
        /// without changing the stored series or what the properties return.
        /// </summary>
        private List<double> GetThd95MaxList(Phase phase, int countToRemove)
        {
            var tempA = new List<double>();
            var tempB = new List<double>();
            var tempC = new List<double>();
            var tempD = new List<double>();

            var thd95max = new List<double>();

            switch (phase)
            {
                case Phase.A:
                    tempA.AddRange(_thdA);
                    tempB.AddRange(_thdEvenA);
                    tempC.AddRange(_thdOddA);
                    tempD.AddRange(_thd3A);
                    break;
                case Phase.B:
                    tempA.AddRange(_thdB);
                    tempB.AddRange(_thdEvenB);
                    tempC.AddRange(_thdOddB);
                    tempD.AddRange(_thd3B);
                    break;
                case Phase.C:
                    tempA.AddRange(_thdC);
                    tempB.AddRange(_thdEvenC);
                    tempC.AddRange(_thdOddC);
                    tempD.AddRange(_thd3C);
                    break;
            }

            // An empty series yields NaN in its slot instead of calling Max on it, which keeps the
            // four positions fixed.
            if (tempA.Count > 0)
            {
                thd95max.Add(this.GetThd95Max(tempA, countToRemove));
            }
            else
            {
                thd95max.Add(double.NaN);
            }

            if (tempB.Count > 0)
            {
                thd95max.Add(GetThd95Max(tempB, countToRemove));
            }
            else
            {
                thd95max.Add(double.NaN);
            }

            if (tempC.Count > 0)
            {
                thd95max.Add(GetThd95Max(tempC, countToRemove));
            }
            else
            {
                thd95max.Add(double.NaN);
            }

            if (tempD.Count > 0)
            {
                thd95max.Add(GetThd95Max(tempD, countToRemove));
            }
            else
            {
                thd95max.Add(double.NaN);
            }

            return thd95max;
        }
    }
}
