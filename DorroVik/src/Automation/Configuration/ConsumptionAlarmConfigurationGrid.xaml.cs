/*
 * Edits a meter's consumption alarm through the same Read, Validate and Submit flow as the other
 * configuration grids. It works over five registers named directly by the element, with no index
 * formatting. Read loads them once through the protocol and decodes them into properties, and
 * Submit writes the properties back in the same order. Validate only rejects a zero trigger
 * target.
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
    public partial class ConsumptionAlarmConfigurationGrid : Grid, IElementEdition, INotifyPropertyChanged
    {
        #region Variables

        private Meter _equipment;
        private ConsumptionAlarmElement _consumptionAlarmElement;
        /// <summary>
        /// Built once on the first Read or Submit. Its order must match Submit's values and the
        /// decoding in Read.
        /// </summary>
        private List<RegisterBase> _regList;
        /// <summary>
        /// Read from the device and written back unchanged by Submit. A Submit before any Read
        /// sends 0.
        /// </summary>
        private int _alarmTarget;
        private const int PFCode = 4;

        private bool _IsAlarmEnabled;
        /// <summary>
        /// Is Alarm Enabled Property
        /// </summary>
        public bool IsAlarmEnabled
        {
            get { return _IsAlarmEnabled; }

            set
            {
                // Raises PropertyChanged only on an actual change, as every setter in this class
                // does.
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

        private double _MinAlarmValue;
        /// <summary>
        /// Minimum value Alarm Property
        /// </summary>
        public double MinAlarmValue
        {
            get { return _MinAlarmValue; }

            set
            {
                if (value != _MinAlarmValue)
                {
                    _MinAlarmValue = value;
                    NotifyPropertyChanged("MinAlarmValue");
                }
            }
        }

        private double _MaxAlarmValue;
        /// <summary>
        /// Maximum value Alarm Property
        /// </summary>
        public double MaxAlarmValue
        {
            get { return _MaxAlarmValue; }

            set
            {
                if (value != _MaxAlarmValue)
                {
                    _MaxAlarmValue = value;
                    NotifyPropertyChanged("MaxAlarmValue");
                }
            }
        }

        #endregion

        #region IElementEdition Members

        /// <summary>
        /// Stores the meter and element before InitializeComponent. Nothing touches the device
        /// until Read or Submit.
        /// </summary>
        public ConsumptionAlarmConfigurationGrid(Meter eq, ConsumptionAlarmElement e)
        {
            _consumptionAlarmElement = e;
            _equipment = eq;

            this.InitializeComponent();
        }

        /// <summary>
        /// Only the target is checked: 0 returns -1 and anything else returns 0. The min and max
        /// values are not checked.
        /// </summary>
        public int Validate()
        {
            if (this.TriggerTarget == 0)
                return -1;

            return 0;
        }

        /// <summary>
        /// Maps -1 to its error identifier string. Every other code, 0 included, gives an empty
        /// string.
        /// </summary>
        public string LocalizedErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                case -1:
                    return "AUTOMATION_AlarmErrorInvalidTarget";
                default:
                    return String.Empty;
            }
        }

        public void Submit()
        {
            
            // The register list is built lazily here or in Read, whichever runs first.
            if (_regList is null)
                _regList = InitializeRegisters();

            _regList.ForEach(x => x.Invalidate());

            // Values pair with registers by position, following InitializeRegisters. The two
            // limits are narrowed from double to float before encoding.
            _equipment.Protocol.WriteRegisters(_regList, new List<object>()
            {
                DataConversionHub.BoolToHex(IsAlarmEnabled),
                _alarmTarget,
                TriggerTarget,
                DataConversionHub.FloatToHex((float)MinAlarmValue),
                DataConversionHub.FloatToHex((float)MaxAlarmValue)
            }, false);
        }

        public void Read()
        {
            if (_regList is null)
                _regList = InitializeRegisters();

            _regList.ForEach(x => x.Invalidate());

            // One protocol call loads all five registers before they are decoded below.
            _equipment.Protocol.LoadRegisters(_regList);

            // Registers are looked up again by name rather than through _regList. Each assignment
            // notifies only if the value changed.
            IsAlarmEnabled = (bool)_equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmIsEnabledRegister];
            _alarmTarget = (int)_equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmOutputTarget];
            TriggerTarget = (int)_equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmTriggerTarget];
            MinAlarmValue = (float)_equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmMinValueRegister];
            MaxAlarmValue = (float)_equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmMaxValueRegister];
        }

        private List<RegisterBase> InitializeRegisters()
        {
            return new List<RegisterBase>()
            {
                _equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmIsEnabledRegister],
                _equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmOutputTarget],
                _equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmTriggerTarget],
                _equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmMinValueRegister],
                _equipment.Registers[_consumptionAlarmElement.ConsumptionAlarmMaxValueRegister]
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
