/*
 * P300 variant that sends function 0x06 writes to address 1006 without reading a reply, and
 * expects a different InfoArea reply size.
 */
using System;
using PnPAL.Register;
using PnPAL.Physical;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusSMCM : ModbusP300
    {
        /// <summary>
        /// Function and address pairs checked by IsNoResponseRegister; SendReceiveLegacyFunction
        /// returns the sent frame for these without reading.
        /// </summary>
        private readonly Tuple<byte, int>[] noResponseRegisters = { new Tuple<byte, int> ( 0x06, 1006) };

        public ModbusSMCM(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) {}

        protected override bool IsNoResponseRegister(byte function, int address)
        {
            foreach (Tuple<byte, int> x in noResponseRegisters)
            {
                if (x.Item1 == function && x.Item2 == address) return true;
            }

            return false;
        }

        protected override int GetResponseSize(ModbusRegister register)
        {
            switch (register.IntAddr)
            {
                // Address 200 expects 37 bytes; other addresses use the P300 sizes.
                case 200:// SMCM had different response size for INFO_AREA.
                    return 37;
                default:
                    return base.GetResponseSize(register);
            }
        }
    }
}
