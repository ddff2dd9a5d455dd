using System;
using System.IO;
using DorroVik.Data;
using DorroVik.DataView.Tables;
using DorroVik.DefEquipamentos;
using DorroVik.Log;
using Xunit;

namespace DorroVik.Tests.Charts
{
    using Header = DorroVik.Log.Header;

    public class ComtradeExportTests
    {
        [Fact]
        public void A_waveform_is_written_as_one_cfg_and_dat_pair_per_run_of_valid_records()
        {
            var t0 = new DateTime(2024, 3, 1, 10, 0, 0);
            var obs = new WaveformObservation();
            obs.Headers.Add(new Header { Name = "tsNow", Position = 0, PositionInRawData = 0 });
            obs.Headers.Add(new Header { Name = "Va", Position = 1, PositionInRawData = 1 });
            obs.Headers.Add(new Header { Name = "Ia", Position = 2, PositionInRawData = 2 });
            void Row(int ms, float va, float ia, bool valid = true) =>
                obs.Records.Add(new LogRecord { TimeStamp = t0.AddMilliseconds(ms), IsValid = valid, Data = new object[] { t0.AddMilliseconds(ms), va, ia } });
            Row(0, 100f, 1.5f);
            Row(1, -50f, 2f);
            Row(2, 0f, 0f, valid: false);
            Row(3, 10f, 3f);
            var blob = new SuperBlob(ObservationType.Waveform) { EquipmentDescription = { Equipamento = new EquipDesc { Name = "PQ700" } } };
            blob.Observations.Add(obs);
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                new ComtradeExport(blob).ToComtrade(Path.Combine(dir, "wave.dat"), "Station");

                string[] cfg = File.ReadAllLines(Path.Combine(dir, "wave0.cfg"));
                Assert.Equal("Station,PQ700,1999", cfg[0]);
                Assert.Equal("2,2A,0D", cfg[1]);
                Assert.StartsWith("1,Va,", cfg[2]);
                Assert.StartsWith("2,Ia,", cfg[3]);
                Assert.Equal(new[] { "60", "1", "170,2", "01/03/2024,10:00:00.000000" }, new[] { cfg[4], cfg[5], cfg[6], cfg[7] });
                Assert.Equal("ASCII", cfg[9]);
                Assert.Equal(new[] { "1,0,100,1.5", "2,1000,-50,2" }, File.ReadAllLines(Path.Combine(dir, "wave0.dat")));
                Assert.Equal(new[] { "1,0,10,3" }, File.ReadAllLines(Path.Combine(dir, "wave1.dat")));
                Assert.False(File.Exists(Path.Combine(dir, "wave2.dat")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void An_upper_case_DAT_extension_still_gives_the_segment_its_own_cfg_beside_its_dat()
        {
            var t0 = new DateTime(2024, 3, 1, 10, 0, 0);
            var obs = new WaveformObservation();
            obs.Headers.Add(new Header { Name = "tsNow", Position = 0, PositionInRawData = 0 });
            obs.Headers.Add(new Header { Name = "Va", Position = 1, PositionInRawData = 1 });
            obs.Records.Add(new LogRecord { TimeStamp = t0, IsValid = true, Data = new object[] { t0, 100f } });
            obs.Records.Add(new LogRecord { TimeStamp = t0.AddMilliseconds(1), IsValid = true, Data = new object[] { t0.AddMilliseconds(1), -50f } });
            var blob = new SuperBlob(ObservationType.Waveform) { EquipmentDescription = { Equipamento = new EquipDesc { Name = "PQ700" } } };
            blob.Observations.Add(obs);
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                new ComtradeExport(blob).ToComtrade(Path.Combine(dir, "wave.DAT"), "Station");

                Assert.Equal("Station,PQ700,1999", File.ReadAllLines(Path.Combine(dir, "wave0.cfg"))[0]);
                Assert.Equal(new[] { "1,0,100", "2,1000,-50" }, File.ReadAllLines(Path.Combine(dir, "wave0.dat")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
