using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Log.SD.PQExportConverter;
using Xunit;

namespace DorroVik.Tests.Log
{
    /// <summary>
    /// The product and area headers of a log: their layout in a header file and the value each
    /// header type decodes to.
    /// </summary>
    public class HeaderTests
    {
        private const ulong FirmwareHeader = 9223372039071465632UL;
        private const ulong NominalFrequencyHeader = 9223899803610644639UL;

        [Fact]
        public void A_header_file_lays_the_values_out_one_after_another()
        {
            // A scalar four-byte integer, then a vector of three four-byte reals.
            ulong scalar = (2UL << 6) | 22UL;
            ulong vector = (3UL << 9) | (3UL << 6) | 40UL;
            byte[] file = BitConverter.GetBytes(scalar).Concat(BitConverter.GetBytes(vector)).ToArray();

            List<ProductHeader> headers = ExportUtils.LoadProductHeaderFile(file);

            Assert.Equal(new[] { 0, 4 }, headers.Select(x => x.StartPosition));
            Assert.Equal(new[] { 4, 12 }, headers.Select(x => x.Length));
        }

        [Fact]
        public void A_header_type_decodes_its_bytes_and_a_missing_one_gives_null()
        {
            var headers = new List<ProductHeader>
            {
                new ProductHeader { HexValue = FirmwareHeader, StartPosition = 0, Length = 4 },
                new ProductHeader { HexValue = NominalFrequencyHeader, StartPosition = 4, Length = 2 }
            };
            byte[] data = { 3, 1, 2, 0, 1, 0 };

            Assert.Equal("2.1.3", ExportUtils.GetHeaderInfo(data, headers, ProductHeaderType.Firmware));
            Assert.Equal(Quantities.NominalFrequency._60Hertz, ExportUtils.GetHeaderInfo(data, headers, ProductHeaderType.NominalFreq));
            Assert.Null(ExportUtils.GetHeaderInfo(data, headers, ProductHeaderType.SerialNo));
        }

        [Fact]
        public void The_samples_duration_is_the_stored_count_plus_one_and_leaves_the_bytes_as_they_were()
        {
            byte[] data = { 255, 0, 0, 0 };
            Func<byte[], object> duration = ProductAreaHeaderHandlers.Functions[ProductHeaderType.LogSamplesDuration];

            Assert.Equal(256, duration(data));
            Assert.Equal(new byte[] { 255, 0, 0, 0 }, data);
        }

        [Fact]
        public void Text_headers_drop_every_zero_byte()
        {
            Assert.Equal("AB", ProductAreaHeaderHandlers.Functions[ProductHeaderType.EquipName](new byte[] { 65, 0, 66, 0 }));
        }
    }
}
