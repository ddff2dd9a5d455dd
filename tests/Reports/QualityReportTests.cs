using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.Log;
using DorroVik.Properties;
using OxyPlot.Series;
using Xunit;

namespace DorroVik.Tests.Reports
{
    [Collection("Aneel settings")]
    public class QualityReportTests
    {
        static ulong PerUnit(tagphase phase, tagquantitycharacteristic characteristic)
        {
            return ReportFixture.Code(phase, tagquantitymeasured.ID_QM_VOLTAGE, tagvaluetype.ID_SERIES_VALUE_TYPE_AVG, tagquantityunits.ID_QU_PERUNIT, characteristic);
        }

        static ulong Thd(tagphase phase, tagquantitycharacteristic characteristic)
        {
            return ReportFixture.Code(phase, tagquantitymeasured.ID_QM_VOLTAGE, tagvaluetype.ID_SERIES_VALUE_TYPE_AVG, tagquantityunits.ID_QU_PERCENT, characteristic);
        }

        static ulong Unbalance => ReportFixture.Code(0, tagquantitymeasured.ID_QM_VOLTAGE, tagvaluetype.ID_SERIES_VALUE_TYPE_AVG,
            tagquantityunits.ID_QU_PERCENT, tagquantitycharacteristic.ID_QC_S2S1);

        static void AllRecords()
        {
            var s = Aneel.Default;
            s.ANEEL1008Records = s.ANEEL1008RecordsDate = s.FlickerRegistros = s.ShowOnlyValidRec = false;
            s.DisturbancesNominalVoltage = 0;
        }

        static readonly (string, string, ulong)[] FlickerColumns =
        {
            ("FlickerPstVan", "Pst Van", PerUnit(tagphase.ID_PHASE_AN, tagquantitycharacteristic.ID_QC_FLKR_PST)),
            ("FlickerPstVbn", "Pst Vbn", PerUnit(tagphase.ID_PHASE_BN, tagquantitycharacteristic.ID_QC_FLKR_PST)),
            ("FlickerPstVcn", "Pst Vcn", PerUnit(tagphase.ID_PHASE_CN, tagquantitycharacteristic.ID_QC_FLKR_PST)),
            ("FlickerPltVan", "Plt Van", PerUnit(tagphase.ID_PHASE_AN, tagquantitycharacteristic.ID_QC_FLKR_PLT)),
            ("FlickerPltVbn", "Plt Vbn", PerUnit(tagphase.ID_PHASE_BN, tagquantitycharacteristic.ID_QC_FLKR_PLT)),
            ("FlickerPltVcn", "Plt Vcn", PerUnit(tagphase.ID_PHASE_CN, tagquantitycharacteristic.ID_QC_FLKR_PLT)),
        };

        [Fact]
        public void Flicker_report_gives_each_phase_the_Pst_that_95_percent_of_the_records_stay_under()
        {
            AllRecords();
            // Twenty records: the highest one is dropped. Phase A rises 0.1 to 2.0, phase C holds
            // its peak of 3.0 twice, so one 3.0 is left.
            var rows = Enumerable.Range(0, 20).Select(i => new[] { 0.1f * (i + 1), 0.5f, i < 18 ? 1f : 3f, 0.4f, 0.4f, 0.4f }).ToList();
            var blob = ReportFixture.Blob(ReportFixture.Observation<FlickerObservation>(600, FlickerColumns, rows));

            var logic = new ANEELFlickerReportLogic(blob);

            Assert.Equal(1.9, logic.Pst95A, 5);
            Assert.Equal(0.5, logic.Pst95B, 5);
            Assert.Equal(3.0, logic.Pst95C, 5);
            Assert.Equal(20, logic.Time.Count);
            Assert.Equal(20, logic.GetInfo().TotalRegisterCount);
            Assert.Equal(1.0, logic.PstReference[Aneel.Default.DisturbancesNominalVoltage]);
        }

        [Fact]
        public void Report_headers_give_a_long_period_of_12_short_intervals_as_2_hours_to_10_minutes()
        {
            AllRecords();
            var rows = Enumerable.Range(0, 20).Select(i => new[] { 0.5f, 0.5f, 0.5f, 0.4f, 0.4f, 0.4f }).ToList();
            var blob = ReportFixture.Blob(ReportFixture.Observation<FlickerObservation>(60, FlickerColumns, rows));

            var logic = new ANEELFlickerReportLogic(blob);

            Assert.Equal(("60", "720"), (logic.GetInfo().TShort, logic.GetInfo().TLong));
            Assert.Equal("720 s", ReportInfo.GetInfo(blob).TLong);
        }

        [Fact]
        public void Flicker_report_needs_Pst_and_Plt_of_the_three_phases()
        {
            AllRecords();
            var blob = ReportFixture.Blob(ReportFixture.Observation<FlickerObservation>(600, FlickerColumns.Take(5).ToList(),
                new[] { new[] { 1f, 1f, 1f, 1f, 1f } }));

            Assert.Throws<FormatException>(() => new ANEELFlickerReportLogic(blob));
        }

        static SuperBlob UnbalanceBlob(IList<float> values, int invalidRecords = 0)
        {
            var obs = ReportFixture.Observation<MeasureObservation>(600, new[] { ("UnbAvgNeg", "FD", Unbalance) },
                values.Select(v => new[] { v }).ToList());
            for (int i = 0; i < invalidRecords; i++)
                obs.Records[i].IsValid = false;
            return ReportFixture.Blob(obs);
        }

        [Fact]
        public void Unbalance_report_gives_the_FD95_of_the_valid_records_and_draws_the_limit_of_the_voltage_range()
        {
            AllRecords();
            // Two invalid records of 9 % come first, then twenty of 0.1 % to 2.0 %.
            var values = new[] { 9f, 9f }.Concat(Enumerable.Range(1, 20).Select(i => 0.1f * i)).ToList();

            var blob = UnbalanceBlob(values, invalidRecords: 2);
            var logic = new ANEELUnbalanceReportLogic(blob);

            // The invalid records are left in the blob for its other views.
            Assert.Equal(22, blob.GetObservation(ObservationType.Measures).Records.Count);
            Assert.Equal(20, logic.RecordCount);
            Assert.Equal(1.9, logic.Unb95, 5);
            Assert.Equal(600f, logic.LogInterval);
            // Up to 1 kV the limit is 3 %, above it 2 %, as the report's text and its distribution
            // chart give it; the trend chart's limit line is drawn there.
            Assert.Equal(3.0, logic.UnbLimit);
            var limit = (LineSeries)logic.UnbChart.plot.Series[1];
            Assert.All(limit.Points, p => Assert.Equal(3.0, p.Y));
            Assert.Equal(20, limit.Points.Count);

            Aneel.Default.DisturbancesNominalVoltage = 2;
            try
            {
                Assert.Equal(2.0, new ANEELUnbalanceReportLogic(UnbalanceBlob(values, invalidRecords: 2)).UnbLimit);
            }
            finally
            {
                Aneel.Default.DisturbancesNominalVoltage = 0;
            }
        }

        [Fact]
        public void Unbalance_trend_chart_reaches_up_to_a_spike_ten_times_the_mean()
        {
            AllRecords();
            // Nineteen records of 0.1 % and one of 5 %: the mean is 0.345 %.
            var values = Enumerable.Repeat(0.1f, 19).Concat(new[] { 5f }).ToList();

            var logic = new ANEELUnbalanceReportLogic(UnbalanceBlob(values));

            Assert.Equal(5.0, logic.UnbChart.plot.Axes[0].Maximum, 5);
        }

        [Fact]
        public void Unbalance_report_is_refused_without_valid_records_or_with_a_single_one()
        {
            AllRecords();
            Assert.Throws<InvalidOperationException>(() => new ANEELUnbalanceReportLogic(UnbalanceBlob(new[] { 1f, 2f }, invalidRecords: 2)));
            // One record leaves nothing under its top 5 %.
            Assert.Throws<FormatException>(() => new ANEELUnbalanceReportLogic(UnbalanceBlob(new[] { 1f })));
        }

        static readonly (string, string, ulong)[] HarmonicsColumns =
        {
            ("ThdVan", "THD Van", Thd(tagphase.ID_PHASE_AN, tagquantitycharacteristic.ID_QC_TOTAL_THD)),
            ("ThdVbn", "THD Vbn", Thd(tagphase.ID_PHASE_BN, tagquantitycharacteristic.ID_QC_TOTAL_THD)),
            ("ThdVcn", "THD Vcn", Thd(tagphase.ID_PHASE_CN, tagquantitycharacteristic.ID_QC_TOTAL_THD)),
            ("ThdEvenVan", "THDp Van", Thd(tagphase.ID_PHASE_AN, tagquantitycharacteristic.ID_QC_EVEN_THD)),
            ("ThdEvenVbn", "THDp Vbn", Thd(tagphase.ID_PHASE_BN, tagquantitycharacteristic.ID_QC_EVEN_THD)),
            ("ThdEvenVcn", "THDp Vcn", Thd(tagphase.ID_PHASE_CN, tagquantitycharacteristic.ID_QC_EVEN_THD)),
            ("ThdOddVan", "THDi Van", Thd(tagphase.ID_PHASE_AN, tagquantitycharacteristic.ID_QC_ODD_THD)),
            ("ThdOddVbn", "THDi Vbn", Thd(tagphase.ID_PHASE_BN, tagquantitycharacteristic.ID_QC_ODD_THD)),
            ("ThdOddVcn", "THDi Vcn", Thd(tagphase.ID_PHASE_CN, tagquantitycharacteristic.ID_QC_ODD_THD)),
            ("THD3Van", "THD3 Van", Thd(tagphase.ID_PHASE_AN, tagquantitycharacteristic.ID_QC_TOTAL_THD_RMS)),
            ("THD3Vbn", "THD3 Vbn", Thd(tagphase.ID_PHASE_BN, tagquantitycharacteristic.ID_QC_TOTAL_THD_RMS)),
            ("THD3Vcn", "THD3 Vcn", Thd(tagphase.ID_PHASE_CN, tagquantitycharacteristic.ID_QC_TOTAL_THD_RMS)),
        };

        [Fact]
        public void Harmonics_report_gives_each_phase_its_DTT95_even_odd_and_triplen_values()
        {
            AllRecords();
            // Phase A: total 1 % to 20 %, even 0.1 % to 2.0 %, odd 2 %, triplen 0.5 %; phases B
            // and C hold 4 % and 6 % total.
            var rows = Enumerable.Range(1, 20).Select(i => new[] { i, 4f, 6f, 0.1f * i, 1f, 1f, 2f, 3f, 3f, 0.5f, 0.5f, 0.5f }).ToList();
            var blob = ReportFixture.Blob(ReportFixture.Observation<HarmonicsObservation>(600, HarmonicsColumns, rows));

            var logic = new ANEELHarmonicsReportLogic(blob);

            var perPhase = logic.GetThd95Array().Cast<List<double>>().ToList();
            Assert.Equal(new[] { 19, 1.9, 2, 0.5 }, perPhase[0].Select(x => Math.Round(x, 5)));
            Assert.Equal(new[] { 4.0, 6.0 }, perPhase.Skip(1).Select(x => x[0]));
            Assert.True(logic.HasThdEven && logic.HasThdOdd && logic.HasThd3);
            Assert.Equal((20.0, 1.05), (logic.ThdMaxA, Math.Round(logic.ThdEvenA, 5)));
            Assert.True(double.IsNaN(logic.KFactorIaAvg));
            Assert.Equal(20, logic.GetTotalRecords());
            // DTT95 limits of 10, 8 and 5 % by voltage range.
            Assert.Equal(new[] { 10.0, 8.0, 5.0 }, new[] { VoltageReference.LowVoltage, VoltageReference.MediumVoltage, VoltageReference.HighVoltage }
                .Select(r => ANEELHarmonicsReportLogic.getThd95RefValue(ANEELHarmonicsReportLogic.Thd95Type.Thd95, r, true)));
        }

        [Fact]
        public void Harmonics_report_without_the_even_and_odd_series_has_only_the_total()
        {
            AllRecords();
            var rows = Enumerable.Range(1, 20).Select(i => new[] { i, 4f, 6f }).ToList();
            var blob = ReportFixture.Blob(ReportFixture.Observation<HarmonicsObservation>(600, HarmonicsColumns.Take(3).ToList(), rows));

            var logic = new ANEELHarmonicsReportLogic(blob);

            Assert.False(logic.HasThdEven || logic.HasThd3);
            Assert.Equal(new[] { false, true, true, true }, ((List<double>)logic.GetThd95Array()[0]).Select(double.IsNaN));

            var invalid = ReportFixture.Observation<HarmonicsObservation>(600, HarmonicsColumns.Take(3).ToList(), rows.Take(2).ToList());
            invalid.Records.ForEach(x => x.IsValid = false);
            Assert.Throws<InvalidOperationException>(() => new ANEELHarmonicsReportLogic(ReportFixture.Blob(invalid)));
        }

        [Fact]
        public void Harmonics_report_reads_the_valid_records_and_leaves_the_invalid_ones_in_the_blob()
        {
            AllRecords();
            Aneel.Default.ANEEL1008Records = true;
            try
            {
                // 1012 records of 2 % THD and K-factor 1; the first two are invalid, at 50 % and 9.
                // The 1010 valid ones are cut to the first 1008.
                var kFactor = new[] { tagphase.ID_PHASE_AN, tagphase.ID_PHASE_BN, tagphase.ID_PHASE_CN }.Select(p => ("K" + p, "K", ReportFixture.Code(p,
                    tagquantitymeasured.ID_QM_CURRENT, tagvaluetype.ID_SERIES_VALUE_TYPE_AVG, tagquantityunits.ID_QU_WATTS, tagquantitycharacteristic.ID_QC_TOTAL_THD)));
                var rows = Enumerable.Range(0, 1012).Select(i => i < 2 ? new[] { 50f, 50f, 50f, 9f, 9f, 9f } : new[] { 2f, 2f, 2f, 1f, 1f, 1f }).ToList();
                var obs = ReportFixture.Observation<HarmonicsObservation>(600, HarmonicsColumns.Take(3).Concat(kFactor).ToList(), rows);
                obs.Records[0].IsValid = obs.Records[1].IsValid = false;

                var logic = new ANEELHarmonicsReportLogic(ReportFixture.Blob(obs));

                Assert.Equal(1012, obs.Records.Count);
                Assert.Equal((1008, 2.0, 1.0), (logic.GetTotalRecords(), logic.ThdMaxA, logic.KFactorIaMax));
            }
            finally
            {
                Aneel.Default.ANEEL1008Records = false;
            }
        }
    }
}
