/*
 * Legacy Modbus driver that reads and writes certain registers with long addressing while
 * otherwise staying in short addressing. Block reads at 400, 417 and 418 are sent as reads of 200,
 * 217 and 218 in long mode. GetRegistersToUpdate and UpdateRegisters recognise those shifted
 * addresses in the sent frame and parse the reply as long. Each method that switches the shared
 * AddressingMode property to Long resets it to Short in finally, so the rest of the driver runs in
 * Short mode.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

using PnPAL.Register;
using PnPAL.RPC;


namespace PnPAL.Protocol.Modbus
{
    public class ModbusT500 : ModbusLegacy
    {
        public ModbusT500(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) { }

        /// <summary>
        /// True for a function-3 read starting at 200, 217 or 218, the addresses that a shifted
        /// long read puts on the wire.
        /// </summary>
        private bool findLongShortRegisters(int startAddress, int function)
        {
            return function == 3 && (startAddress == 200 || startAddress == 217 || startAddress == 218);
        }

        /// <summary>
        /// True for a function-3 request starting at 400, 417 or 418, before the shift by 200.
        /// </summary>
        private bool findlongRegisters(int startAddress, int function)
        {
            return function == 3 && (startAddress == 400 || startAddress == 417 || startAddress == 418);
        }

        private bool findlongRegistersForWritting(int startAddress, ModbusRegisterType function)
        {
            return function == ModbusRegisterType.Holding && (startAddress == 400 || startAddress == 417 || startAddress == 418);
        }

        public override bool WriteRegisterOnCommit(RegisterBase reg)
        {
            // A holding register at 400, 417 or 418 is written in long mode as a 32-bit value, and
            // its RegLength stays 32 after the write.
            if (findlongRegistersForWritting((reg as ModbusRegister).IntAddr, (reg as ModbusRegister).RegType))
            {
                this.AddressingMode = AddressingMode.Long;
                (reg as ModbusRegister).RegLength = 32;
                // Short addressing is restored even if the write throws.
                try
                {
                    return base.WriteRegisterOnCommit(reg);
                }
                finally
                {
                    this.AddressingMode = AddressingMode.Short;
                }
            }
                return base.WriteRegisterOnCommit(reg);
        }

        protected override List<ModbusRegister> GetRegistersToUpdate(byte[] msg, byte[] resp, AddressingMode regType, bool readRegistersFunction)
        {
            // The start address comes from bytes 2-3 of the sent frame, e.g. 0x00 0xD9 gives 217.
            int startAddr = (msg[2] << 8) + msg[3];

            if (findLongShortRegisters(startAddr, msg[1]))
            {
                this.AddressingMode = AddressingMode.Long;
                // Short addressing is restored even if a reply of the wrong size throws.
                try
                {
                    return base.GetRegistersToUpdate(msg, resp, AddressingMode.Long, readRegistersFunction);
                }
                finally
                {
                    this.AddressingMode = AddressingMode.Short;
                }
            }
            else
            {
                return base.GetRegistersToUpdate(msg, resp, regType, readRegistersFunction);
            }
        }

        protected override void UpdateRegisters(byte[] message, byte[] response, AddressingMode DataType, List<ModbusRegister> keys)
        {
            // Unlike the other overrides, this one passes Long as the data type without changing
            // the AddressingMode property.
            int startAddr = (message[2] << 8) + message[3];

            if(findLongShortRegisters(startAddr,message[1]))
            {
                base.UpdateRegisters(message, response, AddressingMode.Long, keys);
            }
            else
                base.UpdateRegisters(message, response, DataType, keys);
        }

        protected override object ReadMultipleBlocks(int function, int startAddr, AddressingMode regType, ushort length)
        {
            if(findlongRegisters(startAddr,function))
            {
                this.AddressingMode = AddressingMode.Long;
                // Read 400 is sent as 200 with long addressing, and short addressing is restored
                // afterwards, also when an exception is thrown.
                try
                {
                    // E.g. a function-3 read at 417 is sent starting at 217, which the parsing
                    // overrides then treat as long.
                    return base.ReadMultipleBlocks(function, startAddr - 200, AddressingMode.Long, length);
                }
                finally
                {
                    this.AddressingMode = AddressingMode.Short;
                }
            }
            else
                return base.ReadMultipleBlocks(function, startAddr, regType, length);
        }
    }
}
