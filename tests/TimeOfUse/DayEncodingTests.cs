using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DorroVik.TimeOfUse;
using DorroVik.TimeOfUse.IMS;
using Xunit;

namespace DorroVik.Tests.TimeOfUse
{
    /// <summary>
    /// The rules beneath the time-of-use programme: day masks, the IMS day numbering, the next
    /// weekday, range validity, overlap resolution and the XML form of ranges.
    /// </summary>
    public class DayEncodingTests
    {
        [Fact]
        public void Days_encode_as_one_bit_each_and_decode_without_the_bits_above_them()
        {
            Assert.Equal(0b1_1000_0001, new List<ExtendedDayOfWeek> { ExtendedDayOfWeek.Sunday, ExtendedDayOfWeek.Holiday, ExtendedDayOfWeek.Holiday2, ExtendedDayOfWeek.Sunday }.GetDaysOfWeekInt());
            Assert.Equal(new List<ExtendedDayOfWeek> { ExtendedDayOfWeek.Monday, ExtendedDayOfWeek.Saturday, ExtendedDayOfWeek.Holiday },
                ((int?)(0b0_1100_0010 | (2 << 14))).GetDaysOfWeek());
            Assert.Empty(((int?)null).GetDaysOfWeek());
        }

        [Fact]
        public void Week_days_map_to_their_extended_days_and_a_missing_day_is_a_holiday()
        {
            Assert.Equal(ExtendedDayOfWeek.Wednesday, ((DayOfWeek?)DayOfWeek.Wednesday).ToExtendedDOW());
            Assert.Equal(ExtendedDayOfWeek.Holiday, ((DayOfWeek?)null).ToExtendedDOW());
            Assert.Equal(DayOfWeek.Saturday, ExtendedDayOfWeek.Saturday.ToRegularDOW());
            Assert.Null(ExtendedDayOfWeek.Holiday2.ToRegularDOW());
        }

        [Fact]
        public void The_IMS_day_numbering_holds_every_day_but_the_second_alternative_day()
        {
            foreach (ExtendedDayOfWeek day in Enum.GetValues(typeof(ExtendedDayOfWeek)))
                Assert.Equal(day != ExtendedDayOfWeek.Holiday2, extendedDOW_IMSExtensions.ReverseMapDict.ContainsKey(day));
            Assert.Equal(extendedDOW_IMS.Holiday, extendedDOW_IMSExtensions.ReverseMapDict[ExtendedDayOfWeek.Holiday]);
        }

        [Fact]
        public void A_season_mask_shows_as_one_box_per_season_and_the_boxes_give_the_mask_back()
        {
            var converter = new SeasonSelectedToSeasonMaskConverter();

            Assert.Equal(new[] { true, false, true, false }, converter.Convert((int?)0b10101, null, 4, null));
            Assert.Equal(new bool[3], converter.Convert(null, null, 3, null));
            Assert.Equal(0b101, converter.ConvertBack(new[] { true, false, true }, null, null, null));
        }

        [Theory]
        [InlineData(DayOfWeek.Monday, false, 20)]
        [InlineData(DayOfWeek.Wednesday, false, 15)]
        [InlineData(DayOfWeek.Wednesday, true, 22)]
        public void The_next_weekday_starts_at_midnight(DayOfWeek day, bool addOneWeek, int expectedDay)
        {
            // 15 May 2024 is a Wednesday.
            Assert.Equal(new DateTime(2024, 5, expectedDay), new DateTime(2024, 5, 15, 15, 30, 0).Next(day, addOneWeek));
        }

        [Fact]
        public void A_day_definition_needs_days_a_forward_year_span_and_non_empty_ranges()
        {
            var definition = new DayDefinition(new[] { ExtendedDayOfWeek.Monday });
            definition.Ranges.Add(new DayRange { Start = TimeSpan.FromHours(8), Stop = DayRange.EndOfDay });
            Assert.True(definition.IsValid());

            definition.Ranges.Add(new DayRange { Start = TimeSpan.FromHours(8), Stop = TimeSpan.FromHours(8) });
            Assert.False(definition.IsValid());
            Assert.False(new DayDefinition { YearStart = TimeSpan.FromDays(200), YearEnd = TimeSpan.FromDays(100), DaysOfWeek = { ExtendedDayOfWeek.Monday } }.IsValid());
            Assert.False(new DayDefinition().IsValid());
        }

        [Fact]
        public void A_range_of_the_same_rate_that_overlaps_or_touches_is_merged_into_the_new_one()
        {
            var morning = new DayRange { Start = TimeSpan.FromHours(8), Stop = TimeSpan.FromHours(12) };
            var evening = new DayRange { Start = TimeSpan.FromHours(14), Stop = TimeSpan.FromHours(18) };
            var night = new DayRange { Start = TimeSpan.FromHours(20), Stop = TimeSpan.FromHours(22) };
            var ranges = new List<DayRange> { morning, evening, night };
            var drawn = new DayRange { Start = TimeSpan.FromHours(10), Stop = TimeSpan.FromHours(14) };

            Assert.True(DayDefinition.SolveOverlaps(drawn, ranges));

            Assert.Equal(new[] { night }, ranges);
            Assert.Equal((TimeSpan.FromHours(8), TimeSpan.FromHours(18)), (drawn.Start, drawn.Stop));
            Assert.False(DayDefinition.SolveOverlaps(new DayRange { Start = TimeSpan.FromHours(1), Stop = TimeSpan.FromHours(2) }, ranges));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(59)]
        [InlineData(60)]
        [InlineData(365)]
        public void A_year_span_day_shown_as_text_reads_back_as_the_same_day(int day)
        {
            object text = Utils.cvtDaysInYearToText.Convert(TimeSpan.FromDays(day), typeof(string), null, CultureInfo.InvariantCulture);

            Assert.Equal(TimeSpan.FromDays(day), Utils.cvtDaysInYearToText.ConvertBack(text, typeof(TimeSpan), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void Ranges_and_year_spans_are_kept_as_durations_and_the_end_of_day_reads_back_as_24_00()
        {
            var definition = new DayDefinition(new[] { ExtendedDayOfWeek.Sunday, ExtendedDayOfWeek.Holiday })
            {
                YearStart = TimeSpan.FromDays(31),
                SeasonMask = 3
            };
            definition.Ranges.Add(new DayRange { Start = new TimeSpan(17, 30, 0), Stop = DayRange.EndOfDay, RateID = 2 });
            var serializer = new XmlSerializer(typeof(DayDefinition));
            var text = new StringWriter();
            serializer.Serialize(text, definition);

            Assert.Contains("<YearStart>P31D</YearStart>", text.ToString());
            Assert.Contains("<End>P1D</End>", text.ToString());
            var loaded = (DayDefinition)serializer.Deserialize(new StringReader(text.ToString().Replace("<YearStart>P31D</YearStart>", "<YearStart />")));
            Assert.Equal((TimeSpan.Zero, TimeSpan.FromDays(365), 3), (loaded.YearStart, loaded.YearEnd, loaded.SeasonMask));
            Assert.Equal(definition.DaysOfWeek, loaded.DaysOfWeek);
            DayRange range = Assert.Single(loaded.Ranges);
            Assert.Equal((new TimeSpan(17, 30, 0), DayRange.EndOfDay, 2), (range.Start, range.Stop, range.RateID));
        }
    }
}
