using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Themes;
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
    /// The advanced monitoring selects points of the meter's real-time view, samples them from the
    /// stand-in meter on 127.0.0.1 and keeps its settings.
    /// </summary>
    [Collection("PnPAL")]
    public class TheEyeTests : IDisposable
    {
        private const string Map = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Modbus>
  <Table Name=""Counters"" Type=""Holding"" ByteSize=""Short"">
    <Value Name=""Count""><Address><Short>0</Short><Long>0</Long></Address></Value>
  </Table>
  <Table Name=""Measures"" Type=""Holding"" ByteSize=""Long"">
    <Value Name=""Level""><Address><Short>10</Short><Long>10</Long></Address></Value>
  </Table>
</Modbus>";

        // The meter's real-time view: the points that the advanced monitoring offers.
        private const string View = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Instantaneas xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <Grupo Name=""Levels"">
    <Bloco StartBinding=""Level""><Grandeza xsi:type=""FloatValue"" LocalizedName=""Level"" Unit=""m"" /></Bloco>
  </Grupo>
</Instantaneas>";

        private readonly Slave _slave = new Slave();
        private readonly string _mapPath = Path.Combine(Path.GetTempPath(), "theeye-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string _viewPath = Path.Combine(Path.GetTempPath(), "theeye-view-" + Guid.NewGuid().ToString("N") + ".xml");
        // TheEyeLogic keeps its settings in one file of the machine's shared application data.
        private readonly string _settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ThemeLoader.pathToProfiles + @"\VisualSettings\", "DataSettings");
        private readonly byte[] _savedSettings;
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly Meter _meter;

        public TheEyeTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            File.WriteAllText(_mapPath, Map);
            File.WriteAllText(_viewPath, View);
            _savedSettings = File.Exists(_settingsPath) ? File.ReadAllBytes(_settingsPath) : null;
            if (_savedSettings != null)
                File.Delete(_settingsPath);
            _slave.Start();
            _meter = Meter.CreateMeter(273, "127.0.0.1", "2.3.4a", typeof(EthernetCommunication),
                new object[] { SwapMode.None, AddressingMode.Short, null, null, null, "1001", false },
                new object[] { _slave.Port }, Protocols.ModbusTCP);
            _meter.SetCapability(EquipmentCapability.ModbusRegisters, _mapPath);
            _meter.SetCapability(EquipmentCapability.Online, _viewPath);
            _meter.CreateRegisterDictionary();
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
            File.Delete(_mapPath);
            File.Delete(_viewPath);
            if (_savedSettings != null)
                File.WriteAllBytes(_settingsPath, _savedSettings);
            else if (File.Exists(_settingsPath))
                File.Delete(_settingsPath);
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        [Fact]
        public void Selected_points_are_fetched_and_the_selection_is_saved_and_loaded_again()
        {
            var logic = new TheEyeLogic { Equipment = _meter, Resolution = 1 };
            logic.LoadData(TheEyeLogic.LoadingMode.InstantaneousRegisters);
            Assert.True(logic.AddPoint("Level"));
            Assert.False(logic.AddPoint("Level"));
            Assert.False(logic.AddPoint("Count"));

            int errors = 0;
            logic.Error += (s, e) => errors++;
            SetFloat(10, 230.54f);
            logic.FetchSelectedPoints();
            Assert.Equal(0, errors);
            Assert.Equal("230.5", logic.SelectedPoints.Single().LastGoodVal);

            logic.SaveData(new DataInfo { Entries = logic.SelectedPoints, Interval = 500, Resolution = 1, DataPoints = 50 });
            var reopened = new TheEyeLogic { Equipment = _meter };
            DataInfo info = reopened.LoadData(TheEyeLogic.LoadingMode.InstantaneousRegisters);

            Assert.Equal(new[] { 500, 1, 50 }, new[] { info.Interval, info.Resolution, info.DataPoints });
            Assert.Equal("Level", reopened.SelectedPoints.Single().BindingName);
            Assert.True(reopened.AnalogPoints.Single().IsSelected);
        }

        [Fact]
        public void Select_all_of_the_static_table_adds_the_points_that_the_monitoring_offers()
        {
            string table = Path.Combine(Path.GetTempPath(), "theeye-table-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(table, @"<ArrayOfPartition><Partition><Rows><PointRow><Points>
  <Point><BindingName>Count</BindingName></Point><Point><BindingName>Level</BindingName></Point>
</Points></PointRow></Rows></Partition></ArrayOfPartition>");
            var logic = new TheEyeLogic { Equipment = _meter };
            logic.LoadData(TheEyeLogic.LoadingMode.InstantaneousRegisters);
            // As MultiViewGrid does: its static view loads the meter's table, and select all adds each
            // point that is one of the monitoring's analog points.
            var view = new StaticAnalogPointsEyeLogic();
            view.LoadPartitions(table);
            foreach (string point in view.GetPointList().Where(p => logic.AnalogPoints.Any(a => a.BindingRegister == p)))
                logic.AddPoint(point);
            File.Delete(table);

            Assert.Equal(new[] { "Level" }, logic.SelectedPoints.Select(e => e.Name));
            view.LoadPartitions(table);
            Assert.Empty(view.Partitions);
        }

        [Fact]
        public void A_fetch_without_a_meter_reports_an_error_and_starts_nothing()
        {
            var logic = new TheEyeLogic();
            int errors = 0, starts = 0;
            logic.Error += (s, e) => errors++;
            logic.StartedAq += (s, e) => starts++;

            logic.FetchSelectedPoints();

            Assert.Equal(new[] { 1, 0 }, new[] { errors, starts });
        }

        private void SetFloat(int address, float value)
        {
            int bits = global::PnPAL.DataConversionHub.FloatToHex(value);
            _slave.Holding[address] = (ushort)(bits >> 16);
            _slave.Holding[address + 1] = (ushort)bits;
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
