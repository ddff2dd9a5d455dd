using PnPAL.Physical;
using PnPAL.Protocol.Modbus;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DorroVik.Tests.PnPAL
{
    /// <summary>
    /// A physical layer whose replies come from a function of the frame written; registered with
    /// PhysicalLayerManager.AddCustomPhysicalLayer, its one argument is that function.
    /// </summary>
    public class ScriptedLine : PhysicalLayerBase
    {
        private readonly Func<byte[], byte[]> _reply;
        private readonly Queue<byte> _pending = new Queue<byte>();
        private bool _open;

        public List<byte[]> Written { get; } = new List<byte[]>();

        public ScriptedLine(Func<byte[], byte[]> reply)
        {
            _reply = reply;
        }

        /// <summary>
        /// The type to ask PhysicalLayerManager for; reading it registers the layer.
        /// </summary>
        public static Type Type
        {
            get
            {
                PhysicalLayerManager.Instance.AddCustomPhysicalLayer(typeof(ScriptedLine), args => new ScriptedLine((Func<byte[], byte[]>)args[0]));
                return typeof(ScriptedLine);
            }
        }

        /// <summary>
        /// Modbus RTU in front of a stand-in meter: the request's PDU goes to the meter and its
        /// answer comes back with the address and a CRC.
        /// </summary>
        public static Func<byte[], byte[]> Rtu(global::ModbusSlave.ModbusSlave meter)
        {
            return frame =>
            {
                byte[] crc = new byte[2];
                CRC.VerifyCRC(frame, ref crc);
                Assert.Equal(crc, frame.Skip(frame.Length - 2).ToArray());
                byte[] reply = new[] { frame[0] }.Concat(meter.Answer(frame.Skip(1).Take(frame.Length - 3).ToArray())).Concat(new byte[2]).ToArray();
                CRC.EvaluateCRC(reply);
                return reply;
            };
        }

        public override bool IsOpen => _open;

        public override int Timeout { get; set; }

        public override int CompareTo(object obj) => 1;

        protected override bool OpenInternal() => _open = true;

        protected override bool TerminateInternal() => true;

        protected override void ClearBuffers() => _pending.Clear();

        protected override bool WriteInternal(byte[] data)
        {
            Written.Add(data);
            foreach (byte b in _reply(data) ?? new byte[0])
                _pending.Enqueue(b);
            return true;
        }

        protected override byte[] ReadInternal(int length)
        {
            if (_pending.Count < length)
                throw new TimeoutException("No reply");
            return Enumerable.Range(0, length).Select(i => _pending.Dequeue()).ToArray();
        }
    }
}
