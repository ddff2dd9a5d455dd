using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Firmware;
using DorroVik.Projects;
using DorroVik.Projects.Equipments;
using DorroVik.Projects.Networks;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Equipment
{
    /// <summary>
    /// Projects with their networks and equipment, and the link to a meter: the stand-in meter of
    /// stubs/ on 127.0.0.1 behind an Ethernet network. (Code that calls DorroVik.Utils or a WPF
    /// class can't run under Mono, whose class loader needs PresentationFramework for them.)
    /// </summary>
    public class EquipmentTests : IDisposable
    {
        private const string Ip = "127.0.0.1";
        private readonly Slave _slave = new Slave();

        public EquipmentTests()
        {
            _slave.Start();
        }

        public void Dispose()
        {
            _slave.Dispose();
        }

        /// <summary>
        /// The stand-in meter's definition, as an equipment definition file gives it.
        /// </summary>
        private static EquipInfo Definition()
        {
            return new EquipInfo()
            {
                ID = 7,
                Fabricante = "VELLENO",
                Equipamento = new EquipDesc() { ID = 273, Name = "M" },
                Modelo = new ModeloDesc() { ID = 1, Name = "1" },
                Firmware = "2.3.4a",
                Tabela = "test.xml",
                Protocolo = new DefEquipamentos.ModbusRTU()
                {
                    SwapModes = new SwapModeDeserialized() { None = true, Word = true },
                    AddressingModes = new AddressingModeDeserialized() { Short = true, Long = true }
                }
            };
        }

        private EthernetNetworkData Network(int id = 0)
        {
            return new EthernetNetworkData() { ID = id, Name = "LAN", PortNumber = _slave.Port, Protocol = Protocols.ModbusTCP };
        }

        /// <summary>
        /// What the quick connection and the equipment tab do to find what is on the link: the
        /// network's candidate drivers in order, the first that identifies the device wins, and
        /// its answer makes the device record.
        /// </summary>
        private EquipmentData Identify(NetworkData network)
        {
            foreach (ProtocolBase protocol in ConnectionUtils.CreateGenericProtocol(network, Ip))
                using (protocol)
                {
                    var id = protocol.IdentifyEquipment();
                    if (id != null)
                        return ConnectionUtils.CreateEquipmentData(network, Definition(), Ip, id.SerialNumber, string.Empty, id.Arguments);
                }
            return null;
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

        [Fact]
        public void The_meter_on_the_link_is_identified_with_its_serial_swap_and_addressing()
        {
            _slave.Serial = 424242;

            EquipmentData data = Identify(Network());

            var modbus = Assert.IsType<ModbusEquipmentData>(data);
            Assert.Equal("424242", modbus.SerialNumber);
            Assert.Equal(273, modbus.EquipID);
            Assert.Equal(7, modbus.DefID);
            Assert.Equal(Ip, modbus.Address);
            Assert.Equal("None", modbus.Swap);
            Assert.Equal("Short", modbus.Formato);
        }

        [Fact]
        public void A_connected_meter_reads_its_registers()
        {
            _slave.Holding[100] = 4321;
            var network = Network();

            using (Meter meter = Identify(network).AsMeter(network))
            {
                meter.CreateRegisterDictionary();

                Assert.Equal(4321, meter.Registers["Setpoint"].Value);
                Assert.Equal(273, meter.EquipFamily);
                Assert.Equal("test.xml", meter.EquipmentData.equipDef.Tabela);
            }
        }

        [Fact]
        public void A_device_is_valid_once_per_address_of_a_network()
        {
            var network = Network(3);
            EquipmentData first = Identify(network);
            EquipmentList.Default = new EquipmentList();
            try
            {
                Assert.True(ConnectionUtils.IsValidEquipmentData(first, network));
                EquipmentList.Default.Equipments.Add(first);
                Assert.False(ConnectionUtils.IsValidEquipmentData(Identify(network), network));
                Assert.True(ConnectionUtils.IsValidEquipmentData(Identify(Network(4)), Network(4)));
                Assert.False(ConnectionUtils.IsValidEquipmentData(new ModbusEquipmentData() { Address = "9" }, network));
                Assert.False(ConnectionUtils.IsValidEquipmentData(first, null));
            }
            finally
            {
                EquipmentList.Default = null;
            }
        }

        [Fact]
        public void The_same_device_on_another_network_matches_only_the_loose_comparison()
        {
            EquipmentData a = Identify(Network(1));
            EquipmentData b = Identify(Network(2));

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

        [Fact]
        public void The_bootloader_identification_names_the_equipment_and_its_serial_number()
        {
            byte[] bidn = Encoding.ASCII.GetBytes("BIDN").Concat(new byte[] { 0x01, 0x11, 0x00, 0x01 })
                .Concat(Encoding.ASCII.GetBytes("1.30")).Concat(new byte[] { 0x00, 0x01, 0xE2, 0x40 })
                .Concat(Encoding.ASCII.GetBytes("VELLENO\0")).ToArray();

            var fwud = new FirmwareUpgradeDescriptor(bidn);

            Assert.Equal(273, fwud.Equipamento);
            Assert.Equal(1, fwud.Modelo);
            Assert.Equal("1.30", fwud.Firmware);
            Assert.Equal("123456", fwud.EquipmentSerialNumber);
            Assert.Equal("VELLENO", fwud.Fabricante);
        }

        [Fact]
        public void A_firmware_file_whose_CRC_does_not_match_is_refused()
        {
            var upgrader = new IMSPowerLoaderFirmwareUpgrader();
            upgrader.ReportUpgradeStatus = (percent, status) => { };
            byte[] contents = Encoding.ASCII.GetBytes("123456789");
            var fwud = new FirmwareUpgradeDescriptor() { FileContents = contents, CRCEncrypted = 0xCBF43926 };

            Assert.True(upgrader.CheckCRC(fwud));
            fwud.FileContents = contents.Reverse().ToArray();
            Assert.False(upgrader.CheckCRC(fwud));
        }
    }
}
