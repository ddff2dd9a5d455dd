/*
 * Variant of the P300 driver that differs only in the InfoArea reply size and the
 * write-multiple-registers query length.
 */
using System;
using PnPAL.Register;
using PnPAL.Physical;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusP600 : ModbusP300
    {
        public ModbusP600(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) {}

        /// <summary>
        /// P600 Return Size given register
        /// </summary>
        /// <param name="register"></param>
        /// <returns></returns>
        protected override int GetResponseSize(ModbusRegister register)
        {
            // Only address 200 changes, to 41 bytes; every other address uses the P300 table.
            switch (register.IntAddr)
            {
                case 200: // P600 had different response size for INFO_AREA.
                    return 41;
                default:
                    return base.GetResponseSize(register);
            }
        }

        protected override short GetWriteMultipleRegistersQueryLength(int length)
        {
            // The query length is twice the base value, e.g. 10 becomes 20, cast back to short.
            return (short)(base.GetWriteMultipleRegistersQueryLength(length) * 2);
        }
    }
}
