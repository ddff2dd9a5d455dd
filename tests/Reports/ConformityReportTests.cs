using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.Properties;
using Xunit;

namespace DorroVik.Tests.Reports
{
    using Header = DorroVik.Log.Header;

    [Collection("Aneel settings")]
    public class ConformityReportTests
    {
        // Phase A against 220 V limits: adequate 202..231, precarious 191..202 and 231..233,
        // critical beyond. Values on a limit stay on the inner side of it.
        static readonly float[] PhaseA = { 220f, 202f, 231f, 201.9f, 191f, 232f, 233f, 190.9f, 233.1f, 225f };

        static SuperBlob VoltageBlob(float interval, float[] phaseA)
        {
            var columns = new[]
            {
                ("AvgVaN", "Van [V]", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN)),
                ("RecordValidation", "RecordValidation", 0UL),
            };
            return ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(interval, columns,
                phaseA.Select(v => new[] { v, 0f }).ToList()));
        }

        [Fact]
        public void Conformity_report_counts_each_range_and_its_transgression_indices_and_compensation()
        {
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            Aneel.Default.TabelaIndex = 0;

            var logic = new ConformityReportLogic(VoltageBlob(600, PhaseA));

            var counter = Assert.Single(logic.TableCounter);
            Assert.Equal(new float[] { 220f, 202f, 231f, 225f }, counter.Adequate.Select(x => (float)x.Value));
            Assert.Equal(new float[] { 201.9f, 191f, 232f, 233f }, counter.Precarious.Select(x => (float)x.Value));
            Assert.Equal(new float[] { 190.9f, 233.1f }, counter.Critical.Select(x => (float)x.Value));
            Assert.Equal(40.0, counter.DRP, 9);
            Assert.Equal(20.0, counter.DRC, 9);
            Assert.Equal(40.0, logic.GetIndicatorMax(0), 9);
            Assert.Equal(20.0, logic.GetIndicatorMax(1), 9);
            // (40 - 3) x 3 for DRP plus (20 - 0.5) x 3 for DRC with table 0.
            Assert.Equal(111 + 58.5, logic.GetCompensation(), 6);

            // 1 % steps of 2.2 V around 220 V: step 2 is 223.3 to 225.5 V, step -13 is 190.3 to
            // 192.5 V.
            Assert.Equal(41, logic.TableIndex.Count);
            Assert.Equal(new[] { 225f }, logic.TableIndex.Single(x => x.Index == 2).Values.Single().Values.Select(x => (float)x.Value));
            Assert.Equal(new[] { 191f, 190.9f }, logic.TableIndex.Single(x => x.Index == -13).Values.Single().Values.Select(x => (float)x.Value));
            Assert.Equal(PhaseA.Length, logic.TableIndex.Sum(x => x.Values.Single().Values.Count));
            Assert.False(logic.IsAneel);
        }

        [Fact]
        public void A_week_of_ten_minute_records_under_a_PRODIST_table_makes_a_PRODIST_report()
        {
            // Table 0 of csv/TabANEEL_pt.csv: 220/127 V.
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            Aneel.Default.TabelaIndex = 0;
            var week = Enumerable.Repeat(220f, 1008).ToArray();

            Assert.True(new ConformityReportLogic(VoltageBlob(600, week)).IsAneel);

            Aneel.Default.AdequateMinimum = 201;
            Assert.False(new ConformityReportLogic(VoltageBlob(600, week)).IsAneel);
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            Assert.False(new ConformityReportLogic(VoltageBlob(300, week)).IsAneel);
        }

        [Fact]
        public void Limits_in_percent_are_taken_from_the_nominal_voltage()
        {
            ReportFixture.VoltageLimits(220, 92, 105, 87, 106);
            Aneel.Default.ConfigureValuesMode = 0;

            Assert.Equal(202.4, ConformityReportLogic.AdequateMinimum, 9);
            Assert.Equal(231.0, ConformityReportLogic.AdequateMaximum, 9);
            Assert.Equal(191.4, ConformityReportLogic.PrecariousMinimum, 9);
            Assert.Equal(233.2, ConformityReportLogic.PrecariousMaximum, 9);
        }

        [Fact]
        public void An_empty_counter_has_no_transgression()
        {
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            var none = Enumerable.Empty<LimitValue>();
            var counter = new ConformityCounter(new Header { Name = "AvgVaN", HexValue = ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN) }, none, none, none);

            Assert.Equal(0.0, counter.DRP);
            Assert.Equal(0.0, counter.DRC);
        }

        [Theory]
        [InlineData(false, 19, "  19")]
        [InlineData(false, 20, " >20")]
        [InlineData(false, -25, " <-20")]
        [InlineData(true, -5, "0.95")]
        [InlineData(true, 25, ">1.20")]
        [InlineData(true, -25, "<0.80")]
        public void Index_labels_are_clamped_at_twenty_steps(bool perUnit, int index, string label)
        {
            Aneel.Default.PerUnit = perUnit;
            Assert.Equal(label, new ConformityIndex(index, 0).PrettyIndex.Replace(',', '.'));
        }
    }
}
