using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DorroVik.Data;
using DorroVik.Log.SD.PQExportConverter;
using DorroVik.Tests.BlobRecovery;
using Xunit;

namespace DorroVik.Tests.Log
{
    /// <summary>
    /// The PQ export wizard's conversion, as its pages run it: the areas of a PQ export file of a
    /// meter of family 440 (equip/defs/pq.xml), one area converted and saved as a BLB.
    /// </summary>
    public class PQExportConversionTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2021, 5, 3, 8, 0, 0);
        private readonly string _blb = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".blb");
        private string _path;

        static PQExportConversionTests()
        {
            // The BLB surrogates, registered as MainWindow registers them at start.
            RuntimeHelpers.RunClassConstructor(typeof(Base.BlobFixture).TypeHandle);
        }

        public void Dispose()
        {
            File.Delete(_path);
            File.Delete(_blb);
        }

        private static (string, byte[])[] Area(string name, int records, params (string, byte[])[] dataFiles)
        {
            return new[]
            {
                (name + "\\AREA.INF", new byte[4]),
                (name + "\\AREA.HDR", new byte[0]),
                (name + "\\AREA.DAT", new byte[0]),
                (name + "\\OBS00.INF", PQExportFile.Inf(records, 600, 3)),
                (name + "\\OBS00.HDR", PQExportFile.Hdr(PQExportFile.TimeHeader, PQExportFile.VoltageHeader, PQExportFile.CurrentHeader))
            }.Concat(dataFiles).ToArray();
        }

        [Fact]
        public void An_area_converts_to_a_blb_whose_records_read_back_in_data_file_order()
        {
            byte[] records = PQExportFile.Records(2, T0, T0.AddMinutes(10), T0.AddMinutes(20));
            _path = PQExportFile.Write(440, PQExportFile.Product(1234567).Concat(Area("A1", 3,
                ("A1\\obs000001.dat", records.Skip(24).ToArray()), ("A1\\obs000000.dat", records.Take(24).ToArray()))).ToArray());

            Assert.Equal(new[] { "A1" }, PQExportConverter.CreateFileInformation(_path).AreaNames);
            using (var converter = new PQExportConverter(_path))
            {
                Assert.True(converter.StartConversion("A1"));
                Assert.Equal("A1_1234567.blb", converter.SuperBlobFileName);
                converter.SaveBlob(_blb);
            }

            SuperBlob blob = ProtoSerializer.ProtoOpen<SuperBlob>(_blb);
            Assert.Equal("A1", blob.AreaName);
            Assert.Equal("1234567", blob.ExtendedSerialNumber);
            ObservationBase obs = Assert.IsType<MeasureObservation>(blob.Observations.Single());
            Assert.Equal(new[] { "tsNow", "Voltage", "Current" }, obs.Headers.Select(h => h.Name));
            Assert.Equal(600f, obs.LogInterval);
            TimeSpan zone = ObservationTools.LocalTimeZoneInfo.TimeOffset;
            Assert.Equal(new[] { T0, T0.AddMinutes(10), T0.AddMinutes(20) }.Select(t => t + zone), obs.Records.Select(r => r.TimeStamp));
            Assert.Equal(new object[] { 100f, 101f, 102f }, obs.Records.Select(r => r.Data[1]));
            Assert.Equal(new object[] { 200f, 201f, 202f }, obs.Records.Select(r => r.Data[2]));
        }

        [Fact]
        public void A_meter_that_keeps_its_identity_at_fixed_offsets_of_the_product_file_is_found()
        {
            // The model at byte 208 and the firmware as four decimal digits at 240 ("0258" is 0x102, 0.1.2i).
            var product = new byte[244];
            BitConverter.GetBytes((ushort)440).CopyTo(product, 208);
            System.Text.Encoding.ASCII.GetBytes("0258").CopyTo(product, 240);
            _path = PQExportFile.Write(440, new[] { ("GERAL\\PRODUCT.HDR", new byte[0]), ("GERAL\\PRODUCT.DAT", product) }
                .Concat(Area("A1", 1, ("A1\\obs000000.dat", PQExportFile.Records(2, T0)))).ToArray());

            FileInformation info = PQExportConverter.CreateFileInformation(_path);

            Assert.Equal(440u, info.EquipInfo.ID);
            Assert.Equal(ObservationType.Measures, info.ObservationsInfo.Single().ObsInfo.ObservationType);
        }

        [Fact]
        public void An_area_whose_observations_hold_no_record_is_left_out()
        {
            _path = PQExportFile.Write(440, PQExportFile.Product(1).Concat(Area("A1", 0, ("A1\\obs000000.dat", new byte[0])))
                .Concat(Area("A2", 1, ("A2\\obs000000.dat", PQExportFile.Records(2, T0)))).ToArray());

            FileInformation info = PQExportConverter.CreateFileInformation(_path);

            Assert.Equal(new[] { "A2" }, info.AreaNames);
            Assert.Equal(new[] { "A2" }, info.ObservationsInfo.Select(x => x.AreaName));
        }

        [Fact]
        public void A_file_without_the_export_mark_is_refused()
        {
            _path = Path.GetTempFileName();
            File.WriteAllBytes(_path, new byte[64]);

            Assert.Throws<ArgumentException>(() => PQExportConverter.CreateFileInformation(_path));
        }
    }
}
