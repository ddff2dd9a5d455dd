using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorroVik.Core;
using DorroVik.TimeOfUse;
using Xunit;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.TimeOfUse
{
    /// <summary>
    /// The holiday list of the main window's holiday tab (HolidayUI): written to an IMST500-type
    /// meter (equip/timeofuse/t500.xml: three holidays, two other days) and read back, and exported
    /// to and imported from a file.
    /// </summary>
    [Collection("PnPAL")]
    public class HolidayTests : IDisposable
    {
        private readonly Slave _slave = new Slave();
        private readonly Meter _meter;
        private readonly string _path = Path.GetTempFileName();

        public HolidayTests()
        {
            _slave.Start();
            _meter = StandInTouMeter.Connect(_slave, "t500.xml", "t500.xml");
        }

        public void Dispose()
        {
            _meter.Dispose();
            _slave.Dispose();
            File.Delete(_path);
        }

        private static Holiday Day(int month, int day, HolidayType type, string name = "")
        {
            return new Holiday { Day = new DateTime(2024, month, day), Type = type, Name = name };
        }

        [Fact]
        public void A_holiday_list_written_to_the_meter_reads_back_by_kind_in_this_year()
        {
            var holidays = new HolidayUI(_meter);
            holidays.HolidayDefinitions.Add(Day(12, 25, HolidayType.Holiday));
            holidays.HolidayDefinitions.Add(Day(2, 13, HolidayType.Other));
            holidays.HolidayDefinitions.Add(Day(11, 15, HolidayType.Holiday));

            Assert.True(holidays.SaveToEquip());
            // Month over day; unused slots are cleared.
            Assert.Equal(new ushort[] { 0x0C19, 0x0B0F, 0 }, _slave.Holding.Skip(2300).Take(3));
            Assert.Equal(new ushort[] { 0x020D, 0 }, _slave.Holding.Skip(2303).Take(2));

            var reread = new HolidayUI(_meter);
            Assert.True(reread.LoadFromEquip());
            int year = DateTime.Now.Year;
            Assert.Equal(new[] { (0u, new DateTime(year, 12, 25), HolidayType.Holiday), (1u, new DateTime(year, 11, 15), HolidayType.Holiday), (0u, new DateTime(year, 2, 13), HolidayType.Other) },
                reread.HolidayDefinitions.Select(h => (h.Index, h.Day, h.Type)));
        }

        [Fact]
        public void A_29_February_on_the_meter_reads_back_in_a_leap_year_and_is_written_back_as_it_was()
        {
            _slave.Holding[2300] = 0x021D;

            var holidays = new HolidayUI(_meter);
            Assert.True(holidays.LoadFromEquip());
            DateTime day = Assert.Single(holidays.HolidayDefinitions).Day;
            Assert.Equal((2, 29), (day.Month, day.Day));
            Assert.True(day.Year >= DateTime.Now.Year);

            Assert.True(holidays.SaveToEquip());
            Assert.Equal(0x021D, _slave.Holding[2300]);
        }

        [Fact]
        public void A_day_of_both_kinds_or_more_holidays_than_slots_is_refused_and_nothing_is_written()
        {
            var holidays = new HolidayUI(_meter);
            holidays.HolidayDefinitions.Add(Day(12, 25, HolidayType.Holiday));
            holidays.HolidayDefinitions.Add(Day(12, 25, HolidayType.Other));
            Assert.False(holidays.SaveToEquip());

            holidays.HolidayDefinitions.RemoveAt(1);
            foreach (int day in new[] { 1, 2, 3 })
                holidays.HolidayDefinitions.Add(Day(1, day, HolidayType.Holiday));
            Assert.False(holidays.SaveToEquip());

            Assert.True(_slave.Holding.Skip(2300).Take(5).All(w => w == 0));
        }

        [Fact]
        public void The_days_of_a_BRAVAZO_meter_are_read_from_its_two_tables()
        {
            using (Meter bravazo = StandInTouMeter.Connect(_slave, "tou.xml", "bravazo.xml"))
            {
                // Day over month in BCD, then the year from 2000: an other day in the first table, a holiday in the second.
                _slave.Holding[1200] = 0x1302;
                _slave.Holding[1201] = 0x24;
                _slave.Holding[1210] = 0x2512;
                _slave.Holding[1211] = 0x24;

                var holidays = new HolidayUI(bravazo);
                Assert.True(holidays.LoadFromEquip());
                Assert.Equal(new[] { (new DateTime(2024, 2, 13), HolidayType.Other), (new DateTime(2024, 12, 25), HolidayType.Holiday) },
                    holidays.HolidayDefinitions.Select(h => (h.Day, h.Type)));
            }
        }

        [Fact]
        public void An_IMS_meter_gets_as_many_holidays_as_it_holds_from_slot_5_on()
        {
            using (Meter ims = StandInTouMeter.Connect(_slave, "ims.xml", "ims.xml"))
            {
                // The meter's slot is chosen at 3200 (equip/timeofuse/ims.xml: five other days, then three holidays).
                var days = new Dictionary<int, int>();
                _slave.Written = address => { if (address == 3201) days[_slave.Holding[3200]] = _slave.Holding[3201]; };
                var holidays = new HolidayUI(ims);
                foreach (int day in new[] { 1, 2, 3 })
                    holidays.HolidayDefinitions.Add(Day(1, day, HolidayType.Holiday));

                Assert.True(holidays.SaveToEquip());
                Assert.Equal(new[] { 1, 2, 3 }, new[] { 5, 6, 7 }.Select(slot => days.TryGetValue(slot, out int written) ? written : 0));
            }
        }

        [Fact]
        public void An_exported_holiday_list_imports_with_its_days_kinds_and_names()
        {
            var holidays = new HolidayUI();
            holidays.HolidayDefinitions.Add(new Holiday { Index = 0, Day = new DateTime(2024, 12, 25), Type = HolidayType.Holiday, Name = "Natal" });
            holidays.HolidayDefinitions.Add(new Holiday { Index = 1, Day = new DateTime(2024, 2, 13), Type = HolidayType.Other, Name = "Carnaval" });
            Assert.True(holidays.Export(_path));

            var imported = new HolidayUI();
            imported.HolidayDefinitions.Add(new Holiday());
            Assert.True(imported.Import(_path));
            Assert.Equal(holidays.HolidayDefinitions.Select(h => (h.Index, h.Day, h.Type, h.Name)), imported.HolidayDefinitions.Select(h => (h.Index, h.Day, h.Type, h.Name)));
            Assert.False(imported.Import(_path + ".missing"));
        }
    }
}
