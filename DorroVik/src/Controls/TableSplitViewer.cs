/*
 * Splits one table observation of a loaded SuperBlob into separate disturbance observations and
 * lets the user step through them. Split finds the observation for the table type, cuts its
 * records at separator records, wraps each non-empty group in an ObservationLogic and publishes
 * the list through RangeObservation and ObsIndex for binding. The arrow buttons and combo box move
 * through that list and hand the chosen observation to AlternateView. The full record list of the
 * shown type is kept in _records and written back into its observation when another type is split.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorroVik.Data;
using DorroVik.DataView.Tables;
using DorroVik.Log;
using System.ComponentModel;
using DorroVik.Log.Quantities;
using DorroVik.Log.Sockets;

namespace DorroVik.Controls
{
    public partial class TableSplitViewer : Grid, INotifyPropertyChanged
    {
        private List<ObservationLogic> _rangeObservation;
        public List<ObservationLogic> RangeObservation
        {
            get { return _rangeObservation; }
            set
            {
                _rangeObservation = value;
                OnPropertyChanged(nameof(RangeObservation));
            }
        }

        public Action<ObservationBase> AlternateView { get; set; }
        public Action<bool> ShowEvents { get; set; }
        /// <summary>
        /// Full record list of the _currentType observation, saved before it is split.
        /// </summary>
        private List<LogRecord> _records = new List<LogRecord>();
        /// <summary>
        /// Unit label appended to each part's row count; types not listed get an empty unit.
        /// </summary>
        private readonly Dictionary<ObservationType, string> _units = new Dictionary<ObservationType, string>()
        {
            { ObservationType.Cycle, Utils.StringLocalizavel("UNIDADE_Ciclos") },
            { ObservationType.MainsSignalling200ms, Utils.StringLocalizavel("UNIDADE_Vazio") },
            { ObservationType.Waveform, Utils.StringLocalizavel("UNIDADE_Vazio") }
        };
        /// <summary>
        /// Null until the first Split; a later call with the same type returns early and keeps the
        /// existing list.
        /// </summary>
        private ObservationType? _currentType;

        #region INotifyPropertyChanged ------------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;

        private int _obsIndex;
        public int ObsIndex
        {
            get => _obsIndex;
            set
            {
                _obsIndex = value;
                OnPropertyChanged(nameof(ObsIndex));
                OnPropertyChanged(nameof(CanAdvanceToLeft));
                OnPropertyChanged(nameof(CanAdvanceToRight));
            }
        }
        /// <summary>
        /// With Count 3, ObsIndex 1 gives true and ObsIndex 2 gives false; lists of zero or one
        /// entry always give false.
        /// </summary>
        public bool CanAdvanceToRight
        {
            get
            {
                if (RangeObservation == null)
                    return false;

                return ObsIndex < RangeObservation.Count - 1;
            }
        }
        public bool CanAdvanceToLeft
        {
            get
            {
                if (RangeObservation == null)
                    return false;

                return ObsIndex > 0;
            }
        }

        private void OnPropertyChanged(String prop) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));

        #endregion  ---------------------------------------------------------------

        public TableSplitViewer()
        {
            InitializeComponent();
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255,232,166));
        }

        private void Split(SuperBlob blob, TableType tableType)
        {
            // Get Observation type
            var type = Utils.dicReverseTableType[tableType];
            // The viewer shows only for an observation that exists, implements
            // ISplittableObservation and has records; otherwise it collapses and keeps its
            // previous list.
            ObservationBase observation = blob.GetObservation(type);
            Visibility = (observation != null
                && observation is ISplittableObservation 
                && observation.Records.Any()) ?
                Visibility.Visible : Visibility.Collapsed;
            tgShow.IsChecked = false;
            if (Visibility == Visibility.Collapsed || _currentType == type)
                return;

            List<ObservationLogic> list = new List<ObservationLogic>();
            if (_currentType != type)
            {
                // Restores the saved full records into the previously shown observation before
                // _records is overwritten with the new one's.
                if (_currentType != null)
                {
                    ObservationBase cblob = blob.GetObservation((ObservationType)_currentType);
                    cblob.Records.Clear();
                    cblob.Records.AddRange(_records);
                }

                _records.Clear();
                _records.AddRange(observation.Records);
                _currentType = type;
            }
            
            // Split Records
            DateTime EventNotFinishedRecordTime = GetEventNotFinishedTime(blob);

            // Each added record advances r as well as i, so when the inner loop breaks on a
            // separator, the outer r++ skips it: with records A, B, S, C, D and S a separator, r
            // stops at 2, moves to 3, and the parts are A, B and C, D.
            for (int r = 0; r < observation.Records.Count; r++)
            {
                ObservationBase Obsv = CreateObservation(observation);
                
                for (int i = r; i < observation.Records.Count; i++)
                {
                    var record = observation.Records[i];
                    // Only invalid records can end a part, and only if Utils.IsSplitRecord accepts
                    // them or their timestamp equals the unfinished-event time; other invalid
                    // records stay in the current part.
                    if (!record.IsValid)
                    {
                        // HasInvalidRegister becomes true for a split separator and false for the
                        // unfinished-event marker.
                        if (Utils.IsSplitRecord(record) ||
                            record.TimeStamp == EventNotFinishedRecordTime)
                        {
                            ((Obsv as ISplittableObservation).HasInvalidRegister)
                                = record.TimeStamp != EventNotFinishedRecordTime;
                            break;
                        }
                    }
                    Obsv.Records.Add(record);
                    r++;
                }

                // Check if record was load succesfully, if not we don't split it
                if (Obsv.Records.Any())
                {
                    // Parts left empty, such as between two adjacent separators, are skipped, so
                    // First and Last always find a record.
                    Obsv.FirstRegister = Obsv.Records.First().TimeStamp;
                    Obsv.LastRegister = Obsv.Records.Last().TimeStamp;
                    Obsv.RecordSize = observation.RecordSize;
                    Obsv.RowsCount = Obsv.Records.Count;

                    // For a Cycle observation of 12 records the description is "12 " followed by
                    // the cycle unit label.
                    list.Add(new ObservationLogic(Obsv,
                        $"{Obsv.RowsCount} {GetUnit(Obsv.ObservationType)}"));
                }
            }

            //Set Header
            for (int i = 0; i < list.Count; i++)
            {
                // Three parts give "1/3", "2/3" and "3/3" after the localized disturbance label.
                list[i].Header = $"{Utils.StringLocalizavel("DISTURBANCE")} {i + 1}/{list.Count}";
            }

            // Set control object
            RangeObservation = list;
            OnPropertyChanged(nameof(CanAdvanceToLeft));
            OnPropertyChanged(nameof(CanAdvanceToRight));
            ObsIndex = 0;
        }

        /// <summary>
        /// Builds the timestamp that marks an event still in progress: HexToDateTime(0) shifted by
        /// the product's time-zone offset, plus one hour when daylight saving is on. Without a
        /// time-zone header there is no offset; daylight is off when its header is missing or reads
        /// "Não" or "No", and on for any other text. An offset of -180 minutes with daylight on
        /// gives HexToDateTime(0) minus two hours.
        /// </summary>
        private DateTime GetEventNotFinishedTime(SuperBlob sBlob)
        {
            var TimeZone = sBlob.GetProductAreaHeader(ProductHeaderType.TimeZone);
            var Daylight = sBlob.GetProductAreaHeader(ProductHeaderType.DaylightSavingTime);

            DorroVik.Log.TimeZoneInfo tzinfo = new DorroVik.Log.TimeZoneInfo();
            tzinfo.TimeOffset = new TimeSpan(0, TimeZone == null ? 0 : M500LogDownload.TimeZoneIndexToMinutes[(int)(Quantities.SupportedTimeZones)TimeZone.Data], 0);
            tzinfo.IsDaylightTime = Daylight == null ? false : !((string)Daylight.Data == "Não" || (string)Daylight.Data == "No");

            return PnPAL.DataConversionHub.HexToDateTime(0).Add(tzinfo.TimeOffset.Add(new TimeSpan(tzinfo.IsDaylightTime ? 1 : 0,0,0)));
        }

        /// <summary>
        /// New observation of the same type with the source's headers; ColumnsCount follows the
        /// header count, and LogInterval and FirstLogInterval both take the source's LogInterval.
        /// </summary>
        private ObservationBase CreateObservation(ObservationBase obs)
        {
            var splitObs = ObservationTools.AsObservationBase(obs.ObservationType);
            obs.Headers.ForEach(h => { splitObs.Headers.Add(h); });
            splitObs.ColumnsCount = splitObs.Headers.Count;
            splitObs.LogInterval = obs.LogInterval;
            splitObs.FirstLogInterval = obs.LogInterval;
            return splitObs;
        }

        private string GetUnit(ObservationType type)
        {
            if (!_units.ContainsKey(type))
                return string.Empty;

            return _units[type];
        }

        // Click Handlers ---------- * ---------- * ---------- *

        public void InitializeLogic(SuperBlob blob, TableType type)
        {
            Split(blob, type);
        }

        /// <summary>
        /// The navigation handlers need a non-empty RangeObservation and set ObsIndex before
        /// indexing, so the bound position and the shown view agree.
        /// </summary>
        private void btnAllLeft_Click(object sender, RoutedEventArgs e)
        {
            ObsIndex = 0;
            AlternateView?.Invoke(RangeObservation[ObsIndex].Observation);
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            if (ObsIndex > 0)
                AlternateView?.Invoke(RangeObservation[--ObsIndex].Observation);
        }

        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            if (ObsIndex < RangeObservation.Count - 1)
                AlternateView?.Invoke(RangeObservation[++ObsIndex].Observation);
        }

        private void btnAllRight_Click(object sender, RoutedEventArgs e)
        {
            ObsIndex = RangeObservation.Count - 1;
            AlternateView?.Invoke(RangeObservation[ObsIndex].Observation);
        }

        // Index Change Handlers ---------- * ---------- * ---------- *

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // A pure deselection has no AddedItems and leaves the view as it is.
            if (e.AddedItems.Count > 0)
            {
                AlternateView?.Invoke((e.AddedItems[0] as ObservationLogic).Observation);
            }
        }

        private void btnShowTrigger_Click(object sender, RoutedEventArgs e)
        {
            // Needs the sender to be a Fluent.ToggleButton with a non-null IsChecked.
            ShowEvents(((sender as Fluent.ToggleButton).IsChecked.Value));
        }
    }

    /// <summary>
    /// Header is set after construction, once the total number of parts is known.
    /// </summary>
    public class ObservationLogic
    {
        public string Header { get; set; }
        public string Description { get; set; }
        public ObservationBase Observation { get; set; }

        public ObservationLogic(ObservationBase obs, string desc)
        {
            Observation = obs;
            Description = desc;
        }
    }
}
