/*
 * Legacy Modbus variant whose only change is that a write-single-register (function 0x06) to
 * address 1006 is sent without waiting for a reply.
 */
using System;
using PnPAL.Register;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusCAP485 : ModbusLegacy
    {
        protected override bool IsNoResponseRegister(byte function, int address)
        {
            foreach (Tuple<byte, int> x in noResponseRegisters)
            {
                if (x.Item1 == function && x.Item2 == address) return true;
            }

            return false;
        }

        /// <summary>
        /// Pairs of function code and register address; for these the inherited send returns the
        /// request frame itself.
        /// </summary>
        private readonly Tuple<byte, int>[] noResponseRegisters = { new Tuple<byte, int>(0x06, 1006) };

        public ModbusCAP485(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) { }
    }
}
