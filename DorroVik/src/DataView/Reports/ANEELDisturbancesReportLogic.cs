/*
 * Builds a disturbance report from a SuperBlob by turning the rows of its disturbance observation
 * into ANEELDisturbance objects. The constructor copies the rows, checks the blob, drops rows more
 * than 30 days after the log start when that setting is on, and converts each row using column
 * headers chosen by equipment ID and firmware. Settings then drop shortages and events longer than
 * three minutes, read the nominal voltage and connection mode, and may merge simultaneous events
 * across phases and then events inside three-minute windows. Time merging needs phase merging
 * first, so the two steps run in that order. The resulting Disturbances list feeds Period and the
 * per-phase maximum and minimum queries.
 */
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using DorroVik.Properties;
using EquipmentCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// All the work runs in the constructor, so a built instance already holds its final
    /// Disturbances list; if a step fails, the constructor throws.
    /// </summary>
    public class ANEELDisturbancesReportLogic : IDataSource
    {
        /// <summary>
        /// Disturbances is computed once, from the blob given to the constructor. Period and
        /// AreaName read this property each time they are called, so assigning a new blob later
        /// changes those values but leaves the disturbance list as it was.
        /// </summary>
        public SuperBlob DataSource { get; set; }

        private const string NO_DISTURBANCES_FOUND = "Nenhum distúrbio encontrado.";

        DisturbancesObservation _observation;
        /// <summary>
        /// Holds new LogRecord objects built from the observation's rows, so FilterFirst30Days can
        /// remove entries here without touching the observation's own Records list.
        /// </summary>
        List<LogRecord> _records;

        internal List<ANEELDisturbance> Disturbances { get; private set; }
        /// <summary>
        /// Set in InitializeLogic from the DisturbanceUdin header, or from the NominalVoltage
        /// setting when that header is missing.
        /// </summary>
        float? _udin;
        public float? Udin => _udin;
        public string AreaName => DataSource.AreaName;
        public int DisturbancesCount => Disturbances.Count;
        /// <summary>
        /// Set only when AggregatePhases gets past its early return; AggregateTime checks this flag
        /// when the device itself did not merge phases.
        /// </summary>
        bool _hasCalculatedPhaseAggregation;
        /// <summary>
        /// Keeps the enum's default value when the blob has no SysConn header; AggregatePhases
        /// reads it both to decide whether to skip and to set how many phases an interruption
        /// needs.
        /// </summary>
        Quantities.SysConn _connectionMode;

        public string Period
        {
            get
            {
                if (Disturbances == null) throw new ArgumentNullException("Sem distúrbios");

                var dstString = DataSource.GetProductAreaHeader(ProductHeaderType.DaylightSavingTime)?.Data?.ToString() ?? "No";
                // Only the exact strings "Não" and "No" mean daylight saving is off. A missing
                // header counts as "No", and any other text shifts both ends forward by one hour.
                var hasDST = (dstString == "Não" || dstString == "No") ? false : true;

                // The cast to DateTime? makes an empty Records list give null, which sends the
                // code to the header-based fallback below.
                var firstRecordTimestamp = (DateTime?)DataSource.GetObservation(ObservationType.Measures).Records.FirstOrDefault()?.TimeStamp;
                var lastRecordTimestamp = (DateTime?)DataSource.GetObservation(ObservationType.Measures).Records.LastOrDefault()?.TimeStamp;

                if (firstRecordTimestamp != null && lastRecordTimestamp != null)
                {
                    if(hasDST)
                    {
                        firstRecordTimestamp = firstRecordTimestamp.Value.AddHours(1);
                        lastRecordTimestamp = lastRecordTimestamp.Value.AddHours(1);
                    }

                    // Only the end of the period is capped, at the first measure plus 30 days; a
                    // log running from day 0 to day 35 shows day 0 to day 30. The start is the
                    // first measure, not the LogStarted header that FilterFirst30Days uses.
                    if (Aneel.Default.Limit30Days)
                    {
                        var startDate = firstRecordTimestamp.Value;
                        var endDate = startDate.AddDays(30);

                        var finishTime = (DateTime?)lastRecordTimestamp;
                        
                        if (finishTime > endDate)
                        {
                            lastRecordTimestamp = endDate;
                        }
                    }

                    return $"{firstRecordTimestamp} {Utils.StringLocalizavel("Faltas_PreposicaoAte")} {lastRecordTimestamp}";
                }

                var startTime = DataSource.GetProductAreaHeader(ProductHeaderType.LogStarted)?.Data;
                var finishTimeRaw = DataSource.GetProductAreaHeader(ProductHeaderType.LogStopped)?.Data;

                // The fallback uses the LogStarted and LogStopped headers shifted by the blob's
                // time-zone offset. A missing header gives a null value, which shows as empty text
                // on that side of the period.
                firstRecordTimestamp = startTime == null ? default(DateTime?) : Convert.ToDateTime(startTime).Add(DataSource.TimeZoneValue.TimeOffset);
                lastRecordTimestamp = finishTimeRaw == null ? default(DateTime?) : Convert.ToDateTime(finishTimeRaw).Add(DataSource.TimeZoneValue.TimeOffset);

                return $"{firstRecordTimestamp} {Utils.StringLocalizavel("Faltas_PreposicaoAte")} {lastRecordTimestamp}";
            }
        }
        //--- FIRMWARE HERE ---//

        public List<string> P600LegacyFirmware = new List<string>() {"2.2.1i","2.2.0i","2.1.2i","2.1.1i","2.1.0i","2.0.1i","2.0.0i", "1.016","1.015","1.014","1.013","0.9.0i","0.8.0i"};
        /// <summary>
        /// Both firmware lists are compared by exact string equality with the firmware the
        /// equipment reports. A PQ600 whose firmware is not listed counts as IsPQ600G4; a P600
        /// whose firmware is not listed uses the default column layout.
        /// </summary>
        public List<string> PQ600LegacyFirmware = new List<string>() {"0.9.3i","0.9.5i","0.9.4i","0.9.6i","0.9.8i","0.9.9i","0.9.10i","0.9.11i","0.9.12i","0.9.13i","0.9.14i","0.9.15i","1.0.0i","1.0.1i","1.1.0i","1.1.1i","1.1.2i","1.1.4i","1.2.0i"};

        /// <summary>
        /// The order matters. Rows are copied first so FilterFirst30Days can trim them, and the
        /// trimming runs before InitializeLogic so that conversion and merging see only the records
        /// that were kept.
        /// </summary>
        public ANEELDisturbancesReportLogic(SuperBlob blob)
        {
            DataSource = blob;
            _observation = DataSource.Observations.Find(x => x.ObservationType == ObservationType.Disturbances) as DisturbancesObservation;
            _records = new List<LogRecord>();

            _observation.Records.ForEach(x => {
                var newRecord = new LogRecord()
                {
                    Data = x.Data,
                    Index = x.Index,
                    IsValid = x.IsValid,
                    IsVisible = x.IsVisible,
                    TimeStamp = x.TimeStamp
                };

                _records.Add(newRecord);
            });

            ValidateBlob(blob);
            FilterFirst30Days();
            InitializeLogic();
        }

        /// <summary>
        /// True when InitializeLogic does not remove events longer than three minutes.
        /// </summary>
        public bool IsConsideringLongDisturbances => !Aneel.Default.ConsiderarDisturbiosMaxTresMinutos;

        #region Firmware verification
        /// <summary>
        /// AvailableObservations is tested as a bit flag, so other observation bits may also be
        /// set. The blob must contain the Disturbances bit and have State equal to zero, or a
        /// FormatException is thrown.
        /// </summary>
        private void ValidateBlob(SuperBlob blob)
        {
            var hasDisturbancesDataGenerated = (blob.AvailableObservations & ObservationType.Disturbances) == (ObservationType.Disturbances);
            if (!hasDisturbancesDataGenerated || DataSource.State != 0)
            {
                throw new FormatException("Invalid Observation.");
            }
        }

        /// <summary>
        /// Keeps records whose timestamp is at or before LogStarted plus the time-zone offset plus
        /// 30 days, so the boundary is inclusive. With no LogStarted header, or with the setting
        /// off, nothing is removed.
        /// </summary>
        private void FilterFirst30Days()
        {
            if (DataSource != null && Aneel.Default.Limit30Days)
            {
                const int OFFSET = 30;
                var startTimeData = DataSource.GetProductAreaHeader(ProductHeaderType.LogStarted);
                if (startTimeData != null)
                {
                    var startTime = Convert.ToDateTime(startTimeData.Data);
                    startTime = startTime.Add(DataSource.TimeZoneValue.TimeOffset);

                    var endDate = startTime.AddDays(OFFSET);

                    _records.RemoveAll(x => x.TimeStamp > endDate);
                }
            }
        }

        /// <summary>
        /// True for four equipment IDs whatever their firmware, and for a PQ600 whose firmware is
        /// not in the legacy list. It is checked before the two legacy flags in both
        /// ValidateHeaders and ConvertRecords.
        /// </summary>
        public bool IsPQ600G4 => DataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQA700 || DataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQ700 || DataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQ300 || DataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.MQ700 ||  (DataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQ600 && !PQ600LegacyFirmware.Contains(DataSource.EquipmentDescription.Firmware));
        public bool IsP600Legacy => DataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.P600 && P600LegacyFirmware.Contains(DataSource.EquipmentDescription.Firmware);
        public bool IsPQ600Legacy => DataSource.EquipmentDescription.Equipamento.ID == EquipmentUtils.PQ600 && PQ600LegacyFirmware.Contains(DataSource.EquipmentDescription.Firmware);
        #endregion

        /// <summary>
        /// The required columns depend on the layout, checked in the same order ConvertRecords
        /// uses. The default layout does not need tsNow, and the P600 legacy layout needs neither
        /// level nor phase. DistLevelPu is never required, because ConvertRecords stores NaN when
        /// it is missing.
        /// </summary>
        private void ValidateHeaders(Header timeHeader, Header typeHeader, Header startHeader, Header startMsHeader, Header durationHeader, Header levelHeader, Header phaseHeader)
        {
            List<Header> headers;
            if (IsPQ600G4) headers = new List<Header>() { timeHeader, typeHeader, durationHeader, levelHeader, phaseHeader };
            else if (IsP600Legacy) headers = new List<Header>() { timeHeader, typeHeader, startHeader, startMsHeader, durationHeader };
            else if (IsPQ600Legacy) headers = new List<Header>() { timeHeader, typeHeader, startHeader, durationHeader, levelHeader, phaseHeader };
            else headers = new List<Header>() { typeHeader, startHeader, startMsHeader, durationHeader, levelHeader, phaseHeader };
            // A layout that lacks any of its required columns stops construction with an
            // InvalidOperationException.
            var hasInvalidHeaders = headers.Exists(x => x == null);
            if (hasInvalidHeaders)
            {
                throw new InvalidOperationException("Invalid Header.");
            }
        }

        /// <summary>
        /// The steps run in a fixed order. Filters act on the converted list. The connection mode
        /// is read before AggregatePhases because it decides whether that step runs. Phase merging
        /// comes before time merging because AggregateTime refuses to run without it.
        /// </summary>
        private void InitializeLogic()
        {
            ConvertRecords();
            #region Filtros de configurações
            // Shortages are dropped unless the setting says to include them; MaximumInterruption
            // would otherwise report them together with interruptions.
            if (!Aneel.Default.FaltasIncluirInterrup)
            {
                Disturbances.RemoveAll(x => x.Type == DisturbiosPQ600.Shortage);
            }
            if (Aneel.Default.ConsiderarDisturbiosMaxTresMinutos)
            {
                // The comparison is strict, so an event lasting exactly three minutes is kept.
                Disturbances.RemoveAll(x => x.Duration > new TimeSpan(0, 3, 0));
            }
            #endregion
            var udinData = DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceUdin);
            _udin = udinData == null ? (float)Aneel.Default.NominalVoltage : Convert.ToSingle(udinData.Data);
            var connectionMode = DataSource.GetProductAreaHeader(ProductHeaderType.SysConn);
            if (connectionMode != null)
            {
                _connectionMode = (Quantities.SysConn)connectionMode.Data;
            }
            if (Aneel.Default.AggregateByPhase)
            {
                AggregatePhases();
            }
            if (Aneel.Default.AggregateByTime)
            {
                AggregateTime();
            }
        }

        /// <summary>
        /// Column names looked up in the disturbance observation; each header's PositionInRawData
        /// gives the index of that value in a record's Data.
        /// </summary>
        const string hdrTime = "tsNow";
        const string hdrStartMs = "DistStartTimeMs";
        const string hdrID = "DistCatID";
        const string hdrStart = "DistStartTime";
        const string hdrDuration = "DistDuration";
        const string hdrLevel = "DistLevel";
        const string hdrPhase = "DistPhaseID";
        const string hdrLevelPU = "DistLevelPu";

        /// <summary>
        /// Each record becomes one ANEELDisturbance, with its values read by column position. If a
        /// column is missing for the current layout, ValidateHeaders throws before any record is
        /// read.
        /// </summary>
        private void ConvertRecords()
        {
            var timeHeader = _observation.GetHeaderByName(hdrTime);
            var typeHeader = _observation.GetHeaderByName(hdrID);
            var startHeader = _observation.GetHeaderByName(hdrStart);
            var startMsHeader = _observation.GetHeaderByName(hdrStartMs);
            var durationHeader = _observation.GetHeaderByName(hdrDuration);
            var levelHeader = _observation.GetHeaderByName(hdrLevel);
            var phaseHeader = _observation.GetHeaderByName(hdrPhase);
            var levelPUHeader = _observation.GetHeaderByName(hdrLevelPU);
            ValidateHeaders(timeHeader,typeHeader, startHeader, startMsHeader, durationHeader, levelHeader, phaseHeader);
            // The start comes from tsNow for IsPQ600G4; otherwise it is DistStartTime, plus
            // DistStartTimeMs milliseconds when that column exists. The duration is read as
            // seconds times 1e7 ticks, so 0.5 becomes 5,000,000 ticks, or 500 ms. P600 legacy rows
            // get NaN levels and a phase cast from 0.
            Disturbances = _records.ConvertAll(rec => new ANEELDisturbance()
            {
                Start = IsPQ600G4 ? (DateTime)rec.Data[timeHeader.PositionInRawData] : startMsHeader == null ? (DateTime)rec.Data[startHeader.PositionInRawData] : ((DateTime)rec.Data[startHeader.PositionInRawData]).AddMilliseconds((int)rec.Data[startMsHeader.PositionInRawData]),
                Duration = new TimeSpan((long)((float)rec.Data[durationHeader.PositionInRawData] * 1e7f)),
                QuantityLevel = IsP600Legacy ? float.NaN : (float)rec.Data[levelHeader.PositionInRawData],
                QuantityLevelPU = IsP600Legacy ? float.NaN : levelPUHeader == null ? float.NaN : (float)rec.Data[levelPUHeader.PositionInRawData],
                Type = (DisturbiosPQ600)((Utils.EnumObject)rec.Data[typeHeader.PositionInRawData]).Valor,
                Phase = (ANEELDisturbancePhase)(IsP600Legacy ? 0 : (int)((Utils.EnumObject)rec.Data[phaseHeader.PositionInRawData]).Valor)
            });
        }

        #region Output
        /// <summary>
        /// Picks the swell with the highest QuantityLevel for the given phase and event type.
        /// Because a float NaN sorts below every number, a real level wins over NaN. With no match,
        /// it returns a new disturbance with only Phase set, so callers never receive null.
        /// </summary>
        public ANEELDisturbance MaximumSwell(ANEELDisturbancePhase phase, ANEELDisturbanceEventType type)
        {
            ANEELDisturbance leveledDisturbance = Disturbances.Where(x => x.EventType == type && x.Phase == phase && x.Type == DisturbiosPQ600.Swell).OrderByDescending(x => x.QuantityLevel).FirstOrDefault();

            if (leveledDisturbance == null)
            {
                leveledDisturbance = new ANEELDisturbance();
                leveledDisturbance.Phase = phase;
            }

            return leveledDisturbance;
        }
        /// <summary>
        /// Same as MaximumSwell, but over sags, and it takes the lowest QuantityLevel.
        /// </summary>
        public ANEELDisturbance MinimumSag(ANEELDisturbancePhase phase, ANEELDisturbanceEventType type)
        {
            ANEELDisturbance leveledDisturbance = Disturbances.Where(x => x.EventType == type && x.Phase == phase && x.Type == DisturbiosPQ600.Sag).OrderBy(x => x.QuantityLevel).FirstOrDefault();

            if (leveledDisturbance == null)
            {
                leveledDisturbance = new ANEELDisturbance();
                leveledDisturbance.Phase = phase;
            }

            return leveledDisturbance;
        }
        /// <summary>
        /// Counts both interruptions and shortages, ranked by Duration, so the longest event wins
        /// regardless of its level.
        /// </summary>
        public ANEELDisturbance MaximumInterruption(ANEELDisturbancePhase phase, ANEELDisturbanceEventType type)
        {
            ANEELDisturbance leveledDisturbance = Disturbances.Where(x => x.EventType == type && x.Phase == phase && (x.Type == DisturbiosPQ600.Interruption || x.Type == DisturbiosPQ600.Shortage)).OrderByDescending(x => x.Duration).FirstOrDefault();

            if (leveledDisturbance == null)
            {
                leveledDisturbance = new ANEELDisturbance();
                leveledDisturbance.Phase = phase;
            }

            return leveledDisturbance;
        }
        #endregion

        #region Phase Aggregation
        /// <summary>
        /// True only when the DisturbanceMode header says System, meaning the phases were already
        /// merged in the recorded data. A missing header gives false.
        /// </summary>
        public bool HasPhaseAggregation()
        {
            var data = DataSource.GetProductAreaHeader(ProductHeaderType.DisturbanceMode);
            if (data == null) return false;
            return (Quantities.DisturbanceMode)data.Data == Quantities.DisturbanceMode.System;
        }

        /// <summary>
        /// Within each event type, the earliest remaining event is the seed and is changed in
        /// place. Other events merge into it, and everything that joined is removed from the group
        /// before the next round. Sags and swells merge as a union: for example, events at 0–2 s,
        /// 1–4 s and 3.5–5 s chain into one event spanning 0–5 s. Swells keep the highest per-unit
        /// level, and every other type keeps the lowest.
        /// </summary>
        public void AggregatePhases()
        {
            if (HasPhaseAggregation() || Disturbances == null || Disturbances.Count == 0 || _connectionMode == Quantities.SysConn.Delta || _connectionMode == Quantities.SysConn.Delta4W || _connectionMode == Quantities.SysConn.Monofasico)
                return;

            var disturbances = Disturbances;

            List<ANEELDisturbance> newDisturbances = new List<ANEELDisturbance>();

            foreach (var groupDisturbance in disturbances.GroupBy(x => x.Type))
            {
                var groupDisturbances = groupDisturbance.OrderBy(x => x.Start).ToList();
                var discardedDisturbances = new List<ANEELDisturbance>();
                var discardedPhases = new List<ANEELDisturbancePhase>();

                bool hasIterated = true;
                while (hasIterated)
                {
                    if (groupDisturbances.Count == 0) break;

                    ANEELDisturbance currentDisturbance = groupDisturbances.First();

                    // maxEnd grows as events chain for the union case; minEnd shrinks for the
                    // intersection that interruptions use. Both start at the seed's own end.
                    DateTime maxEnd = (DateTime)currentDisturbance.Start + currentDisturbance.Duration.Value;
                    DateTime minEnd = maxEnd;

                    for (int i = 0; i < groupDisturbances.Count; i++)
                    {
                        // Interruptions merge as an intersection instead. Only events starting
                        // before the earliest end so far join. The start moves to the latest start and
                        // the end to the earliest end, giving the time all phases were out together.
                        if (groupDisturbance.Key == DisturbiosPQ600.Interruption)
                        {
                            DateTime end = (DateTime)groupDisturbances[i].Start + groupDisturbances[i].Duration.Value;
                            
                            // The seed sits at index 0 and always meets this test, so it is
                            // counted among the joined phases. For example, phases at 0–10 s, 2–8
                            // s and 3–12 s give a start of 3 s, an earliest end of 8 s and a
                            // duration of 5 s.
                            if (groupDisturbances[i].Start >= currentDisturbance.Start && groupDisturbances[i].Start <= minEnd)
                            {
                                discardedDisturbances.Add(groupDisturbances[i]);
                                discardedPhases.Add(groupDisturbances[i].Phase);

                                if (groupDisturbances[i].Start > currentDisturbance.Start)
                                    currentDisturbance.Start = groupDisturbances[i].Start;

                                if (end < minEnd)
                                    minEnd = end;

                                currentDisturbance.Duration = minEnd - (DateTime)currentDisturbance.Start;

                                if (groupDisturbances[i].QuantityLevelPU < currentDisturbance.QuantityLevelPU) { currentDisturbance.QuantityLevel = groupDisturbances[i].QuantityLevel; currentDisturbance.QuantityLevelPU = groupDisturbances[i].QuantityLevelPU; };
                            }

                            continue;
                        }

                        // The list is sorted by start, so each event that joins can stretch maxEnd
                        // and let a later event join in the same pass. The seed joins as well,
                        // since its start is at or before its own end.
                        if (groupDisturbances[i].Start <= maxEnd)
                        {
                            discardedDisturbances.Add(groupDisturbances[i]);
                            DateTime currMaxEnd = (DateTime)groupDisturbances[i].Start + groupDisturbances[i].Duration.Value;
                            if (currMaxEnd > maxEnd)
                            {
                                maxEnd = currMaxEnd;
                                currentDisturbance.Duration = currMaxEnd - (DateTime)currentDisturbance.Start;
                            }
                            if (groupDisturbance.Key == DisturbiosPQ600.Swell)
                            {
                                if (groupDisturbances[i].QuantityLevelPU > currentDisturbance.QuantityLevelPU) { currentDisturbance.QuantityLevel = groupDisturbances[i].QuantityLevel; currentDisturbance.QuantityLevelPU = groupDisturbances[i].QuantityLevelPU; };
                            }
                            else if (groupDisturbances[i].QuantityLevelPU < currentDisturbance.QuantityLevelPU)
                            {
                                currentDisturbance.QuantityLevel = groupDisturbances[i].QuantityLevel;
                                currentDisturbance.QuantityLevelPU = groupDisturbances[i].QuantityLevelPU;
                            }
                        }
                    }

                    // An interruption is kept only when the connection-mode case is met: star
                    // needs exactly three joined entries covering three distinct phases. Modes
                    // with no case here add no interruption at all.
                    if (currentDisturbance.Type == DisturbiosPQ600.Interruption)
                    {
                        switch (_connectionMode)
                        {
                            case Quantities.SysConn.Estrela:
                                if (discardedPhases.Count == 3 && discardedPhases.Distinct().Count() == 3)
                                {
                                    newDisturbances.Add(currentDisturbance);
                                }
                                break;
                            case Quantities.SysConn.Delta:
                            case Quantities.SysConn.Delta4W:
                                if (discardedPhases.Count == 2 && discardedPhases.Distinct().Count() == 2)
                                {
                                    newDisturbances.Add(currentDisturbance);
                                }
                                break;
                        }

                        foreach (var item in discardedDisturbances)
                        {
                            // The seed now holds the merged span; its own end is maxEnd.
                            DateTime end = item == currentDisturbance ? maxEnd : (DateTime)item.Start + (TimeSpan)item.Duration;
                            // A joined event that lasts past the merged end leaves a remainder
                            // running from the merged end to its own end. In the 0–10, 2–8, 3–12
                            // example this gives 8–10 s and 8–12 s, while the 2–8 s event leaves
                            // nothing.
                            if (end > currentDisturbance.Start + currentDisturbance.Duration)
                            {
                                var newLoosedEvent = new ANEELDisturbance();
                                newLoosedEvent.Type = item.Type;
                                newLoosedEvent.Phase = item.Phase;
                                newLoosedEvent.QuantityLevel = item.QuantityLevel;
                                newLoosedEvent.QuantityLevelPU = item.QuantityLevelPU;
                                newLoosedEvent.Start = currentDisturbance.Start + currentDisturbance.Duration;
                                newLoosedEvent.Duration = end - (DateTime)newLoosedEvent.Start;
                                groupDisturbances.Add(newLoosedEvent);
                            }
                        }
                    }
                    else
                    {
                        newDisturbances.Add(currentDisturbance);
                    }
                    discardedDisturbances.ForEach(x =>
                    {
                        // Removal matches values, not references, so any other event with the same
                        // start, duration, phase and type is removed too. The seed matches on its
                        // changed values, and the new remainders survive because their starts
                        // differ.
                        groupDisturbances.RemoveAll(y => y.Start == x.Start && y.Duration == x.Duration && y.Phase == x.Phase && y.Type == x.Type);
                    });

                    // Remainders go back in start order, so they join the events that follow them.
                    groupDisturbances = groupDisturbances.OrderBy(x => x.Start).ToList();

                    discardedDisturbances.Clear();
                    discardedPhases.Clear();
                    // The loop ends only when every event, including each remainder added back,
                    // has been removed as part of some round.
                    if (groupDisturbances.Count == 0) hasIterated = false;

                }

            }
            // Results from all types are put back in start order, and the flag lets AggregateTime
            // run even without the DisturbanceMode header.
            Disturbances = newDisturbances.OrderBy(x => x.Start).ToList();
            _hasCalculatedPhaseAggregation = true;
        }
        #endregion

        #region Time Aggregation
        private void AggregateTime()
        {
            // An empty list or missing phase merging shows the warning through Utils.ShowError and
            // leaves Disturbances unchanged.
            if (Disturbances == null || Disturbances.Count == 0 || (!HasPhaseAggregation() && !_hasCalculatedPhaseAggregation))
            {
                Utils.ShowError("WARNING_MustHavePhaseAggregation", "");
                return;
            }

            var disturbances = new List<ANEELDisturbance>();
            disturbances.AddRange(Disturbances);

            //Nova mudança na regra de agregação por tempo
            if (Aneel.Default.InterruptionAsSag)
            {
                // The new sags carry the same fields as the interruptions they replace, so they
                // fall into the Sag group below and merge with real sags in the same window.
                var interruptions = disturbances.Where(x => x.Type.HasValue && x.Type.Value == DisturbiosPQ600.Interruption).ToList();

                foreach (var interruption in interruptions)
                {
                    var newSag = new ANEELDisturbance()
                    {
                        Duration = interruption.Duration,
                        Phase = interruption.Phase,
                        QuantityLevel = interruption.QuantityLevel,
                        QuantityLevelPU = interruption.QuantityLevelPU,
                        Start = interruption.Start,
                        Type = DisturbiosPQ600.Sag
                    };

                    disturbances.Remove(interruption);
                    disturbances.Add(newSag);
                }
            }

            var newDisturbances = new List<ANEELDisturbance>();

            foreach (var groupDisturbance in disturbances.GroupBy(x => x.Type))
            {
                var groupDisturbances = groupDisturbance.OrderBy(x => x.Start).ToList();
                var discardedDisturbances = new List<ANEELDisturbance>();

                bool hasIterated = true;
                while (hasIterated)
                {
                    if (groupDisturbances.Count == 0) break;

                    ANEELDisturbance currentDisturbance = groupDisturbances.First();

                    // The window runs three minutes from the seed's start, and an event joins only
                    // if it both starts and ends inside it.
                    var max = currentDisturbance.Start.Value.AddMinutes(3);

                    for (int i = 0; i < groupDisturbances.Count; i++)
                    {
                        DateTime end = (DateTime)groupDisturbances[i].Start + groupDisturbances[i].Duration.Value;
                        // For example, with a seed at 0 s lasting 2 s, an event at 60 s lasting 5
                        // s joins because it ends at 65 s. An event at 170 s lasting 20 s ends at
                        // 190 s, past 180 s, so it stays for a later round.
                        if (groupDisturbances[i].Start >= currentDisturbance.Start && end <= max)
                        {
                            discardedDisturbances.Add(groupDisturbances[i]);

                            // The merged duration becomes the longest single duration that joined,
                            // not the span from the first start to the last end.
                            if (groupDisturbances[i].Duration > currentDisturbance.Duration)
                                currentDisturbance.Duration = groupDisturbances[i].Duration;

                            if (groupDisturbance.Key == DisturbiosPQ600.Swell)
                            {
                                if (groupDisturbances[i].QuantityLevelPU > currentDisturbance.QuantityLevelPU) { currentDisturbance.QuantityLevel = groupDisturbances[i].QuantityLevel; currentDisturbance.QuantityLevelPU = groupDisturbances[i].QuantityLevelPU; };
                            }
                            else if (groupDisturbances[i].QuantityLevelPU < currentDisturbance.QuantityLevelPU)
                            {
                                currentDisturbance.QuantityLevel = groupDisturbances[i].QuantityLevel;
                                currentDisturbance.QuantityLevelPU = groupDisturbances[i].QuantityLevelPU;
                            }
                        }

                    }

                    // Nothing changes the group list during the sweep, so the seed is still first
                    // and is always added here. This removes it even when it lasts longer than
                    // three minutes and so never joined its own window, which would otherwise
                    // leave it to be picked as the seed again forever.
                    if(currentDisturbance == groupDisturbances.First())
                    {
                        discardedDisturbances.Add(groupDisturbances.First());
                    }

                    discardedDisturbances.ForEach(x => 
                    {
                        groupDisturbances.RemoveAll(y => y.Start == x.Start && y.Duration == x.Duration && y.Phase == x.Phase && y.Type == x.Type);
                    });

                    discardedDisturbances.Clear();
                    newDisturbances.Add(currentDisturbance);
                    if (groupDisturbances.Count == 0) hasIterated = false;
                }
            }
            // Each group's merged events are recombined across types in start order, replacing the
            // phase-merged list.
            Disturbances = newDisturbances.OrderBy(x => x.Start).ToList();
        }

        #endregion
    }
}
