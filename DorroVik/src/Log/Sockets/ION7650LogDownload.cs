/*
 * Downloads the log of one data recorder module from the meter by reading registers, and returns
 * it as a single measure observation. StartDownload sizes the observation from the module's input
 * count and record numbers, then starts a BackgroundWorker. Its DoWork builds column headers from
 * the source handle IDs, reads the records row by row through RunDownload and attaches them with
 * the meter's time zone. RunWorkerCompleted then raises DownloadFinished or DownloadCancelled.
 * CurrentArea is the shared selector: OpenArea writes it to the meter before per-module registers
 * are read, and CancelDownload stops the row loop through the worker's cancellation flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;


using DorroVik.Core;
using DorroVik.Data;

namespace DorroVik.Log.Sockets
{
    class ION7650LogDownload : ILogDownload
    {
        /// <summary>
        /// Running progress count. StartDownload resets it to zero and RunDownload raises it by 4 ×
        /// ColumnsCount per row; the worker's progress handler reads it to compute the reported
        /// value.
        /// </summary>
        private int _stepCounter;

        /// <summary>
        /// Created anew by each StartDownload. RunDownload polls its CancellationPending and
        /// reports progress through it, so it must exist before DoWork runs.
        /// </summary>
        BackgroundWorker _downloadDataThread;

        private bool _isDownloading;
        private bool _isDownloadFinished;
        private bool _isDownloadCancelled;

        public event ProgressChangedEventHandler ProgressChanged;
        public event EventHandler DownloadStarted;
        public event DownloadFinishedEventHandler DownloadFinished;
        public event EventHandler DownloadCancelled;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public CanResumeLogDownloadDelegate CanResumeLogDownloadHandler { get; set; }

        public Meter Equipment { get; set; }

        public List<ObservationBase> ObservationList
        {
            get
            {
                // Returns a new one-item list on every read, holding a measure observation
                // whatever area is selected.
                return new List<ObservationBase>() { new MeasureObservation() };
            }
        }

        public int CurrentArea { get; set; }

        /// <summary>
        /// Reading this writes the module number to the meter through OpenArea as a side effect.
        /// The suffix is 1-based, so CurrentArea 0 gives #1.
        /// </summary>
        public string AreaName
        {
            get
            {
                OpenArea();
                return "DATA_RECORDER_MODULE_#" + (this.CurrentArea + 1).ToString();
            }
        }

        public int AreaCount
        {
            // Fixed at 38 areas, so CurrentArea values 0..37 make OpenArea write 1..38.
            get { return 38; }
        }

        /// <summary>
        /// Memory figures are constants here; the meter is not asked for them.
        /// </summary>
        public int FreeMemory
        {
            get { return 1; }
        }
        public int MemorySize
        {
            get { return 1; }
        }

        /// <summary>
        /// Selects the module on the meter. CurrentArea is 0-based and the register value is
        /// 1-based, so area 5 writes 6. The counts and records read afterwards belong to whichever
        /// module was written last.
        /// </summary>
        public void OpenArea()
        {
            Equipment.Registers["DataRecorderModuleNumber"].Invalidate();
            Equipment.Registers["DataRecorderModuleNumber"].Value = CurrentArea + 1;
        }
        public void CloseArea()
        {
            // o equipamento não aceita a função de fechar arquivo log
        }

        public TimeZoneInfo TimeZoneValue
        {
            get
            {
                // TZ_Offset is re-read on every access and taken as seconds, so -10800 gives an
                // offset of minus three hours. Daylight time is always reported as off.
                Equipment.Registers["TZ_Offset"].Invalidate();
                return new TimeZoneInfo
                {
                    IsDaylightTime = false,
                    TimeOffset = new TimeSpan(0, 0, Equipment.Registers["TZ_Offset"]),
                };
            }
        }

        public int AreaSize
        {
            get { throw new NotImplementedException(); }
        }

        public void StartDownload(int steps, IEnumerable<ObservationType> observations)
        {

            // Sizing runs here on the calling thread, once per requested type, and each call
            // reselects the area. DoWork later exports only the first entry of this list.
            var observationsToExport = observations.Select(x => LoadObservationInfo(x)).ToList();

            _stepCounter = 0;

            // Clearing the cancel flag raises no event, because IsDownloadCancelled only signals
            // on true. Setting IsDownloading to true raises DownloadStarted if it was false.
            this.IsDownloadCancelled = false;
            this.IsDownloading = true;
            _downloadDataThread = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            _downloadDataThread.DoWork += _downloadDataThread_DoWork;
            _downloadDataThread.RunWorkerCompleted += _downloadDataThread_RunWorkerCompleted;
            // Progress is scaled to millionths of steps: with steps 800 and _stepCounter 200, the
            // reported value is 250000.
            _downloadDataThread.ProgressChanged += (src, e) => ProgressChanged.Invoke(src, new ProgressChangedEventArgs((int)(_stepCounter * 1000000f / steps), null));
            _downloadDataThread.RunWorkerAsync(observationsToExport);
        }

        void _downloadDataThread_DoWork(object sender, DoWorkEventArgs e)
        {
            StatusServices.StatusHandler.Default.Status = new StatusServices.InfoStatus
            {
                Title = "STORE_Baixando",
            };
            List<ObservationBase> observationsToExport = e.Argument as List<ObservationBase>;
            // Only the first observation is filled, which matches ObservationList offering a
            // single measure type.
            ObservationBase observationToExport = observationsToExport[0];
            // One source ID is needed per data column, excluding the timestamp column, so 5
            // columns need 4 IDs.
            UInt64[] sourcesID = IdentifySources(observationToExport.ColumnsCount - 1);
            // A fixed header ID is placed first so the header list lines up with column 0, which
            // RunDownload fills from UTCSeconds.
            var headersIDs = new ulong[] { 0x20220B4C60 }.Concat(sourcesID).ToArray();
            observationToExport.AddHeaders(headersIDs, Equipment.GetCapabilityFullPath(DefEquipamentos.EquipmentCapability.DatalogHeaders), 0, 1, 2, bitmaskHeaders: false);
            // RunDownload fills a rows × columns matrix. It is converted to an object matrix
            // before the records are attached with the current time zone.
            var values = Utils.ToObjectMatrix(this.RunDownload(observationToExport.RowsCount, observationToExport.ColumnsCount), observationToExport.ColumnsCount, observationToExport.RowsCount);
            observationToExport.AddRecords(values, TimeZoneValue);
            // The interval is the difference between the first two timestamps in column 0, so 1000
            // and 1600 give 600. With fewer than two rows, or any failure while computing, it
            // stays 1, and a zero difference is also replaced by 1.
            uint logInterval = 1;
            try
            {
                logInterval = (uint)values[1, 0] - (uint)values[0, 0];
                logInterval = (logInterval > 0) ? logInterval : 1;
            }
            catch { }
            finally
            {
                observationToExport.LogInterval = logInterval;
            }
            e.Result = observationsToExport;
            this.IsDownloading = false;
        }
        void _downloadDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If DoWork threw, reading e.Result rethrows that error wrapped in a
            // TargetInvocationException. Worker failures therefore also land in the catch below,
            // which reports the inner exception.
            try
            {
                // The finished branch needs a subscriber and no cancellation. Otherwise
                // DownloadCancelled is raised, and only when the cancel flag is set.
                if (this.DownloadFinished != null && !this.IsDownloadCancelled)
                {
                    this.IsDownloadFinished = true;
                    this.DownloadFinished(this, new DownloadFinishedEventArgs(e.Result as List<ObservationBase>, null));
                }
                else if (this.DownloadCancelled != null && this.IsDownloadCancelled)
                {
                    this.DownloadCancelled(this, new EventArgs());
                }
            }
            catch (Exception caughtException)
            {
                this.CancelDownload();
                StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus
                {
                    Title = "EXCEPTION_IOexception",
                    Description = "EXCEPTION_IOexception",
                    Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
                    InnerException = caughtException.InnerException != null ? caughtException.InnerException : caughtException,
                    ErrorCode = StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.Log,
                                                StatusServices.ErrorCodes.Operations.ReadFromEquip,
                                                StatusServices.ErrorCodes.Error.CommunicationTimeout,
                                                StatusServices.ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        /// <summary>
        /// Loads sourceCount consecutive handle registers, starting at SourceHandleID_1, in one
        /// batch. Each handle becomes an ID by shifting it left eight bits and setting the low byte
        /// to 0xE8, so 0x1234 becomes 0x1234E8.
        /// </summary>
        private UInt64[] IdentifySources(int sourceCount)
        {
            UInt64[] sources = new UInt64[sourceCount];
            //Create sources 
            var sourcesUidRegisters = Equipment.Protocol.GetRegisters("SourceHandleID_1", sourceCount);
            Equipment.Protocol.LoadRegisters(sourcesUidRegisters);
            for (int i = 0; i < sourceCount; i++)
            {
                sources[i] = (((UInt64)sourcesUidRegisters[i].Value.Value) << 8) | 0xE8;
            }

            return sources;
        }

        /// <summary>
        /// Reads records oldest first. For row i it writes OldestRecordNumber + i to
        /// StartingRecordRequest, then loads the timestamp register plus ColumnsCount - 1 source
        /// input registers in one batch, so register order equals column order. A cancel request
        /// stops the loop before the next row, leaving the remaining rows zero.
        /// </summary>
        private UInt32[,] RunDownload(int RowsCount, int ColumnsCount)
        {
            UInt32[,] valuesMatrix = new UInt32[RowsCount, ColumnsCount];
            Equipment.Registers["OldestRecordNumber"].Invalidate();
            var startReadingRecord = Equipment.Registers["OldestRecordNumber"].Value.Value;
            var registers = Equipment.Protocol.GetRegisters("UTCSeconds", 1).Concat(Equipment.Protocol.GetRegisters("SourceInputData_1", ColumnsCount - 1)).ToArray();
            for (int i = 0; i < RowsCount; i++)
            {
                if (_downloadDataThread.CancellationPending)
                    break;

                Equipment.Registers["StartingRecordRequest"].Value = startReadingRecord + i;

                Equipment.Protocol.LoadRegisters(registers);
                for (int j = 0; j < ColumnsCount; j++)
                {
                    valuesMatrix[i, j] = (UInt32)registers[j].Value.Value;
                }

                //Report progress - Octets.Length register and ColumnsCount
                _downloadDataThread.ReportProgress(_stepCounter += 4 * ColumnsCount);
            }

            return valuesMatrix;
        }

        /// <summary>
        /// The worker notices the cancel only at the next row in RunDownload. Setting
        /// IsDownloadCancelled to true raises DownloadCancelled right away.
        /// </summary>
        public void CancelDownload()
        {
            IsDownloadCancelled = true;
            if (_downloadDataThread != null)
                _downloadDataThread.CancelAsync();
            IsDownloading = false;
            StatusServices.StatusHandler.Default.Status = new StatusServices.InfoStatus
            {
                Title = "MASSA_DownloadParado",
            };
        }

        /// <summary>
        /// Selects the area, refreshes the three count registers and sizes the observation. With 4
        /// source inputs, oldest record 100 and newest 149, it gets 5 columns, 50 rows, a record
        /// size of 10 and an observation size of 1000.
        /// </summary>
        public ObservationBase LoadObservationInfo(ObservationType obsType, bool doReload = true)
        {
            this.OpenArea();

            Equipment.Registers["SourceInputsNumber"].Invalidate();
            Equipment.Registers["OldestRecordNumber"].Invalidate();
            Equipment.Registers["NewestRecordNumber"].Invalidate();

            ObservationBase observationInfo = ObservationTools.AsObservationBase(obsType);
            observationInfo.ColumnsCount = Equipment.Registers["SourceInputsNumber"] + 1; //Add timestamp column
            observationInfo.RowsCount = Equipment.Registers["NewestRecordNumber"] - Equipment.Registers["OldestRecordNumber"] + 1;
            observationInfo.RecordSize = observationInfo.ColumnsCount * 2; //Regs contain 2 octets each
            observationInfo.ObservationSize = observationInfo.ColumnsCount * observationInfo.RowsCount * 4;// sizeof(Int32) = 4 octets

            return observationInfo;
        }

        /// <summary>
        /// DownloadStarted fires only on a false-to-true change and only with a subscriber.
        /// PropertyChanged fires on every set, even when the value does not change.
        /// </summary>
        public Boolean IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                if (!_isDownloading && value && this.DownloadStarted != null)
                {
                    _isDownloading = value;
                    this.DownloadStarted(this, new EventArgs());
                }
                else
                    _isDownloading = value;

                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsDownloading"));
                }
            }
        }

        public Boolean IsDownloadFinished
        {
            get { return _isDownloadFinished; }
            set
            {
                _isDownloadFinished = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsDownloadFinished"));
                }
            }
        }

        /// <summary>
        /// Unlike the other flags, this raises no PropertyChanged. It raises DownloadCancelled on
        /// every assignment of true, repeats included.
        /// </summary>
        public Boolean IsDownloadCancelled
        {
            get { return _isDownloadCancelled; }
            set
            {
                _isDownloadCancelled = value;
                if (value && this.DownloadCancelled != null)
                    this.DownloadCancelled(this, new EventArgs());
            }
        }
    }
}
