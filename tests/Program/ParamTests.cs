using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Param;
using DorroVik.Param.Controls;
using DorroVik.Param.Regras;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// Parameterisation on the stand-in meter: the MQTT quantity field of the meter's parameter
    /// description (equip/param/program.xml), built, committed and refreshed as the parameter screen
    /// does it, the parameter files that the screen saves and opens, and the memory autonomy field of an
    /// offline (virtual) meter. (The screen's grid itself can't be built under Mono, whose WPF computes nothing.)
    /// </summary>
    [Collection("PnPAL")]
    public class ParamTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;
        private readonly string _file = Path.GetTempFileName();

        static ParamTests()
        {
            // The quantity groups name their icons by pack: URIs, a scheme that WPF registers when it starts
            // and the tests' inert WPF does not.
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
        }

        public ParamTests()
        {
            _slave.Start();
            _meter = StandInMeter.Connect(_slave);
            // Quantities Va (bit 0) and Ia (bit 33) are selected: the high half at 360, the low at 362.
            _slave.Holding[361] = 2;
            _slave.Holding[363] = 1;
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
            File.Delete(_file);
        }

        /// <summary>
        /// A parameter screen holding the field of the meter's description, read from the file and built on the
        /// meter as GenerateParamGrid does.
        /// </summary>
        private Parametrizacao Screen()
        {
            ParamControl field = Field<ParamMQTTQuantitySelector>(_meter);
            field.BuildControl(_meter);
            return new Parametrizacao { ControlList = new List<ParamControl> { field } };
        }

        private static T Field<T>(Meter meter)
        {
            var description = (ParametrizacaoDesc)Utils.LoadXMLFile.GetDeserializedXML(meter.GetCapabilityFullPath(EquipmentCapability.Parameters), typeof(ParametrizacaoDesc));
            return description.TabList.SelectMany(x => x.Controls).OfType<T>().Single();
        }

        [Fact]
        public void A_parameter_is_read_changed_written_and_read_back()
        {
            Parametrizacao screen = Screen();
            ParamControl field = screen.ControlList.Single();
            IBindableField value = screen.RetrieveField("MqttQuantities");
            Assert.Equal("10;1", value.GetTextValue());

            value.SetTextValue("01;0");
            field.CommitRegister();
            Assert.Equal(new ushort[] { 0, 0, 0, 2 }, _slave.Holding.Skip(360).Take(4));

            _slave.Holding[363] = 3;
            _meter.Protocol.LoadRegisters(field.EquipmentRegisters(_meter).Select(x => _meter.Registers[x]));
            field.UpdateTarget();
            Assert.Equal("11;0", value.GetTextValue());
        }

        [Fact]
        public void A_field_scaled_by_the_meter_ratio_reads_its_own_register_with_the_ratio()
        {
            _slave.Holding[396] = 1;
            _slave.Holding[397] = 4;
            _slave.Holding[398] = 235;
            ParamControl field = Field<ParamIntTextBox>(_meter);

            // As the screen loads a field's registers before it builds the field.
            _meter.Protocol.LoadRegisters(field.EquipmentRegisters(_meter).Select(x => _meter.Registers[x]));

            Assert.Equal(new int?[] { 235, 1, 4 }, new[] { "u16VoltageLimit", "u16RatioPrimary", "u16RatioSecondary" }.Select(x => _meter.Registers[x].GetCachedValue()));
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(3, false)]
        public void The_quantity_field_allows_no_more_quantities_than_its_maximum(ushort lowHalf, bool valid)
        {
            _slave.Holding[363] = lowHalf;
            Parametrizacao screen = Screen();

            ParamRule maximum = screen.ControlList.Single().RuleList.Single();
            Assert.Equal(valid, maximum.Validate(screen.RetrieveField("MqttQuantities").ValueAsObject));
        }

        [Theory]
        [InlineData(5, false)]
        [InlineData(0, true)]
        public void A_recording_meter_refuses_new_parameters(ushort logStatus, bool accepted)
        {
            _slave.Holding[370] = logStatus;

            Assert.Equal(accepted, Parametrizacao.ValidateParam(_meter, false));
        }

        [Fact]
        public void A_parameter_file_saved_from_one_screen_opens_in_another()
        {
            Screen().SalvaXML(_meter, _file);
            Parametrizacao other = Screen();
            IBindableField value = other.RetrieveField("MqttQuantities");
            value.SetTextValue("00;0");

            other.AbrirXML(_meter, _file);

            Assert.Equal("10;1", value.GetTextValue());
        }

        /// <summary>The records and the time (hours, or days from a day on) that the autonomy field shows; its view is read by reflection, being a WPF control.</summary>
        private static Tuple<int, double> Autonomy(ParamControl field)
        {
            object view = field.GetType().GetProperty("Control").GetValue(field);
            return Tuple.Create((int)view.GetType().GetProperty("RegisterAutonomy").GetValue(view), Math.Round((double)view.GetType().GetProperty("TimeAutonomy").GetValue(view), 2));
        }

        [Fact]
        public void Memory_autonomy_counts_the_records_that_fit_at_the_log_interval()
        {
            // Offline: a virtual meter of the model, its registers set as a parameter profile's hardware configuration sets them.
            Meter meter = ConnectionUtils.CreateVirtualEquipment(StandInMeter.Record(_slave).equipDef);
            meter.Registers["u32MemorySize"].Value = 64000;
            meter.Registers["u16LogInterval"].Value = 0;
            meter.Registers["bBlockVoltage"].Value = 1;
            var field = Field<ParamAutonomy>(meter);

            field.BuildControl(meter);
            // 20 bytes a record and 12 for the voltage block: 2000 records, one a minute, 33.3 hours shown as days.
            Assert.Equal(Tuple.Create(2000, 1.39), Autonomy(field));
            field.OnReceiveParameterChanged(this, new Parametrizacao.ParameterChangedEventArgs { ParameterName = "u16LogInterval", NewValue = 1 });
            Assert.Equal(Tuple.Create(2000, 20.83), Autonomy(field));
            field.OnReceiveParameterChanged(this, new Parametrizacao.ParameterChangedEventArgs { ParameterName = "bBlockVoltage", NewValue = false });
            Assert.Equal(Tuple.Create(3200, 33.33), Autonomy(field));
            // Refreshed from the meter: the memory of the virtual register, the log interval of its register.
            field.UpdateTarget();
            Assert.Equal(Tuple.Create(3200, 2.22), Autonomy(field));
        }

        [Fact]
        public void A_parameter_file_of_another_firmware_is_refused()
        {
            Screen().SalvaXML(_meter, _file);
            EquipInfo other = StandInMeter.Record(_slave).equipDef;
            other.Firmware = "2.4.0a";
            _meter.Descriptor = other;

            Assert.Throws<BadEquipmentException>(() => Screen().AbrirXML(_meter, _file));
        }

        [Fact]
        public void An_offline_profile_is_taken_for_a_firmware_no_older_than_its_own()
        {
            // The offline parameterization takes the first profile whose firmware the chosen meter's is at least;
            // the window is not built, the comparison touches none of it.
            MethodInfo compare = typeof(MainWindow).GetMethod("CompareFirmware", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<string, string, bool> atLeast = (f1, f2) => (bool)compare.Invoke(FormatterServices.GetUninitializedObject(typeof(MainWindow)), new object[] { f1, f2 });

            Assert.True(atLeast("2.10.0a", "2.9.1a"));
            Assert.False(atLeast("2.3.4a", "2.4.0a"));
        }
    }
}
