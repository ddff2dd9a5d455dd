using System;
using System.IO;
using System.Reflection;
using DorroVik.Data;
using DorroVik.DataView.Tables;
using DorroVik.Properties;
using DorroVik.Tests.Base;
using Xunit;

namespace DorroVik.Tests.Start
{
    /// <summary>
    /// A batch conversion to CSV writes each file as BatchConverterLogic does (TableLogic.ExportCSV, then
    /// MainWindow.SaveTextFile); when it finishes, MainWindow.OnMiniApplicationFinished hands each CSV to
    /// PostProcessCsvInPlace, which in the custom mode puts the time before the date.
    /// </summary>
    public class BatchCsvTests
    {
        static readonly MethodInfo PostProcessCsvInPlace = typeof(MainWindow).GetMethod("PostProcessCsvInPlace", BindingFlags.Static | BindingFlags.NonPublic);

        static void CustomMode(string firstColumn)
        {
            Settings.Default.TXTExportMode = 7;
            Settings.Default.CSVSeparador = 't';
            Settings.Default.CSVDecimal = ',';
            Settings.Default.NumCasasDecimaisExport = 2;
            Settings.Default.CSVInsertHeader = false;
            Settings.Default.CSVSeparateTSNow = true;
            Settings.Default.SelectFirstColumn = firstColumn;
        }

        static string Convert(string dir)
        {
            var blob = new SuperBlob(ObservationType.Measures);
            blob.Observations.Add(BlobFixture.Build(typeof(MeasureObservation)));
            Assert.True(blob.Select(Utils.dicReverseTableType[TableType.MEASURES]));
            var table = new TableLogic(blob);
            table.CreateTable();
            string csv = Path.Combine(dir, "log.csv");
            typeof(MainWindow).GetMethod("SaveTextFile", new[] { typeof(string), typeof(string[]) }).Invoke(null, new object[] { csv, table.ExportCSV() });
            PostProcessCsvInPlace.Invoke(null, new object[] { csv });
            return csv;
        }

        [Fact]
        public void A_custom_CSV_with_the_time_first_has_the_time_column_before_the_date()
        {
            CustomMode("Time");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                Assert.Equal(new[] { "\"TIME\"\t\"DATE\"\t\"Va\"\t\"valid\"", "10:00:00:000\t01/03/2024\t230,50\tValid", "10:01:00:000\t01/03/2024\t229,25\tInvalid" },
                    File.ReadAllLines(Convert(dir)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_custom_CSV_with_the_date_first_stays_as_written()
        {
            CustomMode("Date");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                Assert.Equal(new[] { "\"DATE\"\t\"TIME\"\t\"Va\"\t\"valid\"", "01/03/2024\t10:00:00:000\t230,50\tValid", "01/03/2024\t10:01:00:000\t229,25\tInvalid" },
                    File.ReadAllLines(Convert(dir)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
