using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Projects.Networks;
using PnPAL.Protocol;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// A meter of family 273 on the stand-in Modbus TCP meter at 127.0.0.1, saved as a project holds
    /// it (a ModbusTCP device on an Ethernet network) and built as ConnectionUtils builds it, with the
    /// register map, parameter, alarm, event, automation and input files of equip/*/program.xml.
    /// </summary>
    internal static class StandInMeter
    {
        public static ModbusEquipmentData Record(Slave slave)
        {
            return new ModbusEquipmentData
            {
                EquipID = 273,
                Address = "127.0.0.1",
                SerialNumber = "1001",
                Swap = "None",
                Formato = "Short",
                Network = new EthernetNetworkData { Name = "LAN", PortNumber = slave.Port, Protocol = Protocols.ModbusTCP },
                equipDef = new EquipInfo
                {
                    Fabricante = "VELLENO",
                    Equipamento = new EquipDesc { ID = 273, Name = "M" },
                    Modelo = new ModeloDesc { ID = 1, Name = "1" },
                    Firmware = "2.3.4a",
                    Tabela = "program.xml",
                    Param = "program.xml",
                    Alarmes = "program.xml",
                    Eventos = "program.xml",
                    Automation = "program.xml",
                    DigitalInputs = "program.xml"
                }
            };
        }

        public static Meter Connect(Slave slave)
        {
            ModbusEquipmentData record = Record(slave);
            Meter meter = record.AsMeter((NetworkData)record.Network);
            meter.CreateRegisterDictionary();
            return meter;
        }
    }
}
