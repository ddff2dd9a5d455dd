using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;

namespace PnPALExample
{
    /// <summary>
    /// Identifies the meter at 127.0.0.1:port, builds its driver as DorroVik's ConnectionUtils
    /// does, then writes a register and reads it back from the meter.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string ip = "127.0.0.1";
            int port = args.Length > 0 ? int.Parse(args[0]) : 502;
            int value = args.Length > 1 ? int.Parse(args[1]) : 1234;

            EquipmentIdentification id;
            using (var probe = new ModbusTCP(SwapMode.None, AddressingMode.Short, ip, null, typeof(EthernetCommunication), ip, port))
                id = probe.IdentifyEquipment();
            EquipInfoBase info = id.EquipInfoBase;
            Console.WriteLine("Identified {0}, family {1}, model {2}, firmware {3}, serial {4}",
                info.Fabricante, info.Equipamento.ID, info.Modelo.ID, info.Firmware, id.SerialNumber);

            // Swap and addressing mode come from the identification; no XMod functions.
            object[] protocolArgs = { id.Arguments[0], id.Arguments[1], null, null, null, id.SerialNumber, false };
            using (Meter meter = Meter.CreateMeter(info.Equipamento.ID, ip, info.Firmware, typeof(EthernetCommunication), protocolArgs, new object[] { port }, Protocols.ModbusTCP))
            {
                meter.SetCapability(EquipmentCapability.ModbusRegisters, "example.xml");
                meter.CreateRegisterDictionary();

                meter.Registers["Setpoint"].Value = value;
                meter.Registers["Setpoint"].Invalidate();
                Console.WriteLine("Setpoint: wrote {0}, read back {1}", value, meter.Registers["Setpoint"].Value);
            }
        }
    }
}
