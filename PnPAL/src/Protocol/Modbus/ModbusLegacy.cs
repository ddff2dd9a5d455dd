/*
 * Modbus RTU transport for older devices. It binds an RPCIMSLegacy handler to its own send methods
 * and replaces the request-reply exchange with one that reads the reply in two steps.
 * SendAndReceiveMessage writes the frame and lets subclasses skip the reply through
 * IsNoResponseRegister. It then reads a three-byte header and the rest of the expected length, and
 * checks the trailing CRC.
 */
using System;
using System.Linq;
using PnPAL.Register;
using PnPAL.Physical;
using PnPAL.RPC;

namespace PnPAL.Protocol.Modbus
{
    /// <summary>
    /// Protocol for old Modbus implementations (e.g. T500 and CAP485).
    /// </summary>
    public class ModbusLegacy : ModbusRTU
    {
        public ModbusLegacy(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args) { }

        protected virtual bool IsNoResponseRegister(byte function, int address)
        {
            return false;
        }

        /// <summary>
        /// Returns the RPCIMSLegacy for the legacy Modbus Implementations.
        /// </summary>
        protected override RPCBase CreateRPCHandler()
        {
            RPCIMSLegacy handler = new RPCIMSLegacy();
            handler.SendFrame += SendAndReceiveMessage;
            handler.SendBroadcastMessage += SendBroadcastFrame;
            handler.SendFrameOfUnknownResponseLength += SendMessageAndReceiveUnknownLengthResponse;
            return handler;
        }

        public override byte[] SendAndReceiveMessage(byte[] frame, int responseLength)
        {
            // The transaction is ended in finally, so every path, including exceptions, releases
            // the physical layer.
            PhysicalLayer.BeginTransaction();
            try
            {
                PhysicalLayer.Write(frame);

                // Byte 1 is the function code and bytes 2-3 the big-endian start address, e.g.
                // 0x03 0xEE gives 1006. For a no-response register the sent frame is returned as
                // the result.
                if (IsNoResponseRegister(frame[1], (frame[2] << 8) + frame[3])) return frame;

                byte[] returnMsg = new byte[3];
                returnMsg = PhysicalLayer.Read(returnMsg.Length);

                // A set high bit in the function byte marks an exception reply. Its two CRC bytes
                // are read before throwing, so they are not left on the line for the next
                // transaction.
                if ((returnMsg[1] & 0x80) != 0)
                {
                    PhysicalLayer.Read(2);
                    throw new ModbusException("Modbus error. Error code " + returnMsg[2].ToString());
                }

                byte[] readMsg;

                // responseLength counts the whole reply, and function 1 reads one extra byte. E.g.
                // responseLength 8 reads 5 more bytes for function 3 but 6 for function 1.
                if(frame[1] != 1)
                    readMsg = returnMsg.Concat<byte>(PhysicalLayer.Read(responseLength - returnMsg.Length)).ToArray();
                else
                    readMsg = returnMsg.Concat<byte>(this.PhysicalLayer.Read((responseLength + 1) - returnMsg.Length)).ToArray();

                byte[] crc = new byte[2];
                // VerifyCRC fills crc, which must equal the reply's last two bytes.
                CRC.VerifyCRC(readMsg, ref crc);

                if (crc[0] == readMsg[readMsg.Length - 2] && crc[1] == readMsg[readMsg.Length - 1])
                {
                    return readMsg;
                }
                else throw new ModbusException("Invalid CRC Code.");
            }
            catch
            {
                throw;
            }
            finally
            {
                this.PhysicalLayer.EndTransaction();
            }
        }
    }
}
