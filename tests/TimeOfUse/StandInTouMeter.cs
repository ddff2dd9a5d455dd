using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.TimeOfUse
{
    /// <summary>
    /// A meter of family 273 on the stand-in Modbus TCP meter at 127.0.0.1, built as a saved
    /// ModbusTCP device is, with the register map equip/modbus/{map}, the time-of-use definition
    /// equip/timeofuse/{timeOfUse} and, where given, the closure definition equip/closure/{closure}.
    /// </summary>
    internal static class StandInTouMeter
    {
        public static Meter Connect(Slave slave, string map, string timeOfUse, string closure = null)
        {
            Meter meter = Meter.CreateMeter(273, "127.0.0.1", "2.3.4a", typeof(EthernetCommunication),
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1001", false },
                new object[] { slave.Port }, Protocols.ModbusTCP);
            meter.SetCapability(EquipmentCapability.ModbusRegisters, map);
            meter.SetCapability(EquipmentCapability.TimeOfUse, timeOfUse);
            if (closure != null)
                meter.SetCapability(EquipmentCapability.SelfRead, closure);
            meter.CreateRegisterDictionary();
            return meter;
        }
    }
}
