using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DorroVik.Core;
using DorroVik.TimeOfUse;
using DorroVik.TimeOfUse.Serialization;
using DorroVik.tools.tou;
using Xunit;
using static DorroVik.TimeOfUse.ExtendedDayOfWeek;
using Slave = ModbusSlave.ModbusSlave;

namespace DorroVik.Tests.TimeOfUse
{
    /// <summary>
    /// The time-of-use editor (TimeOfUseUI, as the main window's time-of-use tab opens it) reading
    /// and writing a programme through each model's handler on the stand-in meter, and saving it to
    /// a file: IMST500 (t500.xml), BRAVAZO (bravazo.xml on tou.xml's registers) and IMS (ims.xml).
    /// </summary>
    [Collection("PnPAL")]
    public class ProgrammeTests : IDisposable
    {
        private static readonly Tuple<bool?, HorosazonalErrors?> Written = Tuple.Create<bool?, HorosazonalErrors?>(true, null);

        private readonly Slave _slave = new Slave();
        private readonly List<Meter> _meters = new List<Meter>();
        private readonly string _path = Path.GetTempFileName();

        public ProgrammeTests()
        {
            _slave.Start();
        }

        public void Dispose()
        {
            _meters.ForEach(m => m.Dispose());
            _slave.Dispose();
            File.Delete(_path);
        }

        private Meter Connect(string map, string timeOfUse)
        {
            Meter meter = StandInTouMeter.Connect(_slave, map, timeOfUse);
            _meters.Add(meter);
            return meter;
        }

        private static DayRange Range(Rate rate, double fromHour, double toHour)
        {
            return new DayRange { Rate = rate, Start = TimeSpan.FromHours(fromHour), Stop = TimeSpan.FromHours(toHour) };
        }

        private static string Describe(DayDefinition day)
        {
            return string.Join(",", day.DaysOfWeek.OrderBy(d => d)) + " s" + day.SeasonMask + " d" + day.DaylightOption + " "
                + string.Join(" ", day.Ranges.OrderBy(r => r.Start).Select(r => r.Rate.Name + " " + r.Start.TotalHours + "-" + r.Stop.TotalHours));
        }

        [Fact]
        public void A_programme_and_its_seasons_written_to_the_meter_read_back_as_edited()
        {
            Meter meter = Connect("t500.xml", "t500.xml");
            var seasons = new SeasonsUI(meter);
            seasons.Seasons.Add(new Season { ID = 0, Name = "Verao", Start = new DateTime(2000, 12, 21), End = new DateTime(2000, 3, 20) });
            seasons.Seasons.Add(new Season { ID = 1, Name = "Inverno", Start = new DateTime(2000, 3, 21), End = new DateTime(2000, 12, 20) });
            Assert.True(seasons.SaveSeasonsToEquip());

            // As the tab opens: the meter's rates are read, then named and drawn by the user.
            var editor = new TimeOfUseUI(meter) { LoadSeasonDescriptors = seasons.LoadSeasonDescriptors };
            Assert.True(editor.LoadFromEquip());
            editor.Rates[0].Name = "Ponta";
            editor.Rates[1].Name = "Fora";
            var weekdays = new DayDefinition(new[] { Monday, Tuesday, Wednesday, Thursday, Friday }) { SeasonMask = 1, DaylightOption = 1 };
            weekdays.Ranges.Add(Range(editor.Rates[1], 0, 18));
            weekdays.Ranges.Add(Range(editor.Rates[0], 18, 21));
            weekdays.Ranges.Add(Range(editor.Rates[1], 21, 24));
            var weekend = new DayDefinition(new[] { Sunday, Saturday, ExtendedDayOfWeek.Holiday }) { SeasonMask = 3 };
            weekend.Ranges.Add(Range(editor.Rates[1], 0, 24));
            editor.DayDefinitions.Add(weekdays);
            editor.DayDefinitions.Add(weekend);

            Assert.Equal(Written, editor.SaveToEquip());
            // The peak's slot: rate, seasons, daylight option above the day bits, hour over minute.
            Assert.Equal(new ushort[] { 0, 1, (1 << 14) | 0b0111110, 18 << 8, 21 << 8 }, _slave.Holding.Skip(2105).Take(5));
            Assert.Equal(24 << 8, _slave.Holding[2114]);
            Assert.Equal(0b1100_0001, _slave.Holding[2117]);
            Assert.Equal((12 << 8) | 21, _slave.Holding[2208]);

            var reread = new TimeOfUseUI(meter) { LoadSeasonDescriptors = new SeasonsUI(meter).LoadSeasonDescriptors };
            Assert.True(reread.LoadFromEquip());
            Assert.Equal(new[] { "Verao", "Inverno" }, DayDefinitionSeasonSelection.Seasons.Select(s => s.Name));
            Assert.Equal(new[] { "Ponta", "Fora", "", "" }, reread.Rates.Select(r => r.Name));
            Assert.Equal(editor.DayDefinitions.Select(Describe), reread.DayDefinitions.Select(Describe));
        }

        [Fact]
        public void Overlapping_days_a_long_rate_name_or_a_missing_season_are_refused_before_the_meter()
        {
            var editor = new TimeOfUseUI(Connect("t500.xml", "t500.xml"));
            editor.Rates.Add(new Rate { ID = 0, Name = "Ponta" });
            editor.Rates.Add(new Rate { ID = 1, Name = "Fora" });
            var weekdays = new DayDefinition(new[] { Monday, Tuesday }) { SeasonMask = 1 };
            weekdays.Ranges.Add(Range(editor.Rates[0], 8, 12));
            var monday = new DayDefinition(new[] { Monday }) { SeasonMask = 1 };
            monday.Ranges.Add(Range(editor.Rates[1], 10, 14));
            editor.DayDefinitions.Add(weekdays);
            editor.DayDefinitions.Add(monday);
            Assert.Equal(HorosazonalErrors.DaysOverlapError, editor.SaveToEquip().Item2);

            editor.DayDefinitions.Remove(monday);
            editor.Rates[1].Name = "Fora Ponta";
            Assert.Equal(HorosazonalErrors.RateNameExceeded, editor.SaveToEquip().Item2);

            editor.Rates[1].Name = "Fora";
            weekdays.SeasonMask = 0;
            Assert.Equal(HorosazonalErrors.SeasonFieldNotSet, editor.SaveToEquip().Item2);

            Assert.True(_slave.Holding.Skip(2000).Take(300).All(w => w == 0));
        }

        [Fact]
        public void Days_overlapping_in_a_season_they_share_are_refused_before_the_meter()
        {
            var editor = new TimeOfUseUI(Connect("t500.xml", "t500.xml"));
            editor.Rates.Add(new Rate { ID = 0, Name = "Ponta" });
            editor.Rates.Add(new Rate { ID = 1, Name = "Fora" });
            var summer = new DayDefinition(new[] { Monday }) { SeasonMask = 1 };
            summer.Ranges.Add(Range(editor.Rates[0], 8, 12));
            var allYear = new DayDefinition(new[] { Monday }) { SeasonMask = 3 };
            allYear.Ranges.Add(Range(editor.Rates[1], 10, 14));
            editor.DayDefinitions.Add(summer);
            editor.DayDefinitions.Add(allYear);

            Assert.Equal(HorosazonalErrors.DaysOverlapError, editor.SaveToEquip().Item2);
            Assert.True(_slave.Holding.Skip(2000).Take(300).All(w => w == 0));
        }

        [Fact]
        public void A_BRAVAZO_programme_is_drawn_from_its_three_start_times_and_written_back_in_BCD()
        {
            _slave.Holding[1110] = 0x0006; // FPi from 06:00 (hour in the low byte)
            _slave.Holding[1112] = 0x3000; // FPc from 00:30 (minute in the high byte)
            _slave.Holding[1114] = 0x0018; // P from 18:00, for the meter's fixed three hours
            _slave.Holding[1115] = 0x45;   // its seconds are dropped
            var editor = new TimeOfUseUI(Connect("tou.xml", "bravazo.xml"));

            Assert.True(editor.LoadFromEquip());
            DayDefinition day = Assert.Single(editor.DayDefinitions);
            Assert.Equal("Monday,Tuesday,Wednesday,Thursday,Friday s d0 FPi 0-0.5 FPc 0.5-6 FPi 6-18 P 18-21 FPi 21-24", Describe(day));

            DayRange peak = day.Ranges.Single(r => r.Rate.Name == "P");
            peak.Start = new TimeSpan(17, 30, 0);
            peak.Stop = new TimeSpan(20, 30, 0);
            Assert.Equal(Written, editor.SaveToEquip());
            Assert.Equal(new ushort[] { 0x0006, 0, 0x3000, 0, 0x3017, 0 }, _slave.Holding.Skip(1110).Take(6));
        }

        [Fact]
        public void A_BRAVAZO_peak_to_midnight_leaves_no_empty_range()
        {
            _slave.Holding[1110] = 0x0005; // FPi from 05:00, before FPc
            _slave.Holding[1112] = 0x0006; // FPc from 06:00, so it runs to the peak
            _slave.Holding[1114] = 0x0021; // P from 21:00 to midnight
            var editor = new TimeOfUseUI(Connect("tou.xml", "bravazo.xml"));

            Assert.True(editor.LoadFromEquip());
            Assert.Equal("Monday,Tuesday,Wednesday,Thursday,Friday s d0 FPi 0-6 FPc 6-21 P 21-24", Describe(Assert.Single(editor.DayDefinitions)));
        }

        [Fact]
        public void An_IMS_rate_across_midnight_is_kept_as_one_negated_range_on_the_IMS_day_bits()
        {
            Meter meter = Connect("ims.xml", "ims.xml");
            var editor = new TimeOfUseUI(meter);
            var night = new Rate { Name = "Noturna" };
            editor.Rates.Add(night);
            var weekdays = new DayDefinition(new[] { Monday, Tuesday, Wednesday, Thursday, Friday, ExtendedDayOfWeek.Holiday })
            {
                YearStart = TimeSpan.FromDays(31),
                YearEnd = TimeSpan.FromDays(59)
            };
            weekdays.Ranges.Add(Range(night, 0, 6));
            weekdays.Ranges.Add(Range(night, 22, 24));
            editor.DayDefinitions.Add(weekdays);

            Assert.Equal(Written, editor.SaveToEquip());
            // Enabled, year days, minutes 06:00-22:00 negated, the week's days and the holiday, rate 0.
            Assert.Equal(new ushort[] { 1, 31, 59, 360, 1320, 0b1011_1110, 1, 0 }, _slave.Holding.Skip(3003).Take(8));

            var reread = new TimeOfUseUI(meter);
            Assert.True(reread.LoadFromEquip());
            Assert.Equal("Noturna", Assert.Single(reread.Rates).Name);
            DayDefinition back = Assert.Single(reread.DayDefinitions);
            Assert.Equal(Describe(weekdays), Describe(back));
            Assert.Equal((weekdays.YearStart, weekdays.YearEnd), (back.YearStart, back.YearEnd));
        }

        [Fact]
        public void An_IMS_rate_across_midnight_drawn_evening_first_is_negated_over_the_same_gap()
        {
            var editor = new TimeOfUseUI(Connect("ims.xml", "ims.xml"));
            var night = new Rate { Name = "Noturna" };
            editor.Rates.Add(night);
            var monday = new DayDefinition(new[] { Monday });
            monday.Ranges.Add(Range(night, 22, 24));
            monday.Ranges.Add(Range(night, 0, 6));
            editor.DayDefinitions.Add(monday);

            Assert.Equal(Written, editor.SaveToEquip());
            Assert.Equal(new ushort[] { 360, 1320 }, _slave.Holding.Skip(3006).Take(2));
        }

        [Fact]
        public void A_programme_the_meter_cannot_hold_is_reported_unwritten_and_the_meter_keeps_its_own()
        {
            // BRAVAZO: the peak lasts the meter's fixed three hours.
            _slave.Holding[1114] = 0x0018;
            var bravazo = new TimeOfUseUI(Connect("tou.xml", "bravazo.xml"));
            Assert.True(bravazo.LoadFromEquip());
            bravazo.DayDefinitions[0].Ranges.Single(r => r.Rate.Name == "P").Start = TimeSpan.FromHours(17);

            // IMS: one range slot for two ranges that don't meet at midnight.
            var ims = new TimeOfUseUI(Connect("ims.xml", "ims.xml"));
            var rate = new Rate { Name = "Unica" };
            ims.Rates.Add(rate);
            var monday = new DayDefinition(new[] { Monday });
            monday.Ranges.Add(Range(rate, 8, 12));
            monday.Ranges.Add(Range(rate, 14, 18));
            ims.DayDefinitions.Add(monday);

            var unwritten = Tuple.Create<bool?, HorosazonalErrors?>(false, HorosazonalErrors.ErrorOnSettingToEquip);
            Assert.Equal(unwritten, bravazo.SaveToEquip());
            Assert.Equal(unwritten, ims.SaveToEquip());
            Assert.Equal(new ushort[] { 0, 0, 0, 0, 0x0018, 0 }, _slave.Holding.Skip(1110).Take(6));
            Assert.True(_slave.Holding.Skip(3000).Take(19).All(w => w == 0));
        }

        [Fact]
        public void A_saved_programme_loads_with_its_rates_numbered_in_order_and_its_ranges_linked_to_them()
        {
            var editor = new TimeOfUseUI();
            editor.Rates.Add(new Rate { ID = 7, Name = "Ponta" });
            editor.Rates.Add(new Rate { ID = 3, Name = "Fora" });
            var weekdays = new DayDefinition(new[] { Monday, Friday }) { SeasonMask = 2, DaylightOption = 1 };
            weekdays.Ranges.Add(Range(editor.Rates[1], 0, 18));
            weekdays.Ranges.Add(Range(editor.Rates[0], 18, 24));
            editor.DayDefinitions.Add(weekdays);

            Assert.True(editor.Export(_path));
            Assert.Equal(new[] { 0, 1 }, editor.Rates.Select(r => r.ID));

            TimeOfUseSave loaded = TimeOfUseSave.LoadFromFile(_path);
            Assert.Equal(new[] { "Ponta", "Fora" }, loaded.Rates.Select(r => r.Name));
            DayDefinition day = Assert.Single(loaded.DayDefinitions);
            Assert.Equal(Describe(weekdays), Describe(day));
            Assert.Same(loaded.Rates[1], day.Ranges[0].Rate);
        }

        [Fact]
        public void A_programme_file_whose_range_names_no_rate_is_not_imported()
        {
            var editor = new TimeOfUseUI();
            var rate = new Rate { Name = "Ponta" };
            editor.Rates.Add(rate);
            var day = new DayDefinition(new[] { Monday });
            day.Ranges.Add(Range(rate, 18, 21));
            editor.DayDefinitions.Add(day);
            Assert.True(editor.Export(_path));
            File.WriteAllText(_path, File.ReadAllText(_path).Replace("<RateID>0</RateID>", "<RateID>5</RateID>"));

            Assert.False(editor.Import(_path));
            Assert.Same(rate, Assert.Single(editor.Rates));
            Assert.Same(day, Assert.Single(editor.DayDefinitions));
        }

        [Fact]
        public void The_rate_editor_keeps_a_copy_of_the_programme_linked_to_its_own_rates_for_cancel()
        {
            var rate = new Rate { ID = 4, Name = "Ponta" };
            var day = new DayDefinition(new[] { Monday });
            day.Ranges.Add(Range(rate, 18, 21));
            var programme = new TimeOfUseSave(new ObservableCollection<Rate> { rate }, new ObservableCollection<DayDefinition> { day });

            TimeOfUseSave copy = programme.Clone();
            rate.Name = "Editada";
            day.Ranges.Clear();

            Assert.Equal("Ponta", Assert.Single(copy.Rates).Name);
            Assert.Same(copy.Rates[0], Assert.Single(Assert.Single(copy.DayDefinitions).Ranges).Rate);
        }
    }
}
