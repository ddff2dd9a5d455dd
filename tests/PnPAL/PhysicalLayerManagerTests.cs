using PnPAL.Physical;
using PnPAL.Physical.Layers;
using System;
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
    }
}
