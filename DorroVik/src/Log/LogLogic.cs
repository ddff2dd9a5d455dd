/*
 * Drives the log download screen for a connected meter. The constructor loads log settings and
 * picks an ILogDownload implementation by equipment family. The public properties expose that
 * handler's areas, observations, sizes and partial-download date range to WPF bindings through
 * INotifyPropertyChanged. Choosing an area through CurrentArea raises a chain of notifications,
 * and while two flags are set, readers of those properties rebuild the observation list and the
 * date range. StartDownload sizes the ticked observations, starts a one-second timer that
 * refreshes the progress text and hands the work to the handler; progress, finish and cancel come
 * back as handler events, and a finished download is packed into a blob that SaveFile writes out.
 * Many getters move the handler's current area as a side effect, so the handler's position is
 * state shared between them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.Log.Sockets;
using DorroVik.StatusServices;
using DorroVik.tools.log.sockets;
using DorroVik.Properties;
using static DorroVik.Utils;

namespace DorroVik.Log
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class LogLogic : INotifyPropertyChanged
    {
        /// <summary>
        /// Names of bindable properties, passed to PropertyChanged and to SetBinding; each string
        /// must match its property name exactly, or notifications and bindings keyed on it stop
        /// matching.
        /// </summary>
        public static readonly string IsDownloadingPropertyPath = "IsDownloading";
        public static readonly string IsDownloadFinishedPropertyPath = "IsDownloadFinished";
        public static readonly string ProgressPercentagePropertyPath = "ProgressPercentage";
        public static readonly string AreaSizePropertyPath = "AreaSize";
        public static readonly string AreaListPropertyPath = "AreaList";
        public static readonly string AreaCountPropertyPath = "AreaCount";
        public static readonly string FormattedAreaSizePropertyPath = "FormattedAreaSize";
        public static readonly string ObservationListPropertyPath = "ObservationList";
        public static readonly string RealTimeInfoPropertyPath = "RealTimeInfo";
        public static readonly string IsMapVisiblePropertyPath = "IsMapVisible";
        public static readonly string StartAreaDateTimePropertyPath = "StartAreaDateTime";
        public static readonly string EndAreaDateTimePropertyPath = "EndAreaDateTime";
        public static readonly string SettingsPropertyPath = "Settings";

        /// <summary>
        /// Raised both by StopDownload and when the handler reports a cancellation.
        /// </summary>
        public event EventHandler DownloadCancelled;
        public event EventHandler DownloadFinished;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Carries the whole-number download percentage for a taskbar indicator; it is reset to
        /// zero when a download finishes or is cancelled.
        /// </summary>
        public event ProgressChangedEventHandler TaskbarProgressUpdated;

        /// <summary>
        /// Device-specific downloader chosen in the constructor, null when no equipment is given.
        /// Its CurrentArea is moved by many getters here, so after a read it may sit on a different
        /// area than CurrentArea.
        /// </summary>
        public ILogDownload _logHandler;
        private LogSettings _settings;
        /// <summary>
        /// Backing field for IsProgressBarIndeterminate.
        /// </summary>
        public bool _isProgressIndeterminate;
        /// <summary>
        /// Result of the last finished download, written out by SaveFile.
        /// </summary>
        private SuperBlob _superBlob;
        /// <summary>
        /// Expected byte count for the current download, from EvaluateDownloadSize; the speed and
        /// time-left estimates scale the progress percentage by it.
        /// </summary>
        private int _downloadSize;
        /// <summary>
        /// Set only while the ObservationList change is raised from CurrentArea, so that reading
        /// ObservationList at that moment rebuilds the cached list from the handler instead of
        /// returning it.
        /// </summary>
        private bool _reevaluateObservations;
        private int _progressPercentage;
        /// <summary>
        /// Set only while the start and end date notifications are raised from CurrentArea; the
        /// date getters then recompute the range from the observations rather than returning the
        /// stored settings.
        /// </summary>
        private bool _currentAreaRecentlyChanged;
        private int _currentArea;
        private ObservableCollection<EquipmentObservation> _observationList;
        /// <summary>
        /// Created anew for each download; ticks every second to refresh RealTimeInfo and is
        /// stopped when the handler reports finish or cancel.
        /// </summary>
        private DispatcherTimer tmrUIUpdater;
        /// <summary>
        /// Set when a download starts and reset by UpdateRealTimeInfo after each accepted speed
        /// sample, so each sample measures only the time since the previous one.
        /// </summary>
        private DateTime _downloadStart;
        private float _percentage;
        private TimeSpan _timeLeft;
        private float _speedKBps;
        /// <summary>
        /// Rolling window of per-sample speeds in KB/s, capped at 300 entries; their average is the
        /// speed that is shown.
        /// </summary>
        private List<float> _samples;
        /// <summary>
        /// Estimated bytes downloaded at the last accepted sample, used to get the bytes added
        /// since then.
        /// </summary>
        private int _lastDownloadedCount;
        private bool _isMapVisible;

        [Obfuscation(Feature = "renaming")]
        public LogSettings Settings
        {
            get
            {
                return _settings;
            }
            private set
            {
                _settings = value;
            }
        }

        [Obfuscation(Feature = "renaming")]
        public bool IsTurboLogSupported
        {
            get
            {
                // Only an explicit true counts, so a null HasTurboLog is treated as unsupported.
                // When it is supported, reading this property also sets the saved
                // IsTurboLogChecked user setting to true.
                if (_settings.HasTurboLog.HasValue && _settings.HasTurboLog.Value)
                {
                    Properties.Settings.Default.IsTurboLogChecked = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        [Obfuscation(Feature = "renaming")]
        public bool IsDownloadEnabled
        {
            get
            {
                // Only TimeoutException is turned into a status here; other exceptions from the
                // handler propagate to the caller.
                try
                {
                    int areaCount = _logHandler.AreaCount;
                    // With areas present, the handler is moved to the first area that accepts
                    // selection, and its observation list is read inside the try so that a timeout
                    // there is reported by the catch below; the list itself is not used. If every
                    // area throws, the loop ends without a selection and the read still happens.
                    if (areaCount > 0)
                    {
                        for (int index = 0; index < areaCount; ++index)
                        {
                            try
                            {
                                _logHandler.CurrentArea = index;
                                break;
                            }
                            catch
                            {
                            }
                        }

                        List<ObservationBase> observationList = _logHandler.ObservationList;
                        return true;
                    }

                    // No areas on the device: publish an expected-severity status and report
                    // downloading as unavailable.
                    StatusHandler.Default.Status = new ErrorStatus()
                                                   {
                                                       Title = (LocalizedString)"ERROR_NaoHaAreas",
                                                       Description = (LocalizedString)"ERROR_NaoHaAreas_Desc",
                                                       Severity = ErrorStatus.ErrorSeverity.Expected,
                                                       InnerException = null,
                                                       ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log,
                                                           ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationTimeout,
                                                           ErrorStatus.ErrorSeverity.Expected)
                                                   };
                    return false;
                }
                catch (TimeoutException exception)
                {
                    // Reported with the caught exception attached, and the property then returns
                    // false.
                    StatusHandler.Default.Status = new ErrorStatus()
                                                   {
                                                       Title = (LocalizedString)"ERROR_TimeoutExeception",
                                                       Description = (LocalizedString)"MENSAGEM_Timeout",
                                                       Severity = ErrorStatus.ErrorSeverity.Expected,
                                                       InnerException = exception,
                                                       ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log,
                                                           ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.CommunicationTimeout,
                                                           ErrorStatus.ErrorSeverity.Expected)
                                                   };
                    return false;
                }
            }
        }

        [Obfuscation(Feature = "renaming")]
        public bool IsValidArea
        {
            get
            {
                // Moves the handler to the selected area before reading. The area counts as valid
                // only when at least one of its observations has rows, which costs one info load
                // per observation until a match is found.
                _logHandler.CurrentArea = _currentArea;
                List<ObservationBase> observationList = _logHandler.ObservationList;
                if (observationList != null && observationList.Count > 0
                    && observationList.Exists(x =>
                                                   _logHandler.LoadObservationInfo(x.ObservationType, true).RowsCount >
                                                   0))
                {
                    return true;
                }

                return false;
            }
        }

        [Obfuscation(Feature = "renaming")]
        public int AreaCount
        {
            get { return _logHandler.AreaCount; }
        }

        [Obfuscation(Feature = "renaming")]
        public bool IsDownloading
        {
            // False when no equipment was given and so no handler exists.
            get { return _logHandler == null ? false : _logHandler.IsDownloading; }
        }

        /// <summary>
        /// Bar-facing copy of the settings-driven IsProgressIndeterminate: StartDownload copies the
        /// setting in, and finish, cancel, stop and a failed start set it back to false.
        /// </summary>
        public bool IsProgressBarIndeterminate
        {
            get
            {
                return _isProgressIndeterminate;
            }
            set
            {
                _isProgressIndeterminate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsProgressBarIndeterminate"));
            }
        }

        [Obfuscation(Feature = "renaming")]
        public bool IsDownloadFinished
        {
            get { return _logHandler == null ? false : _logHandler.IsDownloadFinished; }
        }

        [Obfuscation(Feature = "renaming")]
        public string AreaDescription { get; set; }

        public string LastFile { get; private set; }

        public LogLogic(Meter equip)
        {
            // Attaching this empty handler means TaskbarProgressUpdated always has a subscriber.
            TaskbarProgressUpdated += _defaultLogLogic_TaskbarProgressUpdated;
            if (equip != null)
            {
                // Settings are loaded from the equipment's datalog capability file only when that
                // capability is present; otherwise Settings stays null and the handlers below
                // receive null.
                if (equip.HasCapability(DefEquipamentos.EquipmentCapability.Datalog))
                {
                    Settings = LoadXMLFile.GetDeserializedXML(equip.GetCapabilityFullPath(DefEquipamentos.EquipmentCapability.Datalog), typeof(LogSettings)) as
                                   LogSettings;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(SettingsPropertyPath));
                }

                // Picks the downloader by equipment family. Several families share one downloader,
                // and some downloaders are built without settings but with the equipment cast to
                // its concrete type. An unlisted family throws, so construction fails.
                switch (equip.EquipFamily)
                {
                    case (int)DefEquipamentos.EquipmentFamily.L600:
                    case (int)DefEquipamentos.EquipmentFamily.C600:
                        _logHandler = new L600LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.P600_2:
                    case (int)DefEquipamentos.EquipmentFamily.QEE:
                    case (int)DefEquipamentos.EquipmentFamily.FDR:
                        _logHandler = new P600_2LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.PowerQuality:
                        // Within this family the model number chooses between two downloaders.
                        if (equip.Model != 2)
                            _logHandler = new PQ600LogDownload(Settings) { Equipment = equip };
                        else if (equip.Model == 2)
                            _logHandler = new PQ600SLogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.PowerQualityEnergy:
                        _logHandler = new PQ300LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.PowerQualityA700:
                        _logHandler = new PQA700LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.PQ700:
                    case (int)DefEquipamentos.EquipmentFamily.PerformanceMonitoring:
                        _logHandler = new PQ700LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.M500:
                    case (int)DefEquipamentos.EquipmentFamily.Q500:
                    case (int)DefEquipamentos.EquipmentFamily.M500LD:
                        _logHandler = new M500LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.T500:
                        _logHandler = new T500LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.M300:
                        _logHandler = new M300LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.LandisQulitec:
                        _logHandler = new C300LogDownload(Settings) { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.Bravazo:
                        _logHandler = new BravazoLogDownload { Equipment = equip, BravazoEquip = equip as EquipBravazo };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.P300:
                        _logHandler = new P300LogDownload { Equipment = equip, P300Equip = equip as EquipP300 };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.SMCM:
                        _logHandler = new SMCMLogDownload { Equipment = equip, SMCMEquip = equip as EquipSMCM };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.P600:
                        _logHandler = new P600LogDownload { Equipment = equip, P600Equip = equip as EquipP600 };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.Shark:
                        _logHandler = new SharkLogDownload { Equipment = equip };
                        break;
                    case (int)DefEquipamentos.EquipmentFamily.ION7650:
                        _logHandler = new ION7650LogDownload { Equipment = equip };
                        break;
                    default:
                        throw new Exception("Equipment does not support log functionality.");
                }


                // Progress from the handler is rescaled in OnProgressChanged; the finish and
                // cancel events are attached later, in StartDownload.
                _logHandler.ProgressChanged += OnProgressChanged;
            }
            else
            {
                _logHandler = null;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsDownloadFinishedPropertyPath));
        }

        /// <summary>
        /// Does nothing; it is the subscriber attached in the constructor.
        /// </summary>
        private static void _defaultLogLogic_TaskbarProgressUpdated(object sender, ProgressChangedEventArgs e)
        {
        }

        [Obfuscation(Feature = "renaming")]
        public int ProgressPercentage
        {
            get { return _progressPercentage; }

            // Set from OnProgressChanged to the truncated percentage and reset to 0 on cancel.
            private set
            {
                _progressPercentage = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ProgressPercentagePropertyPath));
            }
        }

        [Obfuscation(Feature = "renaming")]
        public int CurrentArea
        {
            get { return _currentArea; }

            set
            {
                // Storing the index does not move the handler; getters that read an area set the
                // handler's CurrentArea from this field themselves.
                _currentArea = value;
                // The refresh below runs only when something listens. Each notification is raised
                // with its flag set, so listeners that read the property inside their handler
                // trigger a recompute. ObservationList goes first because the date getters then
                // read the cached list it rebuilt, with the rebuild flag already cleared.
                if (PropertyChanged != null)
                {
                    _reevaluateObservations = true;
                    PropertyChanged(this, new PropertyChangedEventArgs(ObservationListPropertyPath));
                    _reevaluateObservations = false;
                    PropertyChanged(this, new PropertyChangedEventArgs(AreaSizePropertyPath));
                    PropertyChanged(this, new PropertyChangedEventArgs(FormattedAreaSizePropertyPath));
                    _currentAreaRecentlyChanged = true;
                    PropertyChanged(this, new PropertyChangedEventArgs(StartAreaDateTimePropertyPath));
                    PropertyChanged(this, new PropertyChangedEventArgs(EndAreaDateTimePropertyPath));
                    _currentAreaRecentlyChanged = false;
                }
            }
        }

        [Obfuscation(Feature = "renaming")]
        public ObservableCollection<EquipmentArea> AreaList
        {
            get
            {
                // Walks every area on the handler and leaves the handler on the last area that
                // accepted selection. Areas that throw on selection are left out, but kept entries
                // carry their real index, so indices can have gaps: for areas 0 to 2 with area 1
                // failing, the list holds indices 0 and 2.
                ObservableCollection<EquipmentArea> observableCollection = new ObservableCollection<EquipmentArea>();
                int areaCount = _logHandler.AreaCount;
                for (int index = 0; index < areaCount; ++index)
                {
                    try
                    {
                        _logHandler.CurrentArea = index;
                        observableCollection.Add(new EquipmentArea() { Name = _logHandler.AreaName, Index = index });
                    }
                    catch
                    {
                    }
                }

                return observableCollection;
            }
        }

        [Obfuscation(Feature = "renaming")]
        public ObservableCollection<EquipmentObservation> ObservationList
        {
            get
            {
                try
                {
                    // Without the rebuild flag this returns the cached list, which is null until
                    // the first rebuild.
                    if (_reevaluateObservations)
                    {
                        _logHandler.CurrentArea = _currentArea;
                        List<ObservationBase> observationList = _logHandler.ObservationList;
                        // Each handler observation costs one info load; its row count and its
                        // first and last register feed the entry, which starts ticked for
                        // download. A type with 120 rows is labelled with the type name followed
                        // by 120 and the localized records word in parentheses.
                        _observationList = observationList.Select(x =>
                        {
                            ObservationBase observationBase = _logHandler.LoadObservationInfo(x.ObservationType, true);
                            int rowsCount = observationBase.RowsCount;
                            return new EquipmentObservation(rowsCount)
                            {
                                StartDateTime = observationBase.FirstRegister,
                                EndDateTime = observationBase.LastRegister,
                                ObservationType = x.ObservationType,
                                LocalizedName = string.Format("{0} ({1} {2})", x.ObservationType, rowsCount,
                                    Utils.StringLocalizavel("MASSA_registros")),
                                IsSelectedForDownload = true,
                                ShowRecordCount = observationBase.ShowRecordCount
                            };
                        }).Where(x => x != null).ToObservableCollection();
                    }
                    return _observationList;
                }
                catch (Exception ex)
                {
                    if (ex is ArgumentOutOfRangeException)
                    {
                        StatusHandler.Default.Status = new ErrorStatus()
                                                       {
                                                           Title = (LocalizedString)"ERROR_InvalidObservation",
                                                           Description = (LocalizedString)"ERROR_InvalidObservation",
                                                           Severity = ErrorStatus.ErrorSeverity.Expected,
                                                           InnerException = ex,
                                                           ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log,
                                                               ErrorCodes.Operations.ReadFromEquip,
                                                               ErrorCodes.Error.InvalidOperation,
                                                               ErrorStatus.ErrorSeverity.Expected)
                                                       };
                    }
                    else if (ex is TimeoutException)
                    {
                        StatusHandler.Default.Status = new ErrorStatus()
                                                       {
                                                           Title = (LocalizedString)"ERROR_TimeoutExeception",
                                                           Description = (LocalizedString)"MENSAGEM_Timeout",
                                                           Severity = ErrorStatus.ErrorSeverity.Expected,
                                                           InnerException = ex,
                                                           ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log,
                                                               ErrorCodes.Operations.ReadFromEquip,
                                                               ErrorCodes.Error.CommunicationTimeout,
                                                               ErrorStatus.ErrorSeverity.Expected)
                                                       };
                    }

                    return null;
                }
            }
        }

        [Obfuscation(Feature = "renaming")]
        public string FormattedAreaSize
        {
            get
            {
                // Uses decimal units: 999 gives "999 bytes", 1500 gives "1.50 KB" and 2,500,000
                // gives "2.50 MB", with separators from the current culture.
                int areaSize = AreaSize;
                if (areaSize < 1000)
                    return string.Format("{0} bytes", areaSize);
                if (areaSize < 1000000)
                    return string.Format("{0:N2} KB", areaSize / 1e3);
                return string.Format("{0:N2} MB", areaSize / 1e6);
            }
        }

        [Obfuscation(Feature = "renaming")]
        public DateTime? StartAreaDateTime
        {
            get
            {
                // Outside an area change, a missing stored start gives a default DateTime rather
                // than null; with no Settings the same default is returned.
                if (Settings == null || !(Settings.PartialDataDownloadStart.HasValue || _currentAreaRecentlyChanged))
                    return new DateTime();

                // During an area change, the start is recomputed as the earliest non-waveform
                // observation start, skipping unset starts, moved one second earlier; starts of
                // 10:00:00 and 09:30:00 give 09:29:59. The result is written into Settings, so
                // later reads return it.
                if (_currentAreaRecentlyChanged)
                {
                    DateTime startAreaDateTime = DateTime.MaxValue;
                    ObservableCollection<EquipmentObservation> observationList = ObservationList;
                    if (observationList == null)
                        return new DateTime();
                    for (int index = 0; index < observationList.Count; ++index)
                    {
                        if (observationList[index].StartDateTime < startAreaDateTime &&
                            observationList[index].StartDateTime != new DateTime() &&
                            !Utils.IsWaveform(observationList[index].ObservationType))
                        {
                            startAreaDateTime = observationList[index].StartDateTime.AddSeconds(-1.0);
                        }
                    }

                    Settings.PartialDataDownloadStart = startAreaDateTime;
                }

                // MaxValue means no observation qualified, and MinValue equals the unset default;
                // both are shown as no date.
                if (Settings.PartialDataDownloadStart.Value == DateTime.MaxValue ||
                    Settings.PartialDataDownloadStart.Value == DateTime.MinValue)
                    return new DateTime?();
                return Settings.PartialDataDownloadStart.Value;
            }

            set
            {
                if (Settings == null)
                    return;
                // Null clears the stored start; later reads without an area change then return the
                // default DateTime.
                Settings.PartialDataDownloadStart = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StartAreaDateTimePropertyPath));
            }
        }

        [Obfuscation(Feature = "renaming")]
        public DateTime? EndAreaDateTime
        {
            get
            {
                if (Settings == null || !(Settings.PartialDataDownloadEnd.HasValue || _currentAreaRecentlyChanged))
                    return new DateTime();
                // Mirrors the start date: the latest non-waveform end plus one second, so ends of
                // 11:00:00 and 12:15:30 give 12:15:31. Unlike the start, unset end times are not
                // skipped, and if nothing qualifies MinValue is stored and read back as no date.
                if (_currentAreaRecentlyChanged)
                {
                    DateTime endAreaDateTime = DateTime.MinValue;
                    ObservableCollection<EquipmentObservation> observationList = ObservationList;
                    if (observationList == null)
                        return new DateTime();
                    for (int index = 0; index < observationList.Count; ++index)
                    {
                        if (observationList[index].EndDateTime > endAreaDateTime &&
                            !Utils.IsWaveform(observationList[index].ObservationType))
                        {
                            endAreaDateTime = observationList[index].EndDateTime.AddSeconds(1.0);
                        }
                    }

                    Settings.PartialDataDownloadEnd = endAreaDateTime;
                }

                if (!(Settings.PartialDataDownloadEnd.Value == DateTime.MinValue))
                    return Settings.PartialDataDownloadEnd.Value;
                return new DateTime?();
            }

            set
            {
                if (Settings == null)
                    return;
                // Ignored when no settings are loaded; otherwise stored as is and announced.
                Settings.PartialDataDownloadEnd = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(EndAreaDateTimePropertyPath));
            }
        }

        [Obfuscation(Feature = "renaming")]
        public int AreaSize
        {
            get
            {
                // No areas gives 0 without touching the handler; otherwise the handler is moved to
                // the selected area and every observation's size is summed, one info load each,
                // whether or not it is ticked for download.
                if (_logHandler.AreaCount == 0)
                    return 0;
                int size = 0;
                _logHandler.CurrentArea = _currentArea;
                foreach (ObservationBase observation in _logHandler.ObservationList)
                {
                    ObservationBase observationBase = _logHandler.LoadObservationInfo(observation.ObservationType, true);
                    size += observationBase.ObservationSize;
                }
                return size;
            }
        }

        public void StartDownload()
        {
            // Speed sampling is reset before the timer starts, so the first sample measures from
            // this moment.
            _downloadStart = DateTime.Now;
            _samples = new List<float>();
            _lastDownloadedCount = 0;
            IsProgressBarIndeterminate = IsProgressIndeterminate;

            // A new timer for each download; the finish and cancel handlers stop it.
            tmrUIUpdater = new DispatcherTimer();
            tmrUIUpdater.Interval = new TimeSpan(0, 0, 1);
            tmrUIUpdater.Tick += tmrUIUpdater_Tick;
            tmrUIUpdater.Start();
            // Reading ObservationList here returns the cached list, so the ticks the user made are
            // what gets sized.
            _downloadSize = EvaluateDownloadSize(ObservationList);
            // Detaching before attaching keeps each handler subscribed once even when
            // StartDownload runs for several downloads.
            _logHandler.DownloadFinished -= _logHandler_DownloadFinished;
            _logHandler.DownloadFinished += _logHandler_DownloadFinished;
            _logHandler.DownloadCancelled -= _logHandler_DownloadCancelled;
            _logHandler.DownloadCancelled += _logHandler_DownloadCancelled;
            try
            {
                // Only the observation types ticked for download are passed to the handler, along
                // with the expected byte total.
                _logHandler.StartDownload(_downloadSize, _observationList.Where(x => x.IsSelectedForDownload).Select(y => y.ObservationType));
            }
            catch (Exception)
            {

                // Any failure while starting cancels the handler's download and clears the
                // indeterminate bar; the exception is not passed on.
                _logHandler.CancelDownload();
                IsProgressBarIndeterminate = false;
            }

            // Raised whether or not starting succeeded, so bindings pick up the handler's current
            // state.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsDownloadingPropertyPath));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsDownloadFinishedPropertyPath));
        }

        public void StopDownload()
        {
            // DownloadCancelled is raised here directly, apart from the handler's own cancel event
            // that _logHandler_DownloadCancelled forwards.
            _logHandler.CancelDownload();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsDownloadingPropertyPath));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(RealTimeInfoPropertyPath));
            if (DownloadCancelled != null)
                DownloadCancelled(this, new EventArgs());
            IsProgressBarIndeterminate = false;
        }

        private int EvaluateDownloadSize(ObservableCollection<EquipmentObservation> ObservationList)
        {
            // Sums the expected bytes: the handler's AreaSize when BitMaskHeaders is true, plus
            // the size of each handler observation whose type is ticked in the cached list. A
            // handler AreaSize of 512 with ticked observations of 1000 and 2000 bytes gives 3512.
            int size = 0;
            _logHandler.CurrentArea = _currentArea;
            List<ObservationBase> handlerObservations = _logHandler.ObservationList;
            IEnumerable<ObservationType> observationTypeList =
                this.ObservationList.Where(x => x.IsSelectedForDownload).Select(y => y.ObservationType);
            if (Settings != null)
            {
                if (Settings.BitMaskHeaders.GetValueOrDefault())
                    size += _logHandler.AreaSize;
            }

            foreach (ObservationBase observation in handlerObservations)
            {
                // observationTypeList is a deferred LINQ query, so the tick filter is evaluated
                // again for each handler observation.
                if (observationTypeList.Contains(observation.ObservationType))
                {
                    ObservationBase observationBase = _logHandler.LoadObservationInfo(observation.ObservationType, true);
                    size += observationBase.ObservationSize;
                }
            }
            return size;
        }

        public void SaveFile(string fileName)
        {
            // Writes the blob built by the last finished download; the path goes into LastFile
            // only after the save call returns.
            ProtoSerializer.ProtoSave(_superBlob, fileName);
            LastFile = fileName;
        }

        [Obfuscation(Feature = "renaming")]
        public string RealTimeInfo
        {
            get
            {
                // Empty when idle; the localized downloading text when settings ask for
                // indeterminate progress; otherwise the percentage, speed and time left, such as
                // "42.5% (12.34 KB/s, 1min 5s)".
                if (!IsDownloading)
                    return string.Empty;

                if (IsDownloading && Settings != null)
                {
                    if (Settings.IsLogProgressIndeterminate.GetValueOrDefault())
                        return Utils.StringLocalizavel("STORE_Baixando");
                }

                return string.Format("{0:N1}% ({1:N2} KB/s, {2})", _percentage, _speedKBps, FormatLeftTime(_timeLeft));
            }
        }

        [Obfuscation(Feature = "renaming")]
        public bool IsProgressIndeterminate
        {
            get { return Settings != null && Settings.IsLogProgressIndeterminate.GetValueOrDefault(); }
        }

        private void UpdateRealTimeInfo(float progressPercentage)
        {
            // Worked case: _downloadSize 1,024,000 and progress 50 give 512,000 bytes; with
            // 409,600 at the last sample and 2000 ms elapsed, the sample is 102,400 / 1024 / 2 =
            // 50 KB/s. At an average of 50 KB/s, the remaining 512,000 bytes give 10 seconds left.
            DateTime now = new DateTime(DateTime.Now.Ticks);
            int totalMilliseconds = (int)now.Subtract(_downloadStart).TotalMilliseconds;
            _percentage = progressPercentage == 0.0f ? 0 : progressPercentage;
            int downloadedCount = (int)(_percentage * _downloadSize / 100.0f);
            float sampleSpeedKBps = (downloadedCount - _lastDownloadedCount) / 1024.0f / (totalMilliseconds / 1000.0f);
            // The window keeps at most 300 samples, dropping the oldest first.
            if (_samples.Count >= 300)
                _samples.RemoveAt(0);
            // A zero elapsed time yields NaN or infinity; such a sample is discarded and
            // _downloadStart and _lastDownloadedCount are kept, so the next sample covers the
            // longer span.
            if (float.IsNaN(sampleSpeedKBps) || float.IsInfinity(sampleSpeedKBps))
                return;
            _samples.Add(sampleSpeedKBps);
            _speedKBps = _samples.Average();
            _lastDownloadedCount = downloadedCount;
            // Time left is whole seconds of remaining bytes at the averaged speed, and zero while
            // progress is zero.
            _timeLeft = progressPercentage == 0.0 ? new TimeSpan(0, 0, 0, 0) : new TimeSpan(0, 0, 0, (int)((_downloadSize - downloadedCount) / _speedKBps / 1024.0f));
            _downloadStart = new DateTime(DateTime.Now.Ticks);
        }

        private void tmrUIUpdater_Tick(object sender, EventArgs e)
        {
            // Only signals a refresh; the figures themselves are updated by OnProgressChanged.
            PropertyChanged(this, new PropertyChangedEventArgs(RealTimeInfoPropertyPath));
        }

        private string FormatLeftTime(TimeSpan timeLeft)
        {
            string str;
            // Minutes come from the truncated total, so hours fold into them: 125 seconds gives
            // "2min 5s", 3700 seconds gives "61min 40s" and 45 seconds gives "45s".
            if ((int)timeLeft.TotalMinutes > 0)
                str = string.Format("{0}min {1}s", (int)timeLeft.TotalMinutes, timeLeft.Seconds);
            else
                str = string.Format("{0}s", timeLeft.Seconds);
            return str;
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            // The handler's value is divided by 10000, so 425000 becomes 42.5, and anything above
            // 999999 is clamped to 100. ProgressPercentage and the taskbar get the truncated 42,
            // while the speed estimate keeps the fraction.
            float progressPercentage = e.ProgressPercentage > 999999 ? 100 : e.ProgressPercentage / 10000.0f;
            ProgressPercentage = (int)progressPercentage;
            UpdateRealTimeInfo(progressPercentage);

            if (TaskbarProgressUpdated != null)
                TaskbarProgressUpdated(this, new ProgressChangedEventArgs((int)progressPercentage, null));
        }

        private void _logHandler_DownloadFinished(object sender, DownloadFinishedEventArgs e)
        {
            // The timer is stopped first and one final tick is forced, so the last progress text
            // is pushed before the state changes.
            if (tmrUIUpdater != null)
            {
                tmrUIUpdater.Stop();
                tmrUIUpdater_Tick(null, null);
            }
            // Combines the type flags of every listed observation, ticked or not, with bitwise OR
            // to form the blob's type set.
            ObservationType observationTypeFlag = 0;
            foreach (EquipmentObservation observation in _observationList)
                observationTypeFlag |= observation.ObservationType;

            // The area name is looked up by index in AreaList, which walks all areas again and
            // moves the handler's current area. SerialNumber is fixed at 0 while the equipment's
            // SerialNo goes into ExtendedSerialNumber, and the software version is the running
            // assembly's file version.
            _superBlob = new SuperBlob(observationTypeFlag)
                         {
                             AreaName = AreaList.Where(x => x.Index == _currentArea).FirstOrDefault().Name,
                             Observations = e.DownloadedObservations,
                             SoftwareVersion =
                                 System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly
                                     .GetExecutingAssembly().Location).FileVersion,
                             Description = AreaDescription,
                             TimeZoneValue = _logHandler.TimeZoneValue,
                             EquipmentDescription = _logHandler.Equipment.Descriptor as DefEquipamentos.EquipInfoBase,
                             SerialNumber = 0,
                             ExtendedSerialNumber = _logHandler.Equipment.SerialNo,
                             ProductAreaHeaders = e.ProductAreaHeaders
                         };
            // Each downloaded observation starts with its first log interval equal to its log
            // interval.
            _superBlob.Observations.ForEach(x => x.FirstLogInterval = x.LogInterval);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsDownloadingPropertyPath));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsDownloadFinishedPropertyPath));
            // Outside listeners receive the handler's own event arguments unchanged.
            if (DownloadFinished != null)
                DownloadFinished(this, e);

            // Resets the taskbar indicator to zero once the download is over.
            if(TaskbarProgressUpdated != null)
                TaskbarProgressUpdated(this, new ProgressChangedEventArgs(0, null));

            IsProgressBarIndeterminate = false;
        }

        private void _logHandler_DownloadCancelled(object sender, EventArgs e)
        {
            if (tmrUIUpdater != null)
            {
                tmrUIUpdater.Stop();
                tmrUIUpdater_Tick(null, null);
            }
            // Clears the progress and refreshes every download-state binding before forwarding the
            // cancel to listeners.
            ProgressPercentage = 0;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(RealTimeInfoPropertyPath));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsDownloadingPropertyPath));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsDownloadFinishedPropertyPath));
            if(TaskbarProgressUpdated != null)
                TaskbarProgressUpdated(this, new ProgressChangedEventArgs(0, null));

            if (DownloadCancelled != null)
                DownloadCancelled(this, new EventArgs());

            IsProgressBarIndeterminate = false;
        }

        [Obfuscation(Feature = "renaming")]
        public bool IsMapVisible
        {
            get { return _isMapVisible; }
            set
            {
                _isMapVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IsMapVisiblePropertyPath));
            }
        }

        public ObservableCollection<AreaMap> MapAreaList
        {
            get
            {
                ObservableCollection<AreaMap> observableCollection = new ObservableCollection<AreaMap>();
                int areaCount = _logHandler.AreaCount;
                int freeMemory = _logHandler.FreeMemory;
                int memorySize = _logHandler.MemorySize;
                // Percentages of total memory: free space first, then one entry per area, then a
                // final system entry that takes whatever remains. With 1000 total, 400 free and
                // areas of 300 and 200, the entries are 40, 30, 20 and 10.
                observableCollection.Add(new AreaMap() { Name = Utils.StringLocalizavel("MASSA_EspacoLivre"), Percentage = (float)(freeMemory * 100.0 / memorySize) });
                int selectedArea = _currentArea;
                try
                {
                    for (int index = 0; index < areaCount; ++index)
                    {
                        _logHandler.CurrentArea = index;
                        // The area index is set directly for each area, without notifications,
                        // and the selected area is restored when the loop ends.
                        _currentArea = index;
                        observableCollection.Add(new AreaMap() { Name = _logHandler.AreaName, Percentage = (float)(AreaSize * 100.0 / memorySize) });
                    }
                }
                finally
                {
                    // Restoring in finally keeps the selected index even if reading an area
                    // throws; the handler itself stays on the last area visited.
                    _currentArea = selectedArea;
                }
                observableCollection.Add(new AreaMap() { Name = Utils.StringLocalizavel("MASSA_Sistema"), Percentage = 100f - observableCollection.Sum(x => x.Percentage) });
                return observableCollection;
            }
        }

        /// <summary>
        /// Binds a button's Visibility or IsEnabled one way to a property of logic named by one of
        /// the path constants. Visibility goes through the boolean-to-visibility converter;
        /// IsEnabled binds directly, or through the inverter when reversedEnabled is true.
        /// </summary>
        internal static void SetBinding(Fluent.Button button, string propertyPath, bool isVisibility, LogLogic logic, bool reversedEnabled = false)
        {
            button.SetBinding(isVisibility ? UIElement.VisibilityProperty : UIElement.IsEnabledProperty, new Binding()
            {
                Source = logic,
                Path = new PropertyPath(propertyPath),
                Mode = BindingMode.OneWay,
                Converter = isVisibility ? (IValueConverter)Utils.cvtBooleanToVisibility : (reversedEnabled ? Utils.cvtBoolInverterConverter : null),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        internal void Reset()
        {
            // Does nothing unless a download is running; otherwise stops it with the usual cancel
            // notifications.
            if (IsDownloading)
                StopDownload();
        }
    
        public void CallUpdateValues()
        {
            // Signals that the area list and count changed, so bindings read them again and
            // AreaList walks the handler's areas once more.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(AreaListPropertyPath));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(AreaCountPropertyPath));
        }
    }
}
