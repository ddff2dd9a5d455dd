using PnPAL.Physical;
using PnPAL.Physical.Layers;
using PnPAL.Protocol.Modbus;
using PnPAL.PVServer;
using System;
using System.IO.Ports;
using Xunit;

namespace DorroVik.Tests.PnPAL
{
    [Collection("PnPAL")]
    public class PhysicalLayerManagerTests
    {
        [Fact]
        public void Owners_of_one_link_share_it_until_the_last_one_leaves()
        {
            PhysicalLayerBase first = PhysicalLayerManager.Instance.GetPhysicalLayer(typeof(EthernetCommunication), "127.0.0.1", 1502);
            PhysicalLayerBase second = PhysicalLayerManager.Instance.GetPhysicalLayer(typeof(EthernetCommunication), "127.0.0.1", new object[] { 1502 });
            PhysicalLayerBase other = PhysicalLayerManager.Instance.GetPhysicalLayer(typeof(EthernetCommunication), "127.0.0.1", 1503);

            Assert.Same(first, second);
            Assert.NotSame(first, other);
            Assert.Equal(2, first.OwnersCount);

            first.Dispose();
            Assert.False(first.Terminated);
            second.Dispose();
            other.Dispose();
            Assert.True(first.Terminated);
            Assert.Null(PhysicalLayerManager.Instance.GetPhysicalLayer(typeof(string)));
        }

        [Fact]
        public void A_link_is_used_only_inside_a_transaction()
        {
            PhysicalLayerBase line = PhysicalLayerManager.Instance.GetPhysicalLayer(ScriptedLine.Type, (Func<byte[], byte[]>)(f => f));
            Assert.Throws<UnauthorizedAccessException>(() => line.Write(new byte[] { 1 }));

            Assert.True(line.BeginTransaction());
            line.Write(new byte[] { 1, 2 });
            Assert.Equal(new byte[] { 1, 2 }, line.Read(2));
            Assert.True(line.EndTransaction());
            Assert.False(line.EndTransaction());

            line.Dispose();
            Assert.Throws<ObjectDisposedException>(() => line.BeginTransaction());
        }

        [Fact]
        public void Links_that_cannot_open_raise_their_layer_exception()
        {
            using (var serial = new ModbusRTU(SwapMode.None, AddressingMode.Short, 1, null, typeof(SerialCommunication), "/dev/no-such-port", 9600, 8, Parity.None, StopBits.One, 100))
                Assert.Throws<SerialPortException>(() => serial.IdentifyEquipment());

            // No PV server answers here; the failed link is left to the manager.
            var pv = new ModbusPV(new PVMeter() { SerialNumber = 1001 }, SwapMode.None, AddressingMode.Short, 1, null, typeof(PVCommunication), "http://127.0.0.1", 1, "user", "password", "PVServer");
            Assert.Equal("Connection Failed", Assert.Throws<PowerViewCommunicationException>(() => pv.IdentifyEquipment()).Message);
            // The next try fails to start its transaction on the server, and says so.
            Assert.Equal("Could not start transaction remotely", Assert.Throws<PowerViewCommunicationException>(() => pv.IdentifyEquipment()).Message);
        }

        [Fact]
        public void A_Modbus_TCP_exception_reply_to_a_slave_id_request_raises_ModbusException()
        {
            using (var tcp = new ModbusTCP(SwapMode.None, AddressingMode.Short, "127.0.0.1", null, ScriptedLine.Type, (Func<byte[], byte[]>)(f => new byte[] { 0, 0, 0, 0, 0, 3, 1, 0x91, 1 })))
                Assert.Equal("Modbus error. Error code 1", Assert.Throws<ModbusException>(() => tcp.IdentifyEquipment()).Message);
        }
    }
}
