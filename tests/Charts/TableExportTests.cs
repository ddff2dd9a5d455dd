using System;
using DorroVik.Data;
using DorroVik.DataView.Tables;
using DorroVik.Log;
using DorroVik.Properties;
using DorroVik.Tests.Base;
using Xunit;

namespace DorroVik.Tests.Charts
{
    using Header = DorroVik.Log.Header;

    public class TableExportTests
    {
        private static readonly DateTime T0 = BlobFixture.First;

        private static TableLogic Table(ObservationBase obs, int mode)
        {
            Settings.Default.TXTExportMode = mode;
            Settings.Default.CSVSeparador = ';';
            Settings.Default.CSVDecimal = ',';
            Settings.Default.NumCasasDecimaisExport = 2;
            Settings.Default.CSVInsertHeader = false;
            var blob = new SuperBlob(ObservationType.Measures);
            blob.Observations.Add(obs);
            var logic = new TableLogic(blob);
            logic.CreateTable();
            return logic;
        }

        private static ObservationBase Columns(params string[] names)
        {
            var obs = new MeasureObservation { LogInterval = 60 };
            for (int i = 0; i < names.Length; i++)
                obs.Headers.Add(new Header { Name = names[i], Label = names[i], Position = i, PositionInRawData = i });
            return obs;
        }

        private static void Row(ObservationBase obs, DateTime time, params object[] values)
        {
            var data = new object[values.Length + 1];
            data[0] = time;
            values.CopyTo(data, 1);
            obs.Records.Add(new LogRecord { TimeStamp = time, Data = data });
        }

        [Fact]
        public void A_table_exports_its_visible_columns_to_CSV_and_its_valid_lines_to_TXT()
        {
            TableLogic logic = Table(BlobFixture.Build(typeof(MeasureObservation)), 0);

            Assert.Equal(new[] { "time;Va;valid", "01/03/2024 10:00:00.000;230,50;Valid", "01/03/2024 10:01:00.000;229,25;Invalid" }, logic.ExportCSV());

            Assert.True(logic.FilterLines(true));
            Assert.Equal(new[] { "time\tVa\tvalid", "01/03/2024 10:00:00.000\t230,50\tValid" }, logic.ExportTXT());
        }

        [Fact]
        public void The_space_that_the_preferences_store_as_e_separates_the_CSV_columns()
        {
            TableLogic logic = Table(BlobFixture.Build(typeof(MeasureObservation)), 0);
            Settings.Default.CSVSeparador = 'e';

            Assert.Equal("time Va valid", logic.ExportCSV()[0]);
        }

        [Fact]
        public void A_fixed_layout_exports_only_its_mapped_columns_under_its_own_titles()
        {
            var obs = Columns("tsNow", "Other", "AvgVaN");
            Row(obs, T0, 1f, 230.5f);

            Assert.Equal(new[] { "DATA\tHORA;V1", "01/03/2024\t10:00:00:00;230,50" }, Table(obs, 4).ExportCSV());
        }

        [Fact]
        public void The_utility_layout_writes_an_afternoon_record_on_the_24_hour_clock()
        {
            var obs = Columns("tsNow", "AvgVaN");
            Row(obs, T0.AddHours(4), 230.5f);

            Assert.Equal(new[] { "DATA\tHORA;V1", "01/03/2024 14:00:00:00;230,50" }, Table(obs, 2).ExportCSV());
        }

        [Fact]
        public void The_harmonics_layout_keeps_each_value_under_its_title_when_some_of_its_columns_are_missing()
        {
            var measures = Columns("tsNow", "AvgVaN");
            Row(measures, T0, 230.5f);
            measures.RowsCount = 1;
            var harmonics = new HarmonicsObservation();
            harmonics.Headers.Add(new Header { Name = "tsNow", Label = "tsNow", Position = 0, PositionInRawData = 0 });
            harmonics.Headers.Add(new Header { Name = "THDVa", Label = "THDVa", Position = 1, PositionInRawData = 1 });
            Row(harmonics, T0, 2.5f);
            TableLogic logic = Table(measures, 5);
            logic.DataSource.Observations.Add(harmonics);

            Assert.Equal(new[] { "DATA\tHORA;V1;THDV1", "01/03/2024\t10:00:00:00;230,50;2,50" }, logic.ExportCSV());
        }

        [Fact]
        public void A_split_timestamp_puts_the_configured_separator_between_date_and_time()
        {
            var obs = Columns("tsNow", "Va");
            Row(obs, T0, 230.5f);
            TableLogic logic = Table(obs, 7);
            Settings.Default.CSVSeparateTSNow = true;

            Assert.Equal(new[] { "\"DATE\";\"TIME\";\"Va\"", "01/03/2024;10:00:00:000;230,50" }, logic.ExportCSV());
        }

        [Fact]
        public void A_time_gap_becomes_a_marked_row_at_the_expected_time_that_can_be_removed()
        {
            var obs = Columns("tsNow", "Va");
            Row(obs, T0, 1f);
            Row(obs, T0.AddMinutes(1), 2f);
            Row(obs, T0.AddMinutes(5), 3f);
            TableLogic logic = Table(obs, 0);

            TableDiscontinuity gap = Assert.Single(logic.TableDiscontinuities);
            Assert.Equal(2, gap.Index);
            Assert.Equal(T0.AddMinutes(2), gap.RawData[0]);

            logic.AddDiscontinuity(gap.Index, gap.RawData);
            Assert.Equal(4, logic.Rows.Count);
            Assert.NotEmpty(logic.Rows[2].RowError);
            logic.RemoveDiscontinuities();
            Assert.Equal(3, logic.Rows.Count);
        }
    }
}
