using System;
using System.IO;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.Properties;
using DorroVik.Relatorios;
using Xunit;

namespace DorroVik.Tests.Reports
{
    [Collection("Aneel settings")]
    public class MonthDigestReportTests
    {
        [Fact]
        public void Monthly_digest_gives_each_week_of_1008_records_its_DRP_DRC_and_FD95()
        {
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            Aneel.Default.DisturbancesNominalVoltage = 0;
            var columns = new[]
            {
                ("AvgVaN", "Van", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN)),
                ("UnbAvgNeg", "Unb", ReportFixture.Code(0, tagquantitymeasured.ID_QM_VOLTAGE, tagvaluetype.ID_SERIES_VALUE_TYPE_AVG,
                    tagquantityunits.ID_QU_PERCENT, tagquantitycharacteristic.ID_QC_S2S1)),
            };
            // Week 1: 1008 records, 30 precarious (200 V) and 10 critical (185 V), unbalance
            // 0.00 % to 10.07 %. Week 2: 12 records, 3 precarious (232 V), unbalance 1 % to 12 %.
            var rows = Enumerable.Range(0, 1008)
                .Select(i => new[] { i < 30 ? 200f : i < 40 ? 185f : 220f, i * 0.01f })
                .Concat(Enumerable.Range(0, 12).Select(i => new[] { i < 3 ? 232f : 220f, i + 1f }))
                .ToList();
            var blob = ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(600, columns, rows));

            var logic = new MonthDigestReportLogic(blob);

            Assert.True(logic.HasVoltageConformity);
            Assert.True(logic.HasUnbalanceConformity);
            Assert.False(logic.HasFlickerConformity);
            Assert.False(logic.HasHarmonicsConformity);
            Assert.Equal(new[] { 3f, 30 * 100f / 1008, 25f }, logic.Drp.Take(3));
            Assert.Equal(new[] { 0.5f, 10 * 100f / 1008, 0f }, logic.Drc.Take(3));
            // Weeks without records have no indicator.
            Assert.True(float.IsNaN(logic.Drp[3]) && float.IsNaN(logic.Drc[4]));
            // FD95 drops the highest 5 %: the 52nd highest of 1008 values, the 2nd highest of 12.
            Assert.Equal(3f, logic.Fd95[0]);
            Assert.Equal(9.56f, logic.Fd95[1], 4);
            Assert.Equal(11f, logic.Fd95[2]);
            Assert.True(float.IsNaN(logic.Fd95[3]));
            Assert.Equal(new[] { 1008, 12, 0, 0 }, logic.WeekInfos.Select(x => x.ValidRecords));
            Assert.StartsWith(ReportFixture.Start.AddSeconds(600 * 1008).ToString(), logic.WeekInfos[1].Period);
            Assert.Equal("---", logic.WeekInfos[2].Period);
        }

        [Fact]
        public void Monthly_digest_needs_ten_minute_records()
        {
            var columns = new[] { ("AvgVaN", "Van", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN)) };
            var blob = ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(300, columns, new[] { new[] { 220f } }));

            Assert.Throws<InvalidOperationException>(() => new MonthDigestReportLogic(blob));
        }

        static ulong AveragePhase(tagphase phase, tagquantityunits unit, tagquantitycharacteristic characteristic)
        {
            return ReportFixture.Code(phase, tagquantitymeasured.ID_QM_VOLTAGE, tagvaluetype.ID_SERIES_VALUE_TYPE_AVG, unit, characteristic);
        }

        [Fact]
        public void Monthly_digest_of_a_delta_wiring_takes_the_flicker_and_THD_of_the_line_voltages()
        {
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            Aneel.Default.DisturbancesNominalVoltage = 0;
            Aneel.Default.ConnectionMode = (int)ConnectionType.Delta;
            var lines = new[] { tagphase.ID_PHASE_AB, tagphase.ID_PHASE_BC, tagphase.ID_PHASE_CA };
            var measures = ReportFixture.Observation<MeasureObservation>(600, new[] { ("AvgUab", "Uab", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AB)) },
                Enumerable.Range(1, 20).Select(i => new[] { 380f }).ToList());
            var flicker = ReportFixture.Observation<FlickerObservation>(600, lines
                .Select(p => ("Pst" + p, "Pst", AveragePhase(p, tagquantityunits.ID_QU_PERUNIT, tagquantitycharacteristic.ID_QC_FLKR_PST))).ToList(),
                Enumerable.Range(1, 20).Select(i => new[] { 0.1f * i, 0.5f, 0.6f }).ToList());
            var harmonics = ReportFixture.Observation<HarmonicsObservation>(600, lines
                .Select(p => ("Thd" + p, "THD", AveragePhase(p, tagquantityunits.ID_QU_PERCENT, tagquantitycharacteristic.ID_QC_TOTAL_THD))).ToList(),
                Enumerable.Range(1, 20).Select(i => new[] { i, 4f, 6f }).ToList());
            try
            {
                var logic = new MonthDigestReportLogic(ReportFixture.Blob(measures, flicker, harmonics));

                Assert.Equal((1.9f, 0.5f, 0.6f), (logic.Pst95[0].Va, logic.Pst95[0].Vb, logic.Pst95[0].Vc));
                Assert.Equal((19f, 4f, 6f), (logic.Dtt95[0].Va, logic.Dtt95[0].Vb, logic.Dtt95[0].Vc));
            }
            finally
            {
                Aneel.Default.ConnectionMode = (int)ConnectionType.Wye;
            }
        }

        [Fact]
        public void Monthly_digest_exports_each_weeks_indicators_with_their_limits_and_comments_as_csv()
        {
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            Aneel.Default.DisturbancesNominalVoltage = 0;
            // One week of twenty records: two precarious voltages (200 V), unbalance 1 % to 20 %,
            // Pst of phase A 0.1 to 2.0, THD of phase A 1 % to 20 %; phases B and C steady.
            var measures = ReportFixture.Observation<MeasureObservation>(600, new[]
            {
                ("AvgVaN", "Van", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN)),
                ("UnbAvgNeg", "Unb", AveragePhase(0, tagquantityunits.ID_QU_PERCENT, tagquantitycharacteristic.ID_QC_S2S1)),
            }, Enumerable.Range(1, 20).Select(i => new[] { i <= 2 ? 200f : 220f, i }).ToList());
            var flicker = ReportFixture.Observation<FlickerObservation>(600, new[] { tagphase.ID_PHASE_AN, tagphase.ID_PHASE_BN, tagphase.ID_PHASE_CN }
                .Select(p => ("Pst" + p, "Pst", AveragePhase(p, tagquantityunits.ID_QU_PERUNIT, tagquantitycharacteristic.ID_QC_FLKR_PST))).ToList(),
                Enumerable.Range(1, 20).Select(i => new[] { 0.1f * i, 0.5f, 0.5f }).ToList());
            var harmonics = ReportFixture.Observation<HarmonicsObservation>(600, new[] { tagphase.ID_PHASE_AN, tagphase.ID_PHASE_BN, tagphase.ID_PHASE_CN }
                .Select(p => ("Thd" + p, "THD", AveragePhase(p, tagquantityunits.ID_QU_PERCENT, tagquantitycharacteristic.ID_QC_TOTAL_THD))).ToList(),
                Enumerable.Range(1, 20).Select(i => new[] { i, 4f, 6f }).ToList());
            var path = Path.GetTempFileName();
            try
            {
                ReportExport.ExportMonthDigestCsv(ReportFixture.Blob(measures, flicker, harmonics), path,
                    new ReportExport.MonthDigestComments { VoltageSteady = "two \"low\" readings; checked" }, ";", "Client", "Unit 7");

                var lines = File.ReadAllLines(path);
                Assert.Contains("Cliente;Client — Unit 7", lines);
                Assert.Contains("Registros válidos;20", lines);
                var week1 = lines.SkipWhile(x => x != "## SEMANA 1").Take(25).ToList();
                Assert.Contains("Tensão em regime permanente;DRP (%);3.00;10.00;\"two \"\"low\"\" readings; checked\"", week1);
                Assert.Contains("Tensão em regime permanente;DRC (%);0.50;0.00;", week1);
                Assert.Contains("Desequilíbrio de tensão;FD95 (%);3.00;19.00;", week1);
                Assert.Contains("Flutuação de tensão;Pst95;Va;1.00;1.90;", week1);
                Assert.Contains("Flutuação de tensão;Pst95;Vb;1.00;0.50;", week1);
                Assert.Contains("Distorção harmônica de tensão;DTT95;Va;10.00;19.00;", week1);
                Assert.Contains("Distorção harmônica de tensão;DTTp95;Va;2.50;;", week1);
                Assert.Contains("Distorção harmônica de tensão;DTT95;Va;10.00;;", lines.SkipWhile(x => x != "## SEMANA 2"));
                Assert.Contains("FI;;;", lines);
                Assert.Single(lines, x => x.StartsWith("1;") && x.EndsWith(";20;20"));
                Assert.Contains("2;---;0;0", lines);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
