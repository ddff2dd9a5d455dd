using PnPAL;
using System;
using Xunit;

namespace DorroVik.Tests.PnPAL
{
    /// <summary>
    /// The conversions' cases that no test of the program's paths reaches: BCD bytes (a T160+'s serial number),
    /// dates (milliseconds in the high word, none before 1970, past 2038, an empty register) and swapped bytes.
    /// </summary>
    public class DataConversionHubTests
    {
        [Fact]
        public void BCD_bytes_are_read_most_significant_first()
        {
            Assert.Equal(12345678, DataConversionHub.ConvertFromBCD(new byte[] { 0x12, 0x34, 0x56, 0x78 }));
        }

        [Fact]
        public void Dates_count_seconds_since_1970_and_milliseconds_in_the_high_word()
        {
            var date = new DateTime(2024, 5, 15, 10, 30, 0, 250);
            Assert.Equal(date, DataConversionHub.LongHexToDateTime(date.DateTimeToLongHex()));
            Assert.Equal(0, DateTime.MinValue.DateTimeToHex());
            Assert.Equal(new DateTime(2106, 2, 7, 6, 28, 15), DataConversionHub.HexToDateTime((uint)0xFFFFFFFF));
            Assert.Equal(DateTime.MinValue, DataConversionHub.HexToDateTime((int?)null));
        }

        [Fact]
        public void A_swapped_word_exchanges_its_two_bytes()
        {
            Assert.Equal(0x3412, DataConversionHub.SwapBytes(0x1234));
        }
    }
}
