/*
 * Downloads logged records from the device behind P600Equip and turns them into grids for
 * observation objects: measures (index 0), harmonics (1) and power outages (3).
 * SetCurrentObservation re-reads the area info register and rebuilds _quantityList. The order of
 * that list fixes the byte layout EvaluateColumns parses and the column and header order that
 * CreateRawHeaders and EvaluateVirtualColumns produce. StartDownload sizes each observation
 * through LoadObservationInfo. A BackgroundWorker then runs RunDownload per observation, which
 * fetches records in blocks, decodes them into _partialData and appends computed columns. These
 * methods share the current observation, area, quantity list, grid and step counter as fields, so
 * every read depends on the observation selected last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using PnPAL;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Data;
using static DorroVik.Utils;
using DorroVik.Properties;
using IMS;
using RegIMSLegacy = PnPAL.Register.RegVELLENOLegacy;

namespace DorroVik.Log.Sockets
{
    /// <summary>
    /// Every member that loads a register goes through P600Equip, so it must be set first. Its
    /// Protocol is cast to ModbusP600 in many places, and any other protocol type throws
    /// InvalidCastException there.
    /// </summary>
    public class P600LogDownload : ILogDownload, INotifyPropertyChanged
    {
        /// <summary>
        /// These are keys into P600Equip.Registers. After LoadRegister, the bytes are read from the
        /// register's Response and decoded by fixed offsets.
        /// </summary>
        public const string Func30Address2 = "LOG_STATUS";
        /// <summary>
        /// AreaCount reads byte 4 of this register's response as the number of areas.
        /// </summary>
        public const string Func30Address3 = "QuantAreas";

        /// <summary>
        /// FreeMemory reads bytes 3 to 6 of this response as one big-endian integer.
        /// </summary>
        public const string Func30Address150 = "Mem_Livre";

        /// <summary>
        /// Offsets read from this response: 5-6 record count, 7-8 interval, 9-10 and 31-32 for TC,
        /// 11-14 TP, 17-18 quantity bit mask, 19-26 area name, 35-36 wiring.
        /// </summary>
        public const string Func30Address200 = "InfoArea";
        /// <summary>
        /// Returns the single record chosen beforehand with SetCurrentRecord. It is used for first
        /// and last timestamps, for the record-count probe and for the per-record download path.
        /// </summary>
        public const string Func30Address400 = "Descarrega_Um_Registro";
        
        /// <summary>
        /// Returns the number of records set with SetCurrentBlockSize, starting at the
        /// SetCurrentRecord record. RunDownload slices the response into TamanhoRespostaEnd400-byte
        /// chunks, one per record.
        /// </summary>
        public const string Func30Address600 = "DescarregaBloco";

        /// <summary>
        /// ReadEnergyOutage decodes this outage table in ten-byte slots starting at byte 3.
        /// </summary>
        public const string Func30Address800 = "FaltasDeEnergia";
        /// <summary>
        /// Only MemorySize uses these two keys: it sets the first to 1 around the six-register read
        /// of the second, then sets it back to 0.
        /// </summary>
        public const string mbEnableMemory = "HabAfericao";
        public const string mbInfoMemoria = "InfoMemoria[0]";

        /// <summary>
        /// Twenty is the number of ten-byte slots ReadEnergyOutage walks, at offsets 3, 13, … 193.
        /// </summary>
        public const int NumeroFaltasEnergiaP600 = 20;

        /// <summary>
        /// EvaluateColumns switches on these kinds to decide how many bytes a group takes and how
        /// to scale them. EvaluateVirtualColumns and SkipUnusedQuantities also switch on them.
        /// </summary>
        public enum P600QuantityGroupType
        {
            DateTime = 0,
            VoltageV = 1,
            VoltageU = 2,
            Frequency = 3,
            MaxMinVoltageV = 4,
            MaxMinVoltageU = 5,
            Current = 6,
            MaxMinCurrent = 7,
            PowerFactor = 8,
            MaxMinPowerFactor = 9,
            Power = 10,
            Energy = 11,
            THDVoltage = 12,
            THDCurrent = 13,
            HarmonicsVoltage = 14,
            HarmonicsCurrent = 15,
            EnergyOutage = 16,
            RecordValidation = 17
        }
        /// <summary>
        /// Decoded from InfoArea bytes 35-36. If the value matches neither member, GetColumnCount
        /// adds no voltage group and no max/min voltage group.
        /// </summary>
        public enum P600WiringType
        {
            Delta = 0xFF00,
            Triangle = 0x0000
        }

        /// <summary>
        /// Describes one block of a logged record. GetColumnCount builds these from the device's
        /// bit mask, and the decoder, header builder and computed-column pass all walk the same
        /// list.
        /// </summary>
        public class P600QuantityGroup
        {
            public P600QuantityGroupType Identifier { get; set; }
            /// <summary>
            /// Number of grid columns the group fills. It is also the number of consecutive
            /// header-file keys taken from StartingIndex.
            /// </summary>
            public int ColumnCount { get; set; }
            /// <summary>
            /// Bytes this group adds to one record's response. Summed, these give
            /// TamanhoRespostaEnd400, the chunk size used to slice block responses.
            /// </summary>
            public int TotalByteCount { get; set; }
            /// <summary>
            /// -1 for DateTime, which every observation includes, and 0, 1 or 3 for measures,
            /// harmonics or outages, matching GetP600ObservationIndex.
            /// </summary>
            public int ObservationType { get; set; }
            /// <summary>
            /// Header-file key of the group's first column. EvaluateVirtualColumns also orders
            /// groups by it to find where a group's columns start.
            /// </summary>
            public int StartingIndex { get; set; }
            
            private List<int> _virtualColumns;
            /// <summary>
            /// Header-file keys of computed columns. These columns are appended after all real
            /// columns, in list order, and EvaluateVirtualColumns fills them.
            /// </summary>
            public List<int> VirtualColumns
            {
                get
                {
                    // A null backing field gives a fresh empty list that is not stored, so callers
                    // can count or iterate without a null check. To give a group virtual columns,
                    // assign a list.
                    if (_virtualColumns == null) return new List<int>();
                    return _virtualColumns;
                }
                set
                {
                    _virtualColumns = value;
                }
            }

        }

        /// <summary>
        /// ReadEnergyOutage builds these from one ten-byte table slot, using a year taken from the
        /// first logged record.
        /// </summary>
        public class P600EnergyOutage
        {
            public DateTime OutageStart {get;set;}
            public DateTime OutageEnd {get;set;}
        }

        /// <summary>
        /// RunDownload sets this to true before choosing between per-record and block reads.
        /// </summary>
        public bool isBlockDownload { get; set; }
        /// <summary>
        /// Called with the exception once timeout retries run out, or on any other error. True
        /// means retry the same record or block with a fresh retry budget; false or no handler
        /// cancels the download.
        /// </summary>
        public CanResumeLogDownloadDelegate CanResumeLogDownloadHandler { get; set; }

        /// <summary>
        /// The reported value is _stepCounter scaled to parts per million of half the step total
        /// passed to StartDownload.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        public event EventHandler DownloadStarted;
        public event DownloadFinishedEventHandler DownloadFinished;
        public event EventHandler DownloadCancelled;

        /// <summary>
        /// Budget per record or block in RunDownload. Each attempt and each timeout both spend one,
        /// so a block gets two timeout attempts before the resume handler is asked.
        /// </summary>
        private const int TIMEOUT_RETRY_COUNT = 3;
        /// <summary>
        /// Records per DescarregaBloco request. Rows beyond a multiple of 50 are fetched in one
        /// smaller trailing request.
        /// </summary>
        private const int BLOCKSIZE = 50;

        /// <summary>
        /// Ordered quantity groups for the area's current configuration. GetColumnCount clears and
        /// refills it on every observation switch.
        /// </summary>
        private List<P600QuantityGroup> _quantityList = new List<P600QuantityGroup>();

        /// <summary>
        /// Created anew by each StartDownload call. RunDownload polls its CancellationPending and
        /// reports progress through it.
        /// </summary>
        private BackgroundWorker _downloadDataThread;

        /// <summary>
        /// Counts decoded or computed cells across the whole download and feeds progress. Only
        /// StartDownload resets it.
        /// </summary>
        private int _stepCounter;
        private DateTime _startDateTime;
        private int _rowsCount;
        private int _columnsCount;
        /// <summary>
        /// Grid of rows by columns for the current observation, holding real columns first and then
        /// virtual ones. EvaluateColumns writes one row per record.
        /// </summary>
        private object[,] _partialData;
        /// <summary>
        /// Temporary buffer used only while _partialData is shrunk by one row.
        /// </summary>
        private object[,] _trimmedData;
        /// <summary>
        /// Observation index 0, 1 or 3. Many reads branch on 3, where outage data comes from a
        /// different register.
        /// </summary>
        private int _currentObservation;
        private float _TP;

        private P600WiringType _wiringType;
        /// <summary>
        /// Stored one-based: the CurrentArea setter adds 1 to the value it is given.
        /// </summary>
        private int _currentArea = 0;
        private bool _isDownloading = false;
        private bool _isDownloadCancelled = false;

        public P600LogDownload()
        {
        }

        public DorroVik.Core.EquipP600 P600Equip { get; set; }

        /// <summary>
        /// Used only to find the datalog header file path, in CreateRawHeaders and when headers are
        /// added to an observation.
        /// </summary>
        public DorroVik.Core.Meter Equipment
        {
            get;
            set;
        }

        /// <summary>
        /// GetColumnCount sets this from InfoArea bytes 11-14. EvaluateColumns multiplies voltage
        /// and max/min voltage readings by it.
        /// </summary>
        public float TP
        {
            get;
            set;
        }

        /// <summary>
        /// GetColumnCount sets this. EvaluateColumns multiplies current and max/min current
        /// readings by it.
        /// </summary>
        public float TC
        {
            get;
            set;
        }

        /// <summary>
        /// Besides storing the index, this re-reads InfoArea and rebuilds _quantityList. Every
        /// switch therefore costs a register read and refreshes TP, TC, the wiring type and the
        /// response size.
        /// </summary>
        private void SetCurrentObservation(int i)
        {
            _currentObservation = i;
            GetColumnCount();
        }

        /// <summary>
        /// Loads InfoArea, then refreshes TP, TC and the wiring type. It rebuilds _quantityList
        /// from the quantity bit mask, stores the per-record response size on the protocol, and
        /// returns the column count for the current observation.
        /// </summary>
        private int GetColumnCount()
        {
            P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address200]);
            byte[] response = ((RegIMSLegacy)P600Equip.Registers[Func30Address200]).Response;

            // Big-endian 16-bit mask: each tested bit adds one quantity group.
            int nVar = (response.ElementAt(17) << 8) + response.ElementAt(18);

            //TP
            _TP = BitConverter.ToSingle(response.SubArray(11, 4).ToArray().Reverse().ToArray(), 0);
            TP = _TP;

            // Bytes 9-10 give a raw value and bytes 31-32 pick the divisor: a raw 500 becomes TC
            // 5.0 when that second field is below 500, and 50.0 otherwise.
            if ((response.ElementAt(31) << 8) + response.ElementAt(32) < 500)
                TC = ((response.ElementAt(9) << 8) + response.ElementAt(10))/100f;
            else
                TC = ((response.ElementAt(9) << 8) + response.ElementAt(10))/10f;

            _wiringType = (P600WiringType)((response.ElementAt(35) << 8) + response.ElementAt(36));

            ((ModbusP600)P600Equip.Protocol).InfoGrandezasGravadas = nVar;

            // DateTime and EnergyOutage are added on every rebuild. The rest depend on nVar bits
            // and, for voltages, on the wiring type.
            _quantityList.Clear();
            // The 13 bytes cover the 3 header bytes EvaluateColumns skips plus the 10 it steps
            // after the timestamp. The group always becomes column 0.
            _quantityList.Add(new P600QuantityGroup(){Identifier = P600QuantityGroupType.DateTime, ObservationType = -1, TotalByteCount = 13, ColumnCount = 1, StartingIndex = 0});
            // StartingIndex is left at 0. The response size excludes this group, and its 4 columns
            // plus DateTime make the five outage columns built in RunDownload and
            // CreateRawHeaders.
            _quantityList.Add(new P600QuantityGroup(){Identifier = P600QuantityGroupType.EnergyOutage, ObservationType = 3, TotalByteCount = 5, ColumnCount = 4});

            // Add order sets the byte order EvaluateColumns parses and the grid and header column
            // order. A new group must sit in the list where its bytes sit in the record.
            if ((nVar & 0x100) != 0)
            {
                if(_wiringType == P600WiringType.Delta)
                {
                    // Key 14 is the header of the three-phase average that EvaluateVirtualColumns
                    // appends for this group.
                    _quantityList.Add(new P600QuantityGroup(){Identifier = P600QuantityGroupType.VoltageU, ObservationType = 0, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 11, VirtualColumns = new List<int>() { 14 }});
                }
                else if (_wiringType == P600WiringType.Triangle)
                {
                    _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.VoltageV, ObservationType = 0, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 1, VirtualColumns = new List<int>() { 4 } });
                }
               
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.Frequency, ObservationType = 0, TotalByteCount = 2, ColumnCount = 1, StartingIndex = 21 });
                // EvaluateColumns reads this group from the same word as Frequency and steps four
                // bytes, so the 8 + 2 above already covers its bytes. StartingIndex 311 sorts it
                // after every other group.
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.RecordValidation, ObservationType = 0, TotalByteCount = 0, ColumnCount = 1, StartingIndex = 311});
            }
            if ((nVar & 0x200) != 0)
            {
                if(_wiringType == P600WiringType.Delta)
                _quantityList.Add(new P600QuantityGroup(){Identifier = P600QuantityGroupType.MaxMinVoltageU, ObservationType = 0, TotalByteCount = 14, ColumnCount = 6, StartingIndex = 15});
                else if (_wiringType == P600WiringType.Triangle)
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.MaxMinVoltageV, ObservationType = 0, TotalByteCount = 14, ColumnCount = 6, StartingIndex = 5 });

            }
            if ((nVar & 0x400) != 0)
            {
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.Current, ObservationType = 0, TotalByteCount = 10, ColumnCount = 4, StartingIndex = 22, VirtualColumns = new List<int>(){ 26 } });
            }
            if ((nVar & 0x800) != 0)
            {
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.MaxMinCurrent, ObservationType = 0, TotalByteCount = 14, ColumnCount = 6, StartingIndex = 27});

            }
            if ((nVar & 0x1000) != 0)
            {
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.PowerFactor, ObservationType = 0, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 33 });

            }
            if ((nVar & 0x2000) != 0)
            {
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.MaxMinPowerFactor, ObservationType = 0, TotalByteCount = 14, ColumnCount = 6, StartingIndex = 37 });

            }
            if ((nVar & 0x4000) != 0)
            {
                // Seven keys, one per column EvaluateVirtualColumns writes for Power, in the order
                // pf, S_a, S_b, S_c, P_t, Q_t, S_t.
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.Power, ObservationType = 0, TotalByteCount = 26, ColumnCount = 6, StartingIndex = 43, VirtualColumns = new List<int>(){ 36, 49, 50, 51, 52, 53, 54 } });

            }
            if ((nVar & 0x8000) != 0)
            {
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.Energy, ObservationType = 0, TotalByteCount = 26, ColumnCount = 6, StartingIndex = 55});

            }
            if ((nVar & 0x01) != 0)
            {
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.THDVoltage, ObservationType = 1, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 61 });
            }
            // Bit 0x04 is tested before 0x02, so THDCurrent precedes HarmonicsVoltage in the list
            // and in the parsed record.
            if ((nVar & 0x04) != 0)
            {
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.THDCurrent, ObservationType = 1, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 64 });
            }
            if ((nVar & 0x02) != 0)
            {
                // 170 bytes = 3 phases × 14 four-byte words + 2 check bytes. 120 columns = 3 × (13
                // words × 3 fields + 1).
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.HarmonicsVoltage, ObservationType = 1, TotalByteCount = 170, ColumnCount = 120, StartingIndex = 67 });
            }
            if ((nVar & 0x08) != 0)
            {
                _quantityList.Add(new P600QuantityGroup() { Identifier = P600QuantityGroupType.HarmonicsCurrent, ObservationType = 1, TotalByteCount = 170, ColumnCount = 120, StartingIndex = 187 });

            }

            ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd400 = _quantityList
                                                                        .Where(x => x.ObservationType != 3)
                                                                        .Sum(x => x.TotalByteCount) + 2;

            // Just before this, the response size was set to the non-outage byte totals plus 2:
            // nVar 0x0500 with Delta wiring gives 13 + 8 + 2 + 0 + 10 + 2 = 35. For observation 0,
            // the same case returns 1 + 3 + 1 + 1 + 4 real plus 2 virtual = 12 columns.
            return _quantityList
                .Where(x => x.ObservationType == _currentObservation || x.ObservationType == -1)
                                                                        .Sum(x => x.ColumnCount) +
                _quantityList.Where(x => x.ObservationType == _currentObservation || x.ObservationType == -1).Select(x => x.VirtualColumns.Count()).Sum();
        }

        /// <summary>
        /// Reads the stored count for the current observation, then confirms it by decoding the
        /// last record. If that fails, it steps the count down until a record decodes.
        /// </summary>
        private int GetRecordCount()
        {
            int tries = 3;
            bool lastRegisterRead = false;

            int readRecord;
            if (_currentObservation != 3)
            {
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address200]);
                byte[] response = ((RegIMSLegacy)P600Equip.Registers[Func30Address200]).Response;

                // Big-endian record count from InfoArea bytes 5-6.
                readRecord = (response.ElementAt(5) << 8) | (response.ElementAt(6));
            }
            else
            {
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address800]);
                byte[] response = ((RegIMSLegacy)P600Equip.Registers[Func30Address800]).Response;
                // The outage count is however many filled slots ReadEnergyOutage finds. That call
                // also switches observations, leaving observation 3 selected.
                readRecord = ReadEnergyOutage(response).Count();

            }
            if (readRecord != 0)
            {
                while (tries > 0 && !lastRegisterRead)
                {
                    try
                    {
                        // Each failed probe lowers the count by one. With a count of 100, if
                        // record 100 fails to load or has date bytes that form no valid DateTime
                        // but 99 decodes, the result is 99.
                        GetLastRegister(readRecord);
                        lastRegisterRead = true;
                    }
                    catch
                    {
                        tries--;
                        readRecord--;
                    }
                }

                // After three failed probes it throws NullReferenceException, which
                // LoadObservationInfo lets pass to its caller.
                if (lastRegisterRead) return readRecord;
                else
                    throw new NullReferenceException();

            }
            else
            {
                // A count of zero is returned without probing.
                return readRecord;
            }
        }
        
        /// <summary>
        /// Outage slots carry no year, so the year comes from the first record of the measures area
        /// or, failing that, the harmonics area. Observation 3 is selected again on every return.
        /// </summary>
        private List<P600EnergyOutage> ReadEnergyOutage(byte[] response)
        {
            int year;

            List<P600EnergyOutage> energyOutageList = new List<P600EnergyOutage>();
            // Switching observation rebuilds _quantityList. The record count and first-record
            // reads below run against that observation.
            SetCurrentObservation(0);
            if (GetRecordCount() > 0 )
            {
                year = GetFirstRegister().Year;
            }
            else
            {
                SetCurrentObservation(1);
                if (GetRecordCount() > 0)
                {
                    year = GetFirstRegister().Year;
                }
                else
                {
                    // With no records in either area there is no year, so the result is an empty
                    // list.
                    SetCurrentObservation(3);
                    return energyOutageList;
                }
            }
           
           // All callers here run with observation 3 selected, so this restores their state and
           // the matching quantity list.
           SetCurrentObservation(3);



            byte[] valRegister = response.ToArray();
            
            // Slot layout: day, month, hour, minute, second of the start, then the same five for
            // the end. For example, bytes 15, 6, 13, 45, 0 give day 15, month 6, 13:45:00.
            for (int j = 3; j < 203; j += 10)
            {
                // A zero day byte marks the first empty slot and ends the table.
                if (valRegister[j] == 0)
                    return Enumerable.Reverse(energyOutageList).ToList();


                var dtStart = new DateTime(year, valRegister[j + 1], valRegister[j]
                                          , valRegister[j + 2], valRegister[j + 3]
                                          , valRegister[j + 4]);

                var dtEnd = new DateTime(year, valRegister[j + 6], valRegister[j + 5]
                                          , valRegister[j + 7], valRegister[j + 8]
                                          , valRegister[j + 9]);

                energyOutageList.Add(new P600EnergyOutage(){OutageStart = dtStart, OutageEnd = dtEnd});
            }
            // Reversed, so the last filled slot comes first. GetFirstRegister takes element 0 and
            // GetLastRegister takes the final element.
            return Enumerable.Reverse(energyOutageList).ToList();
        }

        /// <summary>
        /// Record numbers start at 1: GetFirstRegister asks for 1, GetLastRegister for the record
        /// count, and block reads for 50 × block + 1.
        /// </summary>
        private void SetCurrentRecord(int record)
        {
            ((ModbusP600)P600Equip.Protocol).SetRegister(record);
        }

        private void SetCurrentBlockSize(int blockSize)
        {
            ((ModbusP600)P600Equip.Protocol).SetBlockSize(blockSize);
        }
        
        /// <summary>
        /// For observations 0 and 1 it returns the timestamp of record 1. For observation 3 it
        /// returns the start of the first outage in the reversed list.
        /// </summary>
        private DateTime GetFirstRegister()
        {
            byte[] response;
            if (_currentObservation != 3)
            {
                SetCurrentRecord(1);
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address400]);

                response = ((RegIMSLegacy)P600Equip.Registers[Func30Address400]).Response;

                // Response bytes 3 to 8 hold hour, minute, second, day, month and a year offset: a
                // year byte of n gives 2000 + n. Invalid fields make the DateTime constructor
                // throw ArgumentOutOfRangeException.
                return new DateTime(2000 + response.ElementAt(8), response.ElementAt(7), response.ElementAt(6)
                                             , response.ElementAt(3), response.ElementAt(4), response.ElementAt(5));
            }
            P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address800]);

            response = ((RegIMSLegacy)P600Equip.Registers[Func30Address800]).Response;
            List<P600EnergyOutage> energyOutageData = ReadEnergyOutage(response);
            if (energyOutageData.Count() > 0)
            {
                return energyOutageData.ElementAt(0).OutageStart;
            }
            // With no outages this returns the default DateTime (DateTime.MinValue).
            return new DateTime();
        }

        /// <summary>
        /// Same decoding as GetFirstRegister, but for the record numbered recordCount. For outages
        /// recordCount is ignored, and the final list element, from the slot at byte offset 3, is
        /// used.
        /// </summary>
        private DateTime GetLastRegister(int recordCount)
        {
            byte[] response;
            if (_currentObservation != 3)
            {
                SetCurrentRecord(recordCount);
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address400]);

                response = ((RegIMSLegacy)P600Equip.Registers[Func30Address400]).Response;

                return new DateTime(2000 + response.ElementAt(8), response.ElementAt(7), response.ElementAt(6)
                                             , response.ElementAt(3), response.ElementAt(4), response.ElementAt(5));
            }
            P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address800]);

            response = ((RegIMSLegacy)P600Equip.Registers[Func30Address800]).Response;
            List<P600EnergyOutage> energyOutageData = ReadEnergyOutage(response);
            if (energyOutageData.Count() > 0)
            {
                return energyOutageData.ElementAt(energyOutageData.Count() - 1).OutageStart;
            }
            return new DateTime();
        }

        /// <summary>
        /// Returns one 64-bit header per grid column, in grid order: real columns group by group,
        /// then virtual columns group by group. Outages use five fixed values.
        /// </summary>
        private ulong[] CreateRawHeaders()
        {
            uint[,] headers;

            if (_currentObservation != 3)
            {
                // Same filter as EvaluateColumns and RunDownload use, so the header count matches
                // the grid width.
                var currentList = _quantityList.Where(x => x.ObservationType == -1 || x.ObservationType == _currentObservation);
                headers = new uint[currentList.Sum(x => x.ColumnCount)
                                    + currentList.Select(x => x.VirtualColumns.Count()).Sum(), 2];

                // The header file is read as text lines of index and hex value. A line starting
                // with "INDEX" is skipped.
                var file = new StreamReader(LoadXMLFile.GetStream(Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders)), true);
                var dictionary = new Dictionary<int, ulong>();

                while (!file.EndOfStream)
                {
                    var line = file.ReadLine();

                    if (!line.StartsWith("INDEX"))
                    {
                        string[] splittedLine = line.Split(",".ToCharArray());
                        if (splittedLine.Length > 0)
                        {
                            // The value text drops its first two characters before hex parsing. A
                            // repeated index makes Dictionary.Add throw ArgumentException, and a
                            // key missing later throws KeyNotFoundException.
                            dictionary.Add(int.Parse(splittedLine[0]), Convert.ToUInt64(splittedLine[1].Substring(2), 16));
                        }
                    }
                }
                file.Close();

                // Real columns take StartingIndex, StartingIndex + 1, …; for example, VoltageU at
                // 11 with 3 columns uses keys 11, 12, 13.
                int rowCounter = 0;
                for (int i = 0; i < currentList.Count(); i++)
                {
                    var q = currentList.ElementAt(i);
                    for (int j = 0; j < q.ColumnCount; j++)
                    {
                        headers[rowCounter, 0] = (uint)(dictionary[q.StartingIndex + j]);
                        headers[rowCounter, 1] = (uint)(dictionary[q.StartingIndex + j] >> 32);
                        rowCounter++;
                    }
                }

                // Virtual headers follow every real header, matching EvaluateVirtualColumns, which
                // writes computed columns from the first column after the real ones.
                for (int i = 0; i < currentList.Count(); i++)
                {
                    var q = currentList.ElementAt(i);
                    if (q.VirtualColumns != null)
                    {
                        for (int j = 0; j < q.VirtualColumns.Count(); j++)
                        {
                            headers[rowCounter, 0] = (uint)(dictionary[q.VirtualColumns[j]]);
                            headers[rowCounter, 1] = (uint)(dictionary[q.VirtualColumns[j]] >> 32);
                            rowCounter++;
                        }
                    }
                }
            }
            else
            {
                // One row per outage column, in the order RunDownload fills them.
                headers = new uint[5, 2];

                var rawHeaderData = new ulong[]
                {
                    138010119265,
                    30635936882,
                    30636461152,
                    142305578088,
                    570643286
                };


                for (int i = 0; i < 5; i++)
                {
                    headers[i, 0] = (uint)(rawHeaderData[i]);
                    headers[i, 1] = (uint)(rawHeaderData[i] >> 32);
                }
            }

            // Each header was split into low and high 32-bit halves, and this rejoins them into
            // the original 64-bit value.
            var listOfHeaders = new ulong[headers.Length / 2];

            for (int i = 0; i < listOfHeaders.Length; i++)
            {
                listOfHeaders[i] = ((ulong)headers[i, 1] << 32) + headers[i, 0];
            }

            return listOfHeaders;
        }

        /// <summary>
        /// For observations 0 and 1 the interval is InfoArea bytes 7-8 divided by 4, so a raw 60
        /// gives 15. Outages report 1.
        /// </summary>
        private float AreaInterval()
        {
            if (_currentObservation != 3)
            {
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address200]);

                byte[] response = ((RegIMSLegacy)P600Equip.Registers[Func30Address200]).Response;

                return ((response.ElementAt(7) << 8) | (response.ElementAt(8)))/4f;
            }
            if(_currentObservation == 3)
            {
                return 1;
            }
            else
            {
                return 0;
            }


        }

        /// <summary>
        /// Refreshes the quantity list from the device for the current observation. Measures and
        /// harmonics are offered only when some group of that type is recorded; disturbances are
        /// always offered.
        /// </summary>
        public List<ObservationBase> ObservationList
        {
            get
            {
                this.GetColumnCount();
                List<ObservationBase> observationList = new List<ObservationBase>();

                if (_quantityList.Where(x => x.ObservationType == 0).Count() > 0)
                {
                    observationList.Add(new MeasureObservation());
                }

                if (_quantityList.Where(x => x.ObservationType == 1).Count() > 0)
                {
                    observationList.Add(new HarmonicsObservation());
                }
                // Always added: EnergyOutage is in every rebuilt list.
                observationList.Add(new DisturbancesObservation());


                return observationList;
            }
        }

        /// <summary>
        /// Takes seven bytes: hour, minute, second, day, month, year and quarter-seconds. For
        /// example, a last byte of 2 gives 500 ms, and a year byte of 107 gives 2007 because only
        /// its last two digits count.
        /// </summary>
        private DateTime GenerateDateTime(byte[] dateTimeValues)
        {
            var hour = dateTimeValues.ElementAt(0);
            var minute = dateTimeValues.ElementAt(1);
            var second = dateTimeValues.ElementAt(2);
            var day = dateTimeValues.ElementAt(3);
            var month = dateTimeValues.ElementAt(4);
            var year = dateTimeValues.ElementAt(5)%100 + 2000;
            var millisecond = dateTimeValues.ElementAt(6)*250;

            return new DateTime(year, month, day, hour, minute, second, millisecond);
        }

        /// <summary>
        /// Returns how many response bytes the measure groups occupy, so harmonics decoding can
        /// jump past them after the timestamp. Each count must equal what EvaluateColumns consumes
        /// for that group.
        /// </summary>
        private int SkipUnusedQuantities(List<P600QuantityGroup> list)
        {
            var measures = list
                .Where(x => x.ObservationType == -1 || x.ObservationType == 0);

            int skipCount = 0;
            foreach (P600QuantityGroup q in measures)
            {
                switch (q.Identifier)
                {
                    // Voltage's 6 plus Frequency's 4 make 10 bytes, the same as the 8 + 2 + 0
                    // those two groups and RecordValidation declare.
                    case P600QuantityGroupType.VoltageV:
                    case P600QuantityGroupType.VoltageU:
                        skipCount = skipCount + 6;
                        break;
                    case P600QuantityGroupType.Frequency:
                        skipCount = skipCount + 4;
                        break;
                    case P600QuantityGroupType.MaxMinVoltageV:
                    case P600QuantityGroupType.MaxMinVoltageU:
                        skipCount = skipCount + 14;
                        break;
                    case P600QuantityGroupType.Current:
                        skipCount = skipCount + 10;
                        break;
                    case P600QuantityGroupType.MaxMinCurrent:
                        skipCount = skipCount + 14;
                        break;
                    case P600QuantityGroupType.PowerFactor:
                        skipCount = skipCount + 8;
                        break;
                    case P600QuantityGroupType.MaxMinPowerFactor:
                        skipCount = skipCount + 14;
                        break;
                    case P600QuantityGroupType.Power:
                        skipCount = skipCount + 26;
                        break;
                    case P600QuantityGroupType.Energy:
                        skipCount = skipCount + 26;
                        break;
                }
            }

            return skipCount;
        }

        /// <summary>
        /// Fills the virtual columns of the first recordCount rows from already decoded real
        /// columns. Writing starts at the first column after all real ones and follows list order,
        /// the same order CreateRawHeaders uses.
        /// </summary>
        private object[,] EvaluateVirtualColumns(object[,] data,
                                                IEnumerable<P600QuantityGroup> quantities,
                                                int recordCount)
        {
            var evalList = quantities.Where((x) =>
            { return x.VirtualColumns.Count > 0; });

            // Total real columns, which is also the index of the first virtual column because
            // columns are numbered from 0.
            var columnCount = quantities.Sum((x) => { return x.ColumnCount; });

            foreach (var item in evalList)
            {
                // The sum of columns of groups with a lower StartingIndex, plus 1. The +1 stands
                // for RecordValidation's column, which sits before Current and Power in the row
                // but has index 311. For example, Current after DateTime, Voltage and Frequency
                // gets 1 + 3 + 1 + 1 = 6.
                var startColumn = quantities.Where((x) => { return x.StartingIndex < item.StartingIndex; })
                                            .Sum((x) => { return x.ColumnCount; })
                                            + 1;

                switch (item.Identifier)
                {
                    // Voltage comes before RecordValidation, so the +1 makes startColumn its
                    // second phase. The average is therefore taken over startColumn - 1 to
                    // startColumn + 1.
                    case P600QuantityGroupType.VoltageU:
                    case P600QuantityGroupType.VoltageV:
                        for (int l = 0; l < recordCount; l++)
                        {
                            data[l, columnCount] = (uint)DataConversionHub.FloatToHex(
                                (DataConversionHub.HexToFloat(data[l, startColumn]) +
                                    DataConversionHub.HexToFloat(data[l, startColumn + 1]) +
                                        DataConversionHub.HexToFloat(data[l, startColumn - 1])) /
                                                                                                                            3);
                            _stepCounter++;
                        }
                        columnCount++;
                        break;
                    // Averages the first three of Current's four columns.
                    case P600QuantityGroupType.Current:
                        for (int l = 0; l < recordCount; l++)
                        {
                            data[l, columnCount] = (uint)DataConversionHub.FloatToHex(
                                (DataConversionHub.HexToFloat(data[l, startColumn]) +
                                    DataConversionHub.HexToFloat(data[l, startColumn + 1]) +
                                        DataConversionHub.HexToFloat(data[l, startColumn + 2])) /
                                                                                                                            3);
                            _stepCounter++;
                        }
                        columnCount++;
                        break;
                    // The first three columns are taken as P per phase and the next three as Q.
                    // With P = 3 and Q = 4 on each phase, S_a = 5, S_t = 15, P_t = 9, Q_t = 12 and
                    // pf = 0.6, which becomes -0.6 if the signs of P_t and Q_t differ.
                    case P600QuantityGroupType.Power:
                        for (int l = 0; l < recordCount; l++)
                        {
                            var S_a = (float)Math.Sqrt(Math.Pow(DataConversionHub.HexToFloat(data[l, startColumn]), 2) + Math.Pow(DataConversionHub.HexToFloat(data[l, startColumn + 3]), 2));
                            var S_b = (float)Math.Sqrt(Math.Pow(DataConversionHub.HexToFloat(data[l, startColumn + 1]), 2) + Math.Pow(DataConversionHub.HexToFloat(data[l, startColumn + 4]), 2));
                            var S_c = (float)Math.Sqrt(Math.Pow(DataConversionHub.HexToFloat(data[l, startColumn + 2]), 2) + Math.Pow(DataConversionHub.HexToFloat(data[l, startColumn + 5]), 2));
                            var P_t = DataConversionHub.HexToFloat(data[l, startColumn]) + DataConversionHub.HexToFloat(data[l, startColumn + 1]) + DataConversionHub.HexToFloat(data[l, startColumn + 2]);
                            var Q_t = DataConversionHub.HexToFloat(data[l, startColumn + 3]) + DataConversionHub.HexToFloat(data[l, startColumn + 4]) + DataConversionHub.HexToFloat(data[l, startColumn + 5]);
                            var S_t = S_a + S_b + S_c;

                            // If all inputs are zero, 0/0 gives NaN, which passes the cap
                            // unchanged.
                            var pf = Math.Abs(P_t / S_t);
                            if (pf > 1) pf = 1;

                            //avoid that the signal is not calculated properly.
                            if ((P_t * Q_t) < 0)
                                pf = pf * (-1);

                           data[l, columnCount] = (uint)DataConversionHub.FloatToHex(pf);
                           data[l, columnCount + 1] = (uint)DataConversionHub.FloatToHex(S_a);
                           data[l, columnCount + 2] = (uint)DataConversionHub.FloatToHex(S_b);
                           data[l, columnCount + 3] = (uint)DataConversionHub.FloatToHex(S_c);

                            data[l, columnCount + 4] = (uint)DataConversionHub.FloatToHex(P_t);
                            data[l, columnCount + 5] = (uint)DataConversionHub.FloatToHex(Q_t);
                            data[l, columnCount + 6] = (uint)DataConversionHub.FloatToHex(S_t);
                            _stepCounter += 7;
                        }
                        columnCount = columnCount + 7;
                        break;
                    // Only Voltage, Current and Power have virtual columns. Giving another group
                    // virtual columns needs a case here, otherwise this throws.
                    default:
                        throw new Exception("Invalid quantity type (P600).");
                }
            }
            return data;
        }

        /// <summary>
        /// Maps to the ObservationType values used in _quantityList. Disturbances map to 3,
        /// matching EnergyOutage, and any other type throws.
        /// </summary>
        private int GetP600ObservationIndex(ObservationType obsType)
        {
            switch (obsType)
            {
                case ObservationType.Measures:
                    return 0;
                case ObservationType.Harmonics:
                    return 1;
                case ObservationType.Disturbances:
                    return 3;
                default:
                    throw new Exception("Unexpected observation type.");
            }
        }

        public int CurrentArea
        {
            get
            {
                return _currentArea;
            }
            set
            {
                // The setter takes a zero-based area and stores and sends it one-based: setting 0
                // makes the getter return 1 and passes 1 to SetArea. RunDownload therefore
                // reselects the same area with _currentArea - 1.
                _currentArea = value + 1;
                ((ModbusP600)P600Equip.Protocol).SetArea(value + 1);
            }
        }

        public string AreaName
        {
            get
            {
                // Re-reads InfoArea on every access.
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address200]);
                byte[] response = ((RegIMSLegacy)P600Equip.Registers[Func30Address200]).Response;

                string name = string.Empty;
                // Bytes 19 to 26 become eight characters, one per byte, and any padding bytes are
                // kept in the name.
                for (int i = 19; i <= 26; i++)
                {
                    name += ((char)response.ElementAt(i)).ToString();
                }
                return name;
            }
        }

        public int AreaCount
        {
            get
            {
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address3]);
                return ((RegIMSLegacy)P600Equip.Registers[Func30Address3]).Response.ElementAt(4);
            }
        }

        public int FreeMemory
        {
            get
            {
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address150]);
                byte[] response = ((RegIMSLegacy)P600Equip.Registers[Func30Address150]).Response;

                return (response.ElementAt(3) << 24) +
                        (response.ElementAt(4) << 16) +
                        (response.ElementAt(5) << 8) +
                        response.ElementAt(6);
            }
        }

        public int MemorySize
        {
            get
            {
                // The enable register is set before the six-register read and cleared after it.
                P600Equip.Registers[mbEnableMemory].Value = 1;
                P600Equip.Protocol.LoadRegisters(mbInfoMemoria, null, 6);
                var regs = P600Equip.Protocol.GetRegisters(mbInfoMemoria, 6);
                // The size is regs[2] in the high half and regs[3] in the low half: for example, 1
                // and 0 give 65536.
                int memSize = (int)regs[2] << 16 | (int)regs[3];
                P600Equip.Registers[mbEnableMemory].Value = 0;
                return memSize;
            }
        }

        public TimeZoneInfo TimeZoneValue
        {
            // Returns a new instance on every read. DoWork passes it to AddRecords.
            get { return new TimeZoneInfo(); }
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                // DownloadStarted fires only when the value changes from false to true and there
                // are subscribers. PropertyChanged fires on every set, including the false set
                // from the worker thread in DoWork.
                if (!_isDownloading && value && DownloadStarted != null)
                {
                    _isDownloading = value;
                    DownloadStarted(this, new EventArgs());
                }
                else
                {
                    _isDownloading = value;
                }

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDownloading"));
                }
            }
        }

        public bool IsDownloadFinished
        {
            get;
            set;
        }

        public bool IsDownloadCancelled
        {
            get { return _isDownloadCancelled; }
            // Every set to true raises DownloadCancelled, even if the value was already true.
            // Setting false raises nothing.
            set
            {
                _isDownloadCancelled = value;
                if (value)
                {
                    if (DownloadCancelled != null)
                        DownloadCancelled(this, new EventArgs());
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OpenArea()
        {
            
        }

        public void CloseArea()
        {
            
        }

        /// <summary>
        /// Observation info is loaded synchronously on the calling thread before the worker starts.
        /// That fixes each grid's size, and register errors surface to the caller.
        /// </summary>
        public void StartDownload(int steps, IEnumerable<ObservationType> observations)
        {
            var obsList = observations.Select(x => LoadObservationInfo(x)).ToList();

            _stepCounter = 0;
            // The total is halved before scaling: passing 2000 steps with _stepCounter at 500
            // reports 500 × 1000000 / 1000 = 500000.
            steps /= 2;
            _startDateTime = DateTime.Now;
            IsDownloadCancelled = false;
            IsDownloading = true;

            _downloadDataThread = new BackgroundWorker();
            _downloadDataThread.WorkerReportsProgress = true;
            _downloadDataThread.WorkerSupportsCancellation = true;
            _downloadDataThread.DoWork += (_downloadDataThread_DoWork);
            _downloadDataThread.RunWorkerCompleted += (_downloadDataThread_RunWorkerCompleted);
            // The progress value is read from _stepCounter directly, not from the worker's
            // argument. BackgroundWorker raises this through the synchronization context captured
            // at RunWorkerAsync.
            _downloadDataThread.ProgressChanged += (src, e) =>
                                                    {
                                                        if (ProgressChanged != null)
                                                            ProgressChanged(src, new ProgressChangedEventArgs((int)(_stepCounter * 1000000f / steps), null));
                                                    };
            _downloadDataThread.RunWorkerAsync(obsList);

        }

        /// <summary>
        /// An exception thrown in DoWork arrives as e.Error and is reported as a cancellation.
        /// Otherwise completion is reported as finished or cancelled, depending on
        /// IsDownloadCancelled.
        /// </summary>
        private void _downloadDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
           
                if (e.Error != null)
                {
                    // Setting IsDownloadCancelled to true raises DownloadCancelled through its
                    // setter.
                    IsDownloading = false;
                    IsDownloadCancelled = true;
                }
                else if (DownloadFinished != null && !IsDownloadCancelled)
                {
                    // Reached only when DownloadFinished has subscribers and no cancellation was
                    // flagged. Without subscribers, IsDownloadFinished stays false.
                    IsDownloadFinished = true;
                    DownloadFinished(this, new DownloadFinishedEventArgs(e.Result as List<ObservationBase>, null));
                }
                else if (DownloadCancelled != null && IsDownloadCancelled)
                {
                    DownloadCancelled(this, new EventArgs());
                }
        }

        /// <summary>
        /// Processes the observations one at a time: it selects each one, builds headers, downloads
        /// and converts rows, then attaches them. A null grid, produced when cancellation is
        /// pending, stops the whole run with e.Cancel.
        /// </summary>
        void _downloadDataThread_DoWork(object sender, DoWorkEventArgs e)
        {
            var obsList = e.Argument as List<ObservationBase>;

            foreach (var obs in obsList)
            {
                // Selecting the observation rebuilds _quantityList, which the header, download and
                // decoding steps below all read.
                SetCurrentObservation(GetP600ObservationIndex(obs.ObservationType));

                var rawHeaders = CreateRawHeaders();

                if (rawHeaders == null)
                {
                    e.Cancel = true;
                    return;
                }

                // Headers must be added before records so the observation's columns line up with
                // the grid.
                obs.AddHeaders(rawHeaders, Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders), 1, 2, 3, false);

                // Returns null only when cancellation was pending at a retry-loop check.
                var data = RunDownload(obs) as object[,];

                if (data == null)
                {
                    e.Cancel = true;
                    return;
                }

                obs.AddRecords(data, TimeZoneValue);
            }
            _downloadDataThread.ReportProgress(_stepCounter);
            e.Result = obsList;
            // This runs on the worker thread, so PropertyChanged for IsDownloading is raised
            // there.
            IsDownloading = false;
        }

        /// <summary>
        /// Allocates the grid from the sizes LoadObservationInfo computed, including virtual
        /// columns. It decodes outages directly or reads records in blocks with retries, then fills
        /// the virtual columns.
        /// </summary>
        private object RunDownload(ObservationBase obs)
        {
            int error=0;
            IsDownloadFinished = false;
            _rowsCount = 0;
            // RowsCount and ColumnsCount come from LoadObservationInfo. Rows dropped below are
            // subtracted from both _rowsCount and obs.RowsCount.
            _rowsCount = obs.RowsCount;
           
            _columnsCount = 0;
            _columnsCount = obs.ColumnsCount;

            var timeout = false;
            _partialData = new object[_rowsCount, _columnsCount];

            if (_currentObservation == 3)
            {
                // Outages are read again here rather than reused from sizing, so ElementAt throws
                // if fewer slots are filled now than were counted.
                P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address800]);
                byte[] response = ((RegIMSLegacy)P600Equip.Registers[Func30Address800]).Response;
                List<P600EnergyOutage> energyOutageData = ReadEnergyOutage(response);
                for (int i = 0; i < _rowsCount; i++)
                {
                    var ene = energyOutageData.ElementAt(i);
                    // Column order matches the five fixed outage headers. For example, an outage
                    // from 10:00:00 to 10:02:30 stores a duration of 150 seconds.
                    _partialData[i, 0] = DataConversionHub.DateTimeToLongHex(ene.OutageStart);
                    _partialData[i, 1] = (uint)DataConversionHub.DateTimeToHex(ene.OutageStart);
                    _partialData[i, 2] = 0u;
                    _partialData[i, 3] = (uint)DataConversionHub.FloatToHex((float)ene.OutageEnd.Subtract(ene.OutageStart).TotalSeconds); //Duracao
                    _partialData[i, 4] = 4u; //Resolucao
                    _stepCounter += 5;
                }
            }
            else
            {
                int timeoutCount = TIMEOUT_RETRY_COUNT;
                isBlockDownload = true;

                if (!isBlockDownload)
                {
                    // Per-record path: record i + 1 is fetched alone, and a retry repeats the same
                    // i by decrementing it before the loop increments it.
                    for (int i = 0; i < _rowsCount; i++)
                    {

                        try
                        {
                            if (_downloadDataThread.CancellationPending)
                            {
                                return null;
                            }
                            // After a failure, the area count is read, the same area is reselected
                            // and the observation is set again before the record is retried.
                            if (timeout)
                            {
                                timeoutCount--;
                                var areacount = AreaCount;
                                CurrentArea = _currentArea - 1;
                                SetCurrentObservation(_currentObservation);
                            }
                            else
                            {
                                // Success resets the budget, so each record gets its own retries.
                                timeoutCount = TIMEOUT_RETRY_COUNT;
                            }
                            timeout = false;

                            P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address400]);
                            SetCurrentRecord(i + 1);
                            P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address400]);
                            var bytes = ((RegIMSLegacy)P600Equip.Registers[Func30Address400]).Response.ToArray();
                            _downloadDataThread.ReportProgress(_stepCounter);

                            EvaluateColumns(i, bytes);
                        }
                        catch (Exception ex)
                        {
                            // A timeout with budget left repeats the record. Since the next pass
                            // spends one more, a record gets three attempts in all.
                            if (ex is System.TimeoutException && timeoutCount > 0)
                            {
                                i--;
                                timeout = true;
                                timeoutCount--;
                                
                            }
                            else if (CanResumeLogDownloadHandler != null && CanResumeLogDownloadHandler(ex))
                            {
                                i--;
                                timeout = true;
                                timeoutCount = TIMEOUT_RETRY_COUNT;


                            }
                            else
                            {
                                // CancelDownload makes CancellationPending true, and break ends
                                // the record loop. The partial grid still goes through the
                                // virtual-column pass.
                                CancelDownload();
                                timeout = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // For example, 120 rows give two full blocks of 50 and a trailing request of
                    // 20 starting at record 101.
                    var block_cnt = _rowsCount / BLOCKSIZE;
                    var block_cnt_rem = _rowsCount % BLOCKSIZE;

                    for (int block = 0; block < block_cnt; block++)
                   {
                       // Starting with timeout true means each block's first attempt also
                       // reselects the area and observation.
                       timeout = true;
                       timeoutCount = TIMEOUT_RETRY_COUNT;
                       while (timeout)
                       {

                           try
                           {
                               if (_downloadDataThread.CancellationPending)
                               {
                                   return null;
                               }
                               if (timeout)
                               {
                                   // Budget trace: 3 becomes 2 on the first attempt, 1 after a
                                   // timeout, and 0 on the second attempt, so a second timeout
                                   // goes to the resume handler.
                                   timeoutCount--;
                                   var areacount = AreaCount;
                                   CurrentArea = _currentArea - 1;
                                   SetCurrentObservation(_currentObservation);
                               }
                               else
                               {
                                   timeoutCount = TIMEOUT_RETRY_COUNT;
                               }
                               timeout = false;
                               
                               // Block size and expected response length must be set before the
                               // record number and load, because the protocol uses them to read
                               // the reply.
                               SetCurrentBlockSize(BLOCKSIZE);

                               int responseSize = ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd400;
                               ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd600 = ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd400 * BLOCKSIZE;

                               // Block b starts at record 50 × b + 1 because record numbers start
                               // at 1.
                               SetCurrentRecord((BLOCKSIZE * block) + 1);
                               P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address600]);
                               var bytes = ((RegIMSLegacy)P600Equip.Registers[Func30Address600]).Response.ToArray();
                               _downloadDataThread.ReportProgress(_stepCounter);

                               // Byte offset of the current record within the block response.
                               int k = 0;

                               for (int i = 0; i < BLOCKSIZE; i++)
                               {
                                   // Records after a dropped one, in this or an earlier block,
                                   // move up a row, so rows stay contiguous.
                                   int index = i + (BLOCKSIZE * block)  - error;                                
                                   try
                                   {
                                       // Each chunk starts with the same three header bytes
                                       // EvaluateColumns skips, because the response size counts
                                       // them in DateTime's 13.
                                       EvaluateColumns(index, Utils.SubArray<byte>(bytes, k, responseSize));
                                   }
                                   catch (PnPAL.Protocol.Modbus.CRCLegacyException)
                                   {
                                       // A failed CRC drops the record. If it was the final row,
                                       // the grid is rebuilt one row shorter and LastRegister is
                                       // re-read. Otherwise the grid keeps its size, and rows past
                                       // _rowsCount stay unset.
                                       if (_rowsCount == index+1)
                                       {
                                           _trimmedData = new object[_rowsCount-1,_columnsCount];
                                           // Array.Copy on two-dimensional arrays copies in
                                           // row-major order, so this count takes exactly the
                                           // first _rowsCount - 1 full rows.
                                           Array.Copy(_partialData, _trimmedData, _columnsCount * (_rowsCount - 1)); //_partialData is bigger than _rowsCount
                                           _partialData = new object[_rowsCount - 1, _columnsCount];
                                           Array.Copy(_trimmedData, _partialData, _columnsCount * (_rowsCount - 1));
                                           obs.LastRegister = GetLastRegister(_rowsCount - 1);
                                       }
                                       // The next record is written at the same row and overwrites
                                       // any columns the failed one filled.
                                       error++;
                                       _rowsCount--;
                                       obs.RowsCount--;
                                   }
                                   k += responseSize;
                               }
                           }
                           catch (Exception ex)
                           {
                               // Any exception other than a CRC failure, including one from
                               // decoding, retries the whole block, and the rows of this block are
                               // written again.
                               if (ex is System.TimeoutException && timeoutCount > 0)
                               {
                                   timeout = true;
                                   timeoutCount--;

                               }
                               else if (CanResumeLogDownloadHandler != null && CanResumeLogDownloadHandler(ex))
                               {
                                   timeout = true;
                                   timeoutCount = TIMEOUT_RETRY_COUNT;
                               }
                               else
                               {
                                   // break leaves only this block's retry loop. The next block's
                                   // first check sees CancellationPending and returns null.
                                   CancelDownload();
                                   timeout = false;
                                   break;
                               }
                           }
                       }
                   }
                   // Trailing records that do not fill a whole block. Unlike full blocks, these
                   // re-request a record that fails its CRC before dropping it.
                   if (block_cnt_rem > 0)
                   {

                       timeout = true;
                       timeoutCount = TIMEOUT_RETRY_COUNT;
                       while (timeout)
                       {
                           try
                           {
                               if (_downloadDataThread.CancellationPending)
                               {
                                   return null;
                               }
                               if (timeout)
                               {
                                   timeoutCount--;
                                   var areacount = AreaCount;
                                   CurrentArea = _currentArea - 1;
                                   SetCurrentObservation(_currentObservation);
                               }
                               else
                               {
                                   timeoutCount = TIMEOUT_RETRY_COUNT;
                               }
                               timeout = false;

                               // The protocol's block size and response length are set to the
                               // remainder, so the reply holds exactly block_cnt_rem records.
                               SetCurrentBlockSize(block_cnt_rem);

                               int responseSize = ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd400;
                               ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd600 = ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd400 * block_cnt_rem;

                               SetCurrentRecord((block_cnt * BLOCKSIZE) + 1);
                               P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address600]);
                               var bytes = ((RegIMSLegacy)P600Equip.Registers[Func30Address600]).Response.ToArray();

                               int k = 0;
                                for (int i = 0; i < block_cnt_rem; i++)
                                {
                                int index = i + (BLOCKSIZE * block_cnt) - error;
                               
                                   try
                                   {
                                       EvaluateColumns(index, Utils.SubArray<byte>(bytes, k, responseSize));
                                   }
                                   catch (PnPAL.Protocol.Modbus.CRCLegacyException ex)
                                   {
                                       // The failed record is fetched again alone, up to three
                                       // times, and written to the same row.
                                       int retry = 3;
                                       _stepCounter = _stepCounter - 30;
                                       while (retry != 0)
                                       {
                                           try
                                           {
                                               SetCurrentBlockSize(1);
                                               // The record is chosen from the exception's
                                               // FaultedRegister plus one, not from the loop index.
                                               SetCurrentRecord(ex.FaultedRegister + 1);
                                               ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd600 = ((ModbusP600)P600Equip.Protocol).TamanhoRespostaEnd400;
                                               P600Equip.Protocol.LoadRegister(P600Equip.Registers[Func30Address600]);
                                               byte[] block_bytes = ((RegIMSLegacy)P600Equip.Registers[Func30Address600]).Response.ToArray();
                                               _downloadDataThread.ReportProgress(_stepCounter);

                                               EvaluateColumns(index, block_bytes);
                                               retry = 0;
                                           }
                                           catch
                                           {
                                               retry--;
                                               if (retry == 0)
                                               {
                                                // After the third failed re-read, the record is
                                                // dropped the same way as in a full block.
                                                if (_rowsCount == index + 1)
                                                {
                                                    _trimmedData = new object[_rowsCount - 1, _columnsCount];
                                                    Array.Copy(_partialData, _trimmedData, _columnsCount * (_rowsCount - 1)); //_partialData is bigger than _rowsCount
                                                    _partialData = new object[_rowsCount - 1, _columnsCount];
                                                    Array.Copy(_trimmedData, _partialData, _columnsCount * (_rowsCount - 1));
                                                    obs.LastRegister = GetLastRegister(_rowsCount - 1);
                                                }
                                                   error++;
                                                   _rowsCount--;
                                                   obs.RowsCount--;

                                               }

                                           }
                                       }
                                   }
                                   // Advances to the next record's chunk in the original remainder
                                   // response, even after a single-record re-read.
                                   k += responseSize;
                               }
                           }
                           catch (Exception ex)
                           {
                               if (ex is System.TimeoutException && timeoutCount > 0)
                               {
                                   timeout = true;
                                   timeoutCount--;

                               }
                               else if (CanResumeLogDownloadHandler != null && CanResumeLogDownloadHandler(ex))
                               {
                                   timeout = true;
                                   timeoutCount = TIMEOUT_RETRY_COUNT;
                               }
                               else
                               {
                                   CancelDownload();
                                   timeout = false;
                                   break;
                               }
                           }
                       }
                   }

                }

            }
            // For outages no group has virtual columns, so the grid comes back unchanged.
            return EvaluateVirtualColumns(_partialData,
                                          _quantityList.Where(x => x.ObservationType == -1 || x.ObservationType == _currentObservation),
                                          _rowsCount);
        }
        
        /// <summary>
        /// Decodes one record into grid row row. It walks the current groups in list order, with
        /// dataCount as the output column and responseCount as the byte position, and fails on any
        /// group whose CRC check fails.
        /// </summary>
        private void EvaluateColumns(int row, byte[] response)
        {
            int dataCount = 0;
            // Position 3 skips the three header bytes at the start of every record response.
            int responseCount = 3;

            var currentList = _quantityList.Where(x => x.ObservationType == -1 || x.ObservationType == _currentObservation);

            for (int i = 0; i < currentList.Count(); i++)
            {
                var q = currentList.ElementAt(i);

                int cnt;
                int value;
                short value2;
                long value3;

                switch (q.Identifier)
                {
                    case P600QuantityGroupType.DateTime:
                        try
                        {
                            // The array index, including dataCount++, is evaluated before
                            // GenerateDateTime. On a bad date, column 0 keeps its old value (null
                            // in a fresh grid) while later groups still land in the right columns.
                            _partialData[row, dataCount++] = DataConversionHub.DateTimeToLongHex(GenerateDateTime(response.SubArray(responseCount, 7)));
                            responseCount = responseCount + 10; //3 byte de cabeçalho + 1 arquivo alarme + 2 de CRC + 4 bytes num.grav
                            // Harmonics sit after all measure groups in the record, so their bytes
                            // are skipped here.
                            if (_currentObservation == 1)
                            {
                                responseCount += SkipUnusedQuantities(_quantityList);
                            }
                            _stepCounter++;
                        }catch (Exception e)
                        {
                            if(e is System.ArgumentOutOfRangeException)
                                Console.WriteLine(String.Format("[{0}] Erro na Interpretação da data [{1}][{2}][{3}][{4}][{5}][{6}]  ", DateTime.Now, response.SubArray(responseCount, 6)[0], response.SubArray(responseCount, 6)[1], response.SubArray(responseCount, 6)[2], response.SubArray(responseCount, 6)[3], response.SubArray(responseCount, 6)[4], response.SubArray(responseCount, 6)[5]));
                            // Steps forward the same amount as on success, so later groups stay
                            // aligned even when the date is invalid.
                            responseCount = responseCount + 10;
                            if (_currentObservation == 1)
                            {
                                responseCount += SkipUnusedQuantities(_quantityList);
                            }
                        }
                        break;
                    case P600QuantityGroupType.VoltageV:
                    case P600QuantityGroupType.VoltageU:
                        for (int j = 0; j < 3; j++)
                        {
                            // Each phase is a big-endian signed 16-bit value divided by 10 and
                            // multiplied by TP: a raw 2200 with TP 1 gives 220.0.
                            value = DataConversionHub.FloatToHex(BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0) / 10f * TP);

                            responseCount += 2;
                            _partialData[row, dataCount++] = (uint)(value);

                        }
                        _stepCounter += 3;
                        break;
                    case P600QuantityGroupType.Frequency:
                        // The top bit is masked off, and the rest is in hundredths: 0x1388 (5000)
                        // gives 50.00. responseCount is not advanced, so RecordValidation reads
                        // the same word next.
                        value = DataConversionHub.FloatToHex((BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0) & 0x7FFF) / 100f);
                        _partialData[row, dataCount++] = (uint)(value);
                        _stepCounter ++;
                        break;
                    case P600QuantityGroupType.RecordValidation:
                        value = 0;
                        // Reads the Frequency word again and tests its top bit: set means 1, clear
                        // means 0. Four bytes are then stepped: the word plus two more.
                        value2 = (BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0));
                        if((value2 & 0x8000) != 0)
                        {
                            value = 1;//inválido
                        } else
                        {
                            value = 0;//válido
                        }

                        _partialData[row, dataCount++] = (uint)(value);
                        responseCount += 4;
                        _stepCounter++;

                        break;
                    case P600QuantityGroupType.MaxMinVoltageV:
                    case P600QuantityGroupType.MaxMinVoltageU:
                        // cnt marks the group's first byte, so the CRC frame covers the six values
                        // plus the two trailing check bytes.
                        cnt = responseCount;
                        for (int l = 0; l < 6; l++)
                        {
                            value = DataConversionHub.FloatToHex(BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0) * TP / 10f);
                            responseCount += 2;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        // The two bytes after the values are the group's check bytes, which
                        // checkFrameCRC compares with the computed ones.
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);

                        _stepCounter += 6;
                        break;
                    case P600QuantityGroupType.Current:
                        cnt = responseCount;
                        for (int l = 0; l < 4; l++)
                        {
                            value = DataConversionHub.FloatToHex(BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0) * TC / 10f);
                            responseCount += 2;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 4;
                        break;
                    case P600QuantityGroupType.MaxMinCurrent:
                        cnt = responseCount;
                        for (int l = 0; l < 6; l++)
                        {
                            value = DataConversionHub.FloatToHex(BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0) * TC / 10f);
                            responseCount += 2;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 6;
                        break;
                    case P600QuantityGroupType.PowerFactor:
                        cnt = responseCount;
                        for (int l = 0; l < 3; l++)
                        {
                            value = BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0);
                            // Raw values above 1000 encode negatives: 1950 gives -50 and then
                            // -0.050, while 850 gives 0.850.
                            if (value > 1000)
                                value -= 2000;

                            value = DataConversionHub.FloatToHex(value / 1000f);
                            responseCount += 2;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 3;
                        break;
                    case P600QuantityGroupType.MaxMinPowerFactor:
                        cnt = responseCount;
                        for (int l = 0; l < 6; l++)
                        {
                            value = BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0);
                            if (value > 1000)
                                value -= 2000;

                            value = DataConversionHub.FloatToHex(value / 1000f);
                            responseCount += 2;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 6;
                        break;
                    case P600QuantityGroupType.Power:
                        cnt = responseCount;
                        for (int l = 0; l < 6; l++)
                        {
                            // Each value is a big-endian 32-bit float multiplied by 1000 before
                            // storing.
                            value = DataConversionHub.FloatToHex(BitConverter.ToSingle(response.SubArray(responseCount, 4).ToArray().Reverse().ToArray(), 0) * 1000);
                            responseCount += 4;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 6;
                        break;
                    case P600QuantityGroupType.Energy:
                        cnt = responseCount;
                        for (int l = 0; l < 6; l++)
                        {
                            // Each value is a big-endian 32-bit float divided by 1000 before
                            // storing.
                            value = DataConversionHub.FloatToHex(BitConverter.ToSingle(response.SubArray(responseCount, 4).ToArray().Reverse().ToArray(), 0) / 1000);
                            responseCount += 4;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 6;
                        break;
                    case P600QuantityGroupType.THDVoltage:
                        cnt = responseCount;
                        for (int l = 0; l < 3; l++)
                        {
                            // Tenths of a unit: a raw 35 gives 3.5.
                            value = DataConversionHub.FloatToHex(BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0) / 10f);
                            responseCount += 2;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 3;
                        break;
                    case P600QuantityGroupType.THDCurrent:
                        cnt = responseCount;
                        for (int l = 0; l < 3; l++)
                        {
                            value = DataConversionHub.FloatToHex(BitConverter.ToInt16(response.SubArray(responseCount, 2).ToArray().Reverse().ToArray(), 0) / 10f);
                            responseCount += 2;
                            _partialData[row, dataCount++] = (uint)(value);
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 3;
                        break;
                    case P600QuantityGroupType.HarmonicsVoltage:
                    case P600QuantityGroupType.HarmonicsCurrent:
                        cnt = responseCount;
                        // Per phase there are 13 words packing three fields each, then one word
                        // whose top field alone is kept, which gives the 40 columns per phase.
                        for (int j = 0; j < 3; j++)
                        {
                            for (int l = 0; l < 13; l++)
                            {
                                value3 = BitConverter.ToInt32(response.SubArray(responseCount, 4).ToArray().Reverse().ToArray(), 0);

                                // Each word holds three three-digit decimal fields in tenths:
                                // 123456789 gives 12.3, 45.6 and 78.9.
                                _partialData[row, dataCount++] = (uint)DataConversionHub.FloatToHex(value3 / 1000000 / 10f);
                                _partialData[row, dataCount++] = (uint)DataConversionHub.FloatToHex((value3 / 1000) % 1000 / 10f);
                                _partialData[row, dataCount++] = (uint)DataConversionHub.FloatToHex((value3 % 1000 / 10f));

                                responseCount += 4;
                            }
                            value3 = BitConverter.ToInt32(response.SubArray(responseCount, 4).ToArray().Reverse().ToArray(), 0);
                            _partialData[row, dataCount++] = (uint)DataConversionHub.FloatToHex(value3 / 1000000 / 10f);
                            responseCount += 4;
                        }
                        responseCount += 2;
                        checkFrameCRC(response.SubArray(cnt, responseCount - cnt), row);
                        _stepCounter += 120;
                        break;
                }
            }
        }

        /// <summary>
        /// The flag and its event are raised before the worker is asked to stop. RunDownload
        /// notices the request only at its next CancellationPending check.
        /// </summary>
        public void CancelDownload()
        {
            IsDownloadCancelled = true;
            if (_downloadDataThread != null)
            {
                _downloadDataThread.CancelAsync();
            }
            IsDownloading = false;
        }

        /// <summary>
        /// Checks are made only when the DownloadCompatibilityMode setting is on. Otherwise every
        /// group passes.
        /// </summary>
        private void checkFrameCRC(byte[] frame, int row)
        {
            if (Settings.Default.DownloadCompatibilityMode)
            {
                byte[] CRC16 = new Byte[2];
                CRC.VerifyCRC(frame, ref CRC16);
                //CRC16
                if (CRC16[0] != frame[frame.Count() - 2] || CRC16[1] != frame[frame.Count() - 1])
                {
                    // The row goes into the exception, and the remainder re-read path uses the
                    // exception's FaultedRegister to choose the record to request again.
                    throw new PnPAL.Protocol.Modbus.CRCLegacyException("Invalid CRC Code.", row);
                }
            }

        }

        /// <summary>
        /// Selects the observation, then fills in its sizes and time range from device reads.
        /// StartDownload calls this for every requested type before the worker starts.
        /// </summary>
        public ObservationBase LoadObservationInfo(ObservationType obsType, bool doReload = true)
        {
            var eObs = ObservationTools.AsObservationBase(obsType);

            SetCurrentObservation(GetP600ObservationIndex(obsType));

            // The record count comes first because a probe failure throws out of this method
            // before any size is set.
            eObs.RowsCount = GetRecordCount();
            eObs.ColumnsCount = GetColumnCount();
            // Two bytes per column: 12 columns give a record size of 24.
            eObs.RecordSize = (GetColumnCount() * 2);
            eObs.LogInterval = AreaInterval();
            // With no records, both timestamps are the default DateTime and no record read is
            // made.
            eObs.FirstRegister = eObs.RowsCount > 0 ? GetFirstRegister() : new DateTime();
            eObs.LastRegister = eObs.RowsCount > 0 ? GetLastRegister(eObs.RowsCount) : new DateTime();
            // Two bytes per cell: 12 columns and 100 rows give 2400.
            eObs.ObservationSize = ((2 * eObs.ColumnsCount) * eObs.RowsCount);
            return eObs;
        }

        public int AreaSize
        {
            get { throw new NotImplementedException(); }
        }
    }
}
