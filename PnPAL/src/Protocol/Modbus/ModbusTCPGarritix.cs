/*
 * A Modbus TCP driver that changes nothing in ModbusTCP except the factory string it reports.
 */
using System;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusTCPGarritix : ModbusTCP
    {
        public ModbusTCPGarritix(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args)
        {
        }

        protected override string GetFactoryString()
        {
            return "GARRITIX";
        }
    }
}
