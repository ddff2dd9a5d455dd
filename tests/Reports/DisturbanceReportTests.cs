using System;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.Properties;
using Xunit;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;

namespace DorroVik.Tests.Reports
{
    [Collection("Aneel settings")]
    public class DisturbanceReportTests
    {
        const uint Sag = 1, Swell = 2, Interruption = 3, Shortage = 4;
        const uint Van = 1, Vbn = 2, Vcn = 3;

        /// <summary>
        /// A disturbance log as an analyzer of ID 500 (PQ600 G4) records it: each event starts at its
        /// tsNow, seconds after Start, with its category, duration in seconds, level in volts, phase
        /// and level in per unit.
        /// </summary>
        internal static DisturbancesObservation Events(params (double at, uint type, float duration, float level, uint phase, float pu)[] events)
        {
            var columns = new[]
            {
                ("DistCatID", "DistCatID", 0UL), ("DistDuration", "DistDuration", 0UL), ("DistLevel", "DistLevel", 0UL),
                ("DistPhaseID", "DistPhaseID", 0UL), ("DistLevelPu", "DistLevelPu", 0UL),
            };
            var obs = ReportFixture.Observation<DisturbancesObservation>(1, columns, events.Select(e => new object[]
            {
                new Utils.EnumObject { Valor = e.type }, e.duration, e.level, new Utils.EnumObject { Valor = e.phase }, e.pu,
            }).ToList());
            for (int i = 0; i < events.Length; i++)
            {
                obs.Records[i].TimeStamp = ReportFixture.Start.AddMilliseconds(events[i].at * 1000);
                obs.Records[i].Data[0] = obs.Records[i].TimeStamp;
            }
            return obs;
        }

        static void DisturbanceSettings(bool byPhase, bool byTime)
        {
            var s = Aneel.Default;
            s.Limit30Days = s.FaltasIncluirInterrup = s.InterruptionAsSag = false;
            s.ConsiderarDisturbiosMaxTresMinutos = true;
            s.AggregateByPhase = byPhase;
            s.AggregateByTime = byTime;
            s.NominalVoltage = 220;
        }

        static SuperBlob StarEvents()
        {
            return ReportFixture.Blob(Events(
                (0, Sag, 0.5f, 150, Van, 0.68f),
                (0.2, Sag, 1f, 110, Vbn, 0.5f),
                (10, Sag, 0.3f, 176, Vcn, 0.8f),
                (60, Swell, 2f, 253, Vcn, 1.15f),
                (100, Interruption, 5f, 5, Van, 0.05f),
                (100.5, Interruption, 4.5f, 4, Vbn, 0.04f),
                (101, Interruption, 3.5f, 6, Vcn, 0.06f),
                (200, Shortage, 10f, 0, Van, 0f),
                (300, Sag, 240f, 180, Van, 0.82f)));
        }

        [Fact]
        public void Disturbance_report_drops_outages_and_long_events_and_joins_the_phases_of_one_event()
        {
            DisturbanceSettings(byPhase: true, byTime: false);

            var logic = new ANEELDisturbancesReportLogic(StarEvents());

            // Overlapping sags join over their span at the lowest level; a star connection keeps an
            // interruption that all three phases share, for the time they share it.
            Assert.Equal(new[]
            {
                (DisturbiosPQ600.Sag, 0.0, 1.2, 0.5f),
                (DisturbiosPQ600.Sag, 10.0, 0.3, 0.8f),
                (DisturbiosPQ600.Swell, 60.0, 2.0, 1.15f),
                (DisturbiosPQ600.Interruption, 101.0, 3.5, 0.04f),
            }, logic.Disturbances.Select(x => (x.Type.Value, (x.Start.Value - ReportFixture.Start).TotalSeconds, x.Duration.Value.TotalSeconds, x.QuantityLevelPU.Value)));
            Assert.Equal(220f, logic.Udin);
            Assert.Equal(110f, logic.MinimumSag(ANEELDisturbancePhase.Van, ANEELDisturbanceEventType.Momentary).QuantityLevel);
            Assert.Equal(253f, logic.MaximumSwell(ANEELDisturbancePhase.Vcn, ANEELDisturbanceEventType.Momentary).QuantityLevel);
            Assert.Equal(TimeSpan.FromSeconds(3.5), logic.MaximumInterruption(ANEELDisturbancePhase.Van, ANEELDisturbanceEventType.Temporary).Duration);
            Assert.Null(logic.MinimumSag(ANEELDisturbancePhase.Vbn, ANEELDisturbanceEventType.Temporary).Start);
        }

        [Fact]
        public void Time_aggregation_joins_events_of_one_kind_within_three_minutes_of_the_first()
        {
            DisturbanceSettings(byPhase: true, byTime: true);

            var logic = new ANEELDisturbancesReportLogic(StarEvents());

            var sag = Assert.Single(logic.Disturbances, x => x.Type == DisturbiosPQ600.Sag);
            Assert.Equal((ReportFixture.Start, TimeSpan.FromSeconds(1.2), 0.5f), (sag.Start.Value, sag.Duration.Value, sag.QuantityLevelPU.Value));
            Assert.Equal(3, logic.DisturbancesCount);
        }

        [Fact]
        public void A_star_interruption_lasts_from_the_latest_start_to_the_earliest_end()
        {
            DisturbanceSettings(byPhase: true, byTime: false);
            var blob = ReportFixture.Blob(Events(
                (0, Interruption, 10f, 5, Van, 0.05f),
                (1, Interruption, 4f, 4, Vbn, 0.04f),
                (2, Interruption, 6f, 6, Vcn, 0.06f)));

            var interruption = Assert.Single(new ANEELDisturbancesReportLogic(blob).Disturbances);

            Assert.Equal((ReportFixture.Start.AddSeconds(2), TimeSpan.FromSeconds(3)), (interruption.Start.Value, interruption.Duration.Value));
        }

        [Fact]
        public void A_phase_still_out_after_a_star_interruption_joins_the_next_one()
        {
            DisturbanceSettings(byPhase: true, byTime: false);
            var blob = ReportFixture.Blob(Events(
                (0, Interruption, 10f, 5, Van, 0.05f),
                (0, Interruption, 4f, 4, Vbn, 0.04f),
                (0, Interruption, 4f, 6, Vcn, 0.06f),
                (5, Interruption, 4f, 4, Vbn, 0.04f),
                (6, Interruption, 2f, 6, Vcn, 0.06f)));

            var logic = new ANEELDisturbancesReportLogic(blob);

            Assert.Equal(new[] { (0.0, 4.0), (6.0, 2.0) },
                logic.Disturbances.Select(x => ((x.Start.Value - ReportFixture.Start).TotalSeconds, x.Duration.Value.TotalSeconds)));
        }

        [Fact]
        public void Outage_report_lists_each_outage_with_its_start_and_duration()
        {
            var blob = ReportFixture.Blob(Events(
                (0, Sag, 0.5f, 150, Van, 0.68f),
                (30, Shortage, 90f, 0, Van, 0f),
                (3600, Interruption, 5f, 5, Van, 0.05f),
                (7200, Shortage, 1.5f, 0, Van, 0f)));

            var logic = new OutageReportLogic(blob);

            Assert.Equal(2, logic.OutagesCount);
            Assert.Equal(new[]
            {
                (ReportFixture.Start.AddSeconds(30), ReportFixture.Start.AddSeconds(120)),
                (ReportFixture.Start.AddSeconds(7200), ReportFixture.Start.AddSeconds(7201.5)),
            }, logic.Outages.Select(x => (x.StartTime, x.EndTime)));
        }

        [Fact]
        public void Outage_report_needs_a_disturbance_log_with_start_and_duration()
        {
            var columns = new[] { ("AvgVaN", "Van", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN)) };
            var measures = ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(600, columns, new[] { new[] { 220f } }));
            Assert.Throws<FormatException>(() => new OutageReportLogic(measures));

            var withoutDuration = Events((30, Shortage, 90f, 0, Van, 0f));
            withoutDuration.Headers.RemoveAll(x => x.Name == "DistDuration");
            Assert.Throws<FormatException>(() => new OutageReportLogic(ReportFixture.Blob(withoutDuration)));
        }

        [Fact]
        public void Monthly_digest_weighs_each_event_by_its_level_and_duration_region()
        {
            ReportFixture.VoltageLimits(220, 202, 231, 191, 233);
            DisturbanceSettings(byPhase: false, byTime: false);
            Aneel.Default.DisturbancesNominalVoltage = 1;
            var columns = new[] { ("AvgVaN", "Van", ReportFixture.AverageVoltage(tagphase.ID_PHASE_AN)) };
            var measures = ReportFixture.Observation<MeasureObservation>(600, columns, new[] { new[] { 220f } });
            // 0.6-0.7 pu for 100-300 ms weighs 0.15 (three events), 0.4-0.5 pu for 1-3 s 0.36, a
            // swell of 1.10-1.15 pu for up to 100 ms (100 ms itself) 0.02, and 0.85-0.9 pu (0.9 itself) nothing.
            var events = Events(
                (0, Sag, 0.2f, 143, Van, 0.65f),
                (10, Sag, 0.2f, 143, Vbn, 0.65f),
                (20, Sag, 0.2f, 143, Vcn, 0.65f),
                (30, Sag, 2f, 99, Van, 0.45f),
                (40, Swell, 0.1f, 246, Van, 1.12f),
                (50, Sag, 0.2f, 198, Van, 0.9f));
            try
            {
                var logic = new MonthDigestReportLogic(ReportFixture.Blob(measures, events));

                Assert.True(logic.HasDisturbancesConformity);
                Assert.Equal(1f, logic.Fi[0]);
                Assert.Equal((3 * 0.15f + 0.36f + 0.02f) / 2.13f, logic.Fi[1], 5);
            }
            finally
            {
                Aneel.Default.DisturbancesNominalVoltage = 0;
            }
        }
    }
}
