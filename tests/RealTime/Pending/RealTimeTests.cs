using DorroVik.Core;
using DorroVik.DataView.Charts;
using DorroVik.DefEquipamentos;
using DorroVik.Instantanea;
using DorroVik.Instantanea.Harmonics;
using DorroVik.Instantanea.Phasors;
using DorroVik.Instantanea.TrianglePower;
using DorroVik.Oscillography;
using PnPAL;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.RealTime
{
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
  </Table>
</Modbus>";

        private readonly Slave _slave = new Slave();
        private readonly string _mapPath = Path.Combine(Path.GetTempPath(), "realtime-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly Meter _meter;

        public RealTimeTests()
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
        public void A_group_of_blocks_is_read_from_the_meter_and_shown_scaled()
        {
            SetFloat(0, 230.1f);
            SetFloat(2, 2500f);
            SetFloat(4, -0.004f);
            _slave.Holding[100] = 600;
            _slave.Holding[101] = 253;
            var voltages = new[] { new FloatValue(), new FloatValue(), new FloatValue() };
            var frequency = new ScaledInt { Scale = 10 };
            var thd = new THDValue();
            var handler = new RealTimeHandler(_meter);
            handler.Grupos.Add(new Grupo { Bloco = new[] { Block("Va", voltages), Block("Freq", frequency, thd) } });

            Assert.True(handler.UpdateAllGroups());

            Assert.Equal(new[] { "230.1", "2.500", "-4.000" }, voltages.Select(v => v.ValueAsString));
            Assert.Equal(new[] { "", "k", "m" }, voltages.Select(v => v.GreekModifier));
            Assert.Equal("60.0", frequency.ValueAsString);
            Assert.Equal("25.30", thd.ValueAsString);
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
            var handler = new RealTimeHandler(_meter);
            handler.Grupos.Add(new Grupo { Bloco = new[] { Block("Va", new FloatValue { Unit = "." }, new FloatValue { Unit = "." }) } });
            Dictionary<string, Tuple<string, object>> published = null;
            handler.RealDataAvailable += (s, e) => published = e.Data;

            handler.ThreadedUpdate(CultureInfo.CurrentUICulture);
            File.Delete(headers);

            Assert.Equal(new[] { "V1", "V2" }, published.Keys);
            Assert.Equal("Va", published["V2"].Item1);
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
        public void Harmonics_are_read_in_one_block_and_kept_for_the_visible_orders()
        {
            SetFloat(16, 4.5f);
            SetFloat(18, 1f);
            SetFloat(20, 2.5f);
            SetFloat(22, 1f);
            SetFloat(24, float.NaN);
            var phase = new HarmonicsPhaseM200 { LocalizedName = "Va", THDAddress = "THD", StartingAddress = "H2", Length = 4 };
            var logic = new HarmonicsLogic(new List<HarmonicsPlot> { new HarmonicsPlot { HarmonicsPhaseList = new List<HarmonicsPhase> { phase } } }, _meter, true);
            logic.SetMaxMinimum("2-5");
            logic.SetVisibleHarmonics(new List<int> { 3, 5 });

            logic.ThreadedUpdate(null);

            Assert.Equal(4.5, phase.THDValue.Value);
            Assert.Equal(new[] { 3, 5 }, phase.Values.Select(v => v.Index));
            Assert.Equal(new[] { 2.5, 0 }, phase.Values.Select(v => v.Value));
            Assert.Equal(Parity.Odd, phase.Values[0].Parity);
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
            var phasors = new PhasorShark { Angles = "AngIa", VoltageMag = "Va", CurrentMag = "I1" };

            phasors.UpdateTargets(_meter);

            Assert.Equal(new[] { 0.0, -120, 120, -30, -150, 90 }, phasors.Values.Select(p => Math.Round(p.Angle, 1)));
            Assert.Equal(230.0, phasors.Values[0].Magnitude);
            Assert.Equal(5.0, phasors.Values[3].Magnitude);
        }

        [Fact]
        public void The_apparent_power_is_computed_from_active_and_reactive()
        {
            SetFloat(12, 300f);
            SetFloat(14, 400f);
            var apparent = new PowerValue { RegisterName = "S_1", PowerType = PowerType.Apparent, PowerPhase = PowerPhase.PHASE1 };
            var power = new PowerIMS
            {
                QuantityName = "Phase 1",
                Values = new List<PowerValue>
                {
                    new PowerValue { RegisterName = "P1", PowerType = PowerType.Active, PowerPhase = PowerPhase.PHASE1 },
                    new PowerValue { RegisterName = "Q1", PowerType = PowerType.Reactive, PowerPhase = PowerPhase.PHASE1 },
                    apparent
                }
            };
            var logic = new TrianglePowerLogic(new List<Power> { power }, _meter);
            logic.SelectMode(MODE_TRIANGLE_POWER.Ladder);

            logic.ThreadedUpdate(null);

            Assert.True(logic.HasInitialized);
            Assert.Equal(new[] { 300f, 400f, 500f }, power.Values.Select(v => DataConversionHub.HexToFloat(v.Value)));
        }

        [Fact]
        public void An_oscillography_capture_is_started_awaited_and_read_as_samples()
        {
            var block = new OscillographyP600 { QuantityName = "Va", StartingAddress = "S0", RequestLength = 3 };
            var axis = new OscillographyAxis { AxisName = "V", AxisPosition = LineChartView.Axis.Primary, OscillographyBlocks = new List<DorroVik.Oscillography.Oscillography> { block } };
            var logic = new OscillographyLogic(new List<OscillographyAxis> { axis }, _meter);
            logic.ActiveBlocks.Add(block);
            _slave.Holding[130] = 2305;
            _slave.Holding[131] = unchecked((ushort)-2305);
            _slave.Holding[132] = 0;

            logic.ThreadedUpdate(null);
            Assert.Equal(255, _slave.Holding[120]);
            Assert.Null(block.Values);

            // The meter clears the flag once the capture is ready.
            _slave.Holding[120] = 0;
            logic.ThreadedUpdate(null);

            Assert.Equal(LineChartView.Axis.Primary, block.ShowOnAxis);
            Assert.Equal(new[] { 230.5, -230.5, 0 }, block.Values.Select(v => v.Value));
            Assert.Equal(new[] { 0.0, 1, 2 }, block.Values.Select(v => v.Index));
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
