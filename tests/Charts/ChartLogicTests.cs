using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Data;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Charts.Waveform;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using DorroVik.Tests.Base;
using DorroVik.Tests.Reports;
using Xunit;

namespace DorroVik.Tests.Charts
{
    using Header = DorroVik.Log.Header;

    public class ChartLogicTests
    {
        private static double[] Bins(HistogramType type, params double[] readings)
        {
            var logic = new HistogramChartLogic(new Dictionary<Header, IEnumerable<double>> { { new Header { Name = "Va", Label = "Va" }, readings } }) { Type = type };
            logic.SetNominalValue(100);
            logic.SetNewLimits(20, 10);
            logic.EvaluateCategories(HistogramHorizontalAxis.Percentage);
            return ((IEnumerable)logic.GetData("Va")).Cast<object>().Select(x => (double)x.GetType().GetProperty("Count").GetValue(x)).ToArray();
        }

        [Fact]
        public void The_line_chart_plots_the_valid_readings_of_a_column()
        {
            var blob = new SuperBlob(ObservationType.Measures);
            blob.Observations.Add(BlobFixture.Build(typeof(MeasureObservation)));

            var logic = new LineChartLogic(blob);

            Assert.Equal(new object[] { 230.5f, 229.25f }, logic.HeaderValues("Va"));
            Assert.Equal(new object[] { 230.5f }, logic.HeaderValues("Va", true));
        }

        [Fact]
        public void The_waveform_chart_marks_its_trigger_at_the_record_that_the_blob_names()
        {
            var blob = new SuperBlob(ObservationType.Waveform);
            blob.Observations.Add(BlobFixture.Build(typeof(WaveformObservation)));
            blob.ProductAreaHeaders = new List<ProductHeaderData>();
            Assert.Equal(-1, new RegisterCountLogic(blob).TriggerIndex);

            ulong trigger = ProductAreaHeaderHandlers.Types.First(x => x.Value == ProductHeaderType.TriggerIndex).Key;
            blob.ProductAreaHeaders.Add(new ProductHeaderData(new ProductHeader { HexValue = trigger }, 1));
            Assert.Equal(1, new RegisterCountLogic(blob).TriggerIndex);
        }

        [Fact]
        public void The_histogram_counts_each_reading_in_its_band_around_the_nominal_value()
        {
            // Range 20 % in steps of 10 % around 100: (-inf, 85], (85, 95], (95, 105), [105, 115), [115, +inf).
            Assert.Equal(new double[] { 1, 1, 2, 1, 1 }, Bins(HistogramType.Occurrences, 80, 90, 100, 100, 110, 120));
        }

        [Fact]
        public void A_reading_on_a_band_edge_falls_in_the_band_farther_from_nominal_and_percentages_share_the_total()
        {
            Assert.Equal(new double[] { 0, 50, 0, 50, 0 }, Bins(HistogramType.Percentage, 95, 105));
        }

        [Fact]
        public void The_harmonics_chart_steps_one_record_back_or_forth_and_stays_at_either_end()
        {
            // The chart tab's previous and next record buttons step the chart's logic by one record.
            var thirdOrder = new[] { ("H3Van", "H3 Van", 3UL << 49) };
            var rows = new List<float[]> { new[] { 1f }, new[] { 2f }, new[] { 3f } };
            var logic = new HarmonicsChartLogic(ReportFixture.Blob(ReportFixture.Observation<HarmonicsObservation>(600, thirdOrder, rows)), ChartType.HarmonicsChart);

            logic.AdvanceInTime(Direction.Negative);
            Assert.Equal(ReportFixture.Start, logic.CurrentDate);
            logic.AdvanceInTime(Direction.Positive);
            logic.AdvanceInTime(Direction.Positive);
            logic.AdvanceInTime(Direction.Positive);
            Assert.Equal(ReportFixture.Start.AddMinutes(20), logic.CurrentDate);
            logic.AdvanceInTime(Direction.Negative);
            Assert.Equal(ReportFixture.Start.AddMinutes(10), logic.CurrentDate);
        }

        [Fact]
        public void The_power_and_energy_chart_builds_from_a_file_that_holds_only_demand()
        {
            ulong demand = ReportFixture.Code(tagphase.ID_PHASE_NONE, tagquantitymeasured.ID_QM_POWER, tagvaluetype.ID_SERIES_VALUE_TYPE_AVG,
                tagquantityunits.ID_QU_WATTS, tagquantitycharacteristic.ID_QC_P_DEMAND);
            var rows = new List<float[]> { new[] { 10f }, new[] { 12f } };
            var logic = new PDEChartLogic(ReportFixture.Blob(ReportFixture.Observation<DemandObservation>(900, new[] { ("DemP", "P demand", demand) }, rows)));

            Assert.Equal("P demand", Assert.Single(logic.Data).Label);
        }
    }
}
