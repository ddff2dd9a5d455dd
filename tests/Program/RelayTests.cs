using DorroVik.Automation;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using System;
using System.IO;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>The relay view's relays (AcionUI), read and switched on the stand-in meter.</summary>
    [Collection("PnPAL")]
    public class RelayTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;
        private readonly string _file = Path.GetTempFileName();

        public RelayTests()
        {
            _slave.Start();
            _meter = StandInMeter.Connect(_slave);
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
            File.Delete(_file);
        }

        [Fact]
        public void A_relay_is_switched_by_writing_its_status_register()
        {
            File.WriteAllText(_file, "<ArrayOfRelayOutput>"
                + "<RelayOutput><LocalizedName>R1</LocalizedName><RelayStatusRegister>u16RelayStatus0</RelayStatusRegister></RelayOutput>"
                + "<RelayOutput><LocalizedName>R2</LocalizedName><RelayStatusRegister>u16RelayStatus1</RelayStatusRegister></RelayOutput>"
                + "</ArrayOfRelayOutput>");
            _meter.SetCapability(EquipmentCapability.Relays, _file);
            _slave.Holding[340] = 1;
            AcionUI acion = new AcionUI(_meter);

            var relays = acion.CarregarReles();

            Assert.Equal(new[] { "R1", "R2" }, relays.ConvertAll(x => x.LocalizedName));
            Assert.True(acion.LerEstado(relays[0]));
            Assert.False(acion.LerEstado(relays[1]));
            Assert.Equal(false, acion.Acionar(relays[0]));
            Assert.Equal(true, acion.Acionar(relays[1]));
            Assert.Equal(new ushort[] { 0, 1 }, new[] { _slave.Holding[340], _slave.Holding[341] });
        }
    }
}
