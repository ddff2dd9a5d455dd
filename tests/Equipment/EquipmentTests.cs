using DorroVik.Core;
using DorroVik.Projects;
using DorroVik.Projects.Equipments;
using DorroVik.Projects.Networks;
using DorroVik.Projects.Networks.UI;
using DorroVik.Properties;
using DorroVik.StatusServices;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Equipment
{
    /// <summary>
    /// Projects with their networks and equipment, and the link to a meter: the stand-in meter of
    /// stubs/ on 127.0.0.1, identified against the definition in equip/defs.
    /// </summary>
    public class EquipmentTests : IDisposable
    {
        private const string Ip = "127.0.0.1";
        private readonly Slave _slave = new Slave();
        private readonly bool _quickProject = Settings.Default.IsQuickProject;

        /// <summary>
        /// The program's context when no window is open: the equipment definitions of the tests'
        /// folder (Utils names its own folder with a Windows separator), no equipment list.
        /// </summary>
        public EquipmentTests()
        {
            Utils.PathXMLEquipmentDefinitions = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip", "defs");
            EquipmentList.Default = null;
            _slave.Start();
        }

        public void Dispose()
        {
            _slave.Dispose();
            EquipmentList.Default = null;
            NetworkList.Default = null;
            Settings.Default.IsQuickProject = _quickProject;
        }

        private EthernetNetworkData Network(int id = 0)
        {
            return new EthernetNetworkData() { ID = id, Name = "LAN", PortNumber = _slave.Port, Protocol = Protocols.ModbusTCP };
        }

        /// <summary>
        /// A UI thread that never gets to run what is posted to it, as the tests have none.
        /// </summary>
        private class UnpumpedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        [Fact]
        public void A_project_with_a_network_and_two_devices_is_saved_and_opened_again()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ProjectUtils.ProjectExtension);
            var serial = new SerialNetworkData() { ID = 0, Name = "Bus", PortName = "COM3", BaudRate = 19200, DataBits = 8, Parity = Parity.Even, StopBits = StopBits.One, TimeOut = 1000 };
            var project = new Project() { FileName = file, Name = "Plant", EquipmentList = new EquipmentList(), NetworkList = new NetworkList() };
            project.NetworkList.Networks.Add(serial);
            project.NetworkList.Networks.Add(Network(1));
            project.EquipmentList.Equipments.Add(new ModbusEquipmentData() { EquipID = 273, DefID = 7, NetworkID = 1, Address = Ip, SerialNumber = "1002", Swap = "Word", Formato = "Short", Description = "Feeder" });
            // A device saved before equipment data had a protocol: it comes back as Modbus data.
            project.EquipmentList.Equipments.Add(new EquipmentData() { EquipID = 273, DefID = 7, NetworkID = 0, Address = "5", SerialNumber = "1001" });
            var current = new Project();
            try
            {
                project.SaveProject();
                Project read = Project.AbrirProjeto(file, current);

                Assert.NotSame(current, read);
                Assert.Equal(file, read.FileName);
                Assert.Equal(file, Recent.Default.CurrentProject);
                Assert.Equal("Plant", read.Name);
                Assert.Equal(serial.Arguments, Assert.IsType<SerialNetworkData>(read.NetworkList.GetNetworkByID(0)).Arguments);
                Assert.Equal(new object[] { _slave.Port }, Assert.IsType<EthernetNetworkData>(read.NetworkList.GetNetworkByID(1)).Arguments);
                var devices = read.EquipmentList.Equipments.Cast<ModbusEquipmentData>().ToList();
                Assert.Equal(new[] { Ip, "5" }, devices.Select(d => d.Address));
                Assert.Equal(new[] { "Word", "None" }, devices.Select(d => d.Swap));
                Assert.Equal(new[] { "Short", "Long" }, devices.Select(d => d.Formato));
                Assert.Equal("Feeder", devices[0].Description);
                read.EquipmentList.AddNetworkReferences(read.NetworkList);
                Assert.Same(read.NetworkList.GetNetworkByID(1), devices[0].Network);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void A_project_file_that_is_missing_leaves_the_current_project()
        {
            var current = new Project();

            Assert.Same(current, Project.AbrirProjeto(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pmp"), current));
        }

        /// <summary>
        /// The equipment tab's scan of a project's serial network through a serial device server:
        /// the scanning window probes each address and reports the meter it finds and identifies.
        /// </summary>
        [Fact]
        public void A_scan_finds_the_meter_at_its_address_behind_a_serial_device_server()
        {
            _slave.RtuAddress = 2;
            Settings.Default.IsQuickProject = false;
            var network = new SerialOverEthernetNetworkData() { ID = 0, Name = "Gateway", IP = Ip, PortNumber = _slave.Port, Protocol = Protocols.ModbusRTU };
            var statuses = new List<StatusInfo>();
            var found = new ManualResetEventSlim();
            PropertyChangedEventHandler record = (s, e) =>
            {
                statuses.Add(StatusHandler.Default.Status);
                if (StatusHandler.Default.Status is SuccessStatus)
                    found.Set();
            };
            SynchronizationContext context = SynchronizationContext.Current;
            StatusHandler.Default.PropertyChanged += record;
            SynchronizationContext.SetSynchronizationContext(new UnpumpedContext());
            try
            {
                new ScanningWindow(new[] { "1", "2" }, network);

                Assert.True(found.Wait(30000));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                StatusHandler.Default.PropertyChanged -= record;
            }
            // Each probe that gets no identification at address 1 reports it; address 2 is found.
            Assert.IsType<SuccessStatus>(statuses.Last());
            Assert.All(statuses.Take(statuses.Count - 1), status => Assert.IsType<ErrorStatus>(status));
        }

        /// <summary>
        /// A meter on a serial bus is given a new address by its serial number: the serial number
        /// and the address go out as one broadcast to the set-new-address registers.
        /// </summary>
        [Fact]
        public void A_meter_on_a_serial_bus_gets_its_new_address_by_a_broadcast()
        {
            _slave.RtuAddress = 2;
            var written = new ManualResetEventSlim();
            _slave.Written = address => written.Set();
            var network = new SerialOverEthernetNetworkData() { ID = 0, Name = "Gateway", IP = Ip, PortNumber = _slave.Port, Protocol = Protocols.ModbusRTU };

            DorroVik.Projects.Networks.EquipmentIdentification.SetNewAddressFromSerialNumber(network, 1001, 7, NEW_ADDRESS_TYPE.IMS, false, SwapMode.None, AddressingMode.Short);

            Assert.True(written.Wait(5000));
            Assert.Equal(new ushort[] { 0, 1001, 0, 7 }, _slave.Holding.Skip(52000).Take(4));
        }

        /// <summary>
        /// A quick connection: the meter on the link is identified, its definition found, it joins
        /// the quick project's list, and the meter made of it answers and reads its registers.
        /// </summary>
        [Fact]
        public void A_quick_connection_identifies_the_meter_and_reads_its_registers()
        {
            Settings.Default.IsQuickProject = true;
            _slave.Serial = 424242;
            _slave.Holding[100] = 4321;
            var network = Network();

            EquipmentData data = ConnectionUtils.IdentifyEquipment(network, Ip, true);

            var modbus = Assert.IsType<ModbusEquipmentData>(data);
            Assert.Equal("424242", modbus.SerialNumber);
            Assert.Equal(7, modbus.DefID);
            Assert.Equal(Ip, modbus.Address);
            Assert.Equal("None", modbus.Swap);
            Assert.Equal("Short", modbus.Formato);
            Assert.Same(data, Assert.Single(EquipmentList.Default.Equipments));
            using (Meter meter = data.AsMeter(network))
            {
                Assert.True(Utils.IsAlive(meter));
                meter.CreateRegisterDictionary();

                Assert.Equal(4321, meter.Registers["Setpoint"].Value);
                Assert.Equal(273, meter.EquipFamily);
            }
        }

        /// <summary>
        /// Two meters of one definition, identified with different firmware builds, each keep their
        /// own build.
        /// </summary>
        [Fact]
        public void Meters_of_one_definition_keep_their_own_firmware_builds()
        {
            _slave.Build = 5;
            EquipmentData first = ConnectionUtils.IdentifyEquipment(Network(1), Ip, false);
            _slave.Build = 7;
            EquipmentData second = ConnectionUtils.IdentifyEquipment(Network(2), Ip, false);

            Assert.Equal("5", first.equipDef.FirmwareBuild);
            Assert.Equal("7", second.equipDef.FirmwareBuild);
        }

        /// <summary>
        /// An Ethernet device added in the equipment tab: the device made of the page keeps the swap
        /// and addressing modes chosen for it.
        /// </summary>
        [Fact]
        public void An_Ethernet_device_keeps_the_modes_chosen_for_it()
        {
            var network = Network(2);
            NetworkList.Default = new NetworkList();
            NetworkList.Default.Networks.Add(network);
            var settings = new EquipmentSettings(() => { }) { SelectedVendor = "VELLENO", SelectedEquipment = "M", SelectedModel = "1", SelectedFirmware = "2.3.4a", SelectedNetwork = network };
            var page = new EthernetConfiguration(settings.GetEquipment()) { CommonEquipmentSettings = settings, IPAdress = Ip, SerialNumber = "1002", SwapMode = "Word", AddressingMode = "Long" };

            Assert.True(page.IsValidEquipment());
            var device = Assert.IsType<ModbusEquipmentData>(page.GetEquipment());
            Assert.Equal("Word", device.Swap);
            Assert.Equal("Long", device.Formato);
        }

        /// <summary>
        /// Connect in the equipment list's context menu (and the network list's "equipment list",
        /// the same command) is given the list's selected row: the connection gets the device
        /// that the row stands for.
        /// </summary>
        [Fact]
        public void The_list_s_connect_command_hands_on_the_device_of_the_selected_row()
        {
            // The row's icon is a pack: URI, a scheme that WPF registers and the tests' inert WPF does not.
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            EquipmentData device = ConnectionUtils.IdentifyEquipment(Network(), Ip, false);
            object chosen = null;
            var connect = new MainWindow.ConnectToEquipmentCommand() { ExecuteAction = item => chosen = item };

            connect.Execute((CustomListViewItem)device);

            Assert.Same(device, chosen);
        }

        [Fact]
        public void What_cannot_be_identified_gives_nothing_or_reaches_the_caller()
        {
            Settings.Default.IsQuickProject = false;
            // A meter whose firmware no definition names.
            _slave.Minor = 9;
            Assert.Null(ConnectionUtils.IdentifyEquipment(Network(), Ip, false));
            // Nothing listening: the connection error goes to the caller.
            var nobody = new EthernetNetworkData() { ID = 0, Name = "LAN", PortNumber = 1, Protocol = Protocols.ModbusTCP };
            Assert.Throws<EthernetException>(() => ConnectionUtils.IdentifyEquipment(nobody, Ip, false));
            // A serial address that is not a number.
            var serial = new SerialNetworkData() { ID = 0, Name = "Bus", PortName = "COM3", BaudRate = 19200, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One, TimeOut = 100 };
            Assert.Throws<FormatException>(() => ConnectionUtils.IdentifyEquipment(serial, "one", false));
        }

        [Fact]
        public void A_device_is_valid_once_per_address_of_a_network()
        {
            Settings.Default.IsQuickProject = false;
            var network = Network(3);
            EquipmentData first = ConnectionUtils.IdentifyEquipment(network, Ip, false);
            EquipmentList.Default = new EquipmentList();

            Assert.True(ConnectionUtils.IsValidEquipmentData(first, network));
            EquipmentList.Default.Equipments.Add(first);
            Assert.False(ConnectionUtils.IsValidEquipmentData(ConnectionUtils.IdentifyEquipment(network, Ip, false), network));
            Assert.True(ConnectionUtils.IsValidEquipmentData(ConnectionUtils.IdentifyEquipment(Network(4), Ip, false), Network(4)));
            Assert.False(ConnectionUtils.IsValidEquipmentData(new ModbusEquipmentData() { Address = "9" }, network));
            Assert.False(ConnectionUtils.IsValidEquipmentData(first, null));
        }

        [Fact]
        public void The_same_device_on_another_network_matches_only_the_loose_comparison()
        {
            Settings.Default.IsQuickProject = false;
            EquipmentData a = ConnectionUtils.IdentifyEquipment(Network(1), Ip, false);
            EquipmentData b = ConnectionUtils.IdentifyEquipment(Network(2), Ip, false);

            Assert.False(ConnectionUtils.IsEqualEquipData(a, b));
            Assert.True(ConnectionUtils.IsEqualEquipData(a, b, false));
            b.SerialNumber = "other";
            Assert.False(ConnectionUtils.IsEqualEquipData(a, b, false));
        }

        [Fact]
        public void Network_ids_go_on_from_the_highest()
        {
            var list = new NetworkList();
            Assert.Equal(0, list.getNextFreeID());
            list.Networks.Add(Network(0));
            list.Networks.Add(Network(3));
            Assert.Equal(4, list.getNextFreeID());
            Assert.Null(list.GetNetworkByID(1));
        }

        /// <summary>
        /// The rules that the network and equipment settings check before a network or an
        /// Ethernet device is added: four numbers of 0 to 255, a port of 1 to 65535.
        /// </summary>
        [Fact]
        public void Addresses_and_ports_outside_their_ranges_are_refused()
        {
            Assert.True(Ip.IsIPValid());
            foreach (string address in new[] { null, "1.2.3", "a.b.c.d", "256.0.0.1" })
                Assert.False(address.IsIPValid());
            Assert.True(Utils.IsPortValid(1));
            Assert.True(Utils.IsPortValid(65535));
            Assert.False(Utils.IsPortValid(0));
            Assert.False(Utils.IsPortValid(65536));
        }

        /// <summary>
        /// A serial network's format, as the settings offer it, is read into the network and
        /// written back the same.
        /// </summary>
        [Fact]
        public void A_serial_format_is_read_and_written_back_the_same()
        {
            foreach (string format in Utils.SerialFormato)
            {
                string[] parts = format.Split('-');
                Assert.Equal(format, NetworkData.GetFormat(int.Parse(parts[0]), SerialNetworkConfiguration.MapStringToParity[parts[1]], SerialNetworkConfiguration.MapStringToStopBits[parts[2]]));
            }
        }

        [Fact]
        public void The_quick_connection_offers_the_protocols_neither_disabled_nor_of_OptiView()
        {
            object offered = new ValidValuesConverter().Convert(Enum.GetValues(typeof(Protocols)), null, null, null);

            Assert.Equal(new[] { Protocols.ModbusRTU, Protocols.ModbusTCP, Protocols.ModbusRTUOverTCP }, offered);
        }
    }
}
