/*
 * Edits one scheduled event of a meter through bindable properties: an enable flag, seven weekday
 * flags, and start and end times of day. Read loads five device registers and fills the properties
 * from them. Validate checks the time window, and Submit packs the properties back into the same
 * five registers and writes them. Register names come from formatting the event element's name
 * templates with its ElementIndex. The register list is built on the first Read or Submit and kept
 * for later calls. Every setter raises PropertyChanged only when the value really changes.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Automation.Configuration
{
    /// <summary>
    /// Interaction logic for EventConfigurationGrid.xaml
    /// </summary>
    public partial class EventConfigurationGrid : Grid, IElementEdition, INotifyPropertyChanged
    {
        /// <summary>
        /// Device access goes through this meter: Protocol moves register values to and from the
        /// device, and Registers looks registers up by name and holds their current values.
        /// </summary>
        private Meter _equipment;
        private EventElement _eventElement;
        /// <summary>
        /// Stays null until the first Read or Submit. Its order must match the order of the values
        /// in Submit: enabled, targets, days, begin, end.
        /// </summary>
        private List<RegisterBase> _regList;
        /// <summary>
        /// Has no bound property. Read fills it from the targets register and Submit writes it back
        /// unchanged, so it stays 0 if Submit runs before any Read.
        /// </summary>
        private int _eventTargets;

        private bool _IsEventEnabled;
        public bool IsEventEnabled
        {
            get { return _IsEventEnabled; }
            set
            {
                if (value != _IsEventEnabled)
                {
                    _IsEventEnabled = value;
                    NotifyPropertyChanged("IsEventEnabled");
                }
            }
        }

        /// <summary>
        /// Each weekday flag is one bit of the days-of-week register, from Sunday = 1 up to
        /// Saturday = 64, doubling each day.
        /// </summary>
        private bool _IsSundayEnabled;
        public bool IsSundayEnabled
        {
            get { return _IsSundayEnabled; }
            set
            {
                if (value != _IsSundayEnabled)
                {
                    _IsSundayEnabled = value;
                    NotifyPropertyChanged("IsSundayEnabled");
                }
            }
        }

        private bool _IsMondayEnabled;
        public bool IsMondayEnabled
        {
            get { return _IsMondayEnabled; }
            set
            {
                if (value != _IsMondayEnabled)
                {
                    _IsMondayEnabled = value;
                    NotifyPropertyChanged("IsMondayEnabled");
                }
            }
        }

        private bool _IsTuesdayEnabled;
        public bool IsTuesdayEnabled
        {
            get { return _IsTuesdayEnabled; }
            set
            {
                if (value != _IsTuesdayEnabled)
                {
                    _IsTuesdayEnabled = value;
                    NotifyPropertyChanged("IsTuesdayEnabled");
                }
            }
        }

        private bool _IsWednesdayEnabled;
        public bool IsWednesdayEnabled
        {
            get { return _IsWednesdayEnabled; }
            set
            {
                if (value != _IsWednesdayEnabled)
                {
                    _IsWednesdayEnabled = value;
                    NotifyPropertyChanged("IsWednesdayEnabled");
                }
            }
        }

        private bool _IsThursdayEnabled;
        public bool IsThursdayEnabled
        {
            get { return _IsThursdayEnabled; }
            set
            {
                if (value != _IsThursdayEnabled)
                {
                    _IsThursdayEnabled = value;
                    NotifyPropertyChanged("IsThursdayEnabled");
                }
            }
        }

        private bool _IsFridayEnabled;
        public bool IsFridayEnabled
        {
            get { return _IsFridayEnabled; }
            set
            {
                if (value != _IsFridayEnabled)
                {
                    _IsFridayEnabled = value;
                    NotifyPropertyChanged("IsFridayEnabled");
                }
            }
        }

        private bool _IsSaturdayEnabled;
        public bool IsSaturdayEnabled
        {
            get { return _IsSaturdayEnabled; }
            set
            {
                if (value != _IsSaturdayEnabled)
                {
                    _IsSaturdayEnabled = value;
                    NotifyPropertyChanged("IsSaturdayEnabled");
                }
            }
        }

        /// <summary>
        /// Only the time of day counts. Read always sets the date part to 1 January 2000, and
        /// Validate and Submit use only TimeOfDay.
        /// </summary>
        private DateTime? _TimeStart;
        public DateTime? TimeStart
        {
            get { return _TimeStart; }
            set
            {
                if (value != _TimeStart)
                {
                    _TimeStart = value;
                    NotifyPropertyChanged("TimeStart");
                }
            }
        }

        private DateTime? _TimeEnd;
        public DateTime? TimeEnd
        {
            get { return _TimeEnd; }
            set
            {
                if (value != _TimeEnd)
                {
                    _TimeEnd = value;
                    NotifyPropertyChanged("TimeEnd");
                }
            }
        }

        /// <summary>
        /// Only stores the meter and the element. No register is touched until Read or Submit is
        /// called.
        /// </summary>
        public EventConfigurationGrid(Meter eq, EventElement e)
        {
            _eventElement = e;
            _equipment = eq;
            InitializeComponent();
        }

        /// <summary>
        /// Returns -1 when either time is missing or the end is earlier than the start, and 0
        /// otherwise. Equal times pass. For example, start 08:00 and end 07:59 gives -1. Submit
        /// reads TimeStart.Value and TimeEnd.Value, so it needs a passing Validate first.
        /// </summary>
        public int Validate()
        {
            if (TimeStart == null || TimeEnd == null)
                return -1;
            if (TimeEnd.Value.TimeOfDay < TimeStart.Value.TimeOfDay)
                return -1;
            return 0;
        }

        public void Submit()
        {
            if (_regList == null)
                _regList = InitializeRegisters();
            // Runs on every call, not only when the list is first built, so each Submit starts
            // from freshly invalidated registers.
            _regList.ForEach((RegisterBase x) => { x.Invalidate(); });

            // The values are matched to _regList by position. The day mask adds one bit per
            // enabled day, so Monday, Wednesday and Friday give 2 + 8 + 32 = 42. The times are
            // sent as whole seconds since midnight, so 08:30 becomes 30600.
            _equipment.Protocol.WriteRegisters(_regList,
                new List<object>
                {
                    DataConversionHub.BoolToHex(IsEventEnabled),
                    _eventTargets,
                    (IsSundayEnabled == true ? 1 : 0) +
                    (IsMondayEnabled == true ? 2 : 0) +
                    (IsTuesdayEnabled == true ? 4 : 0) +
                    (IsWednesdayEnabled == true ? 8 : 0) +
                    (IsThursdayEnabled == true ? 16 : 0) +
                    (IsFridayEnabled == true ? 32 : 0) +
                    (IsSaturdayEnabled == true ? 64 : 0),
                    (int)TimeStart.Value.TimeOfDay.TotalSeconds,
                    (int)TimeEnd.Value.TimeOfDay.TotalSeconds
                }, false);
        }

        /// <summary>
        /// All five registers are loaded in one LoadRegisters call before any value is read. The
        /// casts to bool and int rely on the value types held by those registers.
        /// </summary>
        public void Read()
        {
            if (_regList == null)
                _regList = InitializeRegisters();
            _regList.ForEach((RegisterBase x) => { x.Invalidate(); });

            _equipment.Protocol.LoadRegisters(_regList);
            IsEventEnabled = (bool)_equipment.Registers[String.Format(_eventElement.EventEnabledRegister, _eventElement.ElementIndex)];
            _eventTargets = (int)_equipment.Registers[String.Format(_eventElement.EventTargetsRegister, _eventElement.ElementIndex)];

            // The same days register is read once per day, and each read keeps only that day's
            // bit. A stored 42 sets Monday, Wednesday and Friday and clears the rest.
            IsSundayEnabled = ((int)_equipment.Registers[String.Format(_eventElement.EventDaysOfWeekRegister, _eventElement.ElementIndex)] & 1) != 0;
            IsMondayEnabled = ((int)_equipment.Registers[String.Format(_eventElement.EventDaysOfWeekRegister, _eventElement.ElementIndex)] & 2) != 0;
            IsTuesdayEnabled = ((int)_equipment.Registers[String.Format(_eventElement.EventDaysOfWeekRegister, _eventElement.ElementIndex)] & 4) != 0;
            IsWednesdayEnabled = ((int)_equipment.Registers[String.Format(_eventElement.EventDaysOfWeekRegister, _eventElement.ElementIndex)] & 8) != 0;
            IsThursdayEnabled = ((int)_equipment.Registers[String.Format(_eventElement.EventDaysOfWeekRegister, _eventElement.ElementIndex)] & 16) != 0;
            IsFridayEnabled = ((int)_equipment.Registers[String.Format(_eventElement.EventDaysOfWeekRegister, _eventElement.ElementIndex)] & 32) != 0;
            IsSaturdayEnabled = ((int)_equipment.Registers[String.Format(_eventElement.EventDaysOfWeekRegister, _eventElement.ElementIndex)] & 64) != 0;

            // The stored values are seconds since midnight. For example, 30600 becomes 8:30:00.
            var tmpTimeStart = new TimeSpan(0, 0, (int)_equipment.Registers[String.Format(_eventElement.EventBeginRegister, _eventElement.ElementIndex)]);
            var tmpTimeEnd = new TimeSpan(0, 0, (int)_equipment.Registers[String.Format(_eventElement.EventEndRegister, _eventElement.ElementIndex)]);

            // Only hours, minutes and seconds are kept, so whole days are dropped. A stored 90000
            // seconds (one day plus one hour) shows as 01:00:00.
            TimeStart = new DateTime(2000, 1, 1, tmpTimeStart.Hours, tmpTimeStart.Minutes, tmpTimeStart.Seconds);
            TimeEnd = new DateTime(2000, 1, 1, tmpTimeEnd.Hours, tmpTimeEnd.Minutes, tmpTimeEnd.Seconds);
        }

        /// <summary>
        /// Each element of the list is found by formatting a name template, with ElementIndex
        /// filling its {0} placeholder. Keep this order in step with the value list in Submit.
        /// </summary>
        private List<RegisterBase> InitializeRegisters()
        {
            return new List<RegisterBase>
            {
                _equipment.Registers[String.Format(_eventElement.EventEnabledRegister, _eventElement.ElementIndex)],
                _equipment.Registers[String.Format(_eventElement.EventTargetsRegister, _eventElement.ElementIndex)],
                _equipment.Registers[String.Format(_eventElement.EventDaysOfWeekRegister, _eventElement.ElementIndex)],
                _equipment.Registers[String.Format(_eventElement.EventBeginRegister, _eventElement.ElementIndex)],
                _equipment.Registers[String.Format(_eventElement.EventEndRegister, _eventElement.ElementIndex)]
            };
        }

        /// <summary>
        /// Maps code -1 from Validate to a fixed identifier string. Any other code gives an empty
        /// string.
        /// </summary>
        public string LocalizedErrorMessage(int errorCode)
        {
            if (errorCode == -1)
                return "AUTOMATION_EventInvalidTimeSpans";
            return string.Empty;
        }

        #region INPC
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            var ev = PropertyChanged;
            if (ev != null)
                ev(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
