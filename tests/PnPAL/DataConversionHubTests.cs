using PnPAL;
using System;
using Xunit;

namespace DorroVik.Tests.PnPAL
{
    public class DataConversionHubTests
    {
        [Fact]
        public void BCD_holds_one_decimal_digit_per_nibble()
        {
            Assert.Equal(0x1234, DataConversionHub.ConvertToBCD(1234));
            Assert.Equal(59, DataConversionHub.ConvertFromBCD(0x59));
            Assert.Equal(12345678, DataConversionHub.ConvertFromBCD(new byte[] { 0x12, 0x34, 0x56, 0x78 }));
        }

        [Fact]
        public void Floats_travel_as_their_IEEE_bits()
        {
            Assert.Equal(0x3FC00000, 1.5f.FloatToHex());
            Assert.Equal(1.5f, DataConversionHub.HexToFloat((object)0x3FC00000u));
            Assert.True(float.IsNaN(DataConversionHub.HexToFloat((int?)null)));
        }

        [Fact]
        public void Dates_count_seconds_since_1970_and_milliseconds_in_the_high_word()
        {
            var date = new DateTime(2024, 5, 15, 10, 30, 0, 250);
            Assert.Equal(1715769000, date.DateTimeToHex());
            Assert.Equal(date.AddMilliseconds(-250), ((int?)1715769000).HexToDateTime());
            Assert.Equal(date, DataConversionHub.LongHexToDateTime(date.DateTimeToLongHex()));
            Assert.Equal(0, DateTime.MinValue.DateTimeToHex());
            Assert.Equal(new DateTime(2106, 2, 7, 6, 28, 15), DataConversionHub.HexToDateTime((uint)0xFFFFFFFF));
            Assert.Equal(DateTime.MinValue, DataConversionHub.HexToDateTime((int?)null));
        }

        [Fact]
        public void Text_packs_characters_high_byte_first()
        {
            Assert.Equal(new[] { 0x4142, 0x4300 }, DataConversionHub.StringToHex("ABC", 2));
            Assert.Equal("C", DataConversionHub.HexToString(0x4300, 2));
            Assert.Equal("C\0", DataConversionHub.HexToStringWithNullCharacter(0x4300, 2));
            Assert.Equal("ABCD", DataConversionHub.HexToString(0x41424344, 4));
            Assert.Equal(0x3412, DataConversionHub.SwapBytes(0x1234));
        }
    }
}
