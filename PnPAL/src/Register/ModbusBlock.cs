/*
 * Block descriptor that adds a Modbus register type and register length to BlockBase.
 */
using PnPAL.Block;

namespace PnPAL.Register
{
    public class ModbusBlock : BlockBase
    {
        public ModbusRegisterType RegType { get; set; }

        public int RegLength { get; set; }
    }
}
