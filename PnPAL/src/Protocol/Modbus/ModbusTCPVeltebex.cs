/*
 * Modbus TCP driver that identifies its device from the "SlaveID" function's reply. It checks
 * three reply bytes against the factory string, then decodes serial number, model numbers,
 * firmware version and a flag block, in which the flag bits choose the swap mode, the addressing
 * mode and a third boolean. These are returned as parameters with the identification.
 */
using System;
using System.Collections;
using System.Linq;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusTCPVeltebex : ModbusTCP
    {
        public ModbusTCPVeltebex(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args)
        {
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            int slave_int;
            byte[] resp;
            // A numeric string address is sent as an int, any other string as is, and a byte as an
            // int. Any other address type leaves resp null, so identification returns null.
            if (this.Address is string)
            {
                if (int.TryParse((string)this.Address, out slave_int))
                {
                    resp = (byte[])this.RunFunction("SlaveID", slave_int);
                }
                else
                {
                    resp = (byte[])this.RunFunction("SlaveID", this.Address);
                }
            }
            else if (this.Address is byte)
            {
                resp = (byte[])this.RunFunction("SlaveID", (int)(byte)this.Address);
            }
            else
            {
                resp = null;
            }
            string manufacturer = this.GetFactoryString();
            // Bytes 3 to 5 must match the first three characters of the factory string; the length
            // check runs before indexing, so a short reply gives null.
            if (resp != null &&
                resp.Length >= 27 &&
                resp[3] == manufacturer[0] &&
                resp[4] == manufacturer[1] &&
                resp[5] == manufacturer[2])
            {
                // The fields are little-endian: serial from bytes 6 to 9, major from 10 and 11,
                // minor from 12. The firmware text is "A.B.CD", so bytes 13 to 17 of 3,2,1,0,'a'
                // give "1.2.3a".
                int serial = resp[9] << 24 | resp[8] << 16 | resp[7] << 8 | resp[6];
                int majorNumber = resp[11] << 8 | resp[10];
                int minorNumber = resp[12];
                string firmwareVersion = string.Format("{0}.{1}.{2}{3}",
                    resp[16] << 8 | resp[15],
                    resp[14],
                    resp[13],
                    ((char)resp[17]).ToString());

                byte[] flags = new byte[8];
                for (uint i = 0; i < flags.Count(); i++)
                {
                    flags[i] = resp[(int)i + 18];
                }
                // After the reversal flags[k] is resp[25-k], so b.Get(0), the low bit of flags[0],
                // comes from reply byte 25. The build number is resp[21]<<8 | resp[22].
                flags = flags.Reverse().ToArray();

                BitArray b = new BitArray(flags);
                int firmwareBuildVersion = flags[4] << 8 | flags[3]; //0 == inexistant
                // Bit 0 set selects long addressing, bits 1 and 2 select the swap mode, and bit 7
                // is passed on as the third parameter.
                var FACK = this.GetFACK(b.Get(0));
                var swap = this.GetSwap(b.Get(1), b.Get(2));
                bool isMPW = b.Get(7);

                object[] paramz = new object[] { swap, FACK, isMPW };

                return new EquipmentIdentification(new DorroVik.DefEquipamentos.EquipInfoBase("Veltebex",
                majorNumber, minorNumber, firmwareVersion)
                { FirmwareBuild = firmwareBuildVersion != 0 ? firmwareBuildVersion.ToString() : null }, serial.ToString(), paramz);
            }
            else
            {
                return null;
            }
        }

        private AddressingMode GetFACK(bool p)
        {
            return p ? AddressingMode.Long : AddressingMode.Short;
        }

        /// <summary>
        /// The mapping of (bit0, bit1) is (0,0) None, (1,0) Byte, (0,1) Word and (1,1) Both.
        /// </summary>
        private SwapMode GetSwap(bool bit0, bool bit1)
        {
            if(!bit1 && !bit0)
            {
                return SwapMode.None;
            }
            if(!bit1)
            {
                return SwapMode.Byte;
            }
            if(!bit0)
            {
                return SwapMode.Word;
            }
            return SwapMode.Both;
        }
    }


}
