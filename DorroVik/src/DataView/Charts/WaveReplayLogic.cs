/*
 * Rebuilds three-phase voltage and current waveforms from a recording's harmonic and measurement
 * observations so they can be replayed at a chosen instant or around a recorded disturbance. At
 * each instant, harmonic percentages, RMS values, power factor, the lead/lag flag and active power
 * are read from the data source. These become a fundamental amplitude and phase angle, and each
 * harmonic's sine is combined into one sample list per quantity and phase. Several cycles are
 * built as separate waves and then merged into six waves: voltage then current, each for phases A,
 * B and C. The data source keeps a single selected observation, so each reader selects the one it
 * needs first, and the constructor must run before anything that touches Waves or the disturbance
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.MemoriaMassa;

namespace DorroVik.DataView.Charts
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Holds the replay state: the instant shown, samples per cycle, cycle counts around a
    /// disturbance, the current disturbance index and the merged wave list that GetWave and
    /// ExistsPhase read.
    /// </summary>
    public class WaveReplayLogic
    {
        /// <summary>
        /// Index of the last disturbance record, set to the record count minus one when
        /// disturbances are loaded; it is left at 0 when there are none.
        /// </summary>
        private int MaxDisturbances { get; set; }

        /// <summary>
        /// Position in Disturbances of the disturbance being replayed; it starts at -1, so the
        /// first forward step lands on index 0.
        /// </summary>
        private int currentDisturbance { get; set; }

        #region Properties
        /// <summary>
        /// Instant whose harmonics and measures SetMoment reconstructs; the constructor sets it to
        /// the first harmonics record's timestamp.
        /// </summary>
        public DateTime ActualDate { get; set; }

        /// <summary>
        /// Timestamp of the harmonics record chosen for the current disturbance by
        /// SetActualDisturbances; disturbance waves are built at this instant rather than at
        /// ActualDate.
        /// </summary>
        public DateTime ActualDisturbances { get; set; }

        /// <summary>
        /// Points generated per cycle for every harmonic; WaveGenerate spreads one fundamental
        /// period over this many samples.
        /// </summary>
        public int Samples { get; set; }

        /// <summary>
        /// Number of normal cycles placed before the disturbance cycles when a disturbance is
        /// replayed.
        /// </summary>
        public int CyclesStart { get; set; }

        /// <summary>
        /// Number of normal cycles placed after the disturbance cycles.
        /// </summary>
        public int CyclesEnd { get; set; }

        /// <summary>
        /// Upper limit on disturbance cycles; a longer disturbance is cut down to this many.
        /// </summary>
        public int CyclesDisturbance { get; set; }

        /// <summary>
        /// How many periods SetMoment builds at ActualDate; the constructor sets 1, and each extra
        /// cycle feeds another copy of the same reconstructed period into each merged wave.
        /// </summary>
        public int Cycles { get; set; }

        /// <summary>
        /// Result of the last Validate call; with the constructor's short-circuit check it reflects
        /// Measures when Harmonics exists, and Harmonics otherwise.
        /// </summary>
        public bool ValidFile { get; set; }

        /// <summary>
        /// When true, voltage waves are tagged with line-to-line phases and shifted by an extra 30
        /// degrees in GetLag; current waves keep phase-to-neutral tags.
        /// </summary>
        public bool IsLineVoltage { get; set; }

        public SuperBlob DataSource { get; set; }

        /// <summary>
        /// Working state overwritten by the assembly loops; GetHarmonics, GetFundamentalValue and
        /// GetLag filter on whatever quantity it holds at call time.
        /// </summary>
        public tagquantitymeasured QuantityMeasured { get; set; }

        /// <summary>
        /// Working state set per wave by the assembly loops; GetFundamentalValue and
        /// CalculateNumberOfCycles filter on it, and in line-voltage mode it holds a line-to-line
        /// tag for voltage.
        /// </summary>
        public tagphase Phase { get; set; }

        /// <summary>
        /// Between assembly and merge this holds one wave per quantity, phase and cycle; after
        /// FusionWaves it holds the six merged waves.
        /// </summary>
        public List<Wave> Waves { get; set; }

        public List<ANEELDisturbance> Disturbances { get; set; }

        public bool HasDisturbances
        {
            get
            {
                // Tests the Disturbances bit of the source's available-observation flags; it is
                // false when no source is set.
                return (this.DataSource != null && (this.DataSource.AvailableObservations & ObservationType.Disturbances) == ObservationType.Disturbances);
            }
        }
        #endregion

        /// <summary>
        /// Timestamp header used as a disturbance's start when the start-time header is absent.
        /// </summary>
        public const string TIME = "tsNow";
        /// <summary>
        /// Header names read from the disturbance observation by LoadAllDisturbances; the level,
        /// per-unit level, phase and millisecond headers may be missing, but the category and
        /// duration headers are dereferenced directly.
        /// </summary>
        const string hdrStartMs = "DistStartTimeMs";
        const string hdrID = "DistCatID";
        const string hdrStart = "DistStartTime";
        const string hdrDuration = "DistDuration";
        const string hdrLevel = "DistLevel";
        const string hdrPhase = "DistPhaseID";
        const string hdrLevelPU = "DistLevelPu";

        /// <summary>
        /// Example with three disturbance records: MaxDisturbances is 2, so advancing is allowed
        /// from -1, 0 and 1, ending on index 2, the last record.
        /// </summary>
        public bool CanAdvanceDisturbances()
        {
            return this.HasDisturbances && this.currentDisturbance < this.MaxDisturbances;
        }

        /// <summary>
        /// Receding is refused at index 0 and at the initial -1, so a backward step never goes
        /// below the first record.
        /// </summary>
        public bool CanRecedeDisturbances()
        {
            return this.currentDisturbance > 0;
        }

        /// <summary>
        /// Scratch state shared by the assembly methods: the fundamental amplitude of the wave
        /// being built, the observation last selected, and the harmonics of the current phase and
        /// quantity. GetFundamentalValue reads _harmonics, so those harmonics must be loaded first.
        /// </summary>
        private double _fundamentalValue;
        private ObservationBase _observation;
        private List<Harmonics> _harmonics;

        /// <summary>
        /// Phase-to-neutral tags indexed by phase position 0 to 2; harmonics, power-factor data and
        /// GetLag always use these, even in line-voltage mode.
        /// </summary>
        private tagphase[] _phase = new tagphase[] { tagphase.ID_PHASE_AN, tagphase.ID_PHASE_BN, tagphase.ID_PHASE_CN };
        /// <summary>
        /// Line-to-line tags, used in place of _phase for voltage waves when IsLineVoltage is set,
        /// in the same A, B, C order.
        /// </summary>
        private tagphase[] _lineVoltage = new tagphase[] { tagphase.ID_PHASE_AB, tagphase.ID_PHASE_BC, tagphase.ID_PHASE_CA };
        /// <summary>
        /// Quantities reconstructed, in this order; the merged list also puts voltage before
        /// current.
        /// </summary>
        private tagquantitymeasured[] _quantityMeasured = new tagquantitymeasured[] { tagquantitymeasured.ID_QM_VOLTAGE, tagquantitymeasured.ID_QM_CURRENT };

        /// <summary>
        /// Creates an instance with no data source and no wave list; the members below read
        /// DataSource and Waves, so both must be assigned before use.
        /// </summary>
        public WaveReplayLogic()
        {
            
        }

        /// <summary>
        /// Constructor Method 
        /// </summary>        
        public WaveReplayLogic(SuperBlob blob, int samples)
        {
            // Validate reads DataSource, so it must be set before the checks; Cycles 1 makes the
            // first SetMoment build a single period.
            this.DataSource = blob;            
            this.Cycles = 1;
            this.IsLineVoltage = false;

            // Both a harmonics and a measures observation are required; if the source state is not
            // OK, Validate throws FormatException before either is looked for.
            if (Validate(ObservationType.Harmonics) && Validate(ObservationType.Measures))
            {
                try
                {
                    this.Samples = samples;
                    this.Waves = new List<Wave>();                    
                    this.Disturbances = LoadAllDisturbances();                    

                    // Loading disturbances left the disturbance observation selected, so the
                    // harmonics observation is selected again before its first record is read.
                    DataSource.Select(ObservationType.Harmonics);
                    var harmonicsObs = DataSource.GetCurrentObservation();
                    // First throws InvalidOperationException if the harmonics observation has no
                    // records; only null references are turned into FormatException below.
                    ActualDate = harmonicsObs.Records.First().TimeStamp;                                        
                   
                    // -1 means no disturbance is selected yet; see CanAdvanceDisturbances.
                    this.currentDisturbance = -1;
                    

                    this.SetMoment();
                }catch(NullReferenceException)
                {
                    // A missing header shows up as a null reference anywhere in loading or in the
                    // first assembly, and is reported as a format error instead.
                    throw new FormatException(" Null reference. Some heades couldn't be found");
                }
            }
            else
            {
                throw new FormatException(" Harmonics or measures observation not found");
            }
            
        }

        /// <summary>
        /// Returns whether any observation in the source has the given type and records the answer
        /// in ValidFile; throws FormatException when the source state is not OK.
        /// </summary>
        private bool Validate(ObservationType obsType)
        {
            if (DataSource.State != ObservationBase.STATE.OK)
            {
                throw new FormatException("Invalid Observation.");
            }
            
            foreach (ObservationBase obs in DataSource.Observations)
            {
                if (obs.ObservationType == obsType)
                {
                    this.ValidFile = true;
                    return this.ValidFile;
                }
            }

            this.ValidFile = false;
            return this.ValidFile;
        }


        /// <summary>
        /// Carrega todas as disturbances
        /// </summary>
        /// <returns></returns>
        private List<ANEELDisturbance> LoadAllDisturbances()
        {
            // Stays empty when the source has no disturbance observation, and MaxDisturbances is
            // then left untouched.
            List<ANEELDisturbance> disturbances = new List<ANEELDisturbance>();
            if (this.HasDisturbances)
            {
                // Last valid index, taken from the record count of the first observation of
                // disturbance type.
                this.MaxDisturbances = this.DataSource.Observations.Where(x => x.ObservationType == ObservationType.Disturbances).First().Records.Count - 1;


                // Leaves the disturbance observation selected; later readers select what they
                // need.
                DataSource.Select(ObservationType.Disturbances);
                var distObs = DataSource.GetCurrentObservation();

                Header timeHeader = distObs.GetHeaderByName(TIME);
                Header typeHeader = distObs.GetHeaderByName(hdrID);
                Header startHeader = distObs.GetHeaderByName(hdrStart);
                Header startMsHeader = distObs.GetHeaderByName(hdrStartMs);                
                Header durationHeader = distObs.GetHeaderByName(hdrDuration);
                Header levelHeader = distObs.GetHeaderByName(hdrLevel);
                Header phaseHeader = distObs.GetHeaderByName(hdrPhase);
                Header levelPUHeader = distObs.GetHeaderByName(hdrLevelPU);

                // Without a start-time header the record timestamp is used; with one, the
                // millisecond header is added when present, so 10:00:00 plus 250 gives
                // 10:00:00.250. Duration is stored in seconds and scaled by 10,000,000 ticks per
                // second, so 0.5 becomes 5,000,000 ticks. Missing level headers give NaN, and a
                // missing phase header gives phase 0.
                disturbances = distObs.Records.ConvertAll(rec =>
                new ANEELDisturbance()
                {                    
                    Start = startHeader == null ? (DateTime)rec.Data[timeHeader.PositionInRawData] : startMsHeader == null ? (DateTime)rec.Data[startHeader.PositionInRawData] : ((DateTime)rec.Data[startHeader.PositionInRawData]).AddMilliseconds((int)rec.Data[startMsHeader.PositionInRawData]),
                    Duration = new TimeSpan((long)((float)rec.Data[durationHeader.PositionInRawData] * 10000000)),
                    QuantityLevel = levelHeader == null ? Single.NaN : (float)rec.Data[levelHeader.PositionInRawData],
                    QuantityLevelPU = levelPUHeader == null ? Single.NaN : (float)rec.Data[levelPUHeader.PositionInRawData],               
                    Type = (MemoriaMassaM500.DisturbiosPQ600?)((Utils.EnumObject)rec.Data[typeHeader.PositionInRawData]).Valor,
                    Phase  = (ANEELDisturbancePhase)((phaseHeader == null) ? 0 : (uint)((Utils.EnumObject)rec.Data[phaseHeader.PositionInRawData]).Valor)
                });              

            }

            return disturbances;
        }

        /// <summary>
        /// Moves the replay to another instant and rebuilds the waves there with the current cycle
        /// count.
        /// </summary>
        internal void AdvanceInTime(DateTime newDate)
        {
            this.ActualDate = newDate;
            SetMoment();
        }

        /// <summary>
        /// Rebuilds the same instant at a new resolution, so every harmonic wave gets the new
        /// number of points.
        /// </summary>
        internal void ChangeSamples(int samples)
        {
            this.Samples = samples;
            SetMoment();
        }

        /// <summary>
        /// Builds Cycles identical periods at ActualDate, one set of six waves per period, then
        /// merges them so each quantity and phase becomes one wave holding the periods in order.
        /// For example, Cycles 3 feeds three periods of Samples points into each merged wave.
        /// </summary>
        public void SetMoment()
        {
            var count = Cycles;

            // Cleared first so waves from an earlier instant or disturbance are not merged in.
            Waves.Clear();

            for (int i = 0; i < count; i++)
            {
                AssembleWaves (this.ActualDate);
            }                

            Waves = FusionWaves();         
        }


        /// <summary>
        /// Replays one disturbance at ActualDisturbances. Its duration becomes a cycle count at the
        /// recorded frequency, its level becomes the RMS used for the voltage cycles, and its phase
        /// number picks which harmonics are read. Duration and QuantityLevel must have values; a
        /// NaN level is passed through as it is.
        /// </summary>
        public void AssembleWaves(ANEELDisturbance dist)
        {
            // CalculateNumberOfCycles filters frequency headers by this.Phase, which still holds
            // the last phase set by an earlier assembly pass.
            var count = CalculateNumberOfCycles(dist.Duration.Value);

            var level = dist.QuantityLevel.Value;
            var phase = (int)dist.Phase;

            this.AssembleWaves(this.ActualDisturbances, count, (double)level, phase);
        }

        /// <summary>
        /// Maps disturbance phase numbers 1, 2 and 3 to phases A, B and C to neutral; any other
        /// value, including 0 from a missing phase header, maps to no phase.
        /// </summary>
        private tagphase PhaseToTagPhase(int phase)
        {
            switch (phase)
            {
                case 1:
                    return tagphase.ID_PHASE_AN;
                case 2:
                    return tagphase.ID_PHASE_BN;
                case 3:
                    return tagphase.ID_PHASE_CN;
                default:
                    return tagphase.ID_PHASE_NONE;
            }
        }

        /// <summary>
        /// Builds the disturbance window from one instant: CyclesStart normal cycles, then up to
        /// CyclesDisturbance cycles whose voltage uses the fundamental derived from the disturbance
        /// level, then CyclesEnd normal cycles.
        /// </summary>
        void AssembleWaves(DateTime currentDate, int cycleCount, double rmsValue, int phase)
        {
            // Harmonics are read for this.QuantityMeasured as left by the previous assembly pass,
            // which ends on current, the last quantity in its loop.
            this._harmonics = this.GetHarmonics(currentDate, PhaseToTagPhase( phase));
            // Example: a level of 100 with a 100% fundamental and a 10% third harmonic gives
            // sqrt(1.01) ≈ 1.005, so the fundamental is about 99.5.
            Double fundamentalValue = RmsToFundamental(rmsValue, this._harmonics);

            int pre = CyclesStart;
            int post = CyclesEnd;
            int disturbance = CyclesDisturbance;


            // Example: with CyclesStart 2, CyclesEnd 3 and CyclesDisturbance 5, a disturbance of 8
            // cycles is capped to 5 and total is 10. Indices 0–1 and 7–9 are normal cycles;
            // indices 2–6 are disturbance cycles.
            if (cycleCount > disturbance)
            {
                cycleCount = disturbance;
            }
            int total = pre + post + cycleCount;


            // Starts from an empty list so only this window's cycles are merged.
            Waves.Clear();
            for (int i = 0; i < total; i++)
            {
                // The first pre iterations and the last post iterations are normal cycles; both
                // range checks include their ends.
                if ((i >= 0 && i <= pre - 1) || (i >= total - post && i <= total - 1))
                {
                    this.AssembleWaves(currentDate);
                }
                else
                {
                    // Voltage here takes the disturbance fundamental, while current still uses its
                    // measured RMS at currentDate.
                    this.AssembleWaves(currentDate, fundamentalValue);
                }
            }
            Waves = FusionWaves();
        }


        /// <summary>
        /// Merges the per-cycle waves: for each quantity and phase, the points of every matching
        /// wave are inserted, in list order, into one new wave. Voltage matches line-to-line or
        /// phase-to-neutral tags according to IsLineVoltage, while current always matches
        /// phase-to-neutral tags. The order is fixed at voltage A, B, C then current A, B, C, and a
        /// group with no matching waves still yields a wave with nothing inserted.
        /// </summary>
        private List<Wave> FusionWaves()
        {           
            tagphase[] selected;                        

            if (this.IsLineVoltage)
            {
                selected = _lineVoltage;                                
            }
            else
            {
                selected = _phase;
            }
            //Fusion phase A , B and C para tensao com respectivos angulos de defasagem.            
            var waveAn_Tension = Waves.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.Phase == selected[0]);
            Wave newWaveAn_Tension = new Wave() { Phase = selected[0], QuantityMeasured = tagquantitymeasured.ID_QM_VOLTAGE };

            foreach (var item in waveAn_Tension)
            {
                newWaveAn_Tension.InsertPoints(item.Items);
            }

            var waveBn_Tension = Waves.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.Phase == selected[1]);
            Wave newWaveBn_Tension = new Wave() { Phase = selected[1], QuantityMeasured = tagquantitymeasured.ID_QM_VOLTAGE };

            foreach (var item in waveBn_Tension)
            {
                newWaveBn_Tension.InsertPoints(item.Items);
            }

            var waveCn_Tension = Waves.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.Phase == selected[2]);
            Wave newWaveCn_Tension = new Wave() { Phase = selected[2], QuantityMeasured = tagquantitymeasured.ID_QM_VOLTAGE };

            foreach (var item in waveCn_Tension)
            {
                newWaveCn_Tension.InsertPoints(item.Items);
            }

            //Fusion phase A , B e C para corrente com defasagem de 0 a 240 graus            
            var waveAn_Corrente = Waves.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT && x.Phase == tagphase.ID_PHASE_AN);
            Wave newWaveAn_Corrente = new Wave() { Phase = tagphase.ID_PHASE_AN, QuantityMeasured = tagquantitymeasured.ID_QM_CURRENT };

            foreach (var item in waveAn_Corrente)
            {
                newWaveAn_Corrente.InsertPoints(item.Items);
            }

            var waveBn_Corrente = Waves.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT && x.Phase == tagphase.ID_PHASE_BN);
            Wave newWaveBn_Corrente = new Wave() { Phase = tagphase.ID_PHASE_BN, QuantityMeasured = tagquantitymeasured.ID_QM_CURRENT };

            foreach (var item in waveBn_Corrente)
            {
                newWaveBn_Corrente.InsertPoints(item.Items);
            }

            var waveCn_Corrente = Waves.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_CURRENT && x.Phase == tagphase.ID_PHASE_CN);
            Wave newWaveCn_Corrente = new Wave() { Phase = tagphase.ID_PHASE_CN, QuantityMeasured = tagquantitymeasured.ID_QM_CURRENT };

            foreach (var item in waveCn_Corrente)
            {
                newWaveCn_Corrente.InsertPoints(item.Items);
            }

            return new List<Wave>() { newWaveAn_Tension, newWaveBn_Tension, newWaveCn_Tension, newWaveAn_Corrente, newWaveBn_Corrente, newWaveCn_Corrente };
        }


        /// <summary>
        /// Converts a duration into whole cycles at the recorded frequency, truncating, with a
        /// minimum of one cycle.
        /// </summary>
        private int CalculateNumberOfCycles(TimeSpan timeSpan)
        {
            this.DataSource.Select(ObservationType.Measures);
            _observation = this.DataSource.GetCurrentObservation();
            // Prefers the frequency series for the current Phase; failing that, it takes any
            // averaged frequency series, whatever its phase.
            var head = _observation.Headers.Where(x => x.Phase == this.Phase &&
                                                      x.QuantityMeasured == tagquantitymeasured.ID_QM_FREQUENCY &&
                                                      x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL).FirstOrDefault();

            double frequency = 0.0;

            // Tenta Pegar a Media
            if (head == null)
            {
                head = _observation.Headers.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_FREQUENCY &&
                                                       x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).FirstOrDefault();
            }

            // Considera 60Hz
            if (head == null)
            {
                frequency = 60.0d;
            }
            else
            {
                // Reads through the integer overload with 0 rather than a timestamp, so the
                // frequency does not depend on the disturbance instant.
                frequency = Convert.ToDouble(_observation.GetObject(head, 0));
            }

            // Period in milliseconds: 60 Hz gives about 16.67 ms, so a 110 ms disturbance gives
            // 6.6, truncated to 6 cycles; anything shorter than one period gives 0, which is
            // raised to 1.
            double cyclePeriod = (1 / frequency) * 1000;
            var cycle = (int)(timeSpan.TotalMilliseconds / cyclePeriod);

            return (cycle == 0 ? 1 : cycle);
        }

        /// <summary>
        /// Snaps a time to the first harmonics record, in list order, at or after it; past every
        /// record it returns the observation's LastRegister.
        /// </summary>
        private DateTime FindNearestRegisterDate(DateTime dateTime)
        {
            this.DataSource.Select(ObservationType.Harmonics);
            _observation = this.DataSource.GetCurrentObservation();

            var find = _observation.Records.Where(x => x.TimeStamp >= dateTime).FirstOrDefault();

            if (find == null)
            {
                return _observation.LastRegister;
            }

            return find.TimeStamp;
        }

        /// <summary>
        /// Builds one normal cycle at the given instant. For voltage then current, and for phases
        /// A, B and C, it reads the harmonics, turns the measured RMS into a fundamental and
        /// computes the current lag. It then combines each harmonic's sine into one wave appended
        /// to Waves.
        /// </summary>
        public void AssembleWaves(DateTime currentDateTime)
        {
            for (int iQuantity = 0; iQuantity < _quantityMeasured.Count(); iQuantity++)
            {
                this.QuantityMeasured = _quantityMeasured[iQuantity];

                for (int iPhase = 0; iPhase < _phase.Count(); iPhase++)
                {
                    if (this.IsLineVoltage && this.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE)
                    {
                        Phase = _lineVoltage[iPhase];
                    }
                    else
                    {
                        Phase = _phase[iPhase];
                    }


                    // Harmonics are always looked up by the phase-to-neutral tag, even when the
                    // wave is tagged line-to-line.
                    _harmonics = GetHarmonics(currentDateTime, _phase[iPhase]);


                    // Se nao ouver fundamental, recria a fundamental com o mesmo valor.
                    if (!this.ExistFundamental())
                    {
                        // The inserted 100% entry is also counted by RmsToFundamental in the next
                        // step, so the RMS is split as if the fundamental were 100%.
                        Harmonics hmr = new Harmonics() { ChannelFrequency = 1, Value = 100.0 };
                        _harmonics.Insert(0, hmr);
                    }

                    //Captura o Valor Fundamental do Rms.
                    _fundamentalValue = GetFundamentalValue(currentDateTime); 
                                        
                    // Computed for both quantities, but GenerateReconstructWave applies it only to
                    // current waves.
                    var currentLag = CurrentLag(currentDateTime, _phase[iPhase]); 
                    
                    //Gera as Waves reconstruidas das harmonicas.
                    Wave reconstructWave = new Wave();

                    reconstructWave.Phase = this.Phase;
                    reconstructWave.QuantityMeasured = _quantityMeasured[iQuantity];

                    foreach (Harmonics harmonic in _harmonics)
                    {
                        // iPhase is passed so GetLag can pick the phase angle from _phase.
                        this.GenerateReconstructWave(iPhase, _fundamentalValue, reconstructWave, harmonic, currentLag);
                    }

                    Waves.Add(reconstructWave);
                }

            }
        }


        /// <summary>
        /// Builds one cycle like the single-argument overload, except that voltage uses the
        /// supplied fundamental instead of its measured RMS.
        /// </summary>
        public void AssembleWaves(DateTime currentDateTime, double fundamentalValue)
        {
            for (int iQuantity = 0; iQuantity < _quantityMeasured.Count(); iQuantity++)
            {
                this.QuantityMeasured = _quantityMeasured[iQuantity];

                for (int iPhase = 0; iPhase < _phase.Count(); iPhase++)
                {                
                    if (this.IsLineVoltage && this.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE)
                    {
                        Phase = _lineVoltage[iPhase];
                    }
                    else
                    {
                        Phase = _phase[iPhase];
                    }
                    
                    // obtem as harmonicas para uma determinada Phase no tempo passado como parametro.
                    this._harmonics = this.GetHarmonics(currentDateTime, _phase[iPhase]);


                    if (this.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE)
                    {
                        this._fundamentalValue = fundamentalValue;               
                    }
                    else
                    {
                        // Current keeps its measured RMS, converted with the harmonics read just
                        // above.
                        this._fundamentalValue = GetFundamentalValue(currentDateTime);
                    }
                        


                    var currentLag = CurrentLag(currentDateTime, _phase[iPhase]);                   
                    
                    // Gera as Waves reconstruidas das harmonicas.
                    Wave reconstructWave = new Wave();

                    reconstructWave.Phase = this.Phase;
                    reconstructWave.QuantityMeasured = _quantityMeasured[iQuantity];

                    // Se nao ouver fundamental, recria a fundamental com o mesmo valor.
                    if (!this.ExistFundamental())
                    {
                        // The missing fundamental is added only as a wave with zero lag and is not
                        // inserted into _harmonics, so here it does not enter the
                        // RMS-to-fundamental conversion.
                        Harmonics hmr = new Harmonics() { ChannelFrequency = 1, Value = 100.0 };
                        this.GenerateReconstructWave(iPhase, this._fundamentalValue, reconstructWave, hmr, 0.0);
                    }

                    foreach (Harmonics harmonic in _harmonics)
                    {
                        this.GenerateReconstructWave(iPhase, this._fundamentalValue, reconstructWave, harmonic, currentLag);
                    }

                    this.Waves.Add(reconstructWave);
                }
            }
        }

        /// <summary>
        /// Generates one harmonic's samples and merges them into the wave: the first call fills the
        /// empty wave through InsertPoints, and later calls go through AddHarmonic. Voltage uses
        /// only the GetLag angle for the phase index, while current adds the power-factor lag on
        /// top.
        /// </summary>
        private void GenerateReconstructWave(int index, double value, Wave reconstructWave, Harmonics hmr, double currentLag = 0)
        {
            // Gera as Waves reconstruidas das harmonicas.
            List<double> wave = new List<double>();
            
            if (reconstructWave.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE)
            {
                wave = this.WaveGenerate(this.GetLag(_phase[index]), value, hmr);
            }
            else
            {
                wave = this.WaveGenerate(this.GetLag(_phase[index]), value, hmr, currentLag);                
            }            

            if (reconstructWave.Items.Count > 0)
            {
                reconstructWave.AddHarmonic(wave);
            }
            else
            {
                reconstructWave.InsertPoints(wave);
            }
        }

        



        public bool ExistFundamental()
        {
            // Looks for an order-1 entry in the harmonics last loaded, so _harmonics must be set
            // first.
            return _harmonics.Exists(x => x.ChannelFrequency == 1);
        }

       

        /// <summary>
        /// Calcula o lag do angulo de fase dependendo da grandeza.
        /// </summary>       
        /// <param name="phase"></param>
        /// <returns></returns>
        private int GetLag(tagphase phase)
        {
            // Angles in degrees: A is 0, B is 240 and C is 120 for phase-to-neutral voltage and
            // for current; line-to-line voltage adds 30, giving 30, 270 and 150. The choice
            // depends on this.QuantityMeasured as set by the caller's loop.
            switch (phase)
            {
                case tagphase.ID_PHASE_AN:
                    if (this.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && this.IsLineVoltage)
                    {
                        return 30;
                    }
                    return 0;

                case tagphase.ID_PHASE_CN:
                    if (this.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && this.IsLineVoltage)
                    {
                        return 150;
                    }
                    return 120;


                case tagphase.ID_PHASE_BN:
                    if (this.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && this.IsLineVoltage)
                    {
                        return 270;
                    }
                    return 240;

                default:
                    return 0;
            }
        }

       
        public void AssembleDisturbance()
        {
            // Reloading also resets MaxDisturbances. The index must already point into the list,
            // so SetActualDisturbances should have run first; it also sets the ActualDisturbances
            // instant. ElementAt at -1 throws ArgumentOutOfRangeException.
            Disturbances = LoadAllDisturbances();
            var disturbance = Disturbances.ElementAt(currentDisturbance);
            AssembleWaves(disturbance);
        }

        public void SetCurrentDisturbance(int idx)
        {
            // No range check, and ActualDisturbances is not updated, so the replay instant stays
            // the one set by the last SetActualDisturbances.
            this.currentDisturbance = idx;            
        }

        internal string DisturbancesTitle()
        {
            // The date shown is ActualDate, not the disturbance start, and the type and event
            // names are looked up as localized strings with the "OSCILO_" prefix; a duration of
            // 1.23456 s is shown as "1.235 s".
            var disturbance = Disturbances.ElementAt(currentDisturbance);

            string date = this.ActualDate.ToString();
            string separator = " - ";
            string typeName = Utils.StringLocalizavel("OSCILO_" + disturbance.Type.ToString());
            string space = " ";
            string eventType = Utils.StringLocalizavel("OSCILO_" + disturbance.EventType.ToString());
            string duration = Utils.StringLocalizavel("OSCILO_Duracao");
            string seconds = disturbance.Duration.Value.TotalSeconds.ToString("0.###") + space + "s";

            return date + separator + typeName + space + eventType + space + "(" + duration + space + seconds +  ")";
        }

        public void SetActualDisturbances(Direction dir)
        {
            // Steps the index by one without a range check, so callers should test
            // CanAdvanceDisturbances or CanRecedeDisturbances first; ElementAt throws
            // ArgumentOutOfRangeException outside the list.
            if (dir == Direction.Positive)
            {
                currentDisturbance++;
            }
            else
            {
                currentDisturbance--;
            }

            var disturbance = Disturbances.ElementAt(currentDisturbance);
            // The start is snapped to a harmonics record so the waves can be rebuilt from stored
            // data at that instant.
            this.ActualDisturbances = this.FindNearestRegisterDate((DateTime)disturbance.Start);
        }


        public List<object> GetWave(tagphase phase, tagquantitymeasured quantityMeasured)
        {
           // First throws InvalidOperationException when no merged wave matches, for example a
           // line-to-line tag asked for current.
           return Waves.Where(x => x.Phase == phase && x.QuantityMeasured == quantityMeasured).First().Items;
        }

        public bool ExistsQuantity(tagquantitymeasured quantityMeasured)
        {
            // Looks only in the observation currently selected. After SetMoment that is the
            // measures observation, because CurrentLag runs last for each wave.
            return DataSource.GetCurrentObservation().Headers.Exists(x => x.QuantityMeasured == quantityMeasured);
        }
        
        public bool ExistsPhase(tagphase phase)
        {
            // Checks the merged wave list, so line-to-line tags match only in line-voltage mode.
            return this.Waves.Exists(x => x.Phase == phase);
        }

        /// <summary>
        /// Obtem as harmonicas de tensao e corrente.
        /// </summary>
        /// <param name="currentDateTime"></param>
        /// <returns></returns>
        private List<Harmonics> GetHarmonics(DateTime currentDateTime, tagphase phase)
        {
            // Collects the harmonic percentages for a phase and the current QuantityMeasured at
            // the instant. It prefers instantaneous percent series and falls back to averaged
            // series of any unit; order 0 is excluded. Orders with no value at that instant are
            // skipped, so orders 1, 3 and 5 holding 100, 4.2 and null give two entries, and the
            // list may be empty.
            List<Harmonics> harmonics = new List<Harmonics>();

            this.DataSource.Select(ObservationType.Harmonics);
            _observation = this.DataSource.GetCurrentObservation();

            var headers = _observation.Headers.Where(x => x.Phase == phase &&
                                                         x.QuantityMeasured == this.QuantityMeasured &&  
                                                         x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL &&
                                                         x.ChannelFrequency != 0 && 
                                                         x.QuantityUnit == tagquantityunits.ID_QU_PERCENT);
            if (headers.Count() == 0)
            {
                headers = _observation.Headers.Where(x => x.Phase == phase &&
                                                         x.QuantityMeasured == this.QuantityMeasured &&
                                                         x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG &&
                                                         x.ChannelFrequency != 0);                
            }
            

            foreach (Header header in headers)
            {
                var obj = _observation.GetObject(header, currentDateTime);

                if (obj != null)
                {
                    harmonics.Add(new Harmonics() { ChannelFrequency = (int)header.ChannelFrequency, Value = Convert.ToDouble(obj) });
                }
            }

            return harmonics;
        }


        /// <summary>
        /// Apenas quando Master Series RMS
        /// </summary>
        /// <param name="currentDateTime"></param>
        /// <returns></returns>
        private double GetFundamentalValue(DateTime currentDateTime)
        {
            // Reads the RMS for this.Phase and this.QuantityMeasured, instantaneous first and then
            // averaged, and divides it by the harmonic root-sum-square of _harmonics. It returns 1
            // when there is no RMS value at that instant and leaves the harmonics observation
            // selected.
            this.DataSource.Select(ObservationType.Measures);
            _observation = this.DataSource.GetCurrentObservation();

            var header = _observation.Headers.Where(x => x.Phase == this.Phase &&
                                                         x.QuantityMeasured == this.QuantityMeasured &&
                                                         x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_RMS &&
                                                         x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL).FirstOrDefault();            
            if (header == null)
            {
                header = _observation.Headers.Where(x => x.Phase == this.Phase &&
                                                         x.QuantityMeasured == this.QuantityMeasured &&
                                                         x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_RMS &&
                                                         x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).FirstOrDefault();
            }

            if (header == null || _observation.GetObject(header, currentDateTime) == null)
            {
                return 1;
            }
            var percen = Convert.ToDouble(_observation.GetObject(header, currentDateTime));
                        
            this.DataSource.Select(ObservationType.Harmonics);
           return this.RmsToFundamental(percen, _harmonics);
        }

        private double CurrentLag(DateTime currentDateTime, tagphase phase)
        {
            // Derives the current's phase angle in degrees: the arccos of the power factor, signed
            // by the lead/lag flag, plus 180 when active power is negative. For example, power
            // factor 0.866 with flag 1 gives -30, and with negative power 150. A missing power
            // factor counts as 1 (0 degrees), and a missing flag counts as +1.
            this.DataSource.Select(ObservationType.Measures);
            _observation = this.DataSource.GetCurrentObservation();

            double degree;
            // Valores do "Power Factor"
            Header powerFactorHeader = _observation.Headers.Where(x => 
                                                                    x.Phase == phase && 
                                                                    x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_PF && 
                                                                    x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL).FirstOrDefault();

            if (powerFactorHeader == null)
            {
                // PQ15
                powerFactorHeader = _observation.Headers.Where(x => 
                                                               x.Phase == phase &&
                                                               x.Name.Contains("AvgPF") &&
                                                               x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).FirstOrDefault();
            }


            if (powerFactorHeader != null && _observation.GetObject(powerFactorHeader, currentDateTime) != null)
            {                
                 degree = Convert.ToDouble(_observation.GetObject(powerFactorHeader, currentDateTime));

            }
            else
            {
                degree = 1;
            }

            // Lead-Lag
            powerFactorHeader = _observation.Headers.Where(x => x.Phase == phase &&
                                                               x.GreekPrefix == taghintgreekprefix.ID_GREEK_NONE &&
                                                               x.PhysicalType == tagphysicaltype.ID_PHYS_TYPE_INTEGER4 &&
                                                               x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_NONE &&
                                                               x.QuantityMeasured == 0 &&
                                                               x.QuantityType == tagquantitytype.ID_QT_VALUELOG &&
                                                               x.QuantityUnit == tagquantityunits.ID_QU_NONE &&
                                                               x.StorageMethod == tagstoragemethod.ID_SERIES_METHOD_VALUES &&
                                                               x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL).FirstOrDefault();
            if (powerFactorHeader == null)
            {
                // PQ15
                powerFactorHeader = _observation.Headers.Where(x =>
                                                               x.Phase == phase &&
                                                               x.Name.Contains("AvgLC") &&
                                                               x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).FirstOrDefault();
            }


            int powerFactorLag;


            if (powerFactorHeader != null && _observation.GetObject(powerFactorHeader, currentDateTime) != null)
            {
                Utils.EnumObject enumObj = (Utils.EnumObject)_observation.GetObject(powerFactorHeader, currentDateTime);
                powerFactorLag = ConvertPowerFactorLag(enumObj);
            }
            else
            {
                powerFactorLag = 1;
            }


            // A flag value outside 0 to 2 maps to 0 and so zeroes the angle.
            degree = ConvertToDegree(Math.Acos(degree));
            degree *= powerFactorLag;


            // Compare Power and convert lag to 180 to 360

            powerFactorHeader = _observation.Headers.Where(x => x.Phase == phase &&                                                               
                                                               x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_P && 
                                                               x.QuantityMeasured == tagquantitymeasured.ID_QM_POWER &&                                                                                                    
                                                               x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL).FirstOrDefault();
            if (powerFactorHeader == null)
            {
                // PQ15
                powerFactorHeader = _observation.Headers.Where(x => x.Phase == phase &&                                                               
                                                               x.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_P &&
                                                               x.QuantityMeasured == tagquantitymeasured.ID_QM_POWER &&
                                                               x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).FirstOrDefault();
            }

            // The power value is unboxed as float, so this series must hold single-precision
            // values.
            if (powerFactorHeader != null && _observation.GetObject(powerFactorHeader, currentDateTime) != null && (float)_observation.GetObject(powerFactorHeader, currentDateTime) < 0)
            {               
                degree += 180;                
            }

            
            return degree;
        }

        /// <summary>
        /// Harmonics are percentages of the fundamental, so RMS = F × sqrt(Σ(h/100)²) and F = RMS /
        /// sqrt(Σ(h/100)²), ignoring NaN entries. For example, 100% and 10% give sqrt(1.01) ≈
        /// 1.005, so an RMS of 127 becomes about 126.4. An empty or all-zero list returns the RMS
        /// unchanged.
        /// </summary>
        private double RmsToFundamental(double RmsValue, List<Harmonics> harmonics)
        {
            double sum = 0.0;
            sum += harmonics.Where(x => !double.IsNaN(x.Value)).Sum(x => Math.Pow(x.Value / 100, 2));
            if (sum == 0.0)
            {
                return RmsValue;
            }
                

            return (RmsValue / Math.Sqrt(sum));
        }
        
        private int ConvertPowerFactorLag(Utils.EnumObject obj)
        {
            // Maps the lead/lag value to a sign: 1 gives -1, 0 and 2 give +1, and any other value
            // gives 0.
            switch (obj.Valor)
            {
                case 0:
                    return 1;
                case 1:
                    return -1;
                case 2:    // Sem Power Factor
                    return 1;
                default:
                    return 0;   // Erro
            }
        }

        /// <summary>
        /// Samples one period of one harmonic: the amplitude is sqrt(2) × fundamental ×
        /// percent/100, and the phase offset is n × (lag + degree), so the offset scales with the
        /// harmonic order. For example, a fundamental of 127 at 100% peaks at about 179.6, and for
        /// phase C (120°) the third harmonic's offset is 360°.
        /// </summary>
        internal List<double> WaveGenerate(double degree, double fundamentalValue, Harmonics harmonic, double lag = 0)
        {
            List<double> wave = new List<double>();


            double Vrms = Math.Sqrt(2)  * (fundamentalValue * (harmonic.Value / 100));
            double parts = (Double)this.Samples;
            double x = ConvertToRadian(lag + degree);
            double n = (double)harmonic.ChannelFrequency;

            for (int iSamples = 0; iSamples < Samples; iSamples++)
            {
                // Sample i advances n × 360/Samples degrees, so order n completes n full periods
                // within the list.
                double val = Vrms * Math.Sin(2 * Math.PI * n * iSamples / parts + n * x);
                wave.Add(val);

            }

            return wave;
        }

        private double DegreeToSamplePoint(double degree)
        {
            // Maps an angle to a sample offset, with 180 degrees spanning half of Samples; with
            // Samples 128, 90 degrees gives 32.
            return (degree * ((float)Samples / 2)) / 180.0;
        }

        private double ConvertToRadian(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        private double ConvertToDegree(double radian)
        {
            return (180 / Math.PI) * radian;
        }
    }
}
