using DorroVik.Core;
using DorroVik.DefEquipamentos;
using PluginTheEye;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.TheEye
{
    /// <summary>
    /// The advanced monitoring samples a selected point from the stand-in meter on 127.0.0.1.
    /// </summary>
    [Collection("PnPAL")]
    public class TheEyeTests : IDisposable
    {
        private const string Map = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Modbus>
  <Table Name=""Counters"" Type=""Holding"" ByteSize=""Short"">
    <Value Name=""Count""><Address><Short>0</Short><Long>0</Long></Address></Value>
  </Table>
</Modbus>";

        private readonly Slave _slave = new Slave();
        private readonly string _mapPath = Path.Combine(Path.GetTempPath(), "theeye-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly Meter _meter;

        public TheEyeTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            File.WriteAllText(_mapPath, Map);
            _slave.Start();
            _meter = Meter.CreateMeter(273, "127.0.0.1", "2.3.4a", typeof(EthernetCommunication),
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1001", false },
                new object[] { _slave.Port }, Protocols.ModbusTCP);
            _meter.SetCapability(EquipmentCapability.ModbusRegisters, _mapPath);
            _meter.CreateRegisterDictionary();
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
            File.Delete(_mapPath);
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        [Fact]
        public void Delta_samples_start_at_zero_and_relative_ones_are_percent_of_the_reference()
        {
            var delta = new DataEntry("Count", _meter, new AnalogPoint("Count", "Count", "Count", "Y", RenderType.d_integer));
            foreach (ushort reading in new ushort[] { 100, 130 })
            {
                // As TheEyeLogic.FetchSelectedPoints does: invalidate, load, then fetch.
                _slave.Holding[0] = reading;
                _meter.Registers["Count"].Invalidate();
                delta.Fetch(1);
            }
            Assert.Equal(new[] { 0.0, 30 }, delta.Samples.Select(s => s.Value));

            var relative = new DataEntry("Count", _meter, new AnalogPoint("Count", "Count", "Count", "Y", RenderType.integer)) { RelativeError = true, ReferenceValue = 100 };
            _slave.Holding[0] = 102;
            _meter.Registers["Count"].Invalidate();
            relative.Fetch(1);
            Assert.Equal("2.0%", relative.LastGoodVal);
        }
    }
}
