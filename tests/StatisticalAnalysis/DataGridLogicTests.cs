using System;
using DorroVik.Data;
using DorroVik.Log;
using PluginStatisticalAnalysis;
using Xunit;

namespace DorroVik.Tests.StatisticalAnalysis
{
    using Header = DorroVik.Log.Header;

    public class DataGridLogicTests
    {
        [Fact]
        public void A_blob_offers_one_vector_variable_per_numeric_column()
        {
            var time = new DateTime(2024, 3, 1, 10, 0, 0);
            var obs = new MeasureObservation();
            obs.Headers.Add(new Header { Name = "tsNow", PositionInRawData = 0 });
            obs.Headers.Add(new Header { Name = "AvgVaN", PositionInRawData = 1 });
            obs.Headers.Add(new Header { Name = "valid", PositionInRawData = 2 });
            obs.Records.Add(new LogRecord { TimeStamp = time, IsValid = true, Data = new object[] { time, 230.5f, new Utils.EnumObject() } });
            obs.Records.Add(new LogRecord { TimeStamp = time.AddMinutes(1), IsValid = true, Data = new object[] { time.AddMinutes(1), 229.25, new Utils.EnumObject() } });
            var blob = new SuperBlob(ObservationType.Measures);
            blob.Observations.Add(obs);

            Variable va = Assert.Single(new DataGridLogic(blob).GetVariables());
            Assert.Equal("AvgVaN", va.Label);
            Assert.Equal(new[] { 230.5f, 229.25f }, ((Vector<float>)va.Value).Values);
        }
    }
}
