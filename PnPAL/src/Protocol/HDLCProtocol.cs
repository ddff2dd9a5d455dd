/*
 * Frames request bytes for an HDLC-style link and carries one request/response exchange over the
 * physical layer. Encoding computes an FCS16 over the raw bytes, appends it low byte first,
 * escapes reserved bytes and wraps everything in 0x7E flags; decoding reverses these steps and
 * checks the FCS. The RPC handler receives SendAndReceiveMessage as its transport, so each RPC
 * call runs encode, write, read up to the closing flag, then decode, all inside one physical-layer
 * transaction.
 */
using PnPAL.Block;
using PnPAL.Physical;
using PnPAL.Register;
using PnPAL.RPC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PnPAL.Protocol
{
    public class HDLCProtocol : ProtocolBase
    {
        #region Constants

        /// <summary>
        /// Seed for FCS16, used both when encoding and when checking, so both sides compute the
        /// same sum.
        /// </summary>
        private const ushort _HDLC_INITIAL_FCS16 = 0xFFFF;
        private const byte _HDLC_ESCAPE_VALUE = 0x20;      //!< Value to XOR with escaped characters
        /// <summary>
        /// An escaped byte is sent as 0x7D followed by the byte XOR 0x20, so 0x7E goes on the wire
        /// as 0x7D 0x5E.
        /// </summary>
        private const byte _HDLC_ESCAPE_SEQUENCE = 0x7D;   //!< '}' Control Escape

        #endregion

        /// <summary>
        /// Synchronous flags
        /// </summary>
        private const byte _HDLC_FLAG_SEQUENCE = 0x7E;       //!< Flag to begin and end a frame

        /// <summary>
        /// The base constructor picks the physical layer and calls
        /// CreateRegisterDictionary(xmlPath), which here does not read the file.
        /// </summary>
        public HDLCProtocol(object address, string xmlPath, Type type, params object[] args) : base(address, xmlPath, type, args)
        {
        }

        public override bool LoadRegisters(IEnumerable<RegisterBase> regs)
        {
            throw new NotImplementedException();
        }

        public override bool LoadRegisters(string regStart, string regEnd = null, int? amount = null)
        {
            throw new NotImplementedException();
        }

        public override RegisterBase[] GetRegisters(string regStart, int amount)
        {
            throw new NotImplementedException();
        }

        public override bool WriteRegisters(IEnumerable<RegisterBase> regs, IEnumerable<object> values, bool broadcast)
        {
            throw new NotImplementedException();
        }

        public override bool WriteRegisters(string[] names, int[] values, bool broadcast)
        {
            throw new NotImplementedException();
        }

        public override bool WriteRegisterOnCommit(RegisterBase reg)
        {
            throw new NotImplementedException();
        }

        public override object RunFunction(string identifier, params object[] args)
        {
            throw new NotImplementedException();
        }

        public override bool CreateRegisterDictionary(string path)
        {
            // Reports success without filling Registers, so the dictionary the base constructor
            // created stays empty.
            return true;
        }

        protected override RPCBase CreateRPCHandler()
        {
            // The base RPCHandler property calls this once, on first access, and caches the
            // handler.
            return new HDLCRPCHandler(SendAndReceiveMessage);
        }

        public override void SendBroadcastMessage(List<RegisterBase> list, object[] p)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends one encoded frame and returns the decoded, FCS-checked payload of the reply.
        /// </summary>
        private byte[] SendAndReceiveMessage(byte[] frame)
        {
            // EndTransaction sits in the finally block, so the transaction is closed even when a
            // read or the decode throws.
            this.PhysicalLayer.BeginTransaction();

            try
            {
                //envia requisição
                this.PhysicalLayer.Write(hdlc_encode(frame));

                List<byte> bytes = new List<byte>();
                // The opening flag is read before the loop so that it does not end the loop; the
                // loop then stops at the next 0x7E, which can only be the closing flag because
                // encoding escapes every 0x7E inside the frame.
                bytes.Add(this.PhysicalLayer.Read(1).First());

                //Aguarda resposta
                byte b;
                do
                {
                    b = this.PhysicalLayer.Read(1).First();
                    bytes.Add(b);
                }
                while (b != _HDLC_FLAG_SEQUENCE);

                return hdlc_decode(bytes.ToArray());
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
        private byte[] hdlc_decode(byte[] inp)
        {
            byte nextIsEscape = 0;
            ushort fcs;
            int i;
            List<byte> result = new List<byte>();

            // A frame needs at least an opening and a closing flag.
            if (inp.Length < 2)
            {
                throw new ProtocolException("Too few bytes were read.");
            }

            if (inp.First() != _HDLC_FLAG_SEQUENCE || inp.Last() != _HDLC_FLAG_SEQUENCE)
            {
                throw new ProtocolException("First and last byte should be 0x7e.");
            }

            // Walks only the bytes between the two flags; an escape byte is dropped and sets the
            // XOR mask for the next byte, so 0x7D 0x5E becomes 0x7E.
            for (i = 0; i < inp.Length - 2; i++)
            {
                byte b = inp[i + 1];

                if (b == _HDLC_ESCAPE_SEQUENCE)
                {
                    nextIsEscape = _HDLC_ESCAPE_VALUE;
                }
                else
                {
                    result.Add((byte)(b ^ nextIsEscape));
                    nextIsEscape = 0;
                }
            }

            // The last two unescaped bytes are the FCS; BitConverter reads them in host byte
            // order, which matches the low-byte-first order written by hdlc_encode on a
            // little-endian host.
            fcs = BitConverter.ToUInt16(result.Skip(result.Count - 2).Take(2).ToArray(), 0);
            // The FCS is recomputed over the payload alone, excluding the two FCS bytes.
            if (fcs != FCS16.EvaluateFCS(result.ToArray(), result.Count - 2, _HDLC_INITIAL_FCS16))
            {
                throw new ProtocolException("Invalid FCS on decoding.");
            }

            // Returns the payload without the FCS bytes.
            return result.Take(result.Count - 2).ToArray();
        }
        private byte[] hdlc_encode(byte[] inp)
        {
            ushort fcs;
            int i;
            List<byte> output = new List<byte>();

            // The FCS covers the raw input before escaping, just as hdlc_decode checks it after
            // unescaping.
            fcs = FCS16.EvaluateFCS(inp, inp.Length, _HDLC_INITIAL_FCS16);

            output.Add(_HDLC_FLAG_SEQUENCE);

            // Runs two steps past the input to append the FCS: index inp.Length gives the low byte
            // and inp.Length + 1 the high byte.
            for (i = 0; i < inp.Length + 2; i++)
            {
                byte b;
                if (i < inp.Length)
                {
                    b = inp[i];
                }
                else
                {
                    if (i == inp.Length + 1)
                    {
                        b = (byte)((fcs >> 8) & 0xFF);
                    }
                    else
                    {
                        b = (byte)(fcs & 0xFF);
                    }
                }
                // Control bytes below 0x20, 0x7D and 0x7E are escaped, FCS bytes included; for
                // example 0x0A becomes 0x7D 0x2A.
                if (b < 0x20 || b == _HDLC_ESCAPE_SEQUENCE || b == _HDLC_FLAG_SEQUENCE)
                {
                    output.Add(_HDLC_ESCAPE_SEQUENCE);
                    output.Add((byte)(b ^ _HDLC_ESCAPE_VALUE));
                }
                else
                {
                    output.Add(b);
                }
            }

            output.Add(_HDLC_FLAG_SEQUENCE);
            return output.ToArray();
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            throw new NotImplementedException();
        }
    }
}
