/*
 * Holds one logged observation as a list of typed headers and a list of records whose Data arrays
 * are indexed by each header's PositionInRawData. AddHeaders must run before AddRecords, because
 * AddRecords reads Headers[j] to decide how to convert each raw column j. ConvertInterval regroups
 * records into a longer interval through ConcatRecords and keeps the originals in CopyRecords, so
 * the interval can be changed again or restored. PositionInRecord does a binary search by
 * timestamp for GetObject. ObservationTools maps an ObservationType to a new empty instance of the
 * matching subclass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using DorroVik.Log;
using static DorroVik.Utils;
using DorroVik.Firmware;

namespace DorroVik.Data
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Abstract base: subclasses supply the type, the state check and the group-prefix test that
    /// AddHeaders uses.
    /// </summary>
    [Serializable]
    public abstract class ObservationBase
    {
        /// <summary>
        /// Not serialized; both constructors set it to true.
        /// </summary>
        [NonSerialized]
        public bool ShowRecordCount;

        [Obfuscation(Feature = "renaming")]
        public abstract ObservationType ObservationType { get; }

        /// <summary>
        /// Checks observation for duplicated timestamps or unordered timestamps.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public abstract STATE GetState();

        public ObservationBase()
        {
            Records = new List<LogRecord>();
            CopyRecords = new List<LogRecord>();
            Headers = new List<Header>();
            ShowRecordCount = true;
        }

        /// <summary>
        /// Stores the caller's list itself as Records, so later changes such as ConvertInterval
        /// clearing Records act on that same list.
        /// </summary>
        public ObservationBase(List<LogRecord> records)
        {
            Records = records;
            CopyRecords = new List<LogRecord>();
            Headers = new List<Header>();
            ShowRecordCount = true;
        }

        /// <summary>
        /// The getter builds a new list each time, holding only this observation's own type, and
        /// the setter does nothing, so assigning it has no effect unless a subclass overrides it.
        /// </summary>
        public virtual List<ObservationType> DependenciesObservation
        {
            get
            {
                return new List<ObservationType>() { ObservationType };
            }

            set
            {
                //Dependencies not implemented yet
            }
        }

        [Obfuscation(Feature = "renaming")]
        public int ColumnsCount { get; set; }

        [Obfuscation(Feature = "renaming")]
        public int RowsCount { get; set; }

        [Obfuscation(Feature = "renaming")]
        public float LogInterval { get; set; }

        [Obfuscation(Feature = "renaming")]
        public DateTime FirstRegister { get; set; }

        [Obfuscation(Feature = "renaming")]
        public DateTime LastRegister { get; set; }

        [Obfuscation(Feature = "renaming")]
        public int RecordSize { get; set; }

        [Obfuscation(Feature = "renaming")]
        public int ObservationSize { get; set; }

        [Obfuscation(Feature = "renaming")]
        public float FirstLogInterval { get; set; }

        /// <summary>
        /// The setter is private, so outside the constructors Records is only changed through its
        /// contents.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public List<LogRecord> Records
        {
            get;
            private set;
        }

        [Obfuscation(Feature = "renaming")]
        public List<Header> Headers { get; set; }

        /// <summary>
        /// Sample to each inteval is necessary to add a copy of the log in each interval performed,
        /// this log is used to preserve Intervals of energy's values.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public List<LogRecord> CopyRecords { get; set; }

        /// <summary>
        /// Results of GetState; GENERAL_ERROR is kept apart from the small sequential codes.
        /// </summary>
        [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
        public enum STATE
        {
            OK = 0,
            DUPLICATED_TIMESTAMPS = 1,
            UNORDERED_TIMESTAMPS = 2,
            LOW_MEMORY = 3,
            INVALID_BEGINNING = 4,

            GENERAL_ERROR = 0xFFFF
        }

        /// <summary>
        /// Builds Headers from raw codes in data and a definition source, read first as XML and, if
        /// anything in that step throws, as comma-separated text. With bitmaskHeaders, data is a
        /// bitmask of enabled positions and is first turned into a list of codes.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public void AddHeaders(ulong[] data, string headerDefinitions, int headerPos = 0, int labelPos = 1, int namePos = 2, bool bitmaskHeaders = false)
        {
            var dictHeaders = new Dictionary<ulong, Header>();
            try
            {
                var objHeaders = LoadXMLFile.GetDeserializedXML(headerDefinitions, typeof(Headers)) as Headers;
                if (bitmaskHeaders)
                {
                    List<int> posToExclude = new List<int>();
                    //Supondo que toda relacao de bit em hexadecimal esteja diretamente proporcional;
                    //Devido a isso há 8 bits por vetor de hexadecimal; E há 8 posições de hexadecimal por vetor presente em data[]
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Each ulong gives 8 bytes, so 64 bits, and bit b of element i stands for
                        // position i*64+b; for example, a cleared bit 3 in data[1] excludes
                        // position 67.
                        BitArray bits = new BitArray(BitConverter.GetBytes(data[i])); //GetBytes do tipo long retornará vetor byte[8]
                        for (int b = 0; b < bits.Length; b++)
                        {
                            if (!bits.Get(b))
                            {
                                posToExclude.Add((i * 8 * 8) + b);
                            }
                        }
                    }

                    var extensionTs = 1;
                    if (LogInterval < 1)
                        extensionTs++;
                    var rem = objHeaders.Values.Count(x =>
                  {
                      if (x.Prefix != null)
                      {
                          if (!HasPrefix(x.Prefix.Value))
                          {
                              return !posToExclude.Contains(x.Key);
                          }
                      }
                      return false;
                  });

                    // Size is enabled bits plus the special slots minus the prefix-skipped
                    // headers; for one ulong with 60 cleared bits, LogInterval 1 and rem 0, that
                    // gives 64-60+1-0 = 5.
                    ulong[] newData = new ulong[data.Length * 8 * 8 - posToExclude.Count + extensionTs - rem];
                    var diff = 0;
                    for (int i = 0; i < objHeaders.Values.Count; i++)
                    {
                        var h = objHeaders.Values[i];
                        // && binds tighter than ||, so key -2 needs LogInterval < 1, and
                        // non-negative keys need an enabled bit and either no prefix or one this
                        // observation has. diff counts the skipped definitions, so the kept codes
                        // are packed into newData in definition order.
                        if (h.Key == -1 || h.Key == -2 && LogInterval < 1 || h.Key >= 0 && !posToExclude.Contains(h.Key) && (h.Prefix == null || (h.Prefix != null && HasPrefix(h.Prefix.Value))))
                        {
                            newData[i - diff] = (ulong)Convert.ToInt64(h.Code, 16);
                            // Dictionary.Add throws on a repeated code, and that exception also
                            // sends control to the text-file fallback below.
                            dictHeaders.Add((ulong)Convert.ToInt64(h.Code, 16), new Header() { Label = h.Label, Name = h.Name, HexValue = (ulong)Convert.ToInt64(h.Code, 16) });
                        }
                        else
                        {
                            diff++;
                        }
                    }
                    // From here, data holds header codes instead of bitmask words, so the loop
                    // below resolves each slot by code.
                    data = newData;

                }
                else
                {
                    objHeaders.Values.ForEach(x =>
                    {
                        dictHeaders.Add((ulong)Convert.ToInt64(x.Code, 16), new Header() { Label = x.Label, Name = x.Name, HexValue = (ulong)Convert.ToInt64(x.Code, 16) });
                    });
                }
            }
            catch
            {
                // Fallback for any failure above: the dictionary is rebuilt from scratch, and only
                // lines whose header column starts with "0x" are kept, so title or other lines are
                // skipped.
                using (StreamReader sr = new StreamReader(LoadXMLFile.GetStream(headerDefinitions), true))
                {
                    dictHeaders = new Dictionary<ulong, Header>();
                    while (!sr.EndOfStream)
                    {
                        var data2 = sr.ReadLine().Split(',');
                        if (data2[headerPos].StartsWith("0x"))
                        {
                            Header h = new Header() { Label = data2[labelPos], Name = data2[namePos] };
                            h.HexValue = (ulong)Convert.ToInt64(data2[headerPos].Substring(2), 16);
                            dictHeaders.Add(h.HexValue, h);
                        }
                    }
                }
            }

            for (int i = 0; i < data.Length; i++)
            {
                Header value = null;
                // Codes missing from the dictionary take the i-th dictionary entry instead; if i
                // reaches the dictionary size, ElementAt throws.
                if (dictHeaders.ContainsKey(data[i]))
                    value = dictHeaders[data[i]];
                else
                    value = dictHeaders.ElementAt(i).Value;

                // Both positions are the slot index, which AddRecords and the readers use to index
                // each record's Data array.
                value.Position = i;
                value.PositionInRawData = i;

                // This throws partway through the loop, so the headers added before it stay in
                // Headers.
                if (!Themes.ThemeLoader.IsInternalTheme && value.QuantityType == tagquantitytype.ID_QT_RESPONSE)
                    throw new InvalidDataException("Could not have downloaded this invalid header " + value.HexValue.ToString());

                // The first matching test wins, and anything unmatched becomes int; AddRecords
                // converts each cell according to this Type.
                if (Utils.IsHeaderOfTime(value))
                {
                    value.Type = Utils.IsHeaderOfTimePrecision(value) ? typeof(int) : typeof(DateTime);
                }
                else if (Utils.IsHeaderOfValidity(value))
                {
                    value.Type = typeof(ValidRecord);
                }
                else if (Utils.IsHeaderOfFloat(value))
                {
                    value.Type = typeof(float);
                }
                else if (Utils.IsHeaderOfPFCharacteristic(value))
                {
                    value.Type = typeof(MemoriaMassa.MemoriaMassaM500.CaracteristicaFPM500);
                }
                else if (Utils.IsHeaderOfPhase(value))
                {
                    value.Type = typeof(MemoriaMassa.MemoriaMassaM500.FaseM500);
                }
                else if (Utils.IsHeaderOfDisturbanceType(value))
                {
                    value.Type = typeof(MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600);
                }
                else if (Utils.IsHeaderOfDisturbancePhase(value))
                {
                    value.Type = typeof(MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600);
                }
                else if (Utils.IsHeaderOfDisturbanceDurationType(value))
                {
                    value.Type = typeof(MemoriaMassa.MemoriaMassaM500.RecordVoltageEvents);
                }
                else if (Utils.IsHeaderOfIOType(value))
                {
                    value.Type = typeof(MemoriaMassa.MemoriaMassaM500.IOType);
                }
                else if (Utils.IsHeaderOfIOState(value))
                {
                    value.Type = typeof(MemoriaMassa.MemoriaMassaM500.IOState);
                }
                else
                {
                    value.Type = typeof(int);
                }

                // Appends without clearing, so a second call adds to the headers already loaded.
                this.Headers.Add(value);
            }
        }

        protected abstract bool HasPrefix(GroupPrefix prefix);

        [Obfuscation(Feature = "renaming")]
        public Header GetHeaderByName(string name)
        {
            return GetHeaderByName(name, true);
        }

        /// <summary>
        /// Both names are trimmed before comparing, and the case-insensitive form uppercases both.
        /// Only InvalidOperationException is caught; any other exception reaches the caller.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public Header GetHeaderByName(string name, bool caseSensitive)
        {
            try
            {
                return caseSensitive ?
                    this.Headers.FirstOrDefault(x => x.Name.Trim() == name.Trim()) :
                    this.Headers.FirstOrDefault(x => x.Name.ToUpper().Trim() == name.ToUpper().Trim());
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public bool HasHeader(string name, bool caseSensitive = true)
        {
            return GetHeaderByName(name, caseSensitive) != null;
        }

        public bool HasHeader(Log.Header header)
        {
            // A null header gives false, and the lookup is always case-sensitive.
            return header != null && HasHeader(header.Name);
        }

        [Obfuscation(Feature = "renaming")]
        public List<object> GetAllObjects(Log.Header header)
        {
            return GetAllObjects(header, false);
        }

        /// <summary>
        /// Collects the header's column from each record, skipping invalid records when asked and
        /// any record whose first Data item is not a DateTime, so the result can be shorter than
        /// Records. A null header gives an empty list.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public List<object> GetAllObjects(Log.Header header, bool onlyValidRecords)
        {
            int count = Records.Count;
            var result = new List<object>(count);

            if (header != null)
            {
                int pos = header.PositionInRawData;
                for (int i = 0; i < count; ++i)
                {
                    if (!onlyValidRecords || Records[i].IsValid)
                    {
                        if (Records[i].Data[0] is DateTime)
                            result.Add(Records[i].Data[pos]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Binary search that expects recs in ascending timestamp order and returns the exact
        /// match's index or null. Example with timestamps t0..t4, looking for t3: i=2, t2&lt;t3 so
        /// min=3, then i=(4+3)/2=3, which matches.
        /// </summary>
        internal int? PositionInRecord(DateTime dt, List<LogRecord> recs = null)
        {
            if (recs == null)
                recs = Records;

            if (recs.Count == 0)
                return null;

            int min = 0;
            int max = recs.Count - 1;
            int i = (max - min) / 2;

            LogRecord rec = recs[i];
            while ((rec.TimeStamp != dt) && (min <= max))
            {
                if (rec.TimeStamp > dt)
                    max = i - 1;
                else
                    min = i + 1;

                i = (max + min) / 2;
                rec = recs[i];
            }

            return (rec.TimeStamp == dt) ? (int?)i : null;
        }

        /// <summary>
        /// Regroups records into newInterval seconds; it returns early when there are no records,
        /// no interval, or the interval is unchanged.
        /// </summary>
        protected internal virtual void ConvertInterval(float newInterval, bool? isLogBindedEnergy = null, int? equipId = null, int? nominalFrequency = null)
        {
            if (Records.Count == 0 || LogInterval == 0 || newInterval == this.LogInterval)
                return;

            // The remainder is taken in decimal so float steps divide cleanly; for example 0.6 %
            // 0.2 gives 0, while 0.5 with a base of 0.2 throws.
            if (((decimal)newInterval % (decimal)FirstLogInterval) != (decimal)0)
                throw new ArgumentException("New interval must be multiple of the original one");

            // CopyRecords is filled only once, so each later conversion is rebuilt from the
            // original-interval records, not from records already merged.
            if (CopyRecords.Count == 0)
                CopyRecords.AddRange(Records);


            Records.Clear();
            // Going back to the original interval restores the saved records and empties
            // CopyRecords.
            if (newInterval == FirstLogInterval)
            {
                this.Records.AddRange(this.CopyRecords);
                this.CopyRecords.Clear();
            }
            else
            {
                int newRespEnergyPos = (int)(decimal)(newInterval / FirstLogInterval);
                var sortedCopyRecs = this.CopyRecords.OrderByDescending(x => x.TimeStamp).ToList();
                DateTime lastReg = sortedCopyRecs.First().TimeStamp;
                // Walks back from the newest timestamp in windows (lastReg - newInterval,
                // lastReg]. With 60 s records from 00:01 to 00:10 and newInterval 300, the windows
                // are (00:05,00:10] and then (00:00,00:05], each with 5 records, and the loop
                // stops once lastReg is before the oldest record.
                while (lastReg >= sortedCopyRecs.Last().TimeStamp)
                {
                    List<LogRecord> concatRecordsResp = sortedCopyRecs.SkipWhile(x => x.TimeStamp > lastReg).
                        TakeWhile(x => x.TimeStamp > lastReg.AddSeconds(-newInterval)).
                        Reverse().ToList();

                    // An empty window gives null from ConcatRecords and adds nothing.
                    var concat = ConcatRecords(concatRecordsResp, concatRecordsResp.Count != newRespEnergyPos, isLogBindedEnergy);
                    if (concat != null)
                        this.Records.Add(concat);

                    lastReg = lastReg.AddSeconds(-newInterval);
                }
                // Windows are built newest first, so reversing restores ascending order for
                // PositionInRecord.
                this.Records.Reverse();
            }

            //Restore each copy of EnergyAct/ReactiveLag to uncompromise the system
            if (isLogBindedEnergy == false && this.Records.Count > 0 && this.CopyRecords.Count > 0)
            {
                // Puts the first original record's energy values back into the first merged
                // record, for each header measuring energy.
                var respEnergyHeaders = this.Headers.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_ENERGY).ToList();
                foreach (var respEnergyHeader in respEnergyHeaders)
                {
                        this.Records[0].Data[respEnergyHeader.PositionInRawData] = this.CopyRecords[0].Data[respEnergyHeader.PositionInRawData];

                }
            }

            LogInterval = newInterval;
            RowsCount = this.Records.Count;
            // For example 10 headers and 100 rows give (10*4)*(2+100) = 4080.
            ObservationSize = (Headers.Count * 4) * (2 + RowsCount);

            // With no records left, both bounds become DateTime.MinValue.
            if (Records.Count > 0)
            {
                FirstRegister = Records[0].TimeStamp;
                LastRegister = Records[Records.Count - 1].TimeStamp;
            }
            else
            {
                FirstRegister = DateTime.MinValue;
                LastRegister = DateTime.MinValue;
            }
        }

        protected internal virtual void ConvertInterval(float newInterval)
        {
            this.ConvertInterval(newInterval, null, null, null);
        }

        /// <summary>
        /// Concat all the records in each collumn that will have the same interval
        /// </summary>
        /// <param name="toConcat">List of records to concat each data in each collumn</param>
        /// <param name="invalidate">If it is true does not consider if all Records are valid, so the concatenated record is invalid</param>
        /// <param name="isLogBindedEnergy">true or false to consider when Energy type must be considered</param>
        /// <returns></returns>
        private LogRecord ConcatRecords(List<LogRecord> toConcat, bool invalidate, bool? isLogBindedEnergy)
        {
            // Builds one value per header through ConcatenatedRecord. The result is valid only if
            // every input is valid and invalidate is false, and visible if any input is visible.
            // It takes the timestamp of the last, newest input, and its Index is the Records count
            // at the time of the call.
            if (toConcat == null || toConcat.Count == 0)
                return null;

            List<object> newData = new List<object>();
            Headers.ForEach(header =>
            {
                newData.Add(ConcatenatedRecord.GetConcatenatedRecord(toConcat, header, isLogBindedEnergy));
            });

            var validResult = true;
            var visibleResult = false;
            toConcat.ForEach(rec => {
                validResult &= rec.IsValid;
                visibleResult |= rec.IsVisible;
            });

            return new LogRecord()
            { IsVisible = visibleResult, IsValid = validResult && !invalidate, TimeStamp = toConcat[toConcat.Count - 1].TimeStamp, Index = Records.Count, Data = newData.ToArray() };
        }

        /// <summary>
        /// Converts the raw grid row by row for RowsCount rows and ColumnsCount columns, so the
        /// grid and Headers must cover at least those sizes. Rows whose first cell is null are
        /// skipped, and each converted cell is set to null, which empties the caller's grid.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public void AddRecords(Object[,] data, Log.TimeZoneInfo timeZoneInfo)
        {
            for (int i = 0; i < this.RowsCount; i++)
            {
                if (data[i, 0] != null)
                {
                    LogRecord rec = new LogRecord() { Index = i, Data = new object[ColumnsCount] };
                    for (int j = 0; j < this.ColumnsCount; j++)
                    {
                        Log.Header header = this.Headers[j];
                        var obj = data[i, j];
                        if (obj == null)
                            rec.Data[j] = double.NaN;
                        else if (header.Type == typeof(float))
                            rec.Data[j] = PnPAL.DataConversionHub.HexToFloat(obj);
                        else if (header.Type == typeof(DateTime))
                        {
                            // Both date paths add the time zone offset plus one hour when
                            // IsDaylightTime is set; the 8-bit physical type reads the cell as a
                            // long.
                            if(header.PhysicalType != tagphysicaltype.ID_PHYS_TYPE_UNS_INTEGER8)
                                rec.Data[j] = PnPAL.DataConversionHub.HexToDateTime(obj).Add(timeZoneInfo.TimeOffset.Add(new TimeSpan(timeZoneInfo.IsDaylightTime ? 1 : 0, 0, 0)));
                            else
                                rec.Data[j] = PnPAL.DataConversionHub.LongHexToDateTime((long)obj).Add(timeZoneInfo.TimeOffset.Add(new TimeSpan(timeZoneInfo.IsDaylightTime ? 1 : 0, 0, 0)));

                            // Only the "tsNow" column sets the record's TimeStamp, which
                            // ConvertInterval and PositionInRecord rely on.
                            if (header.Name == "tsNow")
                            {
                                rec.TimeStamp = (DateTime)rec.Data[j];
                            }
                        }
                        else if (header.Type == typeof(int))
                            rec.Data[j] = PnPAL.DataConversionHub.HexToInt(obj);
                        else
                        {
                            // Validity values keep only their top and bottom bytes. Enum columns
                            // must hold a uint here, or the casts throw.
                            if (header.Type == typeof(ValidRecord))
                                obj = (uint)obj & 0xFF0000FF;

                            EnumObject enumObject = new EnumObject() { Tipo = header.Type, NomeEnumeracao = Enum.GetName(header.Type, (int)(uint)obj), NomeLocalizacao = Utils.StringLocalizavel("ENUM_" + Enum.GetName(header.Type, (int)(uint)obj)), Valor = (UInt32)obj };
                            rec.Data[j] = enumObject;
                        }

                        if (header.Type == typeof(ValidRecord))
                        {
                            // A set bit 0 in the validity column marks the record invalid.
                            if (((rec.Data[j] as EnumObject).Valor & 1u) != 0) //Invalid = 0x00000001,
                                rec.IsValid = false;
                        }
                        else if (header.Name == "tsNow" && obj is uint)
                        {
                            // A raw tsNow of 0 or 0xFFFFFFFF also marks the record invalid.
                            if ((uint)obj == 0 || (uint)obj == 0xFFFFFFFF)
                                rec.IsValid = false;
                        }

                        data[i, j] = null;
                    }
                    this.Records.Add(rec);
                }
            }
        }

        /// <summary>
        /// Reads by record index and throws if it is out of range.
        /// </summary>
        public object GetObject(Header header, int recordIndex)
        {
            return this.Records[recordIndex].Data[header.PositionInRawData];
        }

        /// <summary>
        /// Returns null when no record has exactly this timestamp.
        /// </summary>
        public object GetObject(Header header, DateTime dt)
        {
            int? recPos = PositionInRecord(dt);
            if (recPos == null)
                return null;

            return this.Records[recPos.Value].Data[header.PositionInRawData];
        }

        /// <summary>
        /// Only the lists and the two counts are reset; the interval, size and register dates keep
        /// their values.
        /// </summary>
        public void Clear()
        {
            this.Headers.Clear();
            this.Records.Clear();
            this.CopyRecords.Clear();
            this.RowsCount = 0;
            this.ColumnsCount = 0;
        }
    }


    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public static class ObservationTools
    {
        /// <summary>
        /// Factory that maps each listed ObservationType to a new empty observation; any other
        /// value throws.
        /// </summary>
        public static ObservationBase AsObservationBase(this ObservationType type)
        {
            switch (type)
            {
                case ObservationType.Measures:
                    return new MeasureObservation();
                case ObservationType.Harmonics:
                    return new HarmonicsObservation();
                case ObservationType.Flicker:
                    return new FlickerObservation();
                case ObservationType.Disturbances:
                    return new DisturbancesObservation();
                case ObservationType.Waveform:
                    return new WaveformObservation();
                case ObservationType.Cycle:
                    return new CycleObservation();
                case ObservationType.Inrush:
                    return new InrushObservation();
                case ObservationType.Demand:
                    return new DemandObservation();
                case ObservationType.Interharmonics:
                    return new InterharmonicsObservation();
                case ObservationType.Unbalance:
                    return new UnbalanceObservation();
                case ObservationType.MainsSignalling3s:
                    return new MainsSignalling3sObservation();
                case ObservationType.MainsSignalling200ms:
                    return new MainsSignalling200msObservation();
                case ObservationType.Rvc:
                    return new RVCObservation();

                case ObservationType.Measures3s:
                    return new MeasureObservation3s();
                case ObservationType.Harmonics3s:
                    return new HarmonicsObservation3s();
                case ObservationType.Interharmonics3s:
                    return new InterharmonicsObservation3s();
                case ObservationType.Unbalance3s:
                    return new UnbalanceObservation3s();

                case ObservationType.Measures200ms:
                    return new MeasureObservation200ms();
                case ObservationType.Harmonics200ms:
                    return new HarmonicsObservation200ms();
                case ObservationType.Interharmonics200ms:
                    return new InterharmonicsObservation200ms();
                case ObservationType.Unbalance200ms:
                    return new UnbalanceObservation200ms();

                case ObservationType.Frequency:
                    return new FrequencyObservation();
                case ObservationType.IO:
                    return new IoObservation();

                default:
                    throw new Exception("Unexpected Observation Type");
            }
        }

        /// <summary>
        /// Usado para converter as datas de cadagens;
        /// </summary>
        public static Log.TimeZoneInfo LocalTimeZoneInfo = new Log.TimeZoneInfo()
        {
            IsDaylightTime = false,
            TimeOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now)
        };
    }
}
