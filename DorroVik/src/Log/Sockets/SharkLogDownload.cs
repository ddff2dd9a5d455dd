/*
 * Downloads recorded data from one of three log areas of a Shark meter by register reads and turns
 * it into observation objects. CurrentArea must be set first, since _selectedLog starts null and
 * nearly every member reads from it. StartDownload builds observations through LoadObservationInfo
 * on the calling thread, then a BackgroundWorker runs DoWork. There CreateRawHeaders names the
 * columns, RunDownload pulls raw records window by window and DataInterpretation converts
 * timestamps and values; RunWorkerCompleted then closes the area and raises finished or cancelled.
 * Recorded quantities come from matching the meter's quantity list against a header CSV that is
 * parsed once and cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using PnPAL;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using DorroVik.Instantanea;
using DorroVik.Param.Controls;
using static DorroVik.Utils;
using PnPAL.Register;

namespace DorroVik.Log.Sockets
{
    public class SharkLogDownload : ILogDownload
    {
        #region Fields

        private SharkLogReferences _selectedLog;

        private readonly SharkLogReferences _log1Ref = new SharkLogReferences(1);
        private readonly SharkLogReferences _log2Ref = new SharkLogReferences(2);
        private readonly SharkLogReferences _log3Ref = new SharkLogReferences(3);

        /// <summary>
        /// How many timeouts RunDownload absorbs by repeating a window before it asks
        /// CanResumeLogDownloadHandler. The budget is shared by all windows of a download and is
        /// refilled only when that handler allows a resume.
        /// </summary>
        const int TIMEOUT_RETRY_COUNT = 3;
        /// <summary>
        /// Header code put first in every raw header list, ahead of the recorded quantities,
        /// standing for the timestamp column that DataInterpretation builds.
        /// </summary>
        const ulong TSNOW_HEADER = 0x20220B4C60;

        private DateTime _startDateTime;
        /// <summary>
        /// Grows by the download's total column count for each record copied in RunDownload; the
        /// progress handler in StartDownload turns it into the reported value.
        /// </summary>
        private int _stepCounter;

        private BackgroundWorker _downloadDataThread;

        /// <summary>
        /// Set from meter registers in DataInterpretation and read by FromSharkDataTypes through
        /// the internal properties below; they stay 0 until a download reaches interpretation.
        /// </summary>
        private int _energyDigits;
        private int _energyDigitsAfterDecimalPoint;
        private int _energyScale;

        /// <summary>
        /// Parsed header CSV, loaded on first use by LoadRecordedQuantities and kept for the life
        /// of this object.
        /// </summary>
        private List<Shark200Quantity> _headerList;

        private bool _isDownloading;
        private bool _isDownloadCancelled;
        #endregion

        #region Events

        public event ProgressChangedEventHandler ProgressChanged;
        public event EventHandler DownloadStarted;
        public event DownloadFinishedEventHandler DownloadFinished;
        public event EventHandler DownloadCancelled;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public CanResumeLogDownloadDelegate CanResumeLogDownloadHandler { get; set; }

        public Meter Equipment { get; set; }
        /// <summary>
        /// Each get reads the recorded quantity list from the meter. A kind is offered only when
        /// more than one recorded quantity matches it, and quantities with a time-type header match
        /// both kinds.
        /// </summary>
        public List<ObservationBase> ObservationList
        {
            get
            {
                var list = new List<ObservationBase>();

                var loadRecordedQuantities = LoadRecordedQuantities();
                if (loadRecordedQuantities
                        .Where(x => (x.ObsType & ObservationType.Measures) == ObservationType.Measures)
                        .Count() > 1)
                {
                    list.Add(new MeasureObservation());
                }

                if (loadRecordedQuantities
                        .Where(x => (x.ObsType & ObservationType.Harmonics) == ObservationType.Harmonics)
                        .Count() > 1)
                {
                    list.Add(new HarmonicsObservation());
                }
                
                return list;
            }
        }

        /// <summary>
        /// The setter takes 0, 1 or 2 for the first, second or third log reference and throws for
        /// any other value. The getter returns the selected reference's LogNumber, not the index
        /// given to the setter.
        /// </summary>
        public int CurrentArea
        {
            get { return _selectedLog.LogNumber; }
            set
            {
                switch (value)
                {
                    case 0:
                        _selectedLog = _log1Ref;
                        break;
                    case 1:
                        _selectedLog = _log2Ref;
                        break;
                    case 2:
                        _selectedLog = _log3Ref;
                        break;
                    default:
                        throw new Exception("The selected area for this equipment is not valid.");
                }
            }
        }

        public string AreaName
        {
            get { return _selectedLog.AreaName; }
        }

        /// <summary>
        /// Counts the logs whose availability register reads 0, giving a result from 0 to 3.
        /// </summary>
        public int AreaCount
        {
            get
            {
                Equipment.Registers[_log1Ref.LogAvailabilityRegister].Invalidate();
                Equipment.Registers[_log2Ref.LogAvailabilityRegister].Invalidate();
                Equipment.Registers[_log3Ref.LogAvailabilityRegister].Invalidate();

                int log1Register = (int)Equipment.Registers[_log1Ref.LogAvailabilityRegister];
                int log2Register = (int)Equipment.Registers[_log2Ref.LogAvailabilityRegister];
                int log3Register = (int)Equipment.Registers[_log3Ref.LogAvailabilityRegister];

                return (log1Register == 0 ? 1 : 0) + (log2Register == 0 ? 1 : 0) + (log3Register == 0 ? 1 : 0);
            }
        }

        public int FreeMemory
        {
            get { return 1; }
        }

        public int MemorySize
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns a new zero-offset zone without daylight time on each get; DoWork passes it along
        /// with every observation's records.
        /// </summary>
        public TimeZoneInfo TimeZoneValue
        {
            get { return new TimeZoneInfo { IsDaylightTime = false, TimeOffset = new TimeSpan() }; }
        }

        #endregion

        #region Events Methods

        /// <summary>
        /// Starts a retrieval session on the selected log: the session bit is set, the log number
        /// selected and data type 0 written. LoadObservationInfo and RunDownload call this before
        /// reading log registers, and CloseArea ends the session.
        /// </summary>
        public void OpenArea()
        {
            Equipment.Registers["SessionEnabled[7:7]"].Invalidate();
            Equipment.Registers["SessionEnabled[7:7]"].Value = 0x01;

            Equipment.Registers["LogNumber[15:8]"].Invalidate();
            Equipment.Registers["LogNumber[15:8]"].Value = _selectedLog.LogNumberToRetrieval;

            Equipment.Registers["DataType[6:0]"].Invalidate();
            Equipment.Registers["DataType[6:0]"].Value = 0x00;
        }

        /// <summary>
        /// Ends the session OpenArea began; the log number is written again first, then the session
        /// bit is cleared.
        /// </summary>
        public void CloseArea()
        {
            Equipment.Registers["LogNumber[15:8]"].Invalidate();
            Equipment.Registers["LogNumber[15:8]"].Value = _selectedLog.LogNumberToRetrieval;

            Equipment.Registers["SessionEnabled[7:7]"].Invalidate();
            Equipment.Registers["SessionEnabled[7:7]"].Value = 0x00;
        }

        /// <summary>
        /// Reads each requested observation's size and time range on the calling thread, then runs
        /// the download on a BackgroundWorker with those observations as its argument.
        /// </summary>
        public void StartDownload(int steps, IEnumerable<ObservationType> observations)
        {
            var observationList = observations.Select(x => LoadObservationInfo(x)).ToList();
            _stepCounter = 0;
            // Progress is _stepCounter * 1e6 / (steps / 4). With steps 4000 the divisor is 1000,
            // so after 10 records of 5 columns (_stepCounter 50) the reported value is 50000.
            steps /= 4;

            _startDateTime = DateTime.Now;
            // Cleared before IsDownloading is set so that an earlier cancel does not carry over;
            // the IsDownloading setter raises DownloadStarted on the change from false to true.
            IsDownloadCancelled = false;
            IsDownloading = true;
            _downloadDataThread = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _downloadDataThread.DoWork += _downloadDataThread_DoWork;
            _downloadDataThread.RunWorkerCompleted += _downloadDataThread_RunWorkerCompleted;
            _downloadDataThread.ProgressChanged += (src, e) =>
            {
                // The reported value is computed from _stepCounter when the handler runs, not from
                // the value passed to ReportProgress.
                ProgressChanged(src, new ProgressChangedEventArgs((int)(_stepCounter * 1e+06f / steps), null));
            };
            _downloadDataThread.RunWorkerAsync(observationList);
        }

        private void _downloadDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Errors from closing the area are ignored so that the finished or cancelled
                // events below still fire.
                CloseArea();
            }
            catch
            {
                // ignored
            }

            // A worker that threw is cancelled, which raises DownloadCancelled. DownloadFinished
            // carries the observations from DoWork only while IsDownloadCancelled is false.
            if (e.Error != null)
            {
                CancelDownload();
            }
            else if (DownloadFinished != null && !IsDownloadCancelled)
            {
                IsDownloadFinished = true;
                DownloadFinished(this, new DownloadFinishedEventArgs(e.Result as List<ObservationBase>, null));
            }
            else if (DownloadCancelled != null && IsDownloadCancelled)
            {
                DownloadCancelled(this, new EventArgs());
            }
        }

        /// <summary>
        /// Runs on the worker thread. Every observation gets headers and a column count for its own
        /// type. The raw download, though, covers the summed columns of all observations and the
        /// row count of the first, and each observation is then interpreted from that one matrix.
        /// </summary>
        private void _downloadDataThread_DoWork(object sender, DoWorkEventArgs e)
        {
            var workArguments = e.Argument as List<ObservationBase>;

            foreach (var observation in workArguments)
            {
                var rawHeaders = CreateRawHeaders(observation.ObservationType);
                if (rawHeaders == null)
                {
                    e.Cancel = true;
                    return;
                }
                
                observation.AddHeaders(rawHeaders, Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders), 3, 4, 5);
            }           

            var data = (uint[,])RunDownload(workArguments.Sum(x => x.ColumnsCount), workArguments.First().RowsCount);

            // RunDownload returns null only when cancellation is pending after a window load, and
            // the worker then ends as cancelled.
            if (data == null)
            {
                e.Cancel = true;
                return;
            }

            foreach (var observation in workArguments)
            {
                var interpreted = DataInterpretation(observation.Headers, data, observation.ColumnsCount,
                    observation.RowsCount);

                observation.AddRecords(interpreted.ToObjectMatrix(observation.ColumnsCount,
                    observation.RowsCount), TimeZoneValue);
            }

            e.Result = workArguments;
            IsDownloading = false;
        }

        /// <summary>
        /// Builds one row per record. Column 0 is the timestamp made from the first three raw
        /// words, and each further column is one recorded quantity converted by FromSharkDataTypes.
        /// The quantities are the recorded ones whose header codes appear in headers, in header-CSV
        /// order; columnCount must equal their count plus one or ArgumentException is thrown.
        /// </summary>
        private uint[,] DataInterpretation(List<Header> headers, uint[,] _data, int columnCount, int recordCount)
        {
            var typesArray = LoadRecordedQuantities().Where(x => headers.Select(y => y.HexValue).Contains(x.HeaderCode)).ToList();
            if (columnCount != typesArray.Count + 1)
            {
                throw new ArgumentException();
            }

            // The three energy settings are read again on each call and must be in place before
            // FromSharkDataTypes runs; the digit count is the register value plus 5.
            _energyDigits = (int)Equipment.Registers["NumberOfEnergyDigits[9:8]"] + 5;
            _energyScale = (int)Equipment.Registers["EnergyScale[6:4]"];
            _energyDigitsAfterDecimalPoint = (int)Equipment.Registers["EnergyDigitsAfterDecimalPoint[2:0]"];

            var dataFinal = new uint[recordCount, columnCount];
            for (var j = 0; j < recordCount; j++)
            {
                dataFinal[j, 0] = (uint)DataConversionHub.DateTimeToHex(
                    EvaluateDate((int)_data[j, 0], (int)_data[j, 1], (int)_data[j, 2]));

                // Grows by one for each 4-byte quantity, so every later quantity is shifted one
                // raw word to the right.
                var offset = 0;

                for (var i = 1; i < columnCount; i++)
                {
                    uint temp;
                    // Length 2 takes one raw word; length 4 takes two, high word first. If the
                    // first quantity has length 4, it reads raw columns 3 and 4 and sets offset to
                    // 1, so the next quantity at i = 2 starts at column 2 + 2 + 1 = 5. Any other
                    // length throws InvalidDataException.
                    switch (typesArray.ElementAt((i - 1)).Length)
                    {
                        case 2:
                            temp = _data[j, 2 + i + offset];
                            break;
                        case 4:
                            temp = _data[j, 2 + i + offset] << 16;
                            offset += 1;
                            temp += _data[j, 2 + i + offset];
                            break;
                        default:
                            throw new InvalidDataException();
                    }

                    dataFinal[j, i] = FromSharkDataTypes(typesArray.ElementAt((i - 1)), temp);
                }
            }

            return dataFinal;
        }

        internal int EnergyDigits
        {
            get { return _energyDigits; }
        }

        internal int EnergyDigitsAfterDecimalPoint
        {
            get { return _energyDigitsAfterDecimalPoint; }
        }

        internal BlocoEnergiaShark.SharkScale EnergyScale
        {
            get { return (BlocoEnergiaShark.SharkScale)_energyScale; }
        }

        /// <summary>
        /// Turns a raw value into the stored 32-bit pattern by quantity type. Energy keeps the low
        /// EnergyDigits decimal digits, multiplies by 1000 for Kilo or 1000000 for Mega, divides by
        /// 10 to the power EnergyDigitsAfterDecimalPoint and returns the float bits. With 6 digits,
        /// Kilo and 3 decimals, 1001234 becomes 1234, then 1234000, then 1234. Float values pass
        /// through, UnsignedInteger is divided by 100 (12345 gives 123.45), and other types give 0.
        /// </summary>
        private uint FromSharkDataTypes(Shark200Quantity shark200Quantity, uint value)
        {
            switch (shark200Quantity.Type)
            {
                case ParamDoubleListSelectionShark.SharkQuantityType.Energy:
                    float Energy = (int)value % (int)Math.Pow(10, EnergyDigits);
                    //Convertendo para KWh
                    switch (EnergyScale)
                    {
                        case BlocoEnergiaShark.SharkScale.Kilo:
                            Energy *= 1000;
                            break;
                        case BlocoEnergiaShark.SharkScale.Mega:
                            Energy *= 1000000;
                            break;
                    }
                    //Convertendo diretamente no Logger para o número de bits a se mostrar!
                    Energy /= (float)(Math.Pow(10, EnergyDigitsAfterDecimalPoint));
                    return (uint)DataConversionHub.FloatToHex(Energy);
                case ParamDoubleListSelectionShark.SharkQuantityType.Float:
                    return value;
                case ParamDoubleListSelectionShark.SharkQuantityType.UnsignedInteger:
                    return (uint)DataConversionHub.FloatToHex(value / 100f);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unpacks three 16-bit words. YearMonth holds the years after 2000 in its high byte and
        /// the month in its low byte, and DayHour holds the day in bits 8 to 12 and the hour in its
        /// low 5 bits. MinuteSecond gives the minute from bits 8 to 13, and seconds are always 0.
        /// DayHour 0x0F0E gives day 15, hour 14; out-of-range fields make the DateTime constructor
        /// throw.
        /// </summary>
        private DateTime EvaluateDate(int YearMonth, int DayHour, int MinuteSecond)
        {
            return new DateTime(
                2000 + (YearMonth >> 8),
                YearMonth & 255,
                DayHour >> 8 & 31,
                DayHour & 255 & 31,
                MinuteSecond >> 8 & 63,
                0);
        }

        /// <summary>
        /// Exact equality on ObsType leaves out time-type quantities, which carry both flags, so
        /// the timestamp column is represented only by TSNOW_HEADER at the front.
        /// LoadObservationInfo counts this array to get ColumnsCount.
        /// </summary>
        private ulong[] CreateRawHeaders(ObservationType type)
        {
            return new ulong[]{TSNOW_HEADER}.Concat(LoadRecordedQuantities()
                .Where(x => x.ObsType == type)
                .Select(x => x.HeaderCode).ToList())
                .ToArray();
        }

        /// <summary>
        /// Reads rowCount records from the selected log into a rows-by-words matrix, one window of
        /// records per register load. The window size is written to the meter, and the last pass
        /// reads only the remainder: 30 records at 12 per window gives three passes of 12, 12 and
        /// 6.
        /// </summary>
        private System.Object RunDownload(int columnCount, int rowCount)
        {
            IsDownloadFinished = false;

            var recordCount = rowCount;
            var columns = columnCount;

            var recordSize = (int)Equipment.Registers[_selectedLog.RecordSizeRegister];
            OpenArea();

            Scope = 0;
            // RecordSize is in bytes (recordSize / 2 registers per record) and a window holds 246
            // bytes. With a 20-byte record, 12 records fit per window, each over 10 registers.
            RecordsPerWindow = 246 / recordSize;
            RepeatCount = 1;
            CurrentRecord = 0;

            // Divides by the value the RecordsPerWindow getter reads back from the meter after the
            // write above.
            int numberTimes = recordCount / RecordsPerWindow + 1;
            int offsetRetrieval = 0;

            int rPWtemp = RecordsPerWindow;
            int fullWindow = rPWtemp;

            int timeoutCounter = TIMEOUT_RETRY_COUNT;

            uint[,] retrieved = new uint[recordCount, recordSize / 2];
            for (var j = 0; j < numberTimes; j++)
            {
                try
                {
                    if (j == numberTimes - 1)
                    {
                        rPWtemp = recordCount % fullWindow;
                        RecordsPerWindow = rPWtemp;
                    }

                    // Setting the record offset before each load makes a repeated window restart
                    // at the first record not yet copied.
                    CurrentRecord = offsetRetrieval;

                    // A load covers 2 leading registers plus recordSize / 2 words for each record
                    // in this window; they are invalidated first so the reads below see the new
                    // window.
                    var regs = Equipment.Protocol.GetRegisters("LogOffset/WindowStatus", 2 + recordSize / 2 * rPWtemp);
                    foreach(var reg in regs)
                    {
                        reg.Invalidate();
                    }
                    if (Equipment.Protocol.LoadRegisters("LogOffset/WindowStatus", amount: 2 + recordSize / 2 * rPWtemp))
                    {

                        // Cancellation is checked after each successful load, and null tells
                        // DoWork to end as cancelled.
                        if (_downloadDataThread.CancellationPending)
                        {
                            return null;
                        }
                        for (var m = 0; m < rPWtemp; m++)
                        {
                            for (var k = 0; k < recordSize / 2; k++)
                            {
                                // Word m * recordSize / 2 + k of the window is word k of record m.
                                retrieved[offsetRetrieval, k] =
                                    (uint)(int)Equipment.Registers[string.Format("LogRetrievalWindow[{0}]", m * recordSize / 2 + k)];
                            }
                            offsetRetrieval++;
                            _stepCounter += columns;
                            _downloadDataThread.ReportProgress(_stepCounter);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A timeout repeats the same window, since j-- undoes the loop step, while the
                    // budget lasts. After that the resume handler decides, and a yes repeats the
                    // window with a full budget.
                    if (ex is TimeoutException && timeoutCounter > 0)
                    {
                        j--;
                        timeoutCounter--;
                    }
                    else if (CanResumeLogDownloadHandler != null && CanResumeLogDownloadHandler(ex))
                    {
                        j--;
                        timeoutCounter = TIMEOUT_RETRY_COUNT;
                    }
                    else
                    {
                        // With no resume the download is cancelled and the partly filled matrix is
                        // still returned. IsDownloadCancelled is already true at that point, so
                        // completion raises no DownloadFinished.
                        CancelDownload();
                        break;
                    }
                }
            }

            return retrieved;
        }

        /// <summary>
        /// Runs on the worker thread when called from RunDownload, or from outside. Setting
        /// IsDownloadCancelled raises DownloadCancelled at once, before the worker stops.
        /// </summary>
        public void CancelDownload()
        {
            IsDownloadCancelled = true;
            if (_downloadDataThread != null) _downloadDataThread.CancelAsync();
            IsDownloading = false;
        }

        /// <summary>
        /// Parses the header CSV from the datalog-headers capability stream, skipping lines that
        /// start with ADDR. Each other line gives address, length, type, a hex header code whose
        /// first two characters are dropped before parsing, label and name. A time-type header
        /// makes a quantity count for both observation kinds, harmonic RMS or total THD headers
        /// count for Harmonics, and everything else for Measures.
        /// </summary>
        private List<Shark200Quantity> LoadHeaderList()
        {

            var csvReader = new StreamReader(LoadXMLFile.GetStream(Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders)), true);
            var Quantities = new List<Shark200Quantity>();
            while (!csvReader.EndOfStream)
            {
                var line = csvReader.ReadLine();
                if (line != null && line.StartsWith("ADDR")) continue;
                var vals = line.Split(",".ToCharArray());
                if (vals.LongLength <= 0) continue;
                var quantity = new Shark200Quantity
                {
                    Address = int.Parse(vals[0]),
                    Length = int.Parse(vals[1]),
                    Type = (ParamDoubleListSelectionShark.SharkQuantityType)int.Parse(vals[2]),
                    HeaderCode = (ulong)Convert.ToInt64(vals[3].Substring(2), 16),
                    Label = vals[4],
                    Name = vals[5],
                };

                var header = new Header { HexValue = quantity.HeaderCode };
                if (header.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_TIME)
                {
                    quantity.ObsType = ObservationType.Measures | ObservationType.Harmonics;
                }
                else if (header.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_HRMS ||
                         header.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_TOTAL_THD_RMS)
                {
                    quantity.ObsType = ObservationType.Harmonics;
                }
                else
                {
                    quantity.ObsType = ObservationType.Measures;
                }

                Quantities.Add(quantity);
            }
            csvReader.Close();
            return Quantities;
        }

        /// <summary>
        /// Data type of the retrieval; RunDownload writes 0, the same value that OpenArea writes.
        /// </summary>
        private int Scope
        {
            get
            {
                Equipment.Registers["DataType[6:0]"].Invalidate();
                return (int)Equipment.Registers["DataType[6:0]"];
            }
            set
            {
                Equipment.Registers["DataType[6:0]"].Invalidate();
                Equipment.Registers["DataType[6:0]"].Value = value;
            }
        }

        private int RecordsPerWindow
        {
            get
            {
                Equipment.Registers["LogRetrievalWindow/RecordsPerWindow"].Invalidate();
                return (int)Equipment.Registers["LogRetrievalWindow/RecordsPerWindow"];
            }
            set
            {
                Equipment.Registers["LogRetrievalWindow/RecordsPerWindow"].Invalidate();
                Equipment.Registers["LogRetrievalWindow/RecordsPerWindow"].Value = value;
            }
        }

        private int RepeatCount
        {
            get
            {
                Equipment.Registers["LogRetrievalWindow/RepeatCount"].Invalidate();
                return (int)Equipment.Registers["LogRetrievalWindow/RepeatCount"];
            }
            set
            {
                Equipment.Registers["LogRetrievalWindow/RepeatCount"].Invalidate();
                Equipment.Registers["LogRetrievalWindow/RepeatCount"].Value = value;
            }
        }

        /// <summary>
        /// A 24-bit record offset split over two registers: the top 8 bits go in the first and the
        /// low 16 in the second, and any higher bits are masked off. For example, 70000 (0x11170)
        /// is written as 1 and 0x1170.
        /// </summary>
        private int CurrentRecord
        {
            get
            {
                Equipment.Registers["LogOffset/LogOffSet[0]"].Invalidate();
                Equipment.Registers["LogOffset[1]"].Invalidate();
                return ((int)Equipment.Registers["LogOffset/LogOffSet[0]"] << 16) + (int)Equipment.Registers["LogOffset[1]"];
            }
            set
            {
                value &= (1 << 24) - 1;
                Equipment.Registers["LogOffset/LogOffSet[0]"].Invalidate();
                Equipment.Registers["LogOffset[1]"].Invalidate();
                Equipment.Registers["LogOffset/LogOffSet[0]"].Value = value >> 16;
                Equipment.Registers["LogOffset[1]"].Value = value & ((1 << 16) - 1);
            }
        }

        /// <summary>
        /// Takes the three timestamp registers of the selected log's first record, invalidated
        /// before the casts read them, and converts them with EquipShark200.ConvertDateTime.
        /// EvaluateLastRegister does the same for the last record.
        /// </summary>
        public DateTime EvaluateFirstRegister()
        {
            var registers = Equipment.Protocol.GetRegisters(_selectedLog.TimeStampFirstRecordRegister, 3);
            foreach (var register in registers)
            {
                register.Invalidate();
            }
            return EquipShark200.ConvertDateTime((int)registers.ElementAt(0), (int)registers.ElementAt(1), (int)registers.ElementAt(2));
        }

        public DateTime EvaluateLastRegister()
        {
            var registers = Equipment.Protocol.GetRegisters(_selectedLog.TimeStampLastRecordRegister, 3);
            foreach (var register in registers)
            {
                register.Invalidate();
            }
            return EquipShark200.ConvertDateTime((int)registers.ElementAt(0), (int)registers.ElementAt(1), (int)registers.ElementAt(2));
        }

        /// <summary>
        /// Opens the area, reads the record count, record size and interval for the selected log,
        /// and closes it again. ColumnsCount is the raw header count, that is the timestamp plus
        /// the quantities of this type, and LogInterval is the interval register times 60.
        /// ObservationSize allows 4 bytes per cell, so 5 columns by 100 rows gives 2000.
        /// </summary>
        public ObservationBase LoadObservationInfo(ObservationType obsType, bool doReload = true)
        {
            OpenArea();
            Equipment.Registers[_selectedLog.RecordSizeRegister].Invalidate();
            Equipment.Registers[_selectedLog.NumberRecordsRegister].Invalidate();
            Equipment.Registers[_selectedLog.LogRegistersPerRecordRegister].Invalidate();
            Equipment.Registers[_selectedLog.LogIntervalRegister].Invalidate();
            var obs = ObservationTools.AsObservationBase(obsType);
            obs.RowsCount = (int)Equipment.Registers[_selectedLog.NumberRecordsRegister];
            obs.ColumnsCount = CreateRawHeaders(obsType).Count();
            obs.RecordSize = (int)Equipment.Registers[_selectedLog.RecordSizeRegister];
            obs.LogInterval = (int)Equipment.Registers[_selectedLog.LogIntervalRegister] * 60;
            
            obs.FirstRegister = EvaluateFirstRegister();
            obs.LastRegister = EvaluateLastRegister();
            obs.ObservationSize = 4*obs.ColumnsCount * obs.RowsCount;

            CloseArea();
            return obs;
        }

        /// <summary>
        /// Reads the 116 registers that list recorded quantity addresses on every call, while the
        /// CSV is parsed only once. The result holds each CSV row whose Address appears among those
        /// register values and keeps CSV order, which DataInterpretation uses as its column order.
        /// </summary>
        private List<Shark200Quantity> LoadRecordedQuantities()
        {
            Equipment.Protocol.LoadRegisters(_selectedLog.LogQuantitiesRecorded, amount: 116);
            var regs = Equipment.Protocol.GetRegisters(_selectedLog.LogQuantitiesRecorded, 116).Select(x => x.Value);
            if (_headerList == null) _headerList = LoadHeaderList();
            return _headerList.Where(x => regs.Contains(x.Address)).ToList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// DownloadStarted fires only on a change from false to true. PropertyChanged fires on
        /// every set, even when the value is unchanged.
        /// </summary>
        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                if (!_isDownloading && value && DownloadStarted != null)
                {
                    _isDownloading = value;
                    DownloadStarted(this, new EventArgs());
                }
                else
                {
                    _isDownloading = value;
                }

                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsDownloading"));
            }
        }

        public bool IsDownloadFinished { get; set; }

        /// <summary>
        /// DownloadCancelled fires on every set to true, including a repeated one.
        /// </summary>
        public bool IsDownloadCancelled
        {
            get
            {
                return _isDownloadCancelled;
            }
            set
            {
                _isDownloadCancelled = value;
                if (value && DownloadCancelled != null)
                {
                    DownloadCancelled(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Any read throws NotSupportedException.
        /// </summary>
        public int AreaSize
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region Classes

        /// <summary>
        /// One row of the header CSV plus the observation kind derived from its header code. Length
        /// must be 2 or 4 bytes, since DataInterpretation rejects other values.
        /// </summary>
        public class Shark200Quantity
        {
            public int Address { get; set; }
            public ParamDoubleListSelectionShark.SharkQuantityType Type { get; set; }
            public int Length { get; set; }
            public ulong HeaderCode { get; set; }
            public string Name { get; set; }
            public string Label { get; set; }
            public ObservationType ObsType { get; set; }
        }

        #endregion
    }
}
