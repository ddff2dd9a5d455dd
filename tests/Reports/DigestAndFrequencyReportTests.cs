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
    public class DigestAndFrequencyReportTests
    {
        [Fact]
        public void Digest_report_lists_the_three_lowest_and_highest_readings_with_their_times_and_the_average()
        {
            ReportFixture.InEnglish(() =>
            {
                Aneel.Default.ShowMeasures = true;
                Aneel.Default.ShowTotals = true;
                Settings.Default.NumCasasDecimais = 2;
                var columns = new[] { ("Van", "Van", ReportFixture.Code(tagphase.ID_PHASE_AN, tagquantitymeasured.ID_QM_VOLTAGE, tagvaluetype.ID_SERIES_VALUE_TYPE_VAL, tagquantityunits.ID_QU_VOLTS)) };
                var values = new[] { 220f, 218f, 225f, 219f, 230f };
                var blob = ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(60, columns, values.Select(v => new[] { v }).ToList()));

                var logic = new DigestReportLogic(blob);

                var van = Assert.Single(logic.Quantities);
                Assert.Equal("* Van", van.QuantityTitle);
                Assert.Equal(new[] { "218.00", "219.00", "220.00" }, van.MinimumValue);
                Assert.Equal(new[] { 1, 3, 0 }.Select(r => ReportFixture.Start.AddMinutes(r).ToString()), van.MinimumTime);
                Assert.Equal(new[] { "230.00", "225.00", "220.00" }, van.MaximumValue);
                Assert.Equal(new[] { 4, 2, 0 }.Select(r => ReportFixture.Start.AddMinutes(r).ToString()), van.MaximumTime);
                Assert.Equal("222.40", van.AverageValue);
                Assert.True(logic.ShowAsteriskNote);
                Assert.Equal("---", Assert.Single(logic.Totals).AverageValue);
            });
        }

        [Fact]
        public void Digest_report_shows_dashes_where_a_series_has_fewer_than_three_readings()
        {
            ReportFixture.InEnglish(() =>
            {
                Aneel.Default.ShowMeasures = true;
                Settings.Default.NumCasasDecimais = 2;
                var columns = new[] { ("Ia", "Ia", ReportFixture.Code(tagphase.ID_PHASE_AN, tagquantitymeasured.ID_QM_CURRENT, tagvaluetype.ID_SERIES_VALUE_TYPE_VAL, tagquantityunits.ID_QU_AMPS)) };
                var blob = ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(60, columns, new[] { new[] { 5f } }));

                var ia = Assert.Single(new DigestReportLogic(blob).Quantities);

                Assert.Equal(new[] { "---", "---" }, ia.MinimumValue.Skip(1));
                Assert.Equal(new[] { "---", "---" }, ia.MaximumValue.Skip(1));
                Assert.Equal("5.00", ia.MinimumValue[0]);
                Assert.Equal("5.00", ia.MaximumValue[0]);
            });
        }

        [Fact]
        public void Digest_report_lists_the_power_factor_of_a_log_without_inductive_or_capacitive_series()
        {
            ReportFixture.InEnglish(() =>
            {
                Aneel.Default.ShowMeasures = true;
                Settings.Default.NumCasasDecimais = 2;
                var columns = new[] { ("AvgPFa", "PFa", 0UL), ("MinPFa", "PFa", 0UL), ("MaxPFa", "PFa", 0UL) };
                var rows = new[] { new[] { 0.9f, 0.8f, 0.95f }, new[] { 0.92f, 0.85f, 0.97f } };
                var blob = ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(60, columns, rows));

                var pf = Assert.Single(new DigestReportLogic(blob).Quantities);

                Assert.Equal(new[] { "0.80", "0.85", "---" }, pf.MinimumValue);
                Assert.Equal(new[] { "0.97", "0.95", "---" }, pf.MaximumValue);
            });
        }

        [Fact]
        public void A_blob_without_measures_or_harmonics_has_no_digest()
        {
            var columns = new[] { ("Pst", "Pst", 0UL) };
            var blob = ReportFixture.Blob(ReportFixture.Observation<FlickerObservation>(600, columns, new[] { new[] { 1f } }));

            Assert.Throws<FormatException>(() => new DigestReportLogic(blob));
        }

        [Fact]
        public void Multi_page_digest_report_of_a_blob_without_digest_quantities_has_no_pages()
        {
            var blob = ReportFixture.Blob(ReportFixture.Observation<IoObservation>(60, new[] { ("In1", "In1", 0UL) }, new[] { new[] { 1f } }));

            var view = new MultiPageReportView(blob, ReportType.Digest, viewToExport: true);

            Assert.Equal(0, view.report.PageCount);
            Assert.Equal("Feeder 3", view.report.AreaName);
        }

        static ulong Frequency(tagvaluetype type)
        {
            return ReportFixture.Code(0, 0, type, tagquantityunits.ID_QU_HERTZ, tagquantitycharacteristic.ID_QC_FREQUENCY);
        }

        [Fact]
        public void Frequency_report_lists_the_records_whose_average_leaves_59_9_to_60_1_Hz()
        {
            Aneel.Default.ANEEL1008Records = Aneel.Default.ANEEL1008RecordsDate = false;
            var columns = new[]
            {
                ("FreqMin", "FreqMin", Frequency(tagvaluetype.ID_SERIES_VALUE_TYPE_MIN)),
                ("FreqMax", "FreqMax", Frequency(tagvaluetype.ID_SERIES_VALUE_TYPE_MAX)),
                ("FreqAvg", "FreqAvg", Frequency(tagvaluetype.ID_SERIES_VALUE_TYPE_AVG)),
            };
            // Min, max and average per record; 60.1 and 59.9 Hz lie on the limits.
            var rows = new[]
            {
                new[] { 59.95f, 60.05f, 60.0f },
                new[] { 60.1f, 60.3f, 60.2f },
                new[] { 59.7f, 59.85f, 59.8f },
                new[] { 60.05f, 60.15f, 60.1f },
                new[] { 59.85f, 59.95f, 59.9f },
            };
            var blob = ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(600, columns, rows));

            var logic = new ANEELFrequenciesReportLogic(blob);

            Assert.Equal(5, logic.RecordCount);
            Assert.Equal(59.7f, logic.MinFrequency);
            Assert.Equal(60.3f, logic.MaxFrequency);
            Assert.Equal(600f, logic.LogInterval);
            Assert.Equal(new[]
            {
                (ReportFixture.Start.AddMinutes(10), 60.1f, 60.3f, 60.2f),
                (ReportFixture.Start.AddMinutes(20), 59.7f, 59.85f, 59.8f),
            }, logic.TrangressionRecords);
        }

        [Fact]
        public void Frequency_report_keeps_the_first_1008_records_when_asked()
        {
            Aneel.Default.ANEEL1008Records = true;
            Aneel.Default.ANEEL1008RecordsDate = false;
            var columns = new[]
            {
                ("FreqMin", "FreqMin", Frequency(tagvaluetype.ID_SERIES_VALUE_TYPE_MIN)),
                ("FreqMax", "FreqMax", Frequency(tagvaluetype.ID_SERIES_VALUE_TYPE_MAX)),
                ("FreqAvg", "FreqAvg", Frequency(tagvaluetype.ID_SERIES_VALUE_TYPE_AVG)),
            };
            var rows = Enumerable.Range(0, 1010).Select(i => i < 1008 ? new[] { 60f, 60f, 60f } : new[] { 58f, 62f, 61f }).ToList();
            try
            {
                var logic = new ANEELFrequenciesReportLogic(ReportFixture.Blob(ReportFixture.Observation<MeasureObservation>(600, columns, rows)));

                Assert.Equal(1008, logic.RecordCount);
                Assert.Equal(60f, logic.MaxFrequency);
                Assert.Empty(logic.TrangressionRecords);
            }
            finally
            {
                Aneel.Default.ANEEL1008Records = false;
            }
        }
    }
}
