using System;
using System.IO;
using DorroVik.Data;
using DorroVik.DataView.Tables;
using DorroVik.Properties;
using DorroVik.Tests.Base;
using Xunit;

namespace DorroVik.Tests.Charts
{
    /// <summary>
    /// BatchConverterLogic's worker opens each file with SuperBlob.ProtoOpen, which first waits on
    /// the WPF dispatcher for its status message and so can't run under Mono. The test takes the
    /// file as ProtoOpen reads it (ProtoSerializer.ProtoOpen) and converts it as the worker's CSV
    /// step does: the measures table of TableView(blob, TableType.MEASURES), saved beside the file.
    /// </summary>
    public class BatchConversionTests
    {
        [Fact]
        public void A_batch_conversion_to_CSV_writes_the_measures_table_of_a_file_beside_it()
        {
            Settings.Default.TXTExportMode = 0;
            Settings.Default.CSVSeparador = ';';
            Settings.Default.CSVDecimal = ',';
            Settings.Default.NumCasasDecimaisExport = 2;
            Settings.Default.CSVInsertHeader = false;
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string fileName = Path.Combine(dir, "log.blb");
            try
            {
                var saved = new SuperBlob(ObservationType.Harmonics | ObservationType.Measures);
                saved.Observations.Add(BlobFixture.Build(typeof(HarmonicsObservation)));
                saved.Observations.Add(BlobFixture.Build(typeof(MeasureObservation)));
                saved.ProtoSave(fileName);
                SuperBlob blob = ProtoSerializer.ProtoOpen<SuperBlob>(fileName);

                Assert.True(blob.Select(Utils.dicReverseTableType[TableType.MEASURES]));
                var table = new TableLogic(blob);
                table.CreateTable();
                // MainWindow.SaveTextFile, called by name: the test project compiles without WPF's metadata.
                typeof(MainWindow).GetMethod("SaveTextFile", new[] { typeof(string), typeof(string[]) })
                    .Invoke(null, new object[] { fileName.Replace(".blb", ".csv"), table.ExportCSV() });

                Assert.Equal(ObservationType.Measures, blob.GetCurrentObservation().ObservationType);
                Assert.Equal(new[] { "time;Va;valid", "01/03/2024 10:00:00.000;230,50;Valid", "01/03/2024 10:01:00.000;229,25;Invalid" },
                    File.ReadAllLines(Path.Combine(dir, "log.csv")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
