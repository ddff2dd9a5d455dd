/*
 * Edits the Ethernet settings of a Modbus equipment: IP address, serial number, swap mode and
 * addressing mode. Each is a bindable property that raises PropertyChanged only when its value
 * really changes. UpdateLists takes the choices offered for swap and addressing from the ModbusRTU
 * protocol of an equipment definition. Vendor, equipment, model, firmware, name and network live
 * in the shared CommonEquipmentSettings, which must be assigned before GetEquipment, SetEquipment
 * or IsValidEquipment runs. SetEquipment loads stored data into both parts, IsValidEquipment
 * checks them, and GetEquipment builds equipment data from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace DorroVik.Projects.Equipments
{
    public partial class EthernetConfiguration : Grid, INotifyPropertyChanged, IProtocolConfiguration
    {
        protected void NotifyPropertyChanged(String name)
        {
            // The event is copied to a local first, so a handler removed between the null check
            // and the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        string _IPAddress;
        string _SerialNumber;

        string _SwapMode;
        string _AddressingMode;

        DefEquipamentos.EquipInfo eq_equip;

        IEnumerable<string> _AddressingModeList;

        IEnumerable<string> _SwapModeList;

        public string IPAdress
        {
            get { return _IPAddress; }
            set
            {
                // Assigning the same value raises no event. Strings compare by content here, while
                // the two list properties compare by reference.
                if (value != _IPAddress)
                {
                    _IPAddress = value;
                    NotifyPropertyChanged("IPAdress");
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

        public EthernetConfiguration(DefEquipamentos.EquipInfo eq)
        {
            // The lists are set before InitializeComponent, so the bindings find them filled when
            // they are first evaluated; nothing has subscribed to PropertyChanged yet.
            UpdateLists(eq);
            InitializeComponent();
        }
        /// <summary>
        /// A null definition clears both lists. A non-null one must carry a ModbusRTU protocol,
        /// since both lists are read through that cast.
        /// </summary>
        public void UpdateLists(DefEquipamentos.EquipInfo eq)
        {
            SwapModeList = (eq != null) ? (eq.Protocolo as DefEquipamentos.ModbusRTU).SwapList : null;
            AddressingModeList = (eq != null) ? (eq.Protocolo as DefEquipamentos.ModbusRTU).AddressingModeList : null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public EquipmentSettings CommonEquipmentSettings { get; set; }

        /// <summary>
        /// Reads every selection from CommonEquipmentSettings, which must be assigned first. If no
        /// network has the selected ID, FirstOrDefault passes null as the network. The address goes
        /// in as the IP string, and SwapMode and AddressingMode are translated through the
        /// ConnectionUtils dictionaries and passed as extra arguments.
        /// </summary>
        public Core.EquipmentData GetEquipment()
        {
            string selectedVendor = CommonEquipmentSettings.SelectedVendor;
            string selectedEquipment = CommonEquipmentSettings.SelectedEquipment;
            string selectedModel = CommonEquipmentSettings.SelectedModel;
            string selectedFirmware = CommonEquipmentSettings.SelectedFirmware;
            string name = CommonEquipmentSettings.EquipmentName;
            // The network is matched by ID in the global NetworkList, so the object passed on is
            // the list's own instance and not the one held by CommonEquipmentSettings.
            Networks.NetworkData network = NetworkList.Default.Networks.FirstOrDefault(x => x.ID == CommonEquipmentSettings.SelectedNetwork.ID);
            // GetBestMatch reduces the four selections to one definition from the full set of
            // known definitions.
            DefEquipamentos.EquipInfo equipDef = Utils.GetAllEquipmentDefinitions().GetBestMatch(selectedVendor, selectedEquipment, selectedModel, selectedFirmware);
            return ConnectionUtils.CreateEquipmentData(network, equipDef, IPAdress, SerialNumber, name, new object[] { ConnectionUtils.SwapModeDict[SwapMode], ConnectionUtils.AddressingModeDict[AddressingMode] });
        }

        public void SetEquipment(Core.EquipmentData eq)
        {
            // Data that is not ModbusEquipmentData is ignored and leaves the form unchanged.
            Core.ModbusEquipmentData modbusEq = eq as Core.ModbusEquipmentData;
            if (modbusEq == null) return;
            // The common selections are written first because the next call resolves the
            // definition from them. The swap and addressing lists must then match that definition
            // before the stored values are assigned.
            CommonEquipmentSettings.EquipmentName = eq.Description;
            CommonEquipmentSettings.SelectedVendor = eq.equipDef.Fabricante;
            CommonEquipmentSettings.SelectedEquipment = eq.equipDef.Equipamento.Name;
            CommonEquipmentSettings.SelectedModel = eq.equipDef.Modelo.Name;
            CommonEquipmentSettings.SelectedFirmware = eq.equipDef.Firmware;
            UpdateLists(CommonEquipmentSettings.GetEquipment());
            // A stored address that is not a valid IP becomes empty, so IsValidEquipment fails
            // until a valid address is entered.
            IPAdress = modbusEq.Address.IsIPValid() ? modbusEq.Address : String.Empty;
            SwapMode = modbusEq.Swap;
            AddressingMode = modbusEq.Formato;
            SerialNumber = modbusEq.SerialNumber;
        }

        public bool IsValidEquipment()
        {
            // The form is valid only when the three text settings are non-empty, the common
            // settings are valid and the address is a valid IP. The checks run left to right and
            // stop at the first failure.
            return
                !(string.IsNullOrEmpty(AddressingMode) ||
                string.IsNullOrEmpty(SwapMode) ||
                string.IsNullOrEmpty(SerialNumber) ||
                !CommonEquipmentSettings.IsValidEquipment() ||
                !IPAdress.IsIPValid());
        }
    }
}
