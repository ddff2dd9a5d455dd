using DorroVik.Core;
using PnPAL.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace DorroVik.Tests.PnPAL
{
    /// <summary>
    /// The bootloader link: HDLC framing with byte stuffing and FCS-16.
    /// </summary>
    [Collection("PnPAL")]
    public class HdlcBootloaderTests
    {
        /// <summary>
        /// The frame a bootloader sends: flag, payload and FCS (low byte first) with control bytes
        /// escaped, flag.
        /// </summary>
        internal static byte[] Frame(byte[] payload, int fcsError = 0)
        {
            ushort fcs = (ushort)(FCS16.EvaluateFCS(payload, payload.Length, 0xFFFF) ^ fcsError);
            var frame = new List<byte> { 0x7E };
            foreach (byte b in payload.Concat(new[] { (byte)fcs, (byte)(fcs >> 8) }))
                frame.AddRange(b < 0x20 || b == 0x7D || b == 0x7E ? new[] { (byte)0x7D, (byte)(b ^ 0x20) } : new[] { b });
            frame.Add(0x7E);
            return frame.ToArray();
        }

        private static Bootloader Connect(Func<byte[], byte[]> bootloader)
        {
            return new Bootloader() { Protocol = new HDLCProtocol(null, null, ScriptedLine.Type, bootloader) };
        }

        [Fact]
        public void FCS16_is_the_RFC1662_frame_check()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x906E, FCS16.EvaluateFCS(data, data.Length, 0xFFFF) ^ 0xFFFF);
        }

        [Fact]
        public void Bootloader_commands_go_out_framed_and_replies_are_unframed()
        {
            using (Bootloader bootloader = Connect(f => Frame(Encoding.ASCII.GetBytes(f[2] == 'I' ? "BIDN\x7E\x01" : "BSTA"))))
            {
                Assert.Equal(Encoding.ASCII.GetBytes("BIDN\x7E\x01"), (byte[])bootloader.Protocol.RPCHandler.CallFunction("BIDN", 0uL));
                Assert.True((bool)bootloader.Protocol.RPCHandler.CallFunction("BSTA", 0x04C11DB7uL));

                var line = (ScriptedLine)bootloader.Protocol.PhysicalLayer;
                Assert.Equal(Frame(Encoding.ASCII.GetBytes("BIDN").Concat(new byte[8]).ToArray()), line.Written[0]);
                Assert.Equal(Frame(Encoding.ASCII.GetBytes("BSTA").Concat(new byte[] { 0, 0, 0, 0, 0x04, 0xC1, 0x1D, 0xB7 }).ToArray()), line.Written[1]);
            }
        }

        [Fact]
        public void A_bootloader_in_error_does_not_acknowledge()
        {
            using (Bootloader bootloader = Connect(f => Frame(Encoding.ASCII.GetBytes("BERR"))))
                Assert.False((bool)bootloader.Protocol.RPCHandler.CallFunction("BSTA", 1uL));
        }

        [Fact]
        public void A_reply_with_a_bad_FCS_is_refused()
        {
            using (Bootloader bootloader = Connect(f => Frame(Encoding.ASCII.GetBytes("BFIN"), 1)))
                Assert.Equal("Invalid FCS on decoding.", Assert.Throws<ProtocolException>(() => { bootloader.Protocol.RPCHandler.CallFunction("BFIN"); }).Message);
        }
    }
}
