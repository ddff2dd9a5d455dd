/*
 * Edits one indexed alarm of a meter by binding its settings to change-notifying properties and
 * moving them to and from device registers. Read builds the ten-register list once, loads it
 * through the meter's protocol and decodes each register into a property. Submit encodes the
 * properties back in the same order and writes them. Validate returns 0 or a negative code that
 * LocalizedErrorMessage maps to an error identifier string. A trigger target equal to PFCode
 * switches the thresholds between two separate property sets, so Read and Submit only touch the
 * set that matches the current target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;

namespace DorroVik.Automation.Configuration
{
    public partial class AlarmConfigurationGrid : Grid, IElementEdition, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Meter whose Registers lookup and Protocol are used by Read, Submit and
        /// InitializeRegisters.
        /// </summary>
        private Meter _equipment;
        /// <summary>
        /// Supplies the register-name patterns and the ElementIndex that is formatted into each of
        /// them, which selects this alarm's registers.
        /// </summary>
        private AlarmElement _alarmElement;
        /// <summary>
        /// Built on the first Read or Submit and reused afterwards. Its order must match the order
        /// of the values in Submit and of the decoding in Read.
        /// </summary>
        private List<RegisterBase> _regList;
        /// <summary>
        /// Read from the device and written back unchanged by Submit. No property exposes it, so a
        /// Submit before any Read sends the int default of 0.
        /// </summary>
        private int _alarmTargets;
        /// <summary>
        /// TriggerTarget value that selects the PF threshold properties instead of the general ones
        /// in Validate, Submit and Read.
        /// </summary>
        private const int PFCode = 4;

        private bool _IsAlarmEnabled;
        /// <summary>
        /// Is Alarm Enabled Property
        /// </summary>
        public bool IsAlarmEnabled
        {
            get { return _IsAlarmEnabled; }

            // Like every setter here, this raises PropertyChanged only when the value really
            // changes, so Read reassigning an equal value notifies nothing. Doubles are compared
            // exactly.
            set
            {
                if (value != _IsAlarmEnabled)
                {
                    _IsAlarmEnabled = value;
                    NotifyPropertyChanged("IsAlarmEnabled");
                }
            }
        }

        private int _TriggerTarget;
        /// <summary>
        /// Trigger target Property
        /// </summary>
        public int TriggerTarget
        {
            get { return _TriggerTarget; }

            set
            {
                if (value != _TriggerTarget)
                {
                    _TriggerTarget = value;
                    NotifyPropertyChanged("TriggerTarget");
                }
            }
        }

        private bool _IsPhaseAEnabled;
        /// <summary>
        /// Is Phase A Enabled Property
        /// </summary>
        public bool IsPhaseAEnabled
        {
            get { return _IsPhaseAEnabled; }

            set
            {
                if (value != _IsPhaseAEnabled)
                {
                    _IsPhaseAEnabled = value;
                    NotifyPropertyChanged("IsPhaseAEnabled");
                }
            }
        }

        private bool _IsPhaseBEnabled;
        /// <summary>
        /// Is Phase B Enabled Property
        /// </summary>
        public bool IsPhaseBEnabled
        {
            get { return _IsPhaseBEnabled; }

            set
            {
                if (value != _IsPhaseBEnabled)
                {
                    _IsPhaseBEnabled = value;
                    NotifyPropertyChanged("IsPhaseBEnabled");
                }
            }
        }

        private bool _IsPhaseCEnabled;
        /// <summary>
        /// Is Phase C Enabled Property
        /// </summary>
        public bool IsPhaseCEnabled
        {
            get { return _IsPhaseCEnabled; }

            set
            {
                if (value != _IsPhaseCEnabled)
                {
                    _IsPhaseCEnabled = value;
                    NotifyPropertyChanged("IsPhaseCEnabled");
                }
            }
        }

        private int _PreDelay;
        /// <summary>
        /// Pre Delay Property
        /// </summary>
        public int PreDelay
        {
            get { return _PreDelay; }

            set
            {
                if (value != _PreDelay)
                {
                    _PreDelay = value;
                    NotifyPropertyChanged("PreDelay");
                }
            }
        }

        private bool _IsRelayActiveIndefinitely;
        /// <summary>
        /// Is Relay Active Indefinitely Property
        /// </summary>
        public bool IsRelayActiveIndefinitely
        {
            get { return _IsRelayActiveIndefinitely; }

            set
            {
                if (value != _IsRelayActiveIndefinitely)
                {
                    _IsRelayActiveIndefinitely = value;
                    NotifyPropertyChanged("IsRelayActiveIndefinitely");
                }
            }
        }

        private int _PostDelay;
        /// <summary>
        /// Post Delay Property
        /// </summary>
        public int PostDelay
        {
            get { return _PostDelay; }

            set
            {
                if (value != _PostDelay)
                {
                    _PostDelay = value;
                    NotifyPropertyChanged("PostDelay");
                }
            }
        }

        /// <summary>
        /// The four PF properties hold thresholds used only while TriggerTarget equals PFCode. They
        /// share the same four device registers as the general thresholds below.
        /// </summary>
        private double _MinimumPFValueReset;
        /// <summary>
        /// Minimum PF value Reset Property
        /// </summary>
        public double MinimumPFValueReset
        {
            get { return _MinimumPFValueReset; }

            set
            {
                if (value != _MinimumPFValueReset)
                {
                    _MinimumPFValueReset = value;
                    NotifyPropertyChanged("MinimumPFValueReset");
                }
            }
        }

        private double _MaximumPFValueReset;
        /// <summary>
        /// Maximum PF value Reset Property
        /// </summary>
        public double MaximumPFValueReset
        {
            get { return _MaximumPFValueReset; }

            set
            {
                if (value != _MaximumPFValueReset)
                {
                    _MaximumPFValueReset = value;
                    NotifyPropertyChanged("MaximumPFValueReset");
                }
            }
        }

        private double _MinimumPFValueAlarm;
        /// <summary>
        /// Minimum PF value Alarm Property
        /// </summary>
        public double MinimumPFValueAlarm
        {
            get { return _MinimumPFValueAlarm; }

            set
            {
                if (value != _MinimumPFValueAlarm)
                {
                    _MinimumPFValueAlarm = value;
                    NotifyPropertyChanged("MinimumPFValueAlarm");
                }
            }
        }

        private double _MaximumPFValueAlarm;
        /// <summary>
        /// Maximum PF value Alarm Property
        /// </summary>
        public double MaximumPFValueAlarm
        {
            get { return _MaximumPFValueAlarm; }

            set
            {
                if (value != _MaximumPFValueAlarm)
                {
                    _MaximumPFValueAlarm = value;
                    NotifyPropertyChanged("MaximumPFValueAlarm");
                }
            }
        }

        /// <summary>
        /// General thresholds, used for any TriggerTarget other than PFCode. Read fills only one of
        /// the two sets, so the unused set keeps whatever it last held.
        /// </summary>
        private double _MinimumValueReset;
        /// <summary>
        /// Minimum value Reset Property
        /// </summary>
        public double MinimumValueReset
        {
            get { return _MinimumValueReset; }

            set
            {
                if (value != _MinimumValueReset)
                {
                    _MinimumValueReset = value;
                    NotifyPropertyChanged("MinimumValueReset");
                }
            }
        }

        private double _MaximumValueReset;
        /// <summary>
        /// Maximum value Reset Property
        /// </summary>
        public double MaximumValueReset
        {
            get { return _MaximumValueReset; }

            set
            {
                if (value != _MaximumValueReset)
                {
                    _MaximumValueReset = value;
                    NotifyPropertyChanged("MaximumValueReset");
                }
            }
        }

        private double _MinimumValueAlarm;
        /// <summary>
        /// Minimum value Alarm Property
        /// </summary>
        public double MinimumValueAlarm
        {
            get { return _MinimumValueAlarm; }

            set
            {
                if (value != _MinimumValueAlarm)
                {
                    _MinimumValueAlarm = value;
                    NotifyPropertyChanged("MinimumValueAlarm");
                }
            }
        }

        private double _MaximumValueAlarm;
        /// <summary>
        /// Maximum value Alarm Property
        /// </summary>
        public double MaximumValueAlarm
        {
            get { return _MaximumValueAlarm; }

            set
            {
                if (value != _MaximumValueAlarm)
                {
                    _MaximumValueAlarm = value;
                    NotifyPropertyChanged("MaximumValueAlarm");
                }
            }
        }

        #endregion

        #region IElementEdition Members

        /// <summary>
        /// Stores the meter and element before InitializeComponent loads the XAML. No device access
        /// happens until Read or Submit.
        /// </summary>
        public AlarmConfigurationGrid(Meter eq, AlarmElement e)
        {
            _alarmElement = e;
            _equipment = eq;

            this.InitializeComponent();
        }

        /// <summary>
        /// Checks stop at the first failure and return its code, or 0 when all pass. Both branches
        /// require each band to be ordered and the reset band to sit inside the alarm band: alarm
        /// min ≤ reset min ≤ reset max ≤ alarm max. Example: alarm 10..50 with reset 5..40 passes
        /// the first two checks, then fails the third and returns -5.
        /// </summary>
        public int Validate()
        {
            // The PF branch skips the target-zero and negative-delay checks, so codes -1 and -2
            // arise only for other targets.
            if (TriggerTarget == PFCode)
            {
                if (this.MinimumPFValueAlarm > this.MaximumPFValueAlarm)
                    return -3;

                if (this.MinimumPFValueReset > this.MaximumPFValueReset)
                    return -4;

                if (this.MinimumPFValueAlarm > this.MinimumPFValueReset)
                    return -5;

                if (this.MaximumPFValueAlarm < this.MaximumPFValueReset)
                    return -6;
            }

            else
            {
                // A target of 0 is rejected before anything else, so it returns -1 even when the
                // thresholds are also out of order.
                if (this.TriggerTarget == 0)
                    return -1;

                // Both delays are checked together, and a negative value in either yields -2.
                // PostDelay is checked even when IsRelayActiveIndefinitely makes Submit send 0 in
                // its place.
                if (this.PreDelay < 0 || this.PostDelay < 0)
                    return -2;

                if (this.MinimumValueAlarm > this.MaximumValueAlarm)
                    return -3;

                if (this.MinimumValueReset > this.MaximumValueReset)
                    return -4;

                if (this.MinimumValueAlarm > this.MinimumValueReset)
                    return -5;

                // Example: alarm max 50 with reset max 60 returns -6, since the reset band would
                // reach past the alarm band.
                if (this.MaximumValueAlarm < this.MaximumValueReset)
                    return -6;
            }

            return 0;
        }

        /// <summary>
        /// Maps the codes from Validate to error identifier strings. 0 and any other unlisted code
        /// give an empty string.
        /// </summary>
        public string LocalizedErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                case -1:
                    return "AUTOMATION_AlarmErrorInvalidTarget";
                case -2:
                    return "AUTOMATION_AlarmErrorInvalidDelay";
                case -3:
                    return "AUTOMATION_AlarmErrorInvalidValue";
                case -4:
                    return "AUTOMATION_AlarmErrorInvalidReset";
                case -5:
                    return "AUTOMATION_AlarmErrorInvalidMinimumValue";
                case -6:
                    return "AUTOMATION_AlarmErrorInvalidMaximumValue";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Sends the current property values to the device. Submit itself runs no checks, so
        /// Validate is a separate step.
        /// </summary>
        public void Submit()
        {

            if (_regList is null)
                _regList = InitializeRegisters();

            // Every register in the reused list is invalidated before the write.
            _regList.ForEach(x => x.Invalidate());

            // Values pair with registers by position, so this list must follow
            // InitializeRegisters. The phases become one bit mask, with A as 0x02, B as 0x04 and C
            // as 0x08; for example, A and C give 0x0A. An indefinite relay is sent as post delay
            // 0. Thresholds come from the PF set when TriggerTarget is PFCode and from the general
            // set otherwise, narrowed from double to float.
            _equipment.Protocol.WriteRegisters(_regList, new List<object>()
            {
                DataConversionHub.BoolToHex(IsAlarmEnabled),
                _alarmTargets,
                TriggerTarget,
                (IsPhaseAEnabled ? 0x02 : 0x00) + (IsPhaseBEnabled ? 0x04 : 0x00) + (IsPhaseCEnabled ? 0x08 : 0x00),
                PreDelay,
                IsRelayActiveIndefinitely ? 0 : PostDelay,
                DataConversionHub.FloatToHex(TriggerTarget != PFCode ? (float)MinimumValueReset : (float)MinimumPFValueReset),
                DataConversionHub.FloatToHex(TriggerTarget != PFCode ? (float)MaximumValueReset : (float)MaximumPFValueReset),
                DataConversionHub.FloatToHex(TriggerTarget != PFCode ? (float)MinimumValueAlarm : (float)MinimumPFValueAlarm),
                DataConversionHub.FloatToHex(TriggerTarget != PFCode ? (float)MaximumValueAlarm : (float)MaximumPFValueAlarm)
            }, false);
        }

        /// <summary>
        /// Loads all ten registers in one protocol call, then decodes them into the properties.
        /// Each assignment raises PropertyChanged only when the value differs.
        /// </summary>
        public void Read()
        {
            if (_regList is null)
                _regList = InitializeRegisters();

            _regList.ForEach(x => x.Invalidate());

            _equipment.Protocol.LoadRegisters(_regList);

            // Each register is looked up again by its formatted name, the same key
            // InitializeRegisters used, rather than through _regList.
            IsAlarmEnabled = (bool)_equipment.Registers[
                string.Format(_alarmElement.AlarmEnabledRegister, _alarmElement.ElementIndex)];

            _alarmTargets = 
                (int)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerTarget, _alarmElement.ElementIndex)];

            TriggerTarget =
                (int)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMonitor, _alarmElement.ElementIndex)];

            // The three phase flags test separate bits of one register, mirroring the mask Submit
            // builds. For example, 0x0A sets A and C and clears B.
            IsPhaseAEnabled =
                ((int)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPhases, _alarmElement.ElementIndex)] & 0x02) != 0;
            IsPhaseBEnabled =
                ((int)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPhases, _alarmElement.ElementIndex)] & 0x04) != 0;
            IsPhaseCEnabled =
                ((int)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPhases, _alarmElement.ElementIndex)] & 0x08) != 0;

            PreDelay =
                (int)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPreDelay, _alarmElement.ElementIndex)];

            // A stored post delay of 0 is read back as an indefinite relay, matching how Submit
            // writes that flag. PostDelay is still set to 0 below.
            IsRelayActiveIndefinitely =
                (int)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPostDelay, _alarmElement.ElementIndex)] == 0;

            PostDelay =
                (int)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPostDelay, _alarmElement.ElementIndex)];


            // TriggerTarget was just read, so the decoded thresholds go to the set that matches
            // the device's current target.
            if (TriggerTarget == PFCode)
            {
                MinimumPFValueReset = (float)_equipment.Registers[string.Format(
                _alarmElement.AlarmTriggerMinResetPoint, _alarmElement.ElementIndex)];
                MaximumPFValueReset = (float)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMaxResetPoint, _alarmElement.ElementIndex)];

                MinimumPFValueAlarm = (float)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMinAlarmPoint, _alarmElement.ElementIndex)];
                MaximumPFValueAlarm = (float)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMaxAlarmPoint, _alarmElement.ElementIndex)];
            }
            else
            {
                MinimumValueReset = (float)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMinResetPoint, _alarmElement.ElementIndex)];
                MaximumValueReset = (float)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMaxResetPoint, _alarmElement.ElementIndex)];

                MinimumValueAlarm = (float)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMinAlarmPoint, _alarmElement.ElementIndex)];
                MaximumValueAlarm = (float)_equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMaxAlarmPoint, _alarmElement.ElementIndex)];
            }

        }

        /// <summary>
        /// Collects the alarm's registers from the meter by formatting each pattern with
        /// ElementIndex, so with index 2 a {0} placeholder becomes 2. The order here fixes the
        /// order in which Submit writes and Read loads.
        /// </summary>
        private List<RegisterBase> InitializeRegisters()
        {
            return new List<RegisterBase>()
            {
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmEnabledRegister, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerTarget, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMonitor, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPhases, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPreDelay, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerPostDelay, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMinResetPoint, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMaxResetPoint, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMinAlarmPoint, _alarmElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _alarmElement.AlarmTriggerMaxAlarmPoint, _alarmElement.ElementIndex)],
            };
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String name)
        {
            // The handler is copied to a local first, so an unsubscribe between the null test and
            // the call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
