/*
 * Downloads a meter's log memory through register reads and writes. It selects an area and an
 * observation, reads record counts and row sizes, and pulls headers and records in blocks into
 * uint matrices on a BackgroundWorker. StartDownload starts the worker. DoWork may first fetch
 * product and area headers, which can also cache a time zone, then loads info, headers and records
 * for each requested observation through RunDownload. RunWorkerCompleted closes the area and
 * raises DownloadFinished or DownloadCancelled. RunDownload retries failed steps through
 * CheckResume and can narrow an observation to a time range with BinarySearch. The selected area,
 * the last row index written, the step counter and the worker reference are shared across calls,
 * so two downloads must not run at once on one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.StatusServices;
using System.IO;
using System.Windows.Threading;
using PnPAL;

namespace DorroVik.Log.Sockets
{
    ///<summary>
    ///This class handles specific behavior for operations on the logger.
    ///</summary>
    public class M500LogDownload : ILogDownload
    {
        #region Register Addresses
        //equipment register addresses
        protected const string AreaCountRegister = "u16TotalAreas";
        /// <summary>
        /// The register names here are passed as they stand to Equipment.Registers; most accesses
        /// below call Invalidate on a register just before reading or writing it.
        /// </summary>
        protected const string SelectAreaRegister = "u16IndiceLista";
        protected const string ObservationIndexRegister = "u16IndiceObservacao";
        protected const string ReadingTypeRegister = "u16TipoLeitura";
        /// <summary>
        /// Format pattern: AreaName fills the placeholder with 1 to 4, so i = 2 gives
        /// "u16NomeArea2".
        /// </summary>
        protected const string AreaNameRegister = "u16NomeArea{0}";
        protected const string LogIntervalRegister = "u16LogTime";
        protected const string FreeMemoryRegister = "Mem_Livre";
        protected const string MemorySizeRegister = "Mem_Total";
        protected const string RowSizeRegister = "u16TamanhoLinha";
        protected const string ColumnIndexRegister = "u16IndiceColuna";
        /// <summary>
        /// Classic reading block. EvaluateRegisterDateTime also reads a record's timestamp from it
        /// after SetReadingRecord selects that record.
        /// </summary>
        protected const string ReadingBlockFirstRegister = "LMMLeituraStart";
        /// <summary>
        /// Fast reading block. RunDownload asks the protocol for it first and falls back to the
        /// classic block if that lookup throws.
        /// </summary>
        protected const string XReadingBlockFirstRegister = "LMMLeituraStart2";
        /// <summary>
        /// TimeZoneValue reads this register and the next as the fallback when no time zone was
        /// cached from product or area headers.
        /// </summary>
        protected const string ClockTimeZoneRegister = "u16RtcTimeZone";
        protected const string ClockDaylightSavingTimeRegister = "u16RtcDst";

        /// <summary>
        /// Set to 1 by RunDownload only when the settings have turbo log, the user setting is
        /// checked and LOG_STATUS reads 1; errors from that write are ignored.
        /// </summary>
        protected const string TurboLogRegister = "u16TurboLog";
		#endregion

		#region Protocol Constants
		#region Timeout retry Control
		/// <summary>
		/// CheckResume forgives this many consecutive timeouts before it asks
		/// CanResumeLogDownloadHandler. RunDownload restores the budget after each row it reads, so
		/// the limit applies per row rather than per download.
		/// </summary>
		private const int TIMEOUT_RETRY_COUNT = 3;
        #endregion

        #region Read Registers Commands
        /// <summary>
        /// Maximum number of registers allowed on a multi readings for "classic" serial communication (Serial USB, Bluetooth e RFU).
        /// </summary>
        private const int MAXIMUM_REGISTERS_PER_QUERY = 150;

        /// <summary>
        /// Maximum number of registers allowed on a multi readings for Fast Ethernet communication.
        /// </summary>
        private const int X_MAXIMUM_REGISTERS_PER_QUERY = 800;

        /// <summary>
        /// Maximum number of columns per request for classic serial communication.
        /// </summary>
        private const int MAX_COLUMNS_PER_MULTILINE_REQUEST = 62;

        /// <summary>
        /// Maximum number of columns per request for Fast Ethernet communication.
        /// </summary>
        private const int X_MAX_COLUMNS_PER_MULTILINE_REQUEST = 800;
        #endregion
        #endregion

        #region Fields
        /// <summary>
        /// Cached value of the current area type.
        /// </summary>
        private int _currentArea;

        /// <summary>
        /// Last set record auxiliar variable.
        /// </summary>
        private int _last_set_rec;

        /// <summary>
        /// Product area time zone value.
        /// </summary>
        private TimeZoneInfo? _productAreaTimeZoneValue;

        /// <summary>
        /// Moment the current download was started.
        /// </summary>
        private DateTime _startDateTime;

        /// <summary>
        /// Number of steps already downloaded.
        /// </summary>
        private int _stepCounter;

        /// <summary>
        /// Total number of steps of the download.
        /// </summary>
        private int _totalSteps;

        /// <summary>
        /// Background worker that runs the download.
        /// </summary>
        private BackgroundWorker _downloadDataThread;
        #endregion

        /// <summary>
        /// Determines if this equipment supports asynchronous reading for log downloading.
        /// </summary>
        public bool CanAsyncRead { get; private set; }

        /// <summary>
        /// Current settings for the downloading process.
        /// </summary>
        public LogSettings Settings { get; private set; }

        #region Constructors
        /// <summary>
        /// This classes constructor.
        /// </summary>
        /// <param name="settings">Log settings.</param>
        public M500LogDownload(LogSettings settings)
        {
            //definitions
            Settings = settings;

            //Check asynchronous read capability
            CanAsyncRead = false;
        }
        #endregion

        /// <summary>
        /// Register holding the number of records of the current observation.
        /// </summary>
        protected virtual string RecordCountRegister
        {
            // Overridable register name. RunDownload, AreaSize and LoadObservationInfo read the
            // row count of the open observation through it.
            get
            {
                return "u16TotalLinhas";
            }
        }

        /// <summary>
        /// Register holding the index of the record being read.
        /// </summary>
        protected virtual string RowIndexRegister
        {
            // Overridable register name. SetReadingRecord writes it to pick the record the reading
            // block exposes.
            get
            {
                return "u16IndiceLinha";
            }
        }

        /// <summary>
        /// Register holding the observation flags of the current area.
        /// </summary>
        protected virtual string ObservationInfoRegister
        {
            // Overridable register name, read by GetAreaObservationFlags to decide which
            // observations ObservationList offers.
            get
            {
                return "u16ObsFlagArea";
            }
        }

        #region ILogDownload Members

        #region Events
        /// <summary>
        /// Raised by the IsDownloading setter only when the value goes from false to true and a
        /// handler is attached.
        /// </summary>
        public event EventHandler DownloadStarted;

        /// <summary>
        /// Raised by the IsDownloadCancelled setter on every assignment of true, and also by the
        /// completion handler. Subscribers can therefore see it more than once for one
        /// cancellation.
        /// </summary>
        public event EventHandler DownloadCancelled;

        /// <summary>
        /// Carries the observation list and product headers that DoWork stores in its result array.
        /// </summary>
        public event DownloadFinishedEventHandler DownloadFinished;

        /// <summary>
        /// Receives progress as a fraction of the total scaled to millionths, not a percentage; see
        /// the lambda in StartDownload.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// Only raised for IsDownloading, on every assignment.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Asked by CheckResume whenever a failure is not a timeout, or once the timeout budget is
        /// used up. Returning true resets the budget and retries the step; false cancels the
        /// download.
        /// </summary>
        public CanResumeLogDownloadDelegate CanResumeLogDownloadHandler { get; set; }
        #endregion

        /// <summary>
        /// Reference to the instance of the equipment being used.
        /// </summary>
        public Meter Equipment { get; set; }

        /// <summary>
        /// Invalidates the flags register before the read so that the cast reads it for this call.
        /// </summary>
        protected int GetAreaObservationFlags()
        {
            Equipment.Registers[ObservationInfoRegister].Invalidate();
            return (int)Equipment.Registers[ObservationInfoRegister];
        }

        /// <summary>
        /// List of observation that can be downloded for the current area.
        /// </summary>
        public virtual List<ObservationBase> ObservationList
        {
            // Builds a new list on each get from the flags register. Bit 0x1 adds a measure
            // observation and 0x2 adds a harmonics observation; no other bit is tested. Flags 3
            // yield both, and flags 0 yield an empty list.
            get
            {
                List<ObservationBase> obs_list = new List<ObservationBase>();

                int obsFlags = GetAreaObservationFlags();

                //Medições
                if ((obsFlags & 0x1) != 0)
                {
                    //Minimum, Average and Maximum Values
                    obs_list.Add(new MeasureObservation());
                }

                //Harmonics
                if ((obsFlags & 0x2) != 0)
                {
                    obs_list.Add(new HarmonicsObservation());
                }

                return obs_list;
            }
        }

        /// <summary>
        /// Index of the current selected area.
        /// </summary>
        public int CurrentArea
        {
            // Besides returning the register value, the getter refreshes _currentArea. The setter
            // compares against that cache, and the resume path in RunDownload writes it back.
            get
            {
                Equipment.Registers[M500LogDownload.SelectAreaRegister].Invalidate();
                this._currentArea = (int)Equipment.Registers[M500LogDownload.SelectAreaRegister];
                return this._currentArea;
            }
            set
            {
                // A different area drops the cached product time zone. TimeZoneValue then reads
                // the clock registers again, and LoadObservationInfo becomes eligible to refetch
                // the headers.
                if (value != this._currentArea)
                {
                    this._productAreaTimeZoneValue = null;
                }

                // The area is written first, then the observation index and reading type registers
                // are invalidated. The cache is updated last.
                Equipment.Registers[M500LogDownload.SelectAreaRegister].Invalidate();
                Equipment.Registers[M500LogDownload.SelectAreaRegister].Value = value;
                Equipment.Registers[ObservationIndexRegister].Invalidate();
                Equipment.Registers[M500LogDownload.ReadingTypeRegister].Invalidate();
                this._currentArea = value;
            }
        }

        /// <summary>
        /// Concatenated value of the logger's area name.
        /// </summary>
        public virtual string AreaName
        {
            get
            {
                string name = string.Empty;

                // Concatenates the four name registers in order 1 to 4, so the name is their
                // strings joined with no separator.
                for (int i = 1; i <= 4; i++)
                {
                    Equipment.Registers[string.Format(AreaNameRegister, i)].Invalidate();
                    name += (string)Equipment.Registers[string.Format(AreaNameRegister, i)];
                }
                return name;
            }
        }

        /// <summary>
        /// Number of manify area's current configured on the logger.
        /// </summary>
        public int AreaCount
        {
            get
            {
                // Number of areas, read from the logger on every get.
                Equipment.Registers[AreaCountRegister].Invalidate();
                return (int)Equipment.Registers[AreaCountRegister];
            }
        }

        /// <summary>
        /// Amount of free space left on the memory.
        /// </summary>
        public int FreeMemory
        {
            get
            {
                // Read from the logger on every get; no value is cached.
                Equipment.Registers[FreeMemoryRegister].Invalidate();
                return (int)Equipment.Registers[FreeMemoryRegister];
            }
        }

        /// <summary>
        /// Size of the log memory in bytes.
        /// </summary>
        public int MemorySize
        {
            get
            {
                // Read from the logger on every get; no value is cached.
                Equipment.Registers[MemorySizeRegister].Invalidate();
                return (int)Equipment.Registers[MemorySizeRegister];
            }
        }

        /// <summary>
        /// Returns the zone cached from product or area headers when it is set. Otherwise it builds
        /// a value from the two clock registers on each call without storing it, so every uncached
        /// call reads both registers.
        /// </summary>
        public TimeZoneInfo TimeZoneValue
        {
            get
            {
                if (_productAreaTimeZoneValue != null)
                {
                    return _productAreaTimeZoneValue.Value;
                }

                Equipment.Registers[ClockTimeZoneRegister].Invalidate();
                Equipment.Registers[ClockDaylightSavingTimeRegister].Invalidate();

                int timeZoneValue = (int)Equipment.Registers[ClockTimeZoneRegister];
                int daylightValue = (int)Equipment.Registers[ClockDaylightSavingTimeRegister];

                // The clock register is an index into TimeZoneIndexToMinutes. Index 23 gives 5 *
                // 60 + 30 = 330 minutes, an offset of 5:30. An index outside the table makes the
                // dictionary indexer throw KeyNotFoundException. Any nonzero daylight register
                // counts as daylight time.
                return new TimeZoneInfo { TimeOffset = new TimeSpan(0, TimeZoneIndexToMinutes[timeZoneValue], 0), IsDaylightTime = daylightValue != 0 };
            }
        }

        /// <summary>
        /// Opens the current download area.
        /// </summary>
        public void OpenArea()
        {
            // Writes the value that SetReadingType uses for Data reading, putting the logger in
            // record-reading mode for the selected observation.
            Equipment.Registers[ReadingTypeRegister].Invalidate();
            Equipment.Registers[ReadingTypeRegister].Value = 15;
        }

        /// <summary>
        /// Closes the current download area.
        /// </summary>
        public void CloseArea()
        {
            Equipment.Registers[ReadingTypeRegister].Invalidate();
            // RunDownload calls this at the start of each setup attempt and the completion handler
            // calls it at the end, so each reading mode starts from this state.
            Equipment.Registers[ReadingTypeRegister].Value = 255;
        }

        /// <summary>
        /// Maps a time zone index (from the clock register or the time zone product header) to an
        /// offset in minutes. It has 39 entries, keys 0 to 38, in ascending offset order. Examples:
        /// 3 gives -9 * 60 - 30 = -570 minutes, 15 gives 0, and 24 gives 345 minutes (5:45).
        /// </summary>
        internal static Dictionary<int, int> TimeZoneIndexToMinutes = new Dictionary<int, int>
        {
            { 0, -12 * 60 },
            { 1, -11 * 60 },
            { 2, -10 * 60 },
            { 3, -9 * 60 - 30 },
            { 4, -9 * 60 },
            { 5, -8 * 60 },
            { 6, -7 * 60 },
            { 7, -6 * 60 },
            { 8, -5 * 60 },
            { 9, -4 * 60 - 30 },
            { 10, -4 * 60 },
            { 11, -3 * 60 - 30 },
            { 12, -3 * 60 },
            { 13, -2 * 60 },
            { 14, -1 * 60 },
            { 15, 0 * 60 },
            { 16, 1 * 60 },
            { 17, 2 * 60 },
            { 18, 3 * 60 },
            { 19, 3 * 60 + 30 },
            { 20, 4 * 60 },
            { 21, 4 * 60 + 30 },
            { 22, 5 * 60 },
            { 23, 5 * 60 + 30 },
            { 24, 5 * 60 + 45 },
            { 25, 6 * 60 },
            { 26, 6 * 60 + 30 },
            { 27, 7 * 60 },
            { 28, 8 * 60 },
            { 29, 9 * 60 },
            { 30, 9 * 60 + 30 },
            { 31, 10 * 60 },
            { 32, 10 * 60 + 30 },
            { 33, 11 * 60 },
            { 34, 11 * 60 + 30 },
            { 35, 12 * 60 },
            { 36, 12 * 60 + 45 },
            { 37, 13 * 60 },
            { 38, 14 * 60 }
        };

        /// <summary>
        /// Starts a asynchronous thread for downloading the data from the logger...
        /// </summary>
        public void StartDownload(int steps, IEnumerable<ObservationType> observations)
        {
            //first reset the step counter
            _stepCounter = 0;

			//total steps are the total number of rows for all the observations requested
			_totalSteps = steps / 4;

            // The lines above zero the counter and divide steps by four because progress counts
            // 32-bit registers as they are read. A caller that passes byte counts such as
            // ObservationSize (four bytes per column per row) therefore gets one step per
            // register.
            _startDateTime = DateTime.Now;

            //Set the flag for start reading the equipment
            this.IsDownloadCancelled = false;
            // IsDownloadCancelled is reset first; assigning false raises nothing. This assignment
            // then raises DownloadStarted through the setter if no download was already marked as
            // running.
            this.IsDownloading = true;
            
            //instantiates a new background worker thread...
            _downloadDataThread = new BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true,
            };

            //Handles the background thread's operation.
            _downloadDataThread.DoWork += new DoWorkEventHandler(_downloadDataThread_DoWork);

            //Handles the background thread's execution status.
            _downloadDataThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_downloadDataThread_RunWorkerCompleted);
            // Ignores the value the worker reports and recomputes it from _stepCounter, scaled to
            // millionths: 1500 of 6000 steps gives 250000. BackgroundWorker raises this on the
            // synchronization context that called RunWorkerAsync when there is one.
            _downloadDataThread.ProgressChanged += (x, y) => this.ProgressChanged.Invoke(x, new ProgressChangedEventArgs((int)(_stepCounter * 1e6f / _totalSteps), null));

            //calls the background worker to run.
            this._downloadDataThread.RunWorkerAsync(observations);
        }

        /// <summary>
        /// Drops the worker reference. After that, RunDownload skips its cancellation checks and
        /// progress reports, because both test the reference for null.
        /// </summary>
        public void ClearDownloadDataThread()
        {
            _downloadDataThread = null;
        }

        /// <summary>
        /// Worker Thread Completion.
        /// </summary>
        /// <param name="sender">Object that invoked this event.</param>
        /// <param name="e">Event Parameters.</param>
        private void _downloadDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The area is closed whether the download finished, was cancelled or failed. A failure
            // here only posts a status; the events below are still raised.
            try
            {
                this.CloseArea();
            }
            catch (Exception ex)
            {
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "EXCEPTION_IOexception",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationTimeout, ErrorStatus.ErrorSeverity.Expected),
                    InnerException = (ex.InnerException != null) ? ex.InnerException : ex,
                    Description = "EXCEPTION_IOexception",
                };
            }

            //Se o download não foi cancelado...
            try
            {
                // The finished event needs a subscriber and no cancellation flag. DoWork sets the
                // result to object[] { observations, productHeaders }, and productHeaders is null
                // when header download is off. Reading e.Result rethrows if the worker threw or
                // set Cancel; that lands in the catch below and is reported as a cancellation.
                if (DownloadFinished != null && !IsDownloadCancelled)
                {
                    IsDownloadFinished = true;

                    //chama o evento recebendo o resultado da thread como
                    //argumento...
                    List<ObservationBase> data = (e.Result as object[])[0] as List<ObservationBase>;
                    List<ProductHeaderData> productHeaders = (e.Result as object[])[1] as List<ProductHeaderData>;

                    // The worker reference is cleared before the event is raised, so handlers see
                    // no worker attached.
                    _downloadDataThread = null;
                    this.DownloadFinished.Invoke(this, new DownloadFinishedEventArgs(data, productHeaders));
                }
                else
                {
                    // The cancelled event fires here only with the flag set and a subscriber. With
                    // neither event applicable, nothing is raised.
                    if (DownloadCancelled != null && IsDownloadCancelled)
                    {
                        _downloadDataThread = null;
                        DownloadCancelled.Invoke(this, new EventArgs());
                    }
                }
            }
            catch(Exception ex)
            {
                //mostra o erro
                _isDownloadCancelled = true;
                // The field is set directly instead of through IsDownloadCancelled so the setter
                // does not raise DownloadCancelled. The event is raised once, explicitly, just
                // below.
                this.IsDownloading = false;
                _downloadDataThread = null;
                if (DownloadCancelled != null)
                {
                    DownloadCancelled.Invoke(this, new EventArgs());
                }

                // InvalidDataException gets a header-specific message with no inner exception. Any
                // other exception is reported as an IO error carrying its inner exception, or
                // itself when it has none.
                if (ex is InvalidDataException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "EXCEPTION_HeadersInvalidos",
                        Description = "EXCEPTION_HeadersInvalidosDesc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = null,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationTimeout, ErrorStatus.ErrorSeverity.Expected)
                    };
                }

                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "EXCEPTION_IOexception",
                        Description = "EXCEPTION_IOexception",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = (ex.InnerException != null) ? ex.InnerException : ex,
						ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationTimeout, ErrorStatus.ErrorSeverity.Expected)
					};
                }
            }
        }

        /// <summary>
        /// Worker Thread, does all the download work...
        /// </summary>
        /// <param name="sender">Object that invoked this event.</param>
        /// <param name="e">Event Parameters.</param>
        private void _downloadDataThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. A null result from any RunDownload call means the
            // download was stopped, and it ends the work with e.Cancel set.
            StatusHandler.Default.Status = new InfoStatus
            {
				Title = "STORE_Baixando"
            };

            //recupera a lista com as observações.
            IEnumerable<ObservationType> observations = e.Argument as IEnumerable<ObservationType>;

            // Stays null unless DownloadProductAreaHeaders is true; it becomes the second element
            // of the result array.
            List<ProductHeaderData> productAreaHeaders = null;

            if (Settings != null)
            {
                if (Settings.DownloadProductAreaHeaders.HasValue)
                {
                    if (Settings.DownloadProductAreaHeaders.Value)
                    {
                        // headerlist collects product headers first and then area headers. The two
                        // data blocks are decoded against slices of it: product data against [0,
                        // productHeaderCount) and area data against [productHeaderCount,
                        // productHeaderCount + areaHeaderCount). With 5 product and 3 area
                        // headers, area data uses entries 5 to 7.
                        productAreaHeaders = new List<ProductHeaderData>();

                        List<ProductHeader> headerlist = new List<ProductHeader>();
                        
                        //Product Level Headers
                        int productHeaderCount;
                        {
                            // Reads with no observation, so RunDownload takes the row count and
                            // row size from the logger after setting this reading type.
                            uint[,] _prodHeaders = RunDownload(M500ReadingType.LMM_LEITURA_PROD_HEADER, null) as uint[,];

                            if (_prodHeaders == null)
                            {
                                e.Cancel = true;
                                return;
                            }

                            CreateProductAreaHeaders(headerlist, _prodHeaders);

                            productHeaderCount = headerlist.Count;
                        }

                        //Area Level Headers
                        int areaHeaderCount;
                        {
                            uint[,] _areaHeaders = RunDownload(M500ReadingType.LMM_LEITURA_AREA_HEADER, null) as uint[,];

                            if (_areaHeaders == null)
                            {
                                e.Cancel = true;
                                return;
                            }

                            CreateProductAreaHeaders(headerlist, _areaHeaders);

                            // headerlist already holds the product headers, so the area count is
                            // the growth from this second call.
                            areaHeaderCount = headerlist.Count - productHeaderCount;
                        }

                        {
                            uint[,] _prodData = RunDownload(M500ReadingType.LMM_LEITURA_PROD_DADOS, null) as uint[,];

                            if (_prodData == null)
                            {
                                e.Cancel = true;
                                return;
                            }

                            PutProductHeaderData(productAreaHeaders, headerlist, _prodData, 0, productHeaderCount);
                        }

                        {
                            uint[,] _areaData = RunDownload(M500ReadingType.LMM_LEITURA_AREA_DADOS, null) as uint[,];

                            if (_areaData == null)
                            {
                                e.Cancel = true;
                                return;
                            }

                            PutProductHeaderData(productAreaHeaders, headerlist, _areaData, productHeaderCount, areaHeaderCount);
                        }

                        // Looks up the header ids registered for the daylight saving and time zone
                        // types. First throws if the handler table has no such type;
                        // FirstOrDefault leaves the header null if the logger did not send it.
                        ulong DSTHexValue = Quantities.ProductAreaHeaderHandlers.Types.Where(x => x.Value == Quantities.ProductHeaderType.DaylightSavingTime).First().Key;
                        ProductHeader DSTheader = headerlist.FirstOrDefault(x => x.HexValue == DSTHexValue);

                        ulong GMTHexValue = Quantities.ProductAreaHeaderHandlers.Types.Where(x => x.Value == Quantities.ProductHeaderType.TimeZone).First().Key;
                        ProductHeader GMTheader = headerlist.FirstOrDefault(x => x.HexValue == GMTHexValue);

                        // Both headers must be present. The time zone header's decoded data is
                        // cast to the supported zone enum and its integer is used as the table
                        // index. Daylight time is true when the daylight header's decoded text
                        // equals the localized string for "STRING_Sim". The cached value then
                        // takes precedence in TimeZoneValue.
                        if (DSTheader != null && GMTheader != null)
                        {
                            this._productAreaTimeZoneValue = new TimeZoneInfo()
                            {
                                TimeOffset = new TimeSpan(0, TimeZoneIndexToMinutes[(int)(Quantities.Quantities.SupportedTimeZones)productAreaHeaders.First(x => x.Header == GMTheader).Data], 0),
                                IsDaylightTime = (string)productAreaHeaders.First(x => x.Header == DSTheader).Data == Utils.StringLocalizavel("STRING_Sim"),
                            };
                        }
                    }
                }
            }

            //recupera os headers para a observação..
            uint[,] allHeaders = null;
            // In bitmask mode all headers are read once, before the loop, and shared by every
            // observation. Otherwise each observation reads its own headers inside the loop.
            if (Settings != null)
            {
                if (Settings.BitMaskHeaders.HasValue)
                {
                    if (Settings.BitMaskHeaders.Value)
                    {
                        allHeaders = RunDownload(M500ReadingType.Headers_bitmask, null) as uint[,];
                    }
                }
            }

            // Loads every observation's info before any record is read. Each call reads sizes,
            // intervals and first and last timestamps, and may narrow the rows for a partial
            // download.
            List<ObservationBase> obsList = observations.Select(x => LoadObservationInfo(x)).ToList();

            foreach (ObservationBase obs in obsList)
            {
                //recupera os headers para a observação..
                if (Settings != null && Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value)
                {
                    // A null shared header matrix means that read was stopped, so the whole
                    // download is cancelled.
                    if (allHeaders == null)
                    {
                        e.Cancel = true;
                        return;
                    }
                    obs.AddHeaders(FormatHeaders(allHeaders, bitMask: true), Equipment.GetCapabilityFullPath(DefEquipamentos.EquipmentCapability.DatalogHeaders), 0, 1, 2, true);
                }
                else
                {
                    // Per-observation header read. RunDownload reads ColumnsCount rows of two
                    // registers, one 64-bit id per data column, which FormatHeaders then joins.
                    allHeaders = null;
                    allHeaders = RunDownload(M500ReadingType.Headers, obs) as uint[,];
                    if (allHeaders == null)
                    {
                        e.Cancel = true;
                        return;
                    }
                    obs.AddHeaders(FormatHeaders(allHeaders), Equipment.GetCapabilityFullPath(DefEquipamentos.EquipmentCapability.DatalogHeaders), 0, 1, 2, false);
                }

                uint[,] data;
                // Reads RowsCount records of ColumnsCount registers, starting at the row offset
                // that the partial range search chose inside RunDownload.
                data =  RunDownload(M500ReadingType.Data, obs) as uint[,];

                object[,] objectData = Utils.ToObjectMatrix(data, obs.ColumnsCount, obs.RowsCount);
                // A null matrix from the conversion cancels the whole download; observations
                // already read are not returned.
                if (objectData == null)
                {
                    e.Cancel = true;
                    return;
                }

                // Records are stamped with TimeZoneValue: the zone cached from headers, or else
                // the clock registers read now.
                obs.AddRecords(objectData, TimeZoneValue);

                // Per-observation hook for subclasses, called after the observation's records are
                // added.
                UpdateObservation(obs);
            }

            // The completion handler reads this array by position. It always has two elements: the
            // observation list and the product headers, or null for the headers.
            e.Result = new object[] { obsList, productAreaHeaders };
            this.IsDownloading = false;
        }

        /// <summary>
        /// No-op in this class; DoWork calls it once per observation after the records are added.
        /// </summary>
        protected virtual void UpdateObservation(ObservationBase obs)
        {
        }

        /// <summary>
        /// Decodes one product or area data block. The block's first row is turned into bytes, and
        /// then each header in [start, start + amount) is decoded from its StartPosition within
        /// those bytes. An exception for one header is swallowed, so that header is left out and
        /// the rest are still added.
        /// </summary>
        private void PutProductHeaderData(List<ProductHeaderData> productAreaHeaders, List<ProductHeader> headerlist, uint[,] _data, int start, int amount)
		{
			// Four bytes per register: a block with 10 columns gives a 40-byte buffer.
			byte[] productHeaderData = new byte[_data.GetLength(1) * 4];

            //convert product data into byte array
			for(int i = 0; i < _data.Length; i++)
			{
				// BitConverter gives the bytes in the machine's byte order, and register i fills
				// bytes 4i to 4i+3.
				var b = BitConverter.GetBytes(_data[0, i]);
				for(int j = 0; j < 4; j++)
				{
                    productHeaderData[(i * 4) + j] = b[j];
				}
			}

			//insert
			for(int i = start; i < start + amount; i++)
			{
                try
                {
                    ProductHeader header = headerlist[i];
                    // This one header id gets a fixed length of four bytes before it is decoded.
                    if (header.HexValue == 0x8000C005C002009F)
                    {
                        header.Length = 4;
                    }
                    // GetHeaderInfo receives the whole byte buffer together with the header, which
                    // carries StartPosition and Length.
                    productAreaHeaders.Add(new ProductHeaderData(header, Log.SD.LogSDLogic.GetHeaderInfo(productHeaderData, header)));
                }
                catch { }
			}
		}

        /// <summary>
        /// Each row of the matrix describes one header: column 1 holds the high 32 bits of its id
        /// and column 0 the low 32 bits. Row (2, 1) gives (1 &lt;&lt; 32) + 2 = 0x0000000100000002.
        /// Offsets restart at 0 on every call, so area header positions are relative to the area
        /// data block, not the product block.
        /// </summary>
        private void CreateProductAreaHeaders(List<ProductHeader> headerlist, uint[,] _prodHeaders)
        {
            int startPosition = 0;
            for (int i = 0; i < _prodHeaders.GetLength(0); i++)
            {
                ProductHeader prodObject = new ProductHeader()
                {
                    HexValue = (((ulong)_prodHeaders[i, 1]) << 32) + _prodHeaders[i, 0],
                };

                // Headers are laid out back to back. Lengths of 4, 2 and 8 bytes give start
                // positions 0, 4 and 6.
                prodObject.StartPosition = startPosition;

                // A scalar takes one element of its physical type. Otherwise Length is Size
                // elements of that type, as the inline comment says for strings.
                if (prodObject.tagElementType == tagelementtype.ID_ELEMENT_TYPE_SCALAR)
                {
                    prodObject.Length = PhysicalTypeLength.Length(prodObject.tagPhysicalType);
                }
                else
                {
                    //Size is the size of a string if type is string
                    prodObject.Length = prodObject.Size * PhysicalTypeLength.Length(prodObject.tagPhysicalType);
                }

                startPosition += prodObject.Length;

                headerlist.Add(prodObject);
            }
        }

        /// <summary>
        /// Cancels the downlaod process.
        /// </summary>
        public void CancelDownload()
        {
            // Setting the flag raises DownloadCancelled at once. CancelAsync only sets
            // CancellationPending, which RunDownload checks after block reads and per record in
            // the asynchronous loop. CheckResume and RunDownload also call this method, from the
            // worker thread.
            this.IsDownloadCancelled = true;

            if (_downloadDataThread != null)
            {
                _downloadDataThread.CancelAsync();
            }

            this.IsDownloading = false;
        }

        private bool _isDownloading;
        /// <summary>
        /// Determines if the downloading started...
        /// </summary>
        public bool IsDownloading
        {
            // Backing flag only; reading it touches no register.
            get
            {
                return _isDownloading;
            }
            set
            {
                // DownloadStarted fires only on a false-to-true change with a handler attached.
                // PropertyChanged fires on every assignment, even when the value does not change.
                if (!_isDownloading && (value == true) && DownloadStarted != null)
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
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsDownloading"));
                }
            }
        }

        /// <summary>
        /// Total area size in bytes.
        /// </summary>
        public int AreaSize
        {
            // Switches the logger to bitmask-header reading and leaves it there. It then returns
            // the rows times the registers per row. 100 rows of 40 bytes give 100 * (40 / 4) =
            // 1000; the integer division drops a partial register, so 42 bytes count as 10.
            get
            {
                this.SetReadingType(M500ReadingType.Headers_bitmask);
                this.Equipment.Registers[RecordCountRegister].Invalidate();
                this.Equipment.Registers[RowSizeRegister].Invalidate();

                return (int)this.Equipment.Registers[RecordCountRegister] * ((int)this.Equipment.Registers[RowSizeRegister] / 4);
            }
        }

        /// <summary>
        /// Flag for download end.
        /// </summary>
        public bool IsDownloadFinished { get; set; }

        /// <summary>
        /// Determines if the download was cancelled...
        /// </summary>
        private bool _isDownloadCancelled;
        public bool IsDownloadCancelled
        {
            // Backing flag; reading it has no side effect.
            get { return _isDownloadCancelled; }
            set
            {
                // Every assignment of true raises DownloadCancelled, even when the flag was
                // already true; assigning false raises nothing.
                _isDownloadCancelled = value;

                //evento para checar se foi cancelado...
                if ((value == true) && DownloadCancelled != null)
                {
                    DownloadCancelled(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Sets the mode in which the logger is working (e.g.: reading records, reading headers).
        /// </summary>
        /// <param name="type">Type that will be set (acceptable values are enumerated in M500ReadingType.cs).</param>
        private void SetReadingType(M500ReadingType type)
        {
            // Every reading mode change in the download path goes through here, so communication
            // failures are reported in one place before they propagate.
            try
            {
                // Data maps to OpenArea and Close to CloseArea. Headers and any other
                // reading type write their enum value.
                switch (type)
                {
                    case M500ReadingType.Data:
                        this.OpenArea();
                        break;
                    case M500ReadingType.Headers:
                        Equipment.Registers[ReadingTypeRegister].Invalidate();
                        Equipment.Registers[ReadingTypeRegister].Value = (int)M500ReadingType.Headers;
                        break;
                    case M500ReadingType.Close:
                        this.CloseArea();
                        break;
                    default:
                        Equipment.Registers[ReadingTypeRegister].Invalidate();
                        Equipment.Registers[ReadingTypeRegister].Value = (int)type;
                        break;
                }

                // A successful write clears any status left over from an earlier failure.
                Utils.ClearStatus();
            }
            catch (Exception ex)
            {
                // Communication errors are shown and then passed on to the caller, so a timeout
                // here reaches CheckResume. Other exceptions propagate as well.
                if (ex is PnPAL.PnPALException ||
                    ex is TimeoutException)
                {
                    // Modbus exceptions map to ModbusError, timeouts to CommunicationTimeout, and
                    // other PnPAL exceptions to CommunicationError. The Modbus test comes first,
                    // so it wins for an exception that matches more than one check.
                    ErrorStatus errorStatus = new ErrorStatus();
                    ErrorCodes.Error error = (ex is PnPAL.Protocol.Modbus.ModbusException) ? ErrorCodes.Error.ModbusError : (ex is TimeoutException) ? ErrorCodes.Error.CommunicationTimeout : ErrorCodes.Error.CommunicationError;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.DownloadFromEquip, error, ErrorStatus.ErrorSeverity.Expected);
                    Utils.ShowErrorModbus(ex, errorStatus);
                    throw;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets the record that will be accessed when downloading from the log memory.
        /// </summary>
        /// <param name="index">Index of the record.</param>
        protected void SetReadingRecord(int index, bool auto_increment = false)
        {
            // In auto-increment mode the logger is taken to advance the row itself. The row
            // register is written only when index differs from _last_set_rec, which RunDownload
            // advances by the rows read in each block. After writing 10 and reading 3 rows,
            // _last_set_rec is 13, and a call with 13 writes nothing. Index 0 is always written
            // and resets the tracking.
            if (auto_increment)
            {
                if (index != 0)
                {
                    if (index != _last_set_rec)
                    {
                        Equipment.Registers[RowIndexRegister].Invalidate();
                        Equipment.Registers[RowIndexRegister].Value = index;
                        _last_set_rec = index;
                    }
                }
                else
                {
                    Equipment.Registers[RowIndexRegister].Invalidate();
                    Equipment.Registers[RowIndexRegister].Value = index;
                    _last_set_rec = index;
                }
            }
            else
            {
                // Without auto-increment the row is always written and _last_set_rec is left
                // alone.
                Equipment.Registers[RowIndexRegister].Invalidate();
                Equipment.Registers[RowIndexRegister].Value = index;
            }
        }

        /// <summary>
        /// Column offset inside the selected record for the next block read. RunDownload writes it
        /// before each pass only when auto-increment is off.
        /// </summary>
        private void SetReadingColumnIndex(int index)
        {
            Equipment.Registers[ColumnIndexRegister].Invalidate();
            Equipment.Registers[ColumnIndexRegister].Value = index;
        }

        /// <summary>
        /// Joins pairs of 32-bit registers into 64-bit header ids, with the low word first.
        /// </summary>
        private ulong[] FormatHeaders(uint[,] data, bool bitMask = false)
        {
            if (bitMask)
            {
                // Bitmask mode walks the matrix row by row and rounds the count up. Five registers
                // give (int)(2.5 + 0.5) = 3 ids, and the last one has only its low half set.
                ulong[] headers = new ulong[(int)(data.Length / 2.0 + 0.5)];

                bool left = false;
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    for (int j = 0; j < data.GetLength(1); j++)
                    {
                        if (left)
                        {
                            // The flat index (i * columns + j) / 2 and the toggling flag carry
                            // pairing across row boundaries. With 3 columns, the register at row
                            // 0, column 2 and the one at row 1, column 0 form id 1.
                            headers[(i * data.GetLength(1) + j) / 2] |= ((ulong)data[i, j]) << 32;
                        }
                        else
                        {
                            headers[(i * data.GetLength(1) + j) / 2] |= (ulong)data[i, j];
                        }

                        left = !left;
                    }
                }
                return headers;
            }
            else
            {
                // Plain mode takes only columns 0 and 1 of each row. The id count is Length / 2,
                // which matches the row count for the two-column header matrices RunDownload
                // builds: 4 rows by 2 columns give 4 ids.
                ulong[] headers = new ulong[data.Length / 2];
                for (int i = 0; i < headers.Length; i++)
                {
                    headers[i] = (((ulong)data[i, 1]) << 32) + data[i, 0];
                }
                return headers;
            }
        }

        /// <summary>
        /// Calculates the timestamp for a record with index as registerIndex.
        /// </summary>
        /// <param name="registerIndex">Index of the register to be analysed.</param>
        /// <returns>The timestamp for the record.</returns>
        protected virtual DateTime EvaluateRegisterDateTime(int registerIndex)
        {
            // Selects the record and reads its raw timestamp from the first classic reading-block
            // register. It then shifts the time by the zone offset, plus one hour under daylight
            // time: 10:00 with +330 minutes and daylight time gives 16:30.
            SetReadingRecord(registerIndex);
            Equipment.Registers[ReadingBlockFirstRegister].Invalidate();
            DateTime dt = DataConversionHub.HexToDateTime(this.Equipment.Registers[ReadingBlockFirstRegister].Value);

            // TimeZoneValue is read again for each use here. When nothing is cached, each read
            // queries the clock registers.
            if (TimeZoneValue.IsDaylightTime)
            {
                return dt.Add(TimeZoneValue.TimeOffset).AddHours(1);
            }
            else
            {
                return dt.Add(TimeZoneValue.TimeOffset);
            }
        }

        /// <summary>
        /// Index written to the observation index register. Each listed type maps to a value from 0
        /// to 8, and any other type throws.
        /// </summary>
        protected virtual int? GetM500ObservationIndex(ObservationType obsType)
        {
            switch (obsType)
            {
                case ObservationType.Measures:
                    return 0;
                case ObservationType.Harmonics:
                    return 1;
                case ObservationType.Flicker:
                    return 2;
                case ObservationType.Disturbances:
                    return 3;
                case ObservationType.Inrush:
                    return 4;
                case ObservationType.Cycle:
                    return 5;
                case ObservationType.Interharmonics:
                    return 6;
                case ObservationType.Waveform:
                    return 7;
                case ObservationType.Unbalance:
                    return 8;
                default:
                    throw new Exception("Unexpected observation type.");
            }
        }

        /// <summary>
        /// Executes a binary search on the logger memory for a particular record timestamp.
        /// </summary>
        /// <param name="first">First index for the search.</param>
        /// <param name="last">Last index for the search.</param>
        /// <param name="target">Value being searched</param>
        /// <returns>The index of the record that is closest to the searched timestamp.</returns>
        public virtual int BinarySearch(int first, int last, DateTime target)
        {
            // Each probe calls EvaluateRegisterDateTime, which writes the row index register and
            // reads a timestamp, so the cost is about log2(last - first) register round trips.
            // Records are taken to be in ascending time order.
            int middle = first;

            while (first < last)
            {
                // For non-negative bounds this is the integer midpoint: (3 + 8) / 2.0 = 5.5 gives
                // 5.
                middle = (int)((first + last) / 2.0);

                DateTime registerValue = EvaluateRegisterDateTime(middle);

                // An exact match returns at once. Otherwise the range shrinks toward the first
                // record later than the target.
                if (registerValue == target)
                {
                    return middle;
                }
                else if (target < registerValue)
                {
                    last = middle;
                }
                else
                {
                    first = middle + 1;
                }
            }

            // Inside the loop first stays at or below last, so it ends with first == last.
            // Example: rows 0 to 8 with the target between rows 3 and 4 probe 4, 2 and 3, then
            // return 4. first starts above last only if the caller passes it that way; then the
            // loop is skipped and middle still holds that first.
            if (first == last)
            {
                return last;
            }
            else
            {
                return middle;
            }
        }

        #region Download 
        /// <summary>
        /// Does a HEADER or RECORDS download from the logger depending on the reading type.
        /// </summary>
        /// <param name="readingType">The type of reading that is to be done.</param>
        /// <returns>A 2d uint array with the header or record data.</returns>
        private object RunDownload(M500ReadingType readingType, ObservationBase obs )
        {
            // Shared engine for every read. The first stage sets up the reading mode and the
            // sizes, retrying through CheckResume; the second fills a count by columnsCount
            // matrix. It returns null when the worker's cancellation is pending and the matrix
            // otherwise, even if reading stopped early.
            StatusHandler.Default.Status = new InfoStatus
            {
				Title = "STORE_Baixando",
                Description = readingType.ToString()                                                    
			};
            this.IsDownloadFinished = false;
            
            // recordCount is the row offset added to every record index: 0, unless a partial range
            // search moves it. count and columnsCount set the matrix size. resume marks a row
            // retry after a failure.
            int recordCount = 0;
            int count = 0;
            int columnsCount = 0;
            bool resume = false;

            //Flag used for logs that support timeout
            bool tryAgain = false;

			//Try Again Control
			int TryAgainCount = TIMEOUT_RETRY_COUNT;

            // Auto-increment applies only to record data and only when the settings enable it.
            // Header reads always set the row and column explicitly.
            bool auto_increment = Settings != null && Settings.ColumnAutoIncrement.HasValue && Settings.ColumnAutoIncrement.Value ? readingType == M500ReadingType.Data : false;

            //loop que verifica da problema na comunicação...
            while (!tryAgain)
            {
                // Setup stage. tryAgain becomes true once setup completes. If CheckResume refuses
                // a retry, the loop is left and reading goes on with the sizes set so far.
                try
                {
                    //Fecha a área que está lendo atualmente
                    this.CloseArea();

                    //Check partial data download values
                    Nullable<DateTime> partialDataDownloadStart = null;
                    // A start after the end cancels and posts an error. This method returns null
                    // only when a worker exists and has a pending cancellation, which
                    // CancelDownload has just requested; otherwise setup continues.
                    Nullable<DateTime> partialDataDownloadEnd = null;
                    if (Settings != null)
                    {
                        partialDataDownloadStart = Settings.PartialDataDownloadStart;
                        partialDataDownloadEnd = Settings.PartialDataDownloadEnd;

                        if (partialDataDownloadStart.HasValue && partialDataDownloadEnd.HasValue && (partialDataDownloadStart.Value > partialDataDownloadEnd.Value))
                        {
                            this.CancelDownload();
                            StatusHandler.Default.Status = new ErrorStatus()
                            {
                                Title = "MEMORIA_Erro_Download_Parcial",
                                Description = "MEMORIA_Erro_Download_Parcial_desc",
                                Severity = ErrorStatus.ErrorSeverity.Expected,
                                InnerException = null,
                                ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationTimeout, ErrorStatus.ErrorSeverity.Expected)
                            };

                            if (this._downloadDataThread != null && this._downloadDataThread.CancellationPending)
                            {
                                return null;
                            }
                        }
                    }

                    // Header reads for an observation use one row per data column and two
                    // registers per row, the low and high words of each column's header id.
                    if (obs != null && readingType == M500ReadingType.Headers)
                    {
                        count = obs.ColumnsCount;
                        columnsCount = 2;

                        Equipment.Registers[ObservationIndexRegister].Value = GetM500ObservationIndex(obs.ObservationType);
                    }

                    //Interface communication flags
                    else if (obs != null && readingType == M500ReadingType.Data)
                    {
                        // Record reads select the observation before any partial range search,
                        // because the searches read record timestamps of that observation.
                        Equipment.Registers[ObservationIndexRegister].Value = GetM500ObservationIndex(obs.ObservationType);

                        if (Settings != null)
                        {
                            if (Settings.PartialDataDownload.HasValue)
                            {
                                if (Settings.PartialDataDownload.Value)
                                {
                                    //Reads records
                                    OpenArea();

                                    //Defines initial values
                                    int auxFirstRow = -1;
                                    // auxLastRow defaults to all rows, and the auxiliary
                                    // timestamps stay null unless a bound is found.
                                    int auxLastRow = obs.RowsCount;
                                    DateTime? auxFirstReg = null;
                                    DateTime? auxLastReg = null;

                                    // An empty observation skips all searching and keeps the full,
                                    // empty range.
                                    if (obs.RowsCount != 0)
                                    {
                                        if (obs.FirstRegister != default(DateTime))
                                        {
                                            //Verifies if first register is inside requested range (Start, End] - note the open range.
                                            if (partialDataDownloadStart.HasValue)
                                            {
                                                if (partialDataDownloadStart.Value <= obs.FirstRegister)
                                                {
                                                    auxFirstRow = 0;
                                                }
                                                //A forma de onda do M500 não possui entrada de download parcial...
                                                else if (Utils.IsWaveform(obs.ObservationType))
                                                {
                                                    auxFirstRow = 0;
                                                }
                                                else if(Utils.IsDisturbance(obs.ObservationType))
                                                {
                                                    auxFirstRow = obs.RowsCount - 1;
                                                }
                                                else
                                                {
                                                    // Estimates the start row from elapsed seconds
                                                    // divided by the interval, with the interval
                                                    // truncated to six decimals. A start 3600 s after
                                                    // the first record with LogInterval 60 gives row 60;
                                                    // with 0.2 it gives 18000. The estimate is clamped
                                                    // below and then used only as the upper bound of the
                                                    // binary search.
                                                    auxFirstRow = (int)((partialDataDownloadStart.Value.Subtract(obs.FirstRegister).TotalSeconds) / (Math.Truncate((double)(obs.LogInterval * 1000000f)) / 1000000));
                                                }

                                                //When current observation is Disturbances LastRegister is calculated with
                                                //the end time of the last disturbance and as this observation uses RowIndex as 
                                                //the largest index, it should be limited to Observation Rows count.
                                                if (auxFirstRow >= obs.RowsCount)
                                                {
                                                    auxFirstRow = obs.RowsCount - 1;
                                                }

                                                if (!Utils.IsWaveform(obs.ObservationType))
                                                {
                                                    //the start time must be inclusive
                                                    DateTime auxDateTime = partialDataDownloadStart.Value.AddMilliseconds(0);
                                                    //Do a big search on registers range to retrieve nearest index
                                                    recordCount = BinarySearch(0, auxFirstRow, auxDateTime);
                                                }
                                                else
                                                {
                                                    recordCount = auxFirstRow;
                                                }
                                                // Reads the real timestamp of the chosen first row,
                                                // to replace the observation's FirstRegister later.
                                                auxFirstReg = EvaluateRegisterDateTime(recordCount);
                                            }
                                        }

                                        //Verifies if last register is inside requested range (Start, End]
                                        if (obs.LastRegister != default(DateTime))
                                        {
                                            if (partialDataDownloadEnd.HasValue)
                                            {
                                                // An end time at or before the first record
                                                // collapses the range to row 0. Disturbances always
                                                // end at the last row.
                                                if (partialDataDownloadEnd.Value <= obs.FirstRegister)
                                                {
                                                    auxLastRow = 0;
                                                }
                                                else if(Utils.IsDisturbance(obs.ObservationType))
                                                {
                                                    auxLastRow = obs.RowsCount - 1;
                                                }
                                                else
                                                {
                                                    // Same elapsed-time estimate as for the start row.
                                                    // The search below refines it between the start row
                                                    // and the estimate.
                                                    auxLastRow = (int)(partialDataDownloadEnd.Value.Subtract(obs.FirstRegister).TotalSeconds / (Math.Truncate((double)(obs.LogInterval * 1000000f)) / 1000000));
                                                }

                                                //when current observation is Disturbances LastRegister is calculated with
                                                //the end time of the last disturbance and as this observation uses RowIndex as 
                                                //the largest index, it should be limited to Observation Rows count.
                                                if (auxLastRow >= obs.RowsCount)
                                                {
                                                    auxLastRow = obs.RowsCount - 1;
                                                }

                                                if (!Utils.IsWaveform(obs.ObservationType))
                                                {
                                                    DateTime auxLastRegValue = partialDataDownloadEnd.Value;
                                                    auxLastRow = BinarySearch(recordCount, auxLastRow, auxLastRegValue);
                                                }

                                                auxLastReg = EvaluateRegisterDateTime(auxLastRow);
                                            }
                                        }

                                        //Update according to search parameters
                                        if (recordCount != -1 && auxLastRow != -1)
                                        {
                                            if (obs.ObservationType != ObservationType.MainsSignalling200ms && obs.ObservationType != ObservationType.IO)
                                            {
                                                // Both bounds are inclusive: recordCount 10 and
                                                // auxLastRow 25 give 25 - 10 + 1 = 16 rows. The two
                                                // listed types keep their full row count.
                                                obs.RowsCount = auxLastRow - recordCount + 1;
                                            }
                                        }
                                        else if (recordCount != -1)
                                        {
                                            obs.RowsCount = obs.RowsCount - recordCount;
                                        }
                                        else if (auxLastRow != -1)
                                        {
                                            obs.RowsCount = obs.RowsCount - auxLastRow;
                                        }

                                        // Replaces the observation's bounds with the timestamps
                                        // actually read at the chosen rows.
                                        if (auxFirstReg.HasValue)
                                        {
                                            obs.FirstRegister = auxFirstReg.Value;
                                        }
                                        if (auxLastReg.HasValue)
                                        {
                                            obs.LastRegister = auxLastReg.Value;
                                        }
                                    }

                                    // The area is closed after searching; SetReadingType below
                                    // opens the final reading mode.
                                    this.CloseArea();
                                }
                            }
                        }
                        // Record reads use the observation's size, with RowsCount possibly
                        // narrowed above.
                        columnsCount = obs.ColumnsCount;
                        count = obs.RowsCount;
                    }

                    // Reads without an observation use observation index 0 for the Headers and
                    // Data types; the other reading types leave the index as it is.
                    if (obs == null)
                    {
                        if (readingType == M500ReadingType.Headers || readingType == M500ReadingType.Data)
                        {
                            Equipment.Registers[ObservationIndexRegister].Invalidate();
                            Equipment.Registers[ObservationIndexRegister].Value = 0;
                        }
                    }

                    this.SetReadingType(readingType);

                    // Without an observation the sizes come from the logger after the mode is set.
                    // The row size in bytes is rounded up to whole registers: 42 bytes give 11
                    // columns.
                    if (obs == null)
                    {
                        Equipment.Registers[RecordCountRegister].Invalidate();
                        count = (int)Equipment.Registers[RecordCountRegister];
                        Equipment.Registers[RowSizeRegister].Invalidate();
                        columnsCount = (int)Math.Ceiling((float)((int)Equipment.Registers[RowSizeRegister] / 4.0f));
                    }

                    tryAgain = true;
                }
                catch (Exception ex)
                {
                    // Any setup failure posts an IO status. A timeout is retried while the budget
                    // lasts; otherwise CanResumeLogDownloadHandler decides, and a refusal leaves
                    // the loop.
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "EXCEPTION_IOexception",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.IOError, ErrorStatus.ErrorSeverity.Expected),
                        InnerException = (ex.InnerException != null) ? ex.InnerException : ex,
                        Description = "EXCEPTION_IOexception"
                    };

					if (!CheckResume(ex, ref TryAgainCount))
					{
                        //If got here user cancelled the operation.
                        break;
					}
				}
            }
            // Allocated after setup, so its size reflects any partial-range narrowing.
            uint[,] data = new uint[count, columnsCount];

            //setting the reading block's first register's address...
            PnPAL.Register.RegisterBase[] headersRegisters;
            int amountOfReadingRegisters;
            try
            {
                // Tries the fast block of 800 registers with an 800-column grouping limit. Any
                // exception from that lookup falls back to the classic block of 150 registers and
                // 62 columns.
                headersRegisters = Equipment.Protocol.GetRegisters(XReadingBlockFirstRegister, X_MAXIMUM_REGISTERS_PER_QUERY);
                amountOfReadingRegisters = X_MAX_COLUMNS_PER_MULTILINE_REQUEST;
            }
            catch
            {
                headersRegisters = Equipment.Protocol.GetRegisters(ReadingBlockFirstRegister, MAXIMUM_REGISTERS_PER_QUERY);
                amountOfReadingRegisters = MAX_COLUMNS_PER_MULTILINE_REQUEST;
            }

            // Multiple-header mode applies only to Headers reads. It reads many header rows in one
            // request instead of one row per request.
            bool multipleHeaders = Settings != null && Settings.MultipleHeaders.HasValue && Settings.MultipleHeaders.Value ? readingType == M500ReadingType.Headers : false;

            if (Settings != null)
            {
                if (Settings.ColumnAutoIncrement.HasValue)
                {
                    if (Settings.ColumnAutoIncrement.Value)
                    {
                        // When the setting is on, the auto-increment register is written on every
                        // call: 1 for record data, 0 for any other read.
                        PnPAL.Register.RegisterBase reg = Equipment.Registers["u16AutoIncrement"];
                        reg.Invalidate();
                        if (auto_increment)
                        {
                            reg.Value = 1;
                        }
                        else
                        {
                            reg.Value = 0;
                        }
                    }
                }
            }

			//
            //  CRITICAL SECTION - BEGIN
            //  PLEASE DO NOT TOUCH THIS PIECE OF CODE.
            //
            if(readingType != M500ReadingType.Data || !CanAsyncRead)
			{
                // Synchronous path for all non-record reads and for record reads when CanAsyncRead
                // is false. auxDataTimer counts registers stored in multiple-header mode.
                int auxDataTimer = 0;

                // Turbo log is switched on only when the settings have it, the user setting is
                // checked and LOG_STATUS reads 1.
                if (Settings.HasTurboLog ?? false)
                {
                    if (Properties.Settings.Default.IsTurboLogChecked)
                    {
                        //maximizes the real time protocol's registers per request for better speed if available.
                        PnPAL.Register.RegisterBase statusRegister = Equipment.Registers["LOG_STATUS"];
                        statusRegister.Invalidate();
                        if (statusRegister.Value == 1)
                        {
                            try
                            {
                                PnPAL.Register.RegisterBase areaRegister = Equipment.Registers[TurboLogRegister];
                                areaRegister.Invalidate();
                                areaRegister.Value = 1;
                            }
                            catch { }
                        }
                    }
                }

                // Remembers the last row whose progress was rolled back, so repeated failures on
                // one row subtract its progress only once.
                int lastRowToSend = 0;

                // i is also moved inside the body: advanced as a block fills several rows, skipped
                // forward in multiple-header mode, and moved back for a retry.
                for (int i = 0; i < count; i++)
                {
                    int rowDepth = 1;

                    try
                    {
                        //magic!
                        int lines = count - i;

                        // lines starts as the number of rows left from i. After a failure, the
                        // area is reselected, the observation info is reloaded without refetching
                        // headers, and the reading mode is set again before the row is retried.
                        // The reload opens and closes the area, which is why the mode is set again
                        // afterwards.
                        if (resume)
                        {
                            int auxAreaCount = this.AreaCount;
                            this.CurrentArea = this._currentArea;
                            if (obs != null)
                            {
                                LoadObservationInfo(obs.ObservationType, false);
                            }
                            this.SetReadingType(readingType);
                        }

                        // On resume auto-increment is disabled for this call, so the row index is
                        // written explicitly instead of trusting the logger's pointer.
                        this.SetReadingRecord(i + recordCount, auto_increment && !resume);

                        resume = false;

                        // regCount is the number of registers still to fetch for this request,
                        // offset is the column index of the next pass, and rowOffset is the
                        // position within the current data row.
                        int regCount = columnsCount;
                        int offset = 0;
                        int rowOffset = 0;

                        auxDataTimer = 0;
                        // Multiple-header mode asks for all remaining header registers, capped at
                        // the block size. 30 rows of 2 give 60, under a 150-register block.
                        if (multipleHeaders)
                        {
                            int headerLines = lines * columnsCount;
                            regCount = (headerLines > headersRegisters.Count()) ? headersRegisters.Count() : headerLines;
                        }
                        else if (Settings.HasTurboLog.HasValue)
                        {
                            // Turbo record reads add whole rows while the total stays under the
                            // column limit. With 20 columns and a limit of 62: 20, 40, 60, then 80
                            // ≥ 62 stops, so rowDepth is 3. Growth also stops when only one row is
                            // left.
                            if (Settings.HasTurboLog.Value && readingType == M500ReadingType.Data)
                            {
                                while (lines > 1)
                                {
                                    if (regCount + columnsCount >= amountOfReadingRegisters)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        regCount += columnsCount;
                                        lines -= 1;
                                        rowDepth += 1;
                                    }
                                }
                            }
                        }

                        // Kept for progress, because regCount counts down to zero in the loop
                        // below.
                        int regToRead = regCount;

						//keeps on making requests until all the lines are read.
						//works for any line size, not for any communication protocol.
						//this will have to be refactored and optimized to support communication protocols that can use multiple requests.
						do
                        {
                            // Each pass reads at most one block. Wider requests are split into
                            // passes, and the column index moves forward by what was already read.
                            int readCount = (regCount > headersRegisters.Count()) ? headersRegisters.Count() : regCount;
                            IEnumerable<PnPAL.Register.RegisterBase> reading = headersRegisters.Take(readCount);

                            if (!auto_increment)
                            {
                                // With auto-increment off, each pass starts at the column given by
                                // offset; with it on, the logger's own pointer is used.
                                this.SetReadingColumnIndex(offset);
                            }
							if (Equipment.Protocol.LoadRegisters(headersRegisters[0].Key, null, readCount))
							{
                                //Thread deu cancela, faz a verificação
                                if (this._downloadDataThread != null && this._downloadDataThread.CancellationPending)
                                {
                                    return null;
                                }

                                if (multipleHeaders)
                                {
                                    foreach (PnPAL.Register.RegisterBase reg in reading)
                                    {
                                        // Multiple headers fill rows in order from i. With 2
                                        // columns, register number 4 (counting from 0) goes to row
                                        // i + 2, column 0.
                                        data[i + auxDataTimer / columnsCount, auxDataTimer % columnsCount] = (uint)(int)reg;
                                        auxDataTimer += 1;
                                    }
                                }
                                else
                                {
                                    foreach (PnPAL.Register.RegisterBase reg in reading)
                                    {
                                        // When a row is full the loop variable itself moves to the
                                        // next row. After a three-row turbo block i sits on the
                                        // block's last row, and the for step moves past it.
                                        if (rowOffset == columnsCount)
                                        {
                                            rowOffset = 0;
                                            i += 1;
                                        }
                                        data[i, rowOffset++] = (uint)(int)reg;
                                    }
                                }
                            }

                            offset += readCount;
                            regCount -= readCount;
                        }
                        while (regCount > 0);

                        if (auto_increment)
                        {
                            // Tracks where the logger's auto-incremented row pointer should now
                            // be, so the next SetReadingRecord can skip its write.
                            _last_set_rec = _last_set_rec + rowDepth;
                        }

                        if (obs != null)
                        {
                            //Increments the number of steps...
                            if (multipleHeaders)
                            {
                                // Skips the extra header rows just consumed: 60 registers of 2
                                // columns are 30 rows, so i moves 29 ahead and the for step adds
                                // the last one.
                                i += auxDataTimer / columnsCount - 1;
                                _stepCounter += auxDataTimer;
                            }
                            else
                            {
                                // Progress counts registers read, matching the division by four in
                                // StartDownload.
                                _stepCounter += regToRead;
                            }
                            //Call progress update...
                            if (this._downloadDataThread != null)
                            {
                                this._downloadDataThread.ReportProgress(_stepCounter);
                            }
                        }
                        else
                        {
                            //Increments the number of steps...
                            if (multipleHeaders)
                            {
                                // Reads without an observation count all remaining header
                                // registers in multiple-header mode, otherwise one row.
                                _stepCounter += lines * columnsCount;
                            }
                            else
                            {
                                _stepCounter += columnsCount;
                            }
                            //Call progress update...
                            if (this._downloadDataThread != null)
                            {
                                this._downloadDataThread.ReportProgress(_stepCounter);
                            }
                        }

                        // A successful row restores the timeout budget, so each row gets its own
                        // three timeouts.
                        TryAgainCount = TIMEOUT_RETRY_COUNT;
                    }
                    catch (Exception ex)
                    {
                        StatusHandler.Default.Status = new ErrorStatus()
                        {
                            Title = "EXCEPTION_IOexception",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.IOError, ErrorStatus.ErrorSeverity.Expected),
                            InnerException = (ex.InnerException != null) ? ex.InnerException : ex,
                            Description = "EXCEPTION_IOexception"
                        };

						// On a retry, this row's progress is rolled back once and i moves back by
						// rowDepth, so the for step lands on the row to retry: with rowDepth 1, a
						// failure on row 7 retries row 7. On refusal the loop stops; CheckResume
						// has already called CancelDownload, and the partly filled matrix is
						// returned.
						resume = CheckResume(ex, ref TryAgainCount);
						if (resume)
						{
							if (lastRowToSend != i)
                            {
                                if (multipleHeaders)
                                {
                                    _stepCounter -= auxDataTimer;
                                }
                                else
                                {
                                    _stepCounter -= columnsCount;
                                }
                                if (this._downloadDataThread != null)
                                {
                                    this._downloadDataThread.ReportProgress(_stepCounter);
                                }
								lastRowToSend = i;
							}

							i -= rowDepth;
						}
						else
						{
							//If got here user cancelled the operation.
							break;
						}
					}
                }
            }
            else //Asynchronous data download from the equipment (only available to communication with serial port)
            {
                // Asynchronous path. It locks the serial layer with a transaction, uses a 5 s read
                // timeout and discards pending input bytes before it starts streaming.
                PnPAL.Physical.Layers.SerialCommunication serial_port = (Equipment.Protocol.PhysicalLayer as PnPAL.Physical.Layers.SerialCommunication);
                serial_port.BeginTransaction();
                int orig_timeout = serial_port.SP.ReadTimeout;
                serial_port.SP.ReadTimeout = 5000;
                while (serial_port.SP.BytesToRead != 0)
                {
                    serial_port.SP.ReadByte();
                }
                try
                {
                    PnPAL.Register.RegisterBase reg = Equipment.Registers["u16LMMAsyncStart"];
                    reg.Invalidate();
                    // Starts streaming and waits one second before the first request. Each "r"
                    // then asks for one record.
                    reg.Value = 1;

                    System.Threading.Thread.Sleep(1000);
                    int byte_count = columnsCount * 4;
                    byte[] async_data = new byte[byte_count];

                    for (int i = 0; i < count; i++)
                    {
                        serial_port.SP.Write("r");

                        int remaining = byte_count;
                        int offset = 4 * recordCount * columnsCount;
                        // SerialPort.Read can return fewer bytes than asked for, so reading
                        // repeats until the whole record has arrived.
                        while (remaining != 0)
                        {
                            int temp = serial_port.SP.Read(async_data, offset, remaining);
                            offset += temp;
                            remaining -= temp;
                        }

                        for (int j = 0; j < columnsCount; j++)
                        {
                            // Each four-byte group becomes one column value, decoded in
                            // BitConverter's machine byte order.
                            data[i, j] = BitConverter.ToUInt32(async_data, j * 4);
                        }

                        _stepCounter += columnsCount;
                        if (this._downloadDataThread != null)
                        {
                            this._downloadDataThread.ReportProgress(_stepCounter);

                            if (this._downloadDataThread.CancellationPending)
                            {
                                return null;
                            }
                        }
                    }

                    // "q" ends the stream on success. The catch sends it as well and then cancels
                    // the download. The finally block restores the original timeout and ends the
                    // transaction in both cases.
                    serial_port.SP.Write("q");
                }
                catch
                {
                    serial_port.SP.Write("q");
                    CancelDownload();
                }
                finally
                {
                    serial_port.SP.ReadTimeout = orig_timeout;
                    serial_port.EndTransaction();
                }
            }

			//
			//  CRITICAL SECTION - END
			//
			return data;
        }
        #endregion
        #endregion

        /// <summary>
        /// Reads one observation's sizes, interval and first and last timestamps, and its expected
        /// byte size for progress. When reloading, with header download and partial download on and
        /// no zone cached, it first fetches product and area headers to cache the time zone. That
        /// uses the same offsets as DoWork but reads product data before the area headers. A null
        /// from any of those reads returns null.
        /// </summary>
        public ObservationBase LoadObservationInfo(ObservationType obsType, bool doReload = true)
        {
            if (doReload && Settings != null)
            {
                if (Settings.DownloadProductAreaHeaders.HasValue)
                {
                    if (Settings.DownloadProductAreaHeaders.Value)
                    {
                        if (Settings.PartialDataDownload.HasValue)
                        {
                            if (Settings.PartialDataDownload.Value && _productAreaTimeZoneValue == null)
                            {
                                List<ProductHeaderData> productAreaHeaders = null;

                                productAreaHeaders = new List<ProductHeaderData>();

                                List<ProductHeader> headerlist = new List<ProductHeader>();

                                //Product Level Headers
                                int productHeaderCount;
                                {
                                    uint[,] _prodHeaders = RunDownload(M500ReadingType.LMM_LEITURA_PROD_HEADER, null) as uint[,];

                                    if (_prodHeaders == null)
                                    {
                                        return null;
                                    }

                                    CreateProductAreaHeaders(headerlist, _prodHeaders);

                                    productHeaderCount = headerlist.Count;
                                }

                                {
                                    uint[,] _prodData = RunDownload(M500ReadingType.LMM_LEITURA_PROD_DADOS, null) as uint[,];

                                    if (_prodData == null)
                                    {
                                        return null;
                                    }

                                    PutProductHeaderData(productAreaHeaders, headerlist, _prodData, 0, productHeaderCount);
                                }

                                //Area Level Headers
                                int areaHeaderCount;
                                {
                                    uint[,] _areaHeaders = RunDownload(M500ReadingType.LMM_LEITURA_AREA_HEADER, null) as uint[,];

                                    if (_areaHeaders == null)
                                    {
                                        return null;
                                    }

                                    CreateProductAreaHeaders(headerlist, _areaHeaders);

                                    areaHeaderCount = headerlist.Count - productHeaderCount;
                                }

                                {
                                    uint[,] _areaData = RunDownload(M500ReadingType.LMM_LEITURA_AREA_DADOS, null) as uint[,];

                                    if (_areaData == null)
                                    {
                                        return null;
                                    }

                                    PutProductHeaderData(productAreaHeaders, headerlist, _areaData, productHeaderCount, areaHeaderCount);
                                }

                                ulong DSTHexValue = Quantities.ProductAreaHeaderHandlers.Types.Where(x => x.Value == Quantities.ProductHeaderType.DaylightSavingTime).First().Key;
                                ProductHeader DSTheader = headerlist.FirstOrDefault(x => x.HexValue == DSTHexValue);

                                ulong GMTHexValue = Quantities.ProductAreaHeaderHandlers.Types.Where(x => x.Value == Quantities.ProductHeaderType.TimeZone).First().Key;
                                ProductHeader GMTheader = headerlist.FirstOrDefault(x => x.HexValue == GMTHexValue);

                                if (DSTheader != null && GMTheader != null)
                                {
                                    _productAreaTimeZoneValue = new TimeZoneInfo()
                                    {
                                        TimeOffset = new TimeSpan(0, TimeZoneIndexToMinutes[(int)(Quantities.Quantities.SupportedTimeZones)productAreaHeaders.First(x => x.Header == GMTheader).Data], 0),
                                        IsDaylightTime = (string)productAreaHeaders.First(x => x.Header == DSTheader).Data == Utils.StringLocalizavel("STRING_Sim"),
                                    };
                                }
                            }
                        }
                    }
                }
            }

            //recupera informações sobre a observação
            Equipment.Registers[ObservationIndexRegister].Invalidate();
            // Selects the observation and opens the area before reading the size registers, which
            // describe the selected observation.
            Equipment.Registers[ObservationIndexRegister].Value = GetM500ObservationIndex(obsType);
            OpenArea();
            ObservationBase TheObservation = ObservationTools.AsObservationBase(obsType);
            Equipment.Registers[RowIndexRegister].Invalidate();
            Equipment.Registers[RecordCountRegister].Invalidate();
            Equipment.Registers[LogIntervalRegister].Invalidate();
            Equipment.Registers[RowSizeRegister].Invalidate();

            TheObservation.RowsCount = (int)Equipment.Registers[RecordCountRegister];
            TheObservation.RecordSize = (int)Equipment.Registers[RowSizeRegister];
            // RecordSize is the row size in bytes. ColumnsCount divides it by four and drops any
            // remainder, unlike RunDownload, which rounds up.
            TheObservation.ColumnsCount = (int)Equipment.Registers[RowSizeRegister] / 4;

            // Disturbances and inrush have no interval. Other types use the register value, or
            // 86400 when it reads 0.
            if (obsType == ObservationType.Disturbances || obsType == ObservationType.Inrush)
                TheObservation.LogInterval = 0;
            else
                TheObservation.LogInterval = ((int)Equipment.Registers[LogIntervalRegister] != 0) ? (int)Equipment.Registers[LogIntervalRegister] : 86400;

            // Register values 200 and 100 become 0.2 and 0.1. The partial range code divides
            // elapsed TotalSeconds by LogInterval.
            if (TheObservation.LogInterval == 200)
            {
                TheObservation.LogInterval = 0.2f;
            }
            if (TheObservation.LogInterval == 100)
            {
                TheObservation.LogInterval = 0.1f;
            }

            //recupera a data do primeiro registro da observação...
            TheObservation.FirstRegister = (TheObservation.RowsCount > 0) ? EvaluateRegisterDateTime(0) : new DateTime();

            //obtains the count of the registers from the equipment.
            int amount = (int)Equipment.Registers[RecordCountRegister];

            // For these two types the last timestamp comes from the record two before the count:
            // 50 records read record 48.
            if (obsType == ObservationType.Cycle || obsType == ObservationType.Waveform)
            {
                amount -= 1;
            }

            //obtains the last record of the observation's timestamp...
            TheObservation.LastRegister = (TheObservation.RowsCount > 0) ? EvaluateRegisterDateTime(amount - 1) : new DateTime();

            //setup the acceptable record range...?
            int PartialDownloadAux_FirstRow = -1;
            // -1 marks a bound that was not computed; the size calculation below tests for it.
            int PartialDownloadAux_LastRow = -1;

            {
                {
                    if (Settings != null)
                    {
                        if (Settings.PartialDataDownload.HasValue)
                        {
                            if (Settings.PartialDataDownloadStart.HasValue)
                            {
                                if (Settings.PartialDataDownloadEnd.HasValue && TheObservation.RowsCount != 0)
                                {
                                    int aux_first_row = PartialDownloadAux_FirstRow;
                                    int aux_last_row = PartialDownloadAux_LastRow;

                                    if (TheObservation.FirstRegister != default(DateTime))
                                    {
                                        if (Settings.PartialDataDownloadStart.Value <= TheObservation.FirstRegister)
                                        {
                                            aux_first_row = 0;
                                        }
                                        else if (Utils.IsWaveform(TheObservation.ObservationType))
                                        {
                                            aux_first_row = 0;
                                        }
                                        else if (Utils.IsDisturbance(TheObservation.ObservationType))
                                        {
                                            aux_first_row = TheObservation.RowsCount - 1;
                                        }
                                        else
                                        {
                                            // Same start-row estimate and binary search as in
                                            // RunDownload. Here the result only feeds
                                            // ObservationSize; RowsCount is not changed.
                                            aux_first_row = (int)((Settings.PartialDataDownloadStart.Value.Subtract(TheObservation.FirstRegister).TotalSeconds) / (Math.Truncate((double)(TheObservation.LogInterval * 1000000f)) / 1000000));
                                        }

                                        //When current observation is Disturbances LastRegister is calculated with
                                        //the end time of the last disturbance and as this observation uses RowIndex as 
                                        //the largest index, it should be limited to Observation Rows count.
                                        if (aux_first_row >= TheObservation.RowsCount)
                                        {
                                            aux_first_row = TheObservation.RowsCount - 1;
                                        }

                                        if (!Utils.IsWaveform(TheObservation.ObservationType))
                                        {
                                            DateTime auxDateTime = Settings.PartialDataDownloadStart.Value.AddMilliseconds(0); //the start time must be inclusive
                                            aux_first_row = BinarySearch(0, aux_first_row, auxDateTime);
                                        }
                                    }

                                    if (TheObservation.LastRegister != default(DateTime))
                                    {
                                        if (Settings.PartialDataDownloadEnd.Value <= TheObservation.FirstRegister)
                                        {
                                            aux_last_row = 0;
                                        }
                                        else if (Utils.IsDisturbance(TheObservation.ObservationType))
                                        {
                                            aux_last_row = TheObservation.RowsCount - 1;
                                        }
                                        else
                                        {
                                            // End-row estimate from elapsed seconds. It is then
                                            // clamped to the last row and searched between the
                                            // start row and the estimate.
                                            aux_last_row = (int)(Settings.PartialDataDownloadEnd.Value.Subtract(TheObservation.FirstRegister).TotalSeconds / TheObservation.LogInterval);
                                        }

                                        if (aux_last_row >= TheObservation.RowsCount)
                                        {
                                            aux_last_row = TheObservation.RowsCount - 1;
                                        }

                                        if (!Utils.IsWaveform(TheObservation.ObservationType))
                                        {
                                            DateTime auxLastRegValue = Settings.PartialDataDownloadEnd.Value;
                                            aux_last_row = BinarySearch(aux_first_row, aux_last_row, auxLastRegValue);
                                        }
                                    }

                                    // ObservationSize is 4 bytes × columns × (rows + 2 header
                                    // rows, or 0 header rows in bitmask mode). Rows 3 to 12 of 10
                                    // columns in plain mode give 4 * 10 * (2 + 10) = 480. When the
                                    // two bounds coincide, the full RowsCount is used.
                                    if (aux_first_row != -1 && aux_last_row != -1)
                                    {
                                        if (aux_last_row == aux_first_row)
                                        {
                                            TheObservation.ObservationSize = (4 * TheObservation.ColumnsCount) * ((Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value ? 0 : 2) + TheObservation.RowsCount);
                                        }
										else
										{
                                            TheObservation.ObservationSize = (4 * TheObservation.ColumnsCount) * ((Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value ? 0 : 2) + (aux_last_row - aux_first_row + 1));
                                        }
                                    }
                                    else if (aux_first_row != -1)
                                    {
                                        TheObservation.ObservationSize = (4 * TheObservation.ColumnsCount) * ((Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value ? 0 : 2) + (TheObservation.RowsCount - aux_first_row));
                                    }
                                    else if (aux_last_row != -1)
                                    {
                                        TheObservation.ObservationSize = (4 * TheObservation.ColumnsCount) * ((Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value ? 0 : 2) + (TheObservation.RowsCount - aux_last_row));
                                    }
                                }
                                else
                                {
                                    // Without a usable start and end range, the size covers every
                                    // record plus the header rows.
                                    TheObservation.ObservationSize = (4 * TheObservation.ColumnsCount) * ((Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value ? 0 : 2) + TheObservation.RowsCount);
                                }
                            }
                            else
                            {
                                TheObservation.ObservationSize = (4 * TheObservation.ColumnsCount) * ((Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value ? 0 : 2) + TheObservation.RowsCount);
                            }
                        }
                        else
                        {
                            TheObservation.ObservationSize = (4 * TheObservation.ColumnsCount) * ((Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value ? 0 : 2) + TheObservation.RowsCount);
                        }
                    }
                    else
                    {
                        TheObservation.ObservationSize = (4 * TheObservation.ColumnsCount) * ((Settings.BitMaskHeaders.HasValue && Settings.BitMaskHeaders.Value ? 0 : 2) + TheObservation.RowsCount);
                    }
                }
            }

            // Leaves the logger in the closed mode that RunDownload also starts from.
            this.CloseArea();

            return TheObservation;
        }

        /// <summary>
        /// A timeout with budget left decrements it and retries: starting at 3, three timeouts are
        /// retried and the fourth goes to the handler. A handler returning true restores the full
        /// budget. Otherwise the download is cancelled and false is returned. When this is reached
        /// from the worker, the handler runs on the worker thread.
        /// </summary>
        public bool CheckResume(Exception e, ref int counter)
        {
            if (e is TimeoutException && counter > 0)
			{
                counter -= 1;
				return true;
            }
            else if (CanResumeLogDownloadHandler != null && CanResumeLogDownloadHandler(e))
            {
                counter = TIMEOUT_RETRY_COUNT; 
                return true;
            }

            CancelDownload();
            return false;
        }

		#region Internal Classes
		/// <summary>
		/// Base exception for logger mass memory downloading.
		/// </summary>
		public class MassMemoryDownloadException : Exception
        {
            /// <summary>
            /// Name of the observation where the download failed.
            /// </summary>
            public string ObservationName { get; set; }

            /// <summary>
            /// Current Software Version.
            /// </summary>
            public string SoftwareVersion { get; set; }

            /// <summary>
            /// Current Firmware version.
            /// </summary>
            public string FirmwareVersion { get; set; }

            /// <summary>
            /// SoftwareVersion is read from the file version of the executing assembly's file;
            /// FirmwareVersion is the passed value.
            /// </summary>
            public MassMemoryDownloadException(string obsName, string fwVersion)
            {
                SoftwareVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
                FirmwareVersion = fwVersion;
            }
        }
		#endregion
	}
}
