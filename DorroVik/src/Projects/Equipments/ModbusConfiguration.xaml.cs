/*
 * Edits the settings of a Modbus equipment that is reached by an integer network address, along
 * with its serial number, swap mode and addressing mode. Each is a bindable property that notifies
 * only on a real change. UpdateLists fills the swap and addressing choices from the ModbusRTU
 * protocol of an equipment definition. The shared CommonEquipmentSettings holds vendor, equipment,
 * model, firmware, name and network, and must be assigned before GetEquipment, SetEquipment or
 * IsValidEquipment runs. SetEquipment loads stored data, IsValidEquipment checks the form, and
 * GetEquipment builds new equipment data with the address passed as an int.
 */
using Fluent;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows.Controls;

namespace DorroVik.Projects.Equipments
{
    public partial class ModbusConfiguration : Grid, INotifyPropertyChanged, IProtocolConfiguration
    {
        protected void NotifyPropertyChanged(String name)
        {
            // The event is copied to a local before the null check, so a handler removed in
            // between cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Starts at 0, which ValidNetAddress rejects, so a fresh form stays invalid until an
        /// address is set.
        /// </summary>
        int _NetAddress;
        string _SerialNumber;

        string _SwapMode;
        string _AddressingMode;

        DefEquipamentos.EquipInfo eq_equip;

        IEnumerable<string> _AddressingModeList;

        IEnumerable<string> _SwapModeList;

        public int NetAddress
        {
            get { return _NetAddress; }
            set
            {
                // Setting the current value again raises no event. The int and the strings compare
                // by value, and the list properties compare by reference.
                if (value != _NetAddress)
                {
                    _NetAddress = value;
                    NotifyPropertyChanged("NetAddress");
                }
            }
        }

        public string SerialNumber
        {
            get { return _SerialNumber; }
            set
            {
                if (value != _SerialNumber)
                {
                    _SerialNumber = value;
                    NotifyPropertyChanged("SerialNumber");
                }
            }
        }

        public string SwapMode
        {
            get { return _SwapMode; }
            set
            {
                if (value != _SwapMode)
                {
                    _SwapMode = value;
                    NotifyPropertyChanged("SwapMode");
                }
            }
        }
        public string AddressingMode
        {
            get { return _AddressingMode; }
            set
            {
                if (value != _AddressingMode)
                {
                    _AddressingMode = value;
                    NotifyPropertyChanged("AddressingMode");
                }
            }
        }

        public IEnumerable<string> AddressingModeList
        {
            get { return _AddressingModeList; }
            set
            {
                if (value != _AddressingModeList)
                {
                    _AddressingModeList = value;
                    NotifyPropertyChanged("AddressingModeList");
                }
            }
        }

        public IEnumerable<string> SwapModeList
        {
            get { return _SwapModeList; }
            set
            {
                if (value != _SwapModeList)
                {
                    _SwapModeList = value;
                    NotifyPropertyChanged("SwapModeList");
                }
            }
        }

        public ModbusConfiguration(DefEquipamentos.EquipInfo eq)
        {
            // The lists are filled before InitializeComponent, so the bindings see them when they
            // are first evaluated.
            UpdateLists(eq);
            InitializeComponent();
        }
        /// <summary>
        /// A null definition clears both lists. Otherwise the definition must carry a ModbusRTU
        /// protocol, because both lists are read through that cast.
        /// </summary>
        public void UpdateLists(DefEquipamentos.EquipInfo eq)
        {
            SwapModeList = (eq != null) ? (eq.Protocolo as DefEquipamentos.ModbusRTU).SwapList : null;
            AddressingModeList = (eq != null) ? (eq.Protocolo as DefEquipamentos.ModbusRTU).AddressingModeList : null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EquipmentSettings CommonEquipmentSettings { get; set; }

        public Core.EquipmentData GetEquipment()
        {
            // All selections are read from CommonEquipmentSettings. A network ID with no match in
            // NetworkList gives null, and GetBestMatch picks the definition from the four
            // selections.
            string selectedVendor = CommonEquipmentSettings.SelectedVendor;
            string selectedEquipment = CommonEquipmentSettings.SelectedEquipment;
            string selectedModel = CommonEquipmentSettings.SelectedModel;
            string selectedFirmware = CommonEquipmentSettings.SelectedFirmware;
            string name = CommonEquipmentSettings.EquipmentName;
            Networks.NetworkData network = NetworkList.Default.Networks.FirstOrDefault(x => x.ID == CommonEquipmentSettings.SelectedNetwork.ID);
            DefEquipamentos.EquipInfo equipDef = Utils.GetAllEquipmentDefinitions().GetBestMatch(selectedVendor, selectedEquipment, selectedModel, selectedFirmware);
            // The swap and addressing strings are translated through the ConnectionUtils
            // dictionaries into the extra arguments, and NetAddress goes in as an int.
            return ConnectionUtils.CreateEquipmentData(network, equipDef, NetAddress, SerialNumber, name, new object[] { ConnectionUtils.SwapModeDict[SwapMode], ConnectionUtils.AddressingModeDict[AddressingMode]});
        }

        public void SetEquipment(Core.EquipmentData eq)
        {
            Core.ModbusEquipmentData modbusEq = eq as Core.ModbusEquipmentData;
            // Data that is not ModbusEquipmentData is ignored, and nothing on the form changes.
            if (modbusEq == null) return;
            // The common selections are set first, because the next call resolves the definition
            // from them. The lists are refreshed for that definition before the stored swap and
            // addressing values are assigned.
            CommonEquipmentSettings.EquipmentName = eq.Description;
            CommonEquipmentSettings.SelectedVendor = eq.equipDef.Fabricante;
            CommonEquipmentSettings.SelectedEquipment = eq.equipDef.Equipamento.Name;
            CommonEquipmentSettings.SelectedModel = eq.equipDef.Modelo.Name;
            CommonEquipmentSettings.SelectedFirmware = eq.equipDef.Firmware;
            UpdateLists(CommonEquipmentSettings.GetEquipment());
            // A null stored address becomes 1; an address that is not numeric makes int.Parse
            // throw a FormatException.
            NetAddress = int.Parse(eq.Address ?? "1");
            SwapMode = modbusEq.Swap;
            AddressingMode = modbusEq.Formato;
            SerialNumber = modbusEq.SerialNumber; 
        }

        public bool IsValidEquipment()
        {
            // The form is valid only when the three text settings are non-empty, the common
            // settings pass their own check and the address is in range. Evaluation stops at the
            // first check that fails.
            return
                !(string.IsNullOrEmpty(AddressingMode) ||
                string.IsNullOrEmpty(SwapMode) ||
                string.IsNullOrEmpty(SerialNumber) ||
                !CommonEquipmentSettings.IsValidEquipment() ||
                !ValidNetAddress());
        }

        private bool ValidNetAddress()
        {
            // Accepts 1 through 254: 0 and 255 both fail, so a NetAddress of 255 makes
            // IsValidEquipment return false.
            return (NetAddress > 0 && NetAddress < 255);
        }
    }
}
