using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DorroVik.Data;
using DorroVik.Log;
using Xunit;

namespace DorroVik.Tests.Log
{
    /// <summary>
    /// The IMS conversion wizard's job, as its second page runs it: a P300 IMS file that the test
    /// writes (comments ending in the serial number, the fixed header, then records of a time stamp
    /// and the voltage block) turned into a blob by BlobFromIMS, with header names from a table the
    /// test writes in the layout of equip/memory/mem_imsP300.
    /// </summary>
    public class ImsConversionTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2019, 11, 4, 9, 30, 0);
        private readonly string _ims = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ims");
        private readonly string _headers = Path.GetTempFileName();
        private readonly string _headersPath = Utils.EnderecoMemoriaP300;
        private readonly string _p600HeadersPath = Utils.EnderecoMemoriaP600;

        public void Dispose()
        {
            Utils.EnderecoMemoriaP300 = _headersPath;
            Utils.EnderecoMemoriaP600 = _p600HeadersPath;
            File.Delete(_ims);
            File.Delete(_headers);
        }

        private static byte[] BigEndian(byte[] bytes)
        {
            return BitConverter.IsLittleEndian ? bytes.Reverse().ToArray() : bytes;
        }

        /// <summary>
        /// A record: hour, minute, second, day, month, year from 2000 and quarter seconds (10
        /// bytes), three phase voltages in tenths of a volt and the frequency word (hundredths of a
        /// hertz), padded to 20 bytes.
        /// </summary>
        private static byte[] Record(DateTime t, params short[] tenths)
        {
            return new byte[] { (byte)t.Hour, (byte)t.Minute, (byte)t.Second, (byte)t.Day, (byte)t.Month, (byte)(t.Year - 2000), 0, 0, 0, 0 }
                .Concat(tenths.SelectMany(v => BigEndian(BitConverter.GetBytes(v))))
                .Concat(BigEndian(BitConverter.GetBytes((short)6000))).Concat(new byte[2]).ToArray();
        }

        /// <summary>
        /// The header table of the meter's quantities: tsNow, then Q1 to Q(count - 1).
        /// </summary>
        private void WriteHeaderTable(int count)
        {
            File.WriteAllText(_headers, string.Join("\n", Enumerable.Range(0, count).Select(i => i == 0 ? "0,0x80021,Time,tsNow" : $"{i},0x{0x300028 + (i << 12):X},Q{i},Q{i}")));
        }

        /// <summary>
        /// The file's start: the description padded to 173 bytes and the serial number 1234567
        /// masked with 0xA5, then the header: the record count, the interval (240 quarters), the
        /// CT ratio (10 tenths), the PT ratio 1, the record size less one, the memory blocks and the
        /// area name, followed by padding zero bytes.
        /// </summary>
        private static byte[] FileStart(string description, int records, short recordSize, short blocks, string area, int padding)
        {
            return Encoding.ASCII.GetBytes(description.PadRight(173)).Concat(Encoding.ASCII.GetBytes("1234567").Select(b => (byte)(b ^ 0xA5)))
                .Concat(new byte[] { 0x0A })
                .Concat(BigEndian(BitConverter.GetBytes(records)))
                .Concat(BigEndian(BitConverter.GetBytes((short)240)))
                .Concat(BigEndian(BitConverter.GetBytes((short)10)))
                .Concat(BigEndian(BitConverter.GetBytes(1f)))
                .Concat(BigEndian(BitConverter.GetBytes(recordSize)))
                .Concat(BigEndian(BitConverter.GetBytes(blocks)))
                .Concat(Encoding.ASCII.GetBytes(area)).Concat(new byte[padding]).ToArray();
        }

        [Fact]
        public void A_p300_file_converts_to_a_blob_of_its_measures()
        {
            WriteHeaderTable(150);
            Utils.EnderecoMemoriaP300 = _headers;
            // Memory blocks: voltage; after the area name: star connection.
            byte[] start = FileStart("Survey of feeder 2", 2, 19, 256, "FEEDER02", 7);
            File.WriteAllBytes(_ims, start.Concat(Record(T0, 2200, 2210, 2220)).Concat(Record(T0.AddMinutes(1), 2230, 2240, 2250)).ToArray());

            var ims = new BlobFromIMS(BlobFromIMS.Target.P300, _ims);
            ims.GerarBlb();

            SuperBlob blob = ims.Blob;
            Assert.Equal("Survey of feeder 2", blob.Description);
            Assert.Equal("FEEDER02", blob.AreaName);
            Assert.Equal(1234567, blob.SerialNumber);
            Assert.Equal(240, blob.EquipmentDescription.Equipamento.ID);
            ObservationBase obs = Assert.IsType<MeasureObservation>(blob.Observations.Single());
            Assert.Equal(60f, obs.LogInterval);
            Assert.Equal(new[] { T0, T0.AddMinutes(1) }, obs.Records.Select(r => r.TimeStamp));
            Assert.Equal(new object[] { 220f, 221f, 222f, 221f, 60f }, obs.Records[0].Data.Skip(1).Take(5));
            Assert.Equal(new object[] { 223f, 224f, 225f }, obs.Records[1].Data.Skip(1).Take(3));
        }

        [Fact]
        public void A_p300_file_gives_its_outages_day_first_on_a_month_first_machine()
        {
            WriteHeaderTable(150);
            Utils.EnderecoMemoriaP300 = _headers;
            // Memory blocks: voltage; after the area name: star connection.
            byte[] start = FileStart("Survey of feeder 2", 1, 19, 256, "FEEDER02", 7);
            // The outage table after the records: 20 slots of start and end as day, month, hour,
            // minute, second; here 4 November 09:40:00 to 09:45:30.
            byte[] outages = new byte[] { 4, 11, 9, 40, 0, 4, 11, 9, 45, 30 }.Concat(new byte[190]).ToArray();
            File.WriteAllBytes(_ims, start.Concat(Record(T0, 2200, 2210, 2220)).Concat(outages).ToArray());
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var ims = new BlobFromIMS(BlobFromIMS.Target.P300, _ims);
                ims.GerarBlb();

                ObservationBase outage = Assert.Single(ims.Blob.Observations.OfType<DisturbancesObservation>());
                LogRecord record = Assert.Single(outage.Records);
                Assert.Equal(new DateTime(2019, 11, 4, 9, 40, 0), record.TimeStamp);
                Assert.Equal(330f, record.Data[3]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void A_p600_file_logging_power_without_power_factor_keeps_its_reactive_power()
        {
            WriteHeaderTable(60);
            Utils.EnderecoMemoriaP600 = _headers;
            // Memory blocks: power; after the area name: clamp, scale, star connection.
            byte[] start = FileStart("Survey of feeder 3", 1, 35, 16384, "FEEDER03", 13);
            // Active then reactive power of each phase in kW and kvar, padded to the block's 26 bytes.
            byte[] power = new[] { 3f, 4f, 6f, 4f, 3f, 8f }.SelectMany(v => BigEndian(BitConverter.GetBytes(v))).Concat(new byte[2]).ToArray();
            byte[] record = new byte[] { (byte)T0.Hour, (byte)T0.Minute, (byte)T0.Second, (byte)T0.Day, (byte)T0.Month, (byte)(T0.Year - 2000), 0, 0, 0, 0 }.Concat(power).ToArray();
            File.WriteAllBytes(_ims, start.Concat(record).ToArray());

            var ims = new BlobFromIMS(BlobFromIMS.Target.P600, _ims);
            ims.GerarBlb();

            ObservationBase obs = Assert.IsType<MeasureObservation>(ims.Blob.Observations.Single());
            // Active, reactive and apparent power of each phase, then their totals.
            Assert.Equal(new object[] { 3000f, 4000f, 6000f, 4000f, 3000f, 8000f, 5000f, 5000f, 10000f, 13000f, 15000f, 20000f },
                obs.Records.Single().Data.Skip(1));
        }
    }
}
