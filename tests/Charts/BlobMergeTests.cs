using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Tests.Base;
using DorroVik.tools.applications;
using Xunit;

namespace DorroVik.Tests.Charts
{
    public class BlobMergeTests
    {
        private static SuperBlob Log(TimeSpan shift)
        {
            ObservationBase obs = BlobFixture.Build(typeof(MeasureObservation));
            foreach (LogRecord record in obs.Records)
            {
                record.TimeStamp += shift;
                record.Data[0] = record.TimeStamp;
            }
            ulong logStarted = ProductAreaHeaderHandlers.Types.First(x => x.Value == ProductHeaderType.LogStarted).Key;
            var blob = new SuperBlob(ObservationType.Measures)
            {
                ProductAreaHeaders = new List<ProductHeaderData> { new ProductHeaderData(new ProductHeader { HexValue = logStarted }, obs.Records[0].TimeStamp) }
            };
            blob.Observations.Add(obs);
            return blob;
        }

        [Fact]
        public void Two_logs_of_a_meter_are_merged_in_time_order_into_a_new_file()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".blb");
            try
            {
                Assert.True(new BlobMergeLogic(new List<SuperBlob> { Log(TimeSpan.FromHours(1)), Log(TimeSpan.Zero) }, path).StartMerge());

                SuperBlob merged = ProtoSerializer.ProtoOpen<SuperBlob>(path);
                ObservationBase obs = merged.Observations.Single();
                DateTime t0 = BlobFixture.First;
                Assert.Equal(new[] { t0, t0.AddMinutes(1), t0.AddHours(1), t0.AddHours(1).AddMinutes(1) }, obs.Records.Select(x => x.TimeStamp));
                Assert.Equal(t0.AddHours(1).AddMinutes(1), obs.LastRegister);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void An_observation_only_the_earliest_log_has_keeps_its_own_records()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".blb");
            try
            {
                SuperBlob master = Log(TimeSpan.Zero);
                master.Observations.Add(BlobFixture.Build(typeof(HarmonicsObservation)));
                Assert.True(new BlobMergeLogic(new List<SuperBlob> { master, Log(TimeSpan.FromHours(1)) }, path).StartMerge());

                SuperBlob merged = ProtoSerializer.ProtoOpen<SuperBlob>(path);
                Assert.Equal(4, merged.GetObservation(ObservationType.Measures).Records.Count);
                BlobFixture.AssertRows(merged.GetObservation(ObservationType.Harmonics));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Logs_with_different_intervals_are_not_merged()
        {
            SuperBlob other = Log(TimeSpan.FromHours(1));
            other.Observations[0].LogInterval = 600;

            Assert.False(new BlobMergeLogic(new List<SuperBlob> { Log(TimeSpan.Zero), other }, Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".blb")).StartMerge());
        }
    }
}
