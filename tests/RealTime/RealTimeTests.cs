using DorroVik.Core;
using DorroVik.DataView.Charts;
using DorroVik.DefEquipamentos;
using DorroVik.Instantanea;
using DorroVik.Instantanea.Harmonics;
using DorroVik.Instantanea.Phasors;
using DorroVik.Instantanea.TrianglePower;
using DorroVik.Oscillography;
using DorroVik.StatusServices;
using PnPAL;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.RealTime
{
    using Grandeza = DorroVik.Instantanea.Grandeza;

    /// <summary>
    /// The real-time jobs read the stand-in meter over Modbus TCP on 127.0.0.1: groups of blocks
    /// decoded into the values the view shows, harmonics, phasors and the power triangle.
    /// </summary>
    [Collection("PnPAL")]
    public class RealTimeTests : IDisposable
    {
        // Floats take two words (high word first); the short table holds one word a value.
        private const string Map = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Modbus>
  <Table Name=""Measures"" Type=""Holding"" ByteSize=""Long"">
    <Value Name=""Va""><Address><Short>0</Short><Long>0</Long></Address></Value>
    <Value Name=""Vb""><Address><Short>2</Short><Long>1</Long></Address></Value>
    <Value Name=""Vc""><Address><Short>4</Short><Long>2</Long></Address></Value>
    <Value Name=""I1""><Address><Short>6</Short><Long>3</Long></Address></Value>
    <Value Name=""I2""><Address><Short>8</Short><Long>4</Long></Address></Value>
    <Value Name=""I3""><Address><Short>10</Short><Long>5</Long></Address></Value>
    <Value Name=""P1""><Address><Short>12</Short><Long>6</Long></Address></Value>
    <Value Name=""Q1""><Address><Short>14</Short><Long>7</Long></Address></Value>
    <Value Name=""THD""><Address><Short>16</Short><Long>8</Long></Address></Value>
    <Value Name=""H2""><Address><Short>18</Short><Long>9</Long></Address></Value>
    <Value Name=""H3""><Address><Short>20</Short><Long>10</Long></Address></Value>
    <Value Name=""H4""><Address><Short>22</Short><Long>11</Long></Address></Value>
    <Value Name=""H5""><Address><Short>24</Short><Long>12</Long></Address></Value>
    <Value Name=""IH0""><Address><Short>26</Short><Long>13</Long></Address></Value>
    <Value Name=""IH1""><Address><Short>28</Short><Long>14</Long></Address></Value>
    <Value Name=""IH2""><Address><Short>30</Short><Long>15</Long></Address></Value>
    <Value Name=""IH3""><Address><Short>32</Short><Long>16</Long></Address></Value>
    <Value Name=""VFund""><Address><Short>40</Short><Long>20</Long></Address></Value>
    <Value Name=""VFund1""><Address><Short>42</Short><Long>21</Long></Address></Value>
    <Value Name=""VFund2""><Address><Short>44</Short><Long>22</Long></Address></Value>
    <Value Name=""VFund3""><Address><Short>46</Short><Long>23</Long></Address></Value>
    <Value Name=""VFund4""><Address><Short>48</Short><Long>24</Long></Address></Value>
    <Value Name=""VFund5""><Address><Short>50</Short><Long>25</Long></Address></Value>
    <Value Name=""fpTensaoFund[IDX_PHASE_N][0]""><Address><Short>52</Short><Long>26</Long></Address></Value>
    <Value Name=""VFund7""><Address><Short>54</Short><Long>27</Long></Address></Value>
    <Value Name=""IFund""><Address><Short>60</Short><Long>30</Long></Address></Value>
    <Value Name=""IFund1""><Address><Short>62</Short><Long>31</Long></Address></Value>
    <Value Name=""IFund2""><Address><Short>64</Short><Long>32</Long></Address></Value>
    <Value Name=""IFund3""><Address><Short>66</Short><Long>33</Long></Address></Value>
    <Value Name=""IFund4""><Address><Short>68</Short><Long>34</Long></Address></Value>
    <Value Name=""IFund5""><Address><Short>70</Short><Long>35</Long></Address></Value>
    <Value Name=""Clock""><Address><Short>80</Short><Long>40</Long></Address></Value>
    <Value Name=""Energy""><Address><Short>82</Short><Long>41</Long></Address></Value>
    <Value Name=""Energy2""><Address><Short>84</Short><Long>42</Long></Address></Value>
  </Table>
  <Table Name=""Words"" Type=""Holding"" ByteSize=""Short"">
    <Value Name=""Freq""><Address><Short>100</Short><Long>100</Long></Address></Value>
    <Value Name=""Thd16""><Address><Short>101</Short><Long>101</Long></Address></Value>
    <Value Name=""Wiring""><Address><Short>102</Short><Long>102</Long></Address></Value>
    <Value Name=""VLeg""><Address><Short>103</Short><Long>103</Long></Address></Value>
    <Value Name=""AngIa""><Address><Short>110</Short><Long>110</Long></Address></Value>
    <Value Name=""AngIb""><Address><Short>111</Short><Long>111</Long></Address></Value>
    <Value Name=""AngIc""><Address><Short>112</Short><Long>112</Long></Address></Value>
    <Value Name=""AngVb""><Address><Short>113</Short><Long>113</Long></Address></Value>
    <Value Name=""AngVc""><Address><Short>114</Short><Long>114</Long></Address></Value>
    <Value Name=""AngX""><Address><Short>115</Short><Long>115</Long></Address></Value>
    <Value Name=""HabilitaAmostras""><Address><Short>120</Short><Long>120</Long></Address></Value>
    <Value Name=""S0""><Address><Short>130</Short><Long>130</Long></Address></Value>
    <Value Name=""S1""><Address><Short>131</Short><Long>131</Long></Address></Value>
    <Value Name=""S2""><Address><Short>132</Short><Long>132</Long></Address></Value>
    <Value Name=""TID""><Address><Short>140</Short><Long>140</Long></Address></Value>
    <Value Name=""u16Ligacao""><Address><Short>141</Short><Long>141</Long></Address></Value>
    <Value Name=""PFChar""><Address><Short>142</Short><Long>142</Long></Address></Value>
    <Value Name=""Zone""><Address><Short>143</Short><Long>143</Long></Address></Value>
    <Value Name=""Dst""><Address><Short>144</Short><Long>144</Long></Address></Value>
    <Value Name=""EScale""><Address><Short>145</Short><Long>145</Long></Address></Value>
    <Value Name=""EDigits""><Address><Short>146</Short><Long>146</Long></Address></Value>
    <Value Name=""EDecimals""><Address><Short>147</Short><Long>147</Long></Address></Value>
    <Value Name=""M150Scale""><Address><Short>148</Short><Long>148</Long></Address></Value>
    <Value Name=""M150V""><Address><Short>149</Short><Long>149</Long></Address></Value>
  </Table>
</Modbus>";

        // The meter's real-time view, as ProInstantaneousUI reads it through InstantaneaUI: the groups, the
        // static table, harmonics, interharmonics, phasors, power triangle and oscillography sections.
        private const string View = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Instantaneas xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <Intervalos><Intervalo Name=""1 s"" Time=""1000"" /></Intervalos>
  <Grupo Name=""Measures"">
    <Bloco StartBinding=""Va"">
      <Grandeza xsi:type=""FloatValue"" LocalizedName=""Va"" Unit=""V"" />
      <Grandeza xsi:type=""FloatValue"" LocalizedName=""Vb"" Unit=""V"" />
      <Grandeza xsi:type=""FloatValue"" LocalizedName=""Vc"" Unit=""V"" />
    </Bloco>
    <Bloco StartBinding=""Freq"">
      <Grandeza xsi:type=""ScaledInt"" LocalizedName=""F"" Unit=""Hz"" Scale=""10"" />
      <Grandeza xsi:type=""THDValue"" LocalizedName=""THD"" Unit=""%"" />
    </Bloco>
  </Grupo>
  <HarmonicsPlotList StandardOrders=""2-5"" ReadInOneBlock=""true"">
    <HarmonicsPlot LocalizedName=""V"">
      <HarmonicsPhase xsi:type=""HarmonicsPhaseM200"" LocalizedName=""Va"">
        <THDAddress>THD</THDAddress><StartingAddress>H2</StartingAddress><Length>4</Length>
      </HarmonicsPhase>
    </HarmonicsPlot>
  </HarmonicsPlotList>
  <Phasors xsi:type=""PhasorShark""><Angles>AngIa</Angles><VoltageMag>Va</VoltageMag><CurrentMag>I1</CurrentMag></Phasors>
  <TrianglePower>
    <Powers>
      <Power xsi:type=""PowerIMS"">
        <QuantityName>Phase 1</QuantityName>
        <Values>
          <PowerValue RegisterName=""P1"" PowerType=""Active"" PowerPhase=""PHASE1"" />
          <PowerValue RegisterName=""Q1"" PowerType=""Reactive"" PowerPhase=""PHASE1"" />
          <PowerValue RegisterName=""S_1"" PowerType=""Apparent"" PowerPhase=""PHASE1"" />
        </Values>
      </Power>
    </Powers>
  </TrianglePower>
  <OscillographyBlocks OnlyInternal=""false"">
    <OscillographyAxis AxisName=""V"" AxisPosition=""Primary"">
      <EnablingRule xsi:type=""P600EnableWhenTriangleRule"" />
      <Oscillography xsi:type=""OscillographyP600""><QuantityName>Va</QuantityName><StartingAddress>S0</StartingAddress><RequestLength>3</RequestLength></Oscillography>
    </OscillographyAxis>
    <OscillographyAxis AxisName=""U"" AxisPosition=""Secondary"">
      <EnablingRule xsi:type=""P600EnableWhenDeltaRule"" />
      <Oscillography xsi:type=""OscillographyP600""><QuantityName>Uab</QuantityName><StartingAddress>S0</StartingAddress><RequestLength>2</RequestLength></Oscillography>
    </OscillographyAxis>
  </OscillographyBlocks>
  <PartitionList>
    <Partitions>
      <Partition><Rows><PointRow><Points><Point><BindingName>Va</BindingName></Point><Point><BindingName>Vb</BindingName></Point></Points></PointRow></Rows></Partition>
    </Partitions>
  </PartitionList>
  <InterharmonicsPlotList StandardOrders=""0-3"" ReadInOneBlock=""false"">
    <InterharmonicsPlot LocalizedName=""V"">
      <InterharmonicsPhase xsi:type=""InterharmonicsPhaseTest"" LocalizedName=""Va"">
        <TIDAddress>TID</TIDAddress><LegacyMode>true</LegacyMode><LegacyDivisor>100</LegacyDivisor><StartingAddress>IH0</StartingAddress><Length>4</Length>
      </InterharmonicsPhase>
    </InterharmonicsPlot>
  </InterharmonicsPlotList>
</Instantaneas>";

        private readonly Slave _slave = new Slave();
        private readonly string _viewPath = Path.Combine(Path.GetTempPath(), "realtime-view-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string _mapPath = Path.Combine(Path.GetTempPath(), "realtime-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly Meter _meter;

        public RealTimeTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            File.WriteAllText(_mapPath, Map);
            File.WriteAllText(_viewPath, View);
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
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        private void SetFloat(int address, float value)
        {
            int bits = DataConversionHub.FloatToHex(value);
            _slave.Holding[address] = (ushort)(bits >> 16);
            _slave.Holding[address + 1] = (ushort)bits;
        }

        private static Bloco Block(string start, params Grandeza[] values)
        {
            return new Bloco { StartBinding = start, Grandeza = values };
        }

        [Fact]
        public void A_group_of_the_meters_view_is_read_from_the_meter_and_shown_scaled()
        {
            SetFloat(0, 230.1f);
            SetFloat(2, 2500f);
            SetFloat(4, -0.004f);
            _slave.Holding[100] = 600;
            _slave.Holding[101] = 253;
            // As ProInstantaneousUI.ReloadTabs and RealTimeTab do: the view's groups, a group's toggle, the start.
            var ui = new InstantaneaUI(_meter);
            var handler = new RealTimeHandler(_meter, ui.CommHandler.AvailableGroups);
            handler.Grupos.Add(handler.AvailableGroups.Single());

            Assert.True(handler.UpdateAllGroups());

            Grandeza[] shown = handler.Grupos[0].Filhos;
            Assert.Equal(new[] { "230.1", "2.500", "-4.000", "60.0", "25.30" }, shown.Select(v => v.ValueAsString));
            Assert.Equal(new[] { "", "k", "m" }, shown.Take(3).Select(v => v.GreekModifier));
        }

        [Fact]
        public void A_read_is_published_by_header_code_for_the_static_table()
        {
            string headers = Path.Combine(Path.GetTempPath(), "realtime-headers-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(headers, @"<EquipDef><Headers><Values>
  <ValueHeaderUser Code=""V1""><ModbusRegister><string>Va</string></ModbusRegister></ValueHeaderUser>
  <ValueHeaderUser Code=""V2""><ModbusRegister><string>Vb</string></ModbusRegister></ValueHeaderUser>
</Values></Headers></EquipDef>");
            _meter.SetCapability(EquipmentCapability.ModbusHeaders, headers);
            SetFloat(0, 230.1f);
            SetFloat(2, 231.2f);
            // As StaticMonitoringTableTab builds its group: one block of one float a point of the view's table.
            var points = new InstantaneaUI(_meter).StaticTable.Partitions.SelectMany(p => p.Rows).SelectMany(r => r.Points);
            var handler = new RealTimeHandler(_meter, new List<Grupo> { new Grupo { Bloco = points.Select(x => Block(x.BindingName, new FloatValue { Unit = "." })).ToArray() } });
            handler.AvailableGroups.ForEach(handler.Grupos.Add);
            Dictionary<string, Tuple<string, object>> published = null;
            handler.RealDataAvailable += (s, e) => published = e.Data;

            handler.ThreadedUpdate(CultureInfo.CurrentUICulture);
            File.Delete(headers);

            Assert.Equal(new[] { "V1", "V2" }, published.Keys);
            Assert.Equal("Vb", published["V2"].Item1);
            Assert.Equal(231.2f, DataConversionHub.HexToFloat(published["V2"].Item2));
        }

        [Fact]
        public void A_group_that_fails_does_not_stop_the_next_one()
        {
            _slave.Holding[100] = 42;
            var frequency = new IntValue();
            var handler = new RealTimeHandler(_meter);
            handler.Grupos.Add(new Grupo { Bloco = new[] { Block("Missing", new IntValue()) } });
            handler.Grupos.Add(new Grupo { Bloco = new[] { Block("Freq", frequency) } });

            handler.UpdateAllGroups();

            Assert.Equal("42", frequency.ValueAsString);
        }

        [Fact]
        public void A_block_with_MaxRate_is_read_on_the_first_pass_and_every_MaxRate_passes()
        {
            var value = new IntValue();
            var group = new Grupo { Bloco = new[] { new Bloco { StartBinding = "Freq", MaxRate = 3, Grandeza = new Grandeza[] { value } } } };
            var seen = new List<string>();
            for (ushort pass = 1; pass <= 4; pass++)
            {
                _slave.Holding[100] = pass;
                group.UpdateGroup(_meter);
                seen.Add(value.ValueAsString);
            }

            Assert.Equal(new[] { "1", "1", "1", "4" }, seen);
        }

        [Fact]
        public void The_wiring_value_names_the_legacy_voltages_star_or_delta()
        {
            var voltage = new VoltageLegacy { StarName = "Van", DeltaName = "Vab" };
            var group = new GrupoLegacy { Bloco = new Bloco[] { new BlocoLegacy { StartBinding = "Wiring", Grandeza = new Grandeza[] { new LigacaoValue { _name = "INSTANTANEAS_TipoLigacao" }, voltage } } } };

            _slave.Holding[102] = 1;
            group.UpdateGroup(_meter);
            Assert.Equal("Vab", voltage._name);

            _slave.Holding[102] = 0;
            group.UpdateGroup(_meter);
            Assert.Equal("Van", voltage._name);
        }

        [Fact]
        public void Blocks_with_companion_registers_read_them_with_their_values()
        {
            SetFloat(12, 0.95f);
            _slave.Holding[142] = 2;
            var pf = new PFValue { PFCharacteristic = "PFChar" };
            new BlocoPF { StartBinding = "P1", Grandeza = new Grandeza[] { pf } }.UpdateTargets(_meter);
            Assert.Equal("0.950 c", pf.ValueAsString);

            // 2024-01-01 12:00 UTC, zone index 12 (UTC-3:00), daylight saving on.
            _slave.Holding[80] = 0x6592;
            _slave.Holding[81] = 0xA940;
            _slave.Holding[143] = 12;
            _slave.Holding[144] = 1;
            var date = new DateTimeValue();
            var zone = new TimezoneValue();
            var daylight = new DaylightSavingValue();
            new BlocoDateTimeWithZone { StartBinding = "Clock", TimezoneBinding = "Zone", DaylightSavingBinding = "Dst", Grandeza = new Grandeza[] { date, zone, daylight } }.UpdateTargets(_meter);
            Assert.Equal(new DateTime(2024, 1, 1, 10, 0, 0), date.ValueAsObject);
            Assert.Equal(-180, zone.ValueAsHex);

            // Kilo scale, 2 decimals, 3 + 5 digits kept: 123456789 gives 23456789 kWh/100; the Schneider mark is NaN.
            _slave.Holding[82] = 0x075B;
            _slave.Holding[83] = 0xCD15;
            _slave.Holding[85] = 99;
            _slave.Holding[145] = 3;
            _slave.Holding[146] = 3;
            _slave.Holding[147] = 2;
            var energy = new FloatValue { Normalize = false };
            var marked = new FloatValue();
            new BlocoEnergiaShark { StartBinding = "Energy", ScaleBinding = "EScale", DigitsAfterDecimalPointBinding = "EDecimals", NumberEnergyDigitsBinding = "EDigits", SchneiderMode = 99, Grandeza = new Grandeza[] { energy, marked } }.UpdateTargets(_meter);
            Assert.Equal(2.3456789e8, (float)energy.ValueAsObject, 100.0);
            Assert.Equal("---", marked.ValueAsString);

            _slave.Holding[148] = 2;
            _slave.Holding[149] = 12345;
            var scaled = new AutoScaledInt();
            new BlocoM150 { StartBinding = "M150V", AutoScaleReg = "M150Scale", Grandeza = new Grandeza[] { scaled } }.UpdateTargets(_meter);
            Assert.Equal("123.45", scaled.ValueAsString);
        }

        [Fact]
        public void Harmonics_are_read_in_one_block_and_kept_for_the_orders_asked_within_the_standard_ones()
        {
            SetFloat(16, 4.5f);
            SetFloat(18, 1f);
            SetFloat(20, 2.5f);
            SetFloat(22, 1f);
            SetFloat(24, float.NaN);
            // As HarmonicsTab does: the standard orders first, then the orders the user types.
            HarmonicsPlotList plots = new InstantaneaUI(_meter).HarmonicsPlotList;
            var logic = new HarmonicsLogic(plots.PlotList, _meter, plots.ReadInOneBlock);
            logic.SetMaxMinimum(plots.StandardOrders);
            logic._originalOrders = logic.ValidateHarmonicsRange(plots.StandardOrders);
            Assert.Null(logic.ValidateHarmonicsRange("6-9"));
            logic.SetVisibleHarmonics(logic.ValidateHarmonicsRange("3,5"));

            logic.ThreadedUpdate(null);

            HarmonicsPhase phase = plots.PlotList[0].HarmonicsPhaseList[0];
            Assert.Equal(4.5, phase.THDValue.Value);
            Assert.Equal(new[] { 3, 5 }, phase.Values.Select(v => v.Index));
            Assert.Equal(new[] { 2.5, 0 }, phase.Values.Select(v => v.Value));
            Assert.Equal(Parity.Odd, phase.Values[0].Parity);
            Assert.False(logic.ExistParity());
        }

        /// <summary>
        /// The failures that a read reports as a status, while the read runs as the timer's worker
        /// thread runs it.
        /// </summary>
        private static List<Exception> Reported(Action read)
        {
            var reported = new List<Exception>();
            PropertyChangedEventHandler record = (s, e) => { if (StatusHandler.Default.Status is ErrorStatus error) reported.Add(error.InnerException); };
            StatusHandler.Default.PropertyChanged += record;
            try
            {
                read();
            }
            finally
            {
                StatusHandler.Default.PropertyChanged -= record;
            }
            return reported;
        }

        [Fact]
        public void A_harmonics_read_of_a_register_the_map_lacks_is_reported_and_not_thrown()
        {
            HarmonicsPlotList plots = new InstantaneaUI(_meter).HarmonicsPlotList;
            plots.PlotList[0].HarmonicsPhaseList[0].StartingAddress = "H99";
            var logic = new HarmonicsLogic(plots.PlotList, _meter, plots.ReadInOneBlock);

            Assert.Contains(Reported(() => logic.ThreadedUpdate(null)), e => e is KeyNotFoundException);
            Assert.False(logic.IsDownloading);
        }

        [Fact]
        public void Interharmonics_are_read_phase_by_phase_with_a_legacy_TID()
        {
            _slave.Holding[140] = 250;
            SetFloat(26, 9f);
            SetFloat(28, 0.5f);
            SetFloat(30, 0.25f);
            SetFloat(32, 7f);
            InterharmonicsPlotList plots = new InstantaneaUI(_meter).InterharmonicsPlotList;
            var logic = new InterharmonicLogic(plots.PlotList, _meter, plots.ReadInOneBlock);
            logic.SetMaxMinimum(plots.StandardOrders);
            logic._originalOrders = logic.ValidateHarmonicsRange(plots.StandardOrders);
            logic.SetVisibleHarmonics(logic.ValidateHarmonicsRange("1-2"));

            logic.ThreadedUpdate(null);

            InterharmonicsPhase phase = plots.PlotList[0].InterharmonicsPhaseList[0];
            Assert.Equal(2.5, phase.TIDValue.Value);
            Assert.Equal(new[] { 0.5, 0.25 }, phase.FilteredValues.Select(v => v.Value));
            Assert.Equal(Parity.Odd, phase.Values[0].Parity);
            Assert.Equal(Parity.Even, phase.Values[1].Parity);
        }

        [Fact]
        public void The_harmonics_table_shows_a_phase_without_a_THD_reading_with_a_blank_THD()
        {
            // THD is on, as the tab turns it on when another phase of the block has the address;
            // this phase has none.
            var orders = new List<int> { 3, 5 };
            var phase = new HarmonicsPhaseM200 { LocalizedName = "Vc", AvailableOrders = orders,
                Values = new ObservableCollection<HarmonicsValue> { new HarmonicsValue(3, 2), new HarmonicsValue(5, 1) } };

            var table = new HarmonicsTable(orders, new List<HarmonicsPhase> { phase }, "H", true);

            var rows = (DataTable)typeof(HarmonicsTable).GetField("dt", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(table);
            Assert.Equal(new object[] { "Vc", "---", "2", "1" }, rows.Rows[0].ItemArray);
        }

        [Fact]
        public void Shark_phasor_angles_chain_from_the_voltage_of_phase_a()
        {
            SetFloat(0, 230f);
            SetFloat(6, 5f);
            _slave.Holding[110] = unchecked((ushort)-300);
            _slave.Holding[111] = unchecked((ushort)-300);
            _slave.Holding[112] = unchecked((ushort)-300);
            _slave.Holding[113] = 0xFB50;
            _slave.Holding[114] = 0xFB50;
            var logic = new PhasorsLogic(new InstantaneaUI(_meter).Phasors, _meter);

            logic.ThreadedUpdate(null);

            var phasors = logic.Phasors.Values;
            Assert.Equal(new[] { 0.0, -120, 120, -30, -150, 90 }, phasors.Select(p => Math.Round(p.Angle, 1)));
            Assert.Equal(230.0, phasors[0].Magnitude);
            Assert.Equal(5.0, phasors[3].Magnitude);
        }

        [Fact]
        public void A_phasor_read_of_a_register_the_map_lacks_is_reported_and_not_thrown()
        {
            var phasors = (PhasorShark)new InstantaneaUI(_meter).Phasors;
            phasors.Angles = "Ang99";
            var logic = new PhasorsLogic(phasors, _meter);

            Assert.Contains(Reported(() => logic.ThreadedUpdate(null)), e => e is KeyNotFoundException);
            Assert.False(logic.IsDownloading);
        }

        [Fact]
        public void IMS_phasors_take_the_neutral_pair_only_where_the_map_holds_it()
        {
            SetFloat(40, 230f);
            SetFloat(42, -200f);
            SetFloat(52, 1.5f);
            SetFloat(54, 45f);
            SetFloat(60, 5f);
            var phasors = new PhasorIMS
            {
                FundVoltagePhasor = "VFund", FundCurrentPhasor = "IFund",
                LocalizationVA = "Va", LocalizationVB = "Vb", LocalizationVC = "Vc", LocalizationVN = "Vn",
                LocalizationIA = "Ia", LocalizationIB = "Ib", LocalizationIC = "Ic"
            };

            phasors.UpdateTargets(_meter);

            Assert.Equal(new[] { "Va", "Vb", "Vc", "Vn", "Ia", "Ib", "Ic" }, phasors.Values.Select(p => p.Title));
            Assert.Equal(160.0, phasors.Values[0].Angle);
            Assert.Equal(new[] { 1.5, 45 }, new[] { phasors.Values[3].Magnitude, phasors.Values[3].Angle });
            Assert.Equal(5.0, phasors.Values[4].Magnitude);
        }

        [Fact]
        public void The_apparent_power_is_computed_from_active_and_reactive()
        {
            SetFloat(12, 300f);
            SetFloat(14, 400f);
            var logic = new TrianglePowerLogic(new InstantaneaUI(_meter).TrianglePower.Powers, _meter);
            logic.SelectMode(MODE_TRIANGLE_POWER.Ladder);

            logic.ThreadedUpdate(null);

            Assert.True(logic.HasInitialized);
            Assert.Equal(new[] { 300f, 400f, 500f }, logic.SelectedPowers.Single().Values.Select(v => DataConversionHub.HexToFloat(v.Value)));
        }

        [Fact]
        public void An_oscillography_capture_is_started_awaited_and_read_as_samples()
        {
            _slave.Holding[141] = 0;
            var logic = new OscillographyLogic(new InstantaneaUI(_meter).OscillographyBlocks.OscillographyAxis, _meter);
            // As the tab's toggles do: every block of the axes the wiring enables.
            logic.ActiveBlocks.AddRange(logic.OscillographyBlocks);
            _slave.Holding[130] = 2305;
            _slave.Holding[131] = unchecked((ushort)-2305);
            _slave.Holding[132] = 0;

            logic.ThreadedUpdate(null);
            Assert.Equal(255, _slave.Holding[120]);
            Assert.Null(logic.ActiveBlocks[0].Values);

            // The meter clears the flag once the capture is ready.
            _slave.Holding[120] = 0;
            logic.ThreadedUpdate(null);

            var block = logic.ActiveBlocks.Single();
            Assert.Equal(LineChartView.Axis.Primary, block.ShowOnAxis);
            Assert.Equal(new[] { 230.5, -230.5, 0 }, block.Values.Select(v => v.Value));
            Assert.Equal(new[] { 0.0, 1, 2 }, block.Values.Select(v => v.Index));
        }

        [Fact]
        public void Oscillography_axes_follow_the_wiring_rules()
        {
            _slave.Holding[141] = 1;

            var logic = new OscillographyLogic(new InstantaneaUI(_meter).OscillographyBlocks.OscillographyAxis, _meter);

            Assert.Equal("U", logic.AxisList.Single().AxisName);
            Assert.Equal(new[] { "Uab" }, logic.OscillographyBlocks.Select(b => b.QuantityName));
            Assert.Equal(LineChartView.Axis.Secondary, logic.OscillographyBlocks[0].ShowOnAxis);
        }

        [Fact]
        public void Value_decoders_scale_sign_and_saturate()
        {
            var huge = new FloatValue();
            huge.UpdateValue(DataConversionHub.FloatToHex(1e20f));
            Assert.Equal("---", huge.ValueAsString);
            var mega = new FloatValue();
            mega.UpdateValue(1234500f);
            Assert.Equal(1234500, DataConversionHub.HexToFloat(mega.ValueAsHex), 0);
            var whole = new FloatValue { TreatAsInteger = true, Normalize = false };
            whole.UpdateValue(-7.9f);
            Assert.Equal("-7", whole.ValueAsString);
            // Without normalizing, a reading keeps the prefix of its offset: 2.5 k is 2500.
            var kilo = new FloatValue { Normalize = false, GreekModifierOffset = 1 };
            kilo.UpdateValue(2.5f);
            Assert.Equal("k", kilo.GreekModifier);
            Assert.Equal(2500, DataConversionHub.HexToFloat(kilo.ValueAsHex), 0);

            var signed = new ScaledInt { Format = "INT16", Scale = 100 };
            signed.UpdateValue(0xFFFF);
            Assert.Equal("-0.01", signed.ValueAsString);
            var unsigned = new ScaledInt { Format = "UINT16" };
            unsigned.UpdateValue(0xFFFF);
            Assert.Equal("65535", unsigned.ValueAsString);

            var thd = new THDValue { IsShort = true };
            thd.UpdateValue(65526);
            Assert.Equal("-1.00", thd.ValueAsString);
            thd.UpdateValue(0);
            Assert.Equal("---", thd.ValueAsString);

            var auto = new AutoScaledInt();
            auto.UpdateValueAutoScale(12345, 2);
            Assert.Equal("123.45", auto.ValueAsString);
        }

        [Fact]
        public void Power_factor_and_flags_carry_their_markers()
        {
            var pf = new PFValue();
            pf.UpdateValue(new PFValueHolder { Value = DataConversionHub.FloatToHex(0.95f), Charact = 1 });
            Assert.Equal("0.950 i", pf.ValueAsString);
            pf.UpdateValue(new PFValueHolder { Value = null, Charact = 2 });
            Assert.Equal("--- ", pf.ValueAsString);

            var tri = new TriStateValue();
            tri.UpdateValue(new object[] { 1, 0 });
            Assert.Equal("ON OFF", tri.ValueAsString);

            var plus = new PFValueT161plus { Divider = 1000 };
            plus.UpdateValue(985);
            Assert.Equal("0.985", plus.ValueAsString);
        }
    }
}
