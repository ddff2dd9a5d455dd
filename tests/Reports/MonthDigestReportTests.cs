using System;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.Properties;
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
    }
}
