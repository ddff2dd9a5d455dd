using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// A meter of family 273 on the stand-in Modbus TCP meter at 127.0.0.1, with the registers of
    /// equip/modbus/program.xml, built as a saved ModbusTCP device is.
    /// </summary>
    internal static class StandInMeter
    {
        public static Meter Connect(Slave slave)
        {
            Meter meter = Meter.CreateMeter(273, "127.0.0.1", "2.3.4a", typeof(EthernetCommunication),
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1001", false },
                new object[] { slave.Port }, Protocols.ModbusTCP);
            meter.SetCapability(EquipmentCapability.ModbusRegisters, "program.xml");
            meter.CreateRegisterDictionary();
            return meter;
        }
    }
}
