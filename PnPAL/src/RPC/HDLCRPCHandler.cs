using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PnPAL.RPC
{
    /// <summary>
    /// Bootloader commands over HDLC. A request is the four-letter command name followed by its
    /// arguments, big-endian (byte arrays as they are); the reply is returned as received, and a
    /// bootloader in error answers "BERR".
    /// </summary>
    public class HDLCRPCHandler : RPCBase
    {
        private readonly Func<byte[], byte[]> _send;

        public HDLCRPCHandler(Func<byte[], byte[]> send)
        {
            _send = send;
            // Identification record of the bootloader.
            AddFunction("BIDN", args => Send("BIDN", args));
            // Start (polynomial) and error reset: true when the bootloader acknowledges the command.
            AddFunction("BSTA", args => IsAcknowledged("BSTA", Send("BSTA", args)));
            AddFunction("BERR", args => IsAcknowledged("BERR", Send("BERR", args)));
            // Prepare (CRC, length), download (packet size, offset, data) and finish.
            AddFunction("BPRE", args => Send("BPRE", args));
            AddFunction("BDOW", args => Send("BDOW", args));
            AddFunction("BFIN", args => Send("BFIN", args));
        }

        private byte[] Send(string command, object[] args)
        {
            List<byte> frame = Encoding.ASCII.GetBytes(command).ToList();
            foreach (object arg in args)
            {
                byte[] data = arg is byte[] ? (byte[])arg
                            : arg is ulong || arg is long ? BitConverter.GetBytes(Convert.ToUInt64(arg))
                            : BitConverter.GetBytes(Convert.ToUInt32(arg));
                frame.AddRange(arg is byte[] || !BitConverter.IsLittleEndian ? data : data.Reverse());
            }
            return _send(frame.ToArray());
        }

        private static bool IsAcknowledged(string command, byte[] reply)
        {
            return Encoding.ASCII.GetString(reply).StartsWith(command);
        }
    }
}
