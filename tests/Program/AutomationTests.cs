using DorroVik.Automation;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Inputs;
using System;
using System.Linq;
using Xunit;
using AutomationFile = DorroVik.Automation.Automation;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.Program
{
    /// <summary>
    /// The meter's automation (its outputs, their categories and the alarms that drive them) as the
    /// automation pane loads and changes it, and its digital inputs, on the stand-in meter.
    /// </summary>
    [Collection("PnPAL")]
    public class AutomationTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;

        public AutomationTests()
        {
            _slave.Start();
            _meter = StandInMeter.Connect(_slave);
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
        }

        /// <summary>The meter's automation file, read as AutomationPane.LoadItems reads it.</summary>
        private AutomationFile Automation()
        {
            var automation = (AutomationFile)Utils.LoadXMLFile.GetDeserializedXML(_meter.GetCapabilityFullPath(EquipmentCapability.Automation), typeof(AutomationFile));
            automation.Equipment = _meter;
            return automation;
        }

        [Fact]
        public void A_relay_lists_the_alarms_that_drive_it_and_an_alarm_is_assigned_and_removed()
        {
            // The relay follows alarms; alarm 0 drives it (its bit 1), alarm 1 another output (bit 0).
            _slave.Holding[392] = 1;
            _slave.Holding[393] = 0b10;
            _slave.Holding[394] = 0b01;
            AutomationFile automation = Automation();

            automation.LoadInitialInfo();
            Output relay = automation.Outputs.Single();
            Assert.IsType<AlarmCategory>(relay.SelectedCategory);
            Category alarms = relay.Categories[1];
            Assert.Equal(new[] { 0 }, alarms.Elements.Select(x => x.ElementIndex));

            automation.CategoryEditors.Single().Elements[1].SetTargetToElement(relay);
            alarms.Elements.Single().RemoveElementFromTarget(relay);
            Assert.Equal(new ushort[] { 0, 0b11 }, new[] { _slave.Holding[393], _slave.Holding[394] });
        }

        [Fact]
        public void A_relay_category_that_the_file_lacks_stops_the_loading()
        {
            _slave.Holding[392] = 7;

            Assert.Throws<InvalidOperationException>(() => Automation().LoadInitialInfo());
        }

        [Fact]
        public void A_digital_input_counts_from_its_register_and_its_counter_is_reset()
        {
            var inputs = (DigitalInputs)Utils.LoadXMLFile.GetDeserializedXML(_meter.GetCapabilityFullPath(EquipmentCapability.DigitalInputs), typeof(DigitalInputs));
            inputs.Inputs.ForEach(x => x.Equip = _meter);
            // 2.5 as an IEEE float: the counter is rounded to even. The second input has no counter, the
            // third names a register that the meter lacks.
            _slave.Holding[364] = 0x4020;

            Assert.Equal(new int?[] { 2, 0, null }, inputs.Inputs.Select(x => x.IntegerCounter));
            ((BravazoInput)inputs.Inputs[0]).CounterResetAction();
            Assert.Equal(1, _slave.Holding[395]);
        }
    }
}
