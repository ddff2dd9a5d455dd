/*
 * Computes the Modbus RTU CRC-16 (start value 0xFFFF, reflected polynomial 0xA001) over every byte
 * of a frame except its last two. EvaluateCRC stores the result in those two bytes of an outgoing
 * frame, while VerifyCRC writes it into a separate two-byte array. RegisterValuePair carries a
 * register and its value through ModbusT160.WriteRegisters.
 */
using System;
using PnPAL.Protocol.Modbus;
using PnPAL.RPC;
using PnPAL.Physical;

namespace PnPAL.Protocol.Modbus
{
    public static class CRC
    {
        public static void EvaluateCRC(byte[] msg)
        {
            UInt16 c = 0xffff;
            char flag;
            for (int i = 0; i < msg.Length - 2; i++)
            {
                c = (UInt16)(c ^ msg[i]);
                for (int _i = 0; _i < 8; _i++)
                {
                    flag = (char)(c & 0x01);
                    c = (UInt16)((c >> 1) & 0x7fff);
                    if (flag == 1)
                        c = (UInt16)(c ^ 0xA001);
                }
            }
            // The low byte goes to Length-2 and the high byte to Length-1. A frame shorter than
            // two bytes makes these writes throw.
            msg[msg.Length - 1] = (byte)((c >> 8) & 0xFF);
            msg[msg.Length - 2] = (byte)(c & 0xFF);
        }

        public static void VerifyCRC(byte[] resp, ref byte[] CRC)
        {
            UInt16 c = 0xffff;
            byte CRCl = 0xff;
            byte CRCh = 0xff;
            char flag;
            for (int i = 0; i < resp.Length - 2; i++)
            {
                c = (UInt16)(c ^ resp[i]);
                for (int _i = 0; _i < 8; _i++)
                {
                    flag = (char)(c & 0x01);
                    c = (UInt16)((c >> 1) & 0x7fff);
                    if (flag == 1)
                        c = (UInt16)(c ^ 0xA001);
                }
            }
            // This uses the same byte order as in a frame, with CRC[0] low and CRC[1] high, so CRC
            // needs at least two elements.
            CRC[1] = CRCh = (byte)((c >> 8) & 0xFF);
            CRC[0] = CRCl = (byte)(c & 0xFF);
        }
    }

    internal class MessageQueue
    {
        internal byte[] message;
        internal int respLength;
    }

    internal class RegisterValuePair
    {
        public Register.ModbusRegister Register { get; set; }
        public int Value { get; set; }
    }

}
