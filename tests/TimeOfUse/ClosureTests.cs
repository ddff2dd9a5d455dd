using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DorroVik.Closure;
using DorroVik.Closure.Data;
using DorroVik.Core;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.TimeOfUse
{
    /// <summary>
    /// The billing closure (self-read) of the main window's closure tab: an IMST500-type closure
    /// definition (equip/closure/t500.xml) written to the stand-in meter and read back through the
    /// handler that ClosureUI takes from it (ClosureUI's own copy of the data lives in a WPF
    /// control), a period closed on the meter, and a closure day's fields.
    /// </summary>
    [Collection("PnPAL")]
    public class ClosureTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;

        public ClosureTests()
        {
            _slave.Start();
            _meter = StandInTouMeter.Connect(_slave, "t500.xml", "t500.xml", "t500.xml");
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
        }

        [Fact]
        public void A_closure_definition_written_to_the_meter_reads_back_with_its_enabled_days_in_this_year()
        {
            ClosureDefinition definition = ClosureDefinition.ClosureDefinitionForEquip(_meter);
            var data = new ClosureData { IsEnabled = true };
            for (int month = 1; month <= 12; month++)
                data.Days.Add(new ClosureData.ClosureDataDay
                {
                    Index = month,
                    IsEnabled = month == 3 || month == 6,
                    DateSelfRead = new DateTime(2024, month, 10),
                    TimeSelfRead = new DateTime(2024, month, 10, 14, 30, 0)
                });

            Assert.True(definition.GetHandler().Write(_meter, data));
            // Month over day and hour over minute; a disabled slot is zero.
            Assert.Equal(new ushort[] { 0, 0, 0x030A, 0 }, _slave.Holding.Skip(2400).Take(4));
            Assert.Equal(0x0E1E, _slave.Holding[2414]);

            var back = new ClosureData();
            Assert.True(definition.GetHandler().Read(_meter, back));
            int year = DateTime.Now.Year;
            Assert.Equal(new[] { 3, 6 }, back.Days.Where(d => d.IsEnabled).Select(d => d.Index));
            Assert.Equal(new DateTime(year, 6, 10, 14, 30, 0), back.Days[5].TimeSelfRead);
            Assert.Equal(new DateTime(year, 1, 1), back.Days[0].DateSelfRead);
        }

        [Fact]
        public void A_period_is_closed_on_the_meter_only_where_the_definition_allows_it()
        {
            Assert.True(new ClosureUI(_meter).PerformClose());
            Assert.Equal(1, _slave.Holding[2440]);

            _slave.Holding[2440] = 0;
            IClosureHandler handler = ClosureDefinition.ClosureDefinitionForEquip(_meter).GetHandler();
            handler.Definition.HasManual = false;
            Assert.False(handler.PerformClosure(_meter));
            Assert.Equal(0, _slave.Holding[2440]);
        }

        [Fact]
        public void Day_hour_minute_and_time_of_day_each_change_only_their_part()
        {
            var day = new ClosureData.ClosureDataDay { Month = ClosureDataMonths.March };
            day.Day = 15;
            day.Hour = 14;
            day.Minute = 30;
            Assert.Equal(new TimeSpan(15, 14, 30, 0), day.Date);

            day.Day = 3;
            day.Time = new DateTime(2024, 7, 9, 6, 45, 0);
            Assert.Equal(new TimeSpan(3, 6, 45, 0), day.Date);
            Assert.Equal(new DateTime(2000, 1, 1, 6, 45, 0), day.Time);

            var text = new StringWriter();
            new XmlSerializer(typeof(ClosureData.ClosureDataDay)).Serialize(text, day);
            Assert.Contains("<Date>P3DT6H45M</Date>", text.ToString());
        }

        [Fact]
        public void An_exported_closure_imports_with_its_days_times_and_switch()
        {
            // The closure tab's export and import buttons write and read the closure through these.
            var data = new ClosureData { IsEnabled = false };
            data.SetDay(new ClosureData.ClosureDataDay { Month = ClosureDataMonths.May, Index = 5, IsEnabled = true, Date = new TimeSpan(20, 8, 15, 0) });
            string path = Path.GetTempFileName();
            try
            {
                data.Save(path);
                ClosureData back = ClosureData.LoadFromFile(path);

                Assert.False(back.IsEnabled);
                ClosureData.ClosureDataDay may = back.GetForMonth(ClosureDataMonths.May);
                Assert.Equal((5, true, new TimeSpan(20, 8, 15, 0)), (may.Index, may.IsEnabled, may.Date));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
