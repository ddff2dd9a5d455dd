using System;
using DorroVik;
using DorroVik.Data;
using DorroVik.Log;
using PluginStatisticalAnalysis;
using Xunit;

namespace DorroVik.Tests.StatisticalAnalysis
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// What the chart tab and MinMaxAvgChartView take from a blob through ChartLogic: the
    /// quantities with a minimum, an average and a maximum column, and their values.
    /// </summary>
    public class MinMaxAvgChartTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 10, 0, 0);

        // Header code fields: the value type in bits 32-37, the unit in bits 19-24, the phase in bits 43-48.
        private const ulong Min = 8UL << 32, Max = 9UL << 32, Volts = 6UL << 19, Amps = 7UL << 19, PhaseB = 2UL << 43;

        private static SuperBlob Blob(ObservationBase obs, params (string Name, ulong Code)[] columns)
        {
            obs.Headers.Add(new Header { Name = "tsNow", HexValue = (1UL << 19) | (32UL << 32), Position = 0, PositionInRawData = 0 });
            for (int i = 0; i < columns.Length; i++)
                obs.Headers.Add(new Header { Name = columns[i].Name, HexValue = columns[i].Code, Position = i + 1, PositionInRawData = i + 1 });
            for (int row = 0; row < 2; row++)
            {
                var data = new object[columns.Length + 1];
                data[0] = T0.AddMinutes(10 * row);
                for (int i = 0; i < columns.Length; i++)
                    data[i + 1] = 200f + 10 * i + row;
                obs.Records.Add(new LogRecord { TimeStamp = T0.AddMinutes(10 * row), IsValid = true, Data = data });
            }
            var blob = new SuperBlob(obs.ObservationType);
            blob.Observations.Add(obs);
            return blob;
        }

        [Fact]
        public void A_quantity_with_minimum_average_and_maximum_columns_is_charted_under_its_name()
        {
            // Va has its three columns; the power factor's are named "False" (hidden); Ib has no maximum.
            var logic = new ChartLogic(Blob(new MeasureObservation(),
                ("MaxVaN", Volts | Max), ("AvgVaN", Volts), ("MinVaN", Volts | Min),
                ("MinPFa", Min), ("AvgPFa", 0), ("MaxPFa", Max),
                ("MinIb", Amps | PhaseB | Min), ("AvgIb", Amps | PhaseB)));

            CompleteHeaders va = Assert.Single(logic.Headers);
            Assert.Equal(new[] { "MinVaN", "AvgVaN", "MaxVaN" }, new[] { va.min.Name, va.avg.Name, va.max.Name });
            Assert.Equal("INSTANTANEAS_TensaoFaseA".StringLocalizavel(), Assert.Single(logic.GetHeaderNames()));
            Assert.Equal(new object[] { 220f, 221f }, logic.HeaderValues(va.min.Name));
            Assert.Equal(new object[] { T0, T0.AddMinutes(10) }, logic.HeaderValues("tsNow"));
            Assert.Equal(tagquantityunits.ID_QU_VOLTS, logic.GetQuantity(va.avg.Name));
        }

        [Fact]
        public void A_complete_quantity_without_a_name_in_the_table_is_left_out_of_the_list()
        {
            var logic = new ChartLogic(Blob(new MeasureObservation(),
                ("MinThdB", PhaseB | Min), ("AvgThdB", PhaseB), ("MaxThdB", PhaseB | Max),
                ("MaxVaN", Volts | Max), ("AvgVaN", Volts), ("MinVaN", Volts | Min)));

            Assert.Equal("MinVaN", Assert.Single(logic.Headers).min.Name);
        }

        [Fact]
        public void A_blob_whose_current_observation_is_not_charted_is_refused()
        {
            Assert.Throws<FormatException>(() => new ChartLogic(Blob(new DisturbancesObservation(), ("MinVaN", Volts | Min))));
        }
    }
}
