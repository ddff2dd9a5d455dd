/*
 * Edits one indexed preset of a meter: a counter value, a delay and a reset flag. Each is stored
 * in one device register whose name is an element pattern formatted with ElementIndex. Read loads
 * the three registers and derives both an enabled flag and a value from each of the first two,
 * treating a stored 0 as off. Submit writes 0 for a disabled preset. Validate returns 0 or a
 * negative code that LocalizedErrorMessage turns into an error identifier string.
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
    public partial class PresetConfigurationGrid : Grid, IElementEdition, INotifyPropertyChanged
    {
        #region Variables

        private Meter _equipment;
        private PresetElement _presetElement;
        /// <summary>
        /// Built on the first Read or Submit and reused. Its order must match Submit's values.
        /// </summary>
        private List<RegisterBase> _regList;

        private bool _IsPresetEnabled;
        /// <summary>
        /// Is Preset Enabled Property
        /// </summary>
        public bool IsPresetEnabled
        {
            get { return _IsPresetEnabled; }

            set
            {
                // Raises PropertyChanged only when the value actually changes, as every setter in
                // this class does.
                if (value != _IsPresetEnabled)
                {
                    _IsPresetEnabled = value;
                    NotifyPropertyChanged("IsPresetEnabled");
                }
            }
        }

        private int _PresetCounter;
        /// <summary>
        /// Preset Counter Property
        /// </summary>
        public int PresetCounter
        {
            get { return _PresetCounter; }

            set
            {
                if (value != _PresetCounter)
                {
                    _PresetCounter = value;
                    NotifyPropertyChanged("PresetCounter");
                }
            }
        }

        private bool _IsRelayDelayInfinite;
        /// <summary>
        /// Is Relay Delay Infinite Property
        /// </summary>
        public bool IsRelayDelayInfinite
        {
            get { return _IsRelayDelayInfinite; }

            set
            {
                if (value != _IsRelayDelayInfinite)
                {
                    _IsRelayDelayInfinite = value;
                    NotifyPropertyChanged("IsRelayDelayInfinite");
                }
            }
        }

        private int _DelayTime;
        /// <summary>
        /// Delay Time Property
        /// </summary>
        public int DelayTime
        {
            get { return _DelayTime; }

            set
            {
                if (value != _DelayTime)
                {
                    _DelayTime = value;
                    NotifyPropertyChanged("DelayTime");
                }
            }
        }

        private bool _IsCounterReset;
        /// <summary>
        /// Is Counter Reset Property
        /// </summary>
        public bool IsCounterReset
        {
            get { return _IsCounterReset; }

            set
            {
                if (value != _IsCounterReset)
                {
                    _IsCounterReset = value;
                    NotifyPropertyChanged("IsCounterReset");
                }
            }
        }

        #endregion

        #region IElementEdition Members

        /// <summary>
        /// Stores the meter and element before InitializeComponent. The device is only accessed
        /// from Read and Submit.
        /// </summary>
        public PresetConfigurationGrid(Meter eq, PresetElement e)
        {
            _presetElement = e;
            _equipment = eq;

            this.InitializeComponent();
        }

        /// <summary>
        /// The counter is checked before the delay, so a negative value in both returns -1. Zero
        /// passes both checks.
        /// </summary>
        public int Validate()
        {
            if (this.PresetCounter < 0)
                return -1;

            if (this.DelayTime < 0)
                return -2;

            return 0;
        }

        /// <summary>
        /// Maps -1 and -2 to their error identifier strings. Any other code, 0 included, gives an
        /// empty string.
        /// </summary>
        public string LocalizedErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                case -1:
                    return "AUTOMATION_PresetErrorInvalidPresetCounter";
                case -2:
                    return "AUTOMATION_PresetErrorInvalidDelayTime";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Writes three values whose positions match InitializeRegisters. A disabled preset is
        /// written as counter 0; for example, counter 25 while disabled sends 0, and Read then
        /// reports the preset disabled with counter 0. The reset flag is encoded through BoolToHex.
        /// </summary>
        public void Submit()
        {
            if (_regList is null)
                _regList = InitializeRegisters();

            _regList.ForEach(x => x.Invalidate());

            _equipment.Protocol.WriteRegisters(_regList, new List<object>()
            {
                IsPresetEnabled ? PresetCounter : 0,
                IsRelayDelayInfinite ? DelayTime : 0,
                DataConversionHub.BoolToHex(IsCounterReset)
            }, false);
        }

        public void Read()
        {
            if (_regList is null)
                _regList = InitializeRegisters();

            _regList.ForEach(x => x.Invalidate());

            // One protocol call loads all three registers before they are decoded below.
            _equipment.Protocol.LoadRegisters(_regList);
            
            // A stored counter of 0 is read as disabled and any other value as enabled. The same
            // raw value is also copied into PresetCounter below.
            IsPresetEnabled =
                (int)_equipment.Registers[string.Format(
                    _presetElement.PresetValueRegister, _presetElement.ElementIndex)] != 0;

            PresetCounter = (int)_equipment.Registers[string.Format(
                _presetElement.PresetValueRegister, _presetElement.ElementIndex)]; 

            IsRelayDelayInfinite =
                (int)_equipment.Registers[string.Format(
                    _presetElement.PresetDelayRegister, _presetElement.ElementIndex)] != 0;

            DelayTime = (int)_equipment.Registers[string.Format(
                _presetElement.PresetDelayRegister, _presetElement.ElementIndex)];

            // The reset register is read as an integer and treated as set when it is nonzero.
            // Submit writes it through BoolToHex.
            IsCounterReset =
                (int)_equipment.Registers[string.Format(
                    _presetElement.PresetResetRegister, _presetElement.ElementIndex)] != 0;
        }

        /// <summary>
        /// Collects the preset's three registers by formatting each pattern with ElementIndex. This
        /// order fixes the positions Submit writes.
        /// </summary>
        private List<RegisterBase> InitializeRegisters()
        {
            return new List<RegisterBase>()
            {
                _equipment.Registers[string.Format(
                    _presetElement.PresetValueRegister, _presetElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _presetElement.PresetDelayRegister, _presetElement.ElementIndex)],
                _equipment.Registers[string.Format(
                    _presetElement.PresetResetRegister, _presetElement.ElementIndex)]
            };
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String name)
        {
            // The handler is copied to a local so an unsubscribe between the null test and the
            // call cannot leave it null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
