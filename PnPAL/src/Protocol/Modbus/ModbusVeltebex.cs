/*
 * Identifies a device on a Modbus RTU link. It runs the "SlaveID" function for the current address
 * and parses the reply into an EquipmentIdentification. A reply is accepted only when it has at
 * least 27 bytes and bytes 3 to 5 equal the first three characters of GetFactoryString(). Bits in
 * an 8-byte option field give the swap mode, the addressing mode and a CRC32 flag, which are
 * returned as the identification's arguments.
 */
using PnPAL.Register;
using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusVeltebex : ModbusRTU
    {
        public ModbusVeltebex(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args)
        {
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            int intAddr;
            byte[] r;

            // A numeric string address is passed as an int and any other string as is; a byte
            // address is widened to int; any other address type gives no reply and so a null
            // result.
            if (this.Address is string)
            {
                if (Int32.TryParse(((string)this.Address), out intAddr))
                    r = (byte[])RunFunction("SlaveID", intAddr);
                else
                    r = (byte[])RunFunction("SlaveID", Address);
            }
            else if (this.Address is byte)
            {
                r = (byte[])RunFunction("SlaveID", (int)(byte)this.Address);
            }
            else
                r = null;

            string factory = GetFactoryString();

            if (r != null && r.Length >= 27 && r[3] == factory[0] && r[4] == factory[1] && r[5] == factory[2])
            {
                // Serial number is little-endian in bytes 6 to 9; for example 01 00 00 00 gives 1.
                int sn = r[9] << 24 | r[8] << 16 | r[7] << 8 | r[6];
                int family = r[11] << 8 | r[10];
                int modelVariation = r[12];

                // Bytes 16 and 15 give the first number (little-endian), then bytes 14 and 13,
                // then byte 17 as a character suffix; for example 00 02 03 04 'a' gives "2.3.4a".
                string firmware = String.Format("{0}.{1}.{2}{3}", r[16] << 8 | r[15], r[14], r[13], ((char)r[17]).ToString());

                byte[] optionBytes = new byte[8];
                for (uint i = 0; i < optionBytes.Count(); i++)
                    optionBytes[i] = r[i + 18];

                // After reversal optionBytes[i] is r[25 - i], so BitArray bit 0 is the lowest bit
                // of r[25].
                optionBytes = optionBytes.Reverse().ToArray();

                var optionBitArray = new System.Collections.BitArray(optionBytes);

                // This is r[21] << 8 | r[22]; a zero build leaves FirmwareBuild null.
                Int32 optionBuild = (optionBytes[4] << 8 | optionBytes[3]);

                var FACK = GetFACK(optionBitArray.Get(0));
                var swap = GetSwap(optionBitArray.Get(1), optionBitArray.Get(2));
                var crc32 = optionBitArray.Get(7);

                // Callers receive the arguments in this order: swap mode, addressing mode, CRC32
                // flag.
                object[] arguments = { swap, FACK, crc32 };

                return new EquipmentIdentification(new DorroVik.DefEquipamentos.EquipInfoBase("Veltebex", family, modelVariation, firmware) { FirmwareBuild = optionBuild!=0 ? optionBuild.ToString() : null }, sn.ToString(), arguments);
            }
            else
                return null;
        }

        private AddressingMode GetFACK(bool p)
        {
            return p ? AddressingMode.Long : AddressingMode.Short;
        }

        /// <summary>
        /// Neither bit gives None, bit0 alone gives Byte, bit1 alone gives Word, and both bits give
        /// Both.
        /// </summary>
        private SwapMode GetSwap(bool bit0, bool bit1)
        {
            if (!bit1 && !bit0)
                return SwapMode.None;
            else if (!bit1 && bit0)
                return SwapMode.Byte;
            else if (bit1 && !bit0)
                return SwapMode.Word;
            else
                return SwapMode.Both;
        }
    }
}
