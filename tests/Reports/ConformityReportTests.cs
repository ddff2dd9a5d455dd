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
        public void Filtering_out_records_with_events_leaves_them_in_the_log_for_the_next_refresh()
        {
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            Aneel.Default.TabelaIndex = 0;
            var events = new[] { tagphase.ID_PHASE_AN, tagphase.ID_PHASE_BN, tagphase.ID_PHASE_CN }
                .Select(p => ("Events", "Events", ReportFixture.Code(p, 0, 0, 0)));
            var columns = new[] { ("AvgVaN", "Van [V]", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN)), ("RecordValidation", "RecordValidation", 0UL) }
                .Concat(events).ToList();
            // The second record, a momentary sag on phase A, reads 180 V.
            var rows = new[] { 0u, 2u, 0u }.Select((e, i) => new object[]
            {
                new[] { 220f, 180f, 225f }[i], 0f, new Utils.EnumObject { Valor = e }, new Utils.EnumObject { Valor = 0u }, new Utils.EnumObject { Valor = 0u },
            }).ToList();
            var obs = ReportFixture.Observation<MeasureObservation>(600, columns, rows);
            obs.Headers.Skip(3).ToList().ForEach(x => x.Type = typeof(MemoriaMassa.MemoriaMassaM500.RecordVoltageEvents));
            Aneel.Default.AllowFilterEventRecords = true;
            Aneel.Default.SelectedIndexFilterEventRecord = 1;
            try
            {
                var logic = new ConformityReportLogic(ReportFixture.Blob(obs));

                var counter = Assert.Single(logic.TableCounter);
                Assert.Equal(new[] { (220f, ReportFixture.Start), (225f, ReportFixture.Start.AddMinutes(20)) },
                    counter.Adequate.Select(x => ((float)x.Value, x.TimeStamp)));
                Assert.Empty(counter.Critical);

                Aneel.Default.AllowFilterEventRecords = false;
                logic.Refresh();

                Assert.Equal(new[] { 180f }, Assert.Single(logic.TableCounter).Critical.Select(x => (float)x.Value));
            }
            finally
            {
                Aneel.Default.AllowFilterEventRecords = false;
            }
        }

        [Fact]
        public void A_log_without_its_equipment_description_gets_a_conformity_report()
        {
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            Aneel.Default.TabelaIndex = 0;
            var blob = VoltageBlob(600, PhaseA);
            blob.EquipmentDescription.Equipamento = null;

            var area = new ConformityReportLogic(blob).AreaInfo.Rows.Select(x => x.Values.Single()).ToList();

            Assert.Equal((Utils.StringLocalizavel("REPORT_DadosNaoDisponiveis") + "  SN-77", "10"), (area[1], area[4]));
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
