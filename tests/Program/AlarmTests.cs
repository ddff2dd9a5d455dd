using DorroVik.Alarm;
using DorroVik.Controls;
using DorroVik.Core;
using System;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// A meter's alarm slots read and written through the socket that the alarm screen gives
    /// families 266 and 273 (AlarmesM500), against the stand-in meter.
    /// </summary>
    [Collection("PnPAL")]
    public class AlarmTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;
        private readonly IAlarmes _alarms;

        public AlarmTests()
        {
            _slave.Start();
            _meter = StandInMeter.Connect(_slave);
            _alarms = (IAlarmes)Activator.CreateInstance(typeof(IAlarmes).Assembly.GetType("DorroVik.Alarm.AlarmesM500"));
            _alarms.Equip = _meter;
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
        }

        [Fact]
        public void An_alarm_written_to_a_slot_reads_back_from_the_meter()
        {
            _alarms.SetAlarmIndex(1);
            _alarms.SetParameter(7);
            _alarms.SetAction(2);
            _alarms.SetMinimum(1.5f);
            _alarms.SetMaximum(9.25f);
            _alarms.SetAlarmEnabled(true);

            Assert.Equal(new ushort[] { 1, 7, 2 }, new[] { _slave.Holding[302], _slave.Holding[303], _slave.Holding[304] });
            // The enabled flag is written inverted to the suppress register.
            Assert.Equal(0, _slave.Holding[307]);
            Assert.Equal(1.5f, _alarms.GetMinimumValue());
            Assert.Equal(9.25f, _alarms.GetMaximumValue());
            Assert.True(_alarms.IsAlarmEnabled());
        }

        [Fact]
        public void The_alarm_state_is_decoded_from_the_meter_registers()
        {
            _slave.Holding[301] = 3;
            _slave.Holding[307] = 1;
            _slave.Holding[308] = 1;
            _slave.Holding[300] = 2;
            _meter.Registers["alarmMinValue"].Value = global::PnPAL.DataConversionHub.FloatToHex(0.92f);
            _slave.Holding[305] = (ushort)PFType.c;

            Assert.Equal(3, _alarms.TotalAlarmes);
            Assert.False(_alarms.IsAlarmEnabled());
            Assert.True(_alarms.IsAlarmTriggered());
            Assert.True(_alarms.AreAlarmsEnabled());
            PowerFactor minimum = _alarms.GetMinimumFP();
            Assert.Equal(PFType.c, minimum.Characteristic);
            Assert.Equal(0.92f, minimum.Value, 3);
        }

        [Fact]
        public void Deleting_an_alarm_selects_its_slot_before_the_delete_flag()
        {
            _alarms.ApagarAlarme(2);
            _alarms.SetarTolerancia(5);

            Assert.Equal(2, _slave.Holding[302]);
            Assert.Equal(1, _slave.Holding[309]);
            Assert.Equal(5, _alarms.GetTolerancia());
        }

        [Theory]
        [InlineData(2, 3, 1, false)]
        [InlineData(2, 3, 0, true)]
        [InlineData(5, 3, 1, false)]
        public void A_relay_action_warns_unless_the_relay_follows_alarms(int action, int events, int mode, bool warns)
        {
            _meter.Registers["u32IORelayEvents0"].Value = events;
            _meter.Registers["u32IORelayMode0"].Value = mode;

            Assert.Equal(warns, _alarms.ModoAlarmeUnselected(action));
        }
    }
}
