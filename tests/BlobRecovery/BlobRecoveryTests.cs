using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlobRecoveryTool;
using DorroVik.Data;
using DorroVik.Log.SD;
using Xunit;

namespace DorroVik.Tests.BlobRecovery
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// The blob recovery's handler on a PQ export file of a meter of family 440 with one area and
    /// one measure observation (OBS00) of five records, ten minutes apart with a repeated time.
    /// </summary>
    public class BlobRecoveryTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2020, 3, 1, 10, 0, 0);
        private readonly string _path;
        private readonly PQExportFileHandler _handler;

        public BlobRecoveryTests()
        {
            _path = PQExportFile.Write(440,
                ("A1\\AREA.INF", new byte[4]),
                ("A1\\OBS00.INF", PQExportFile.Inf(5, 600, 2)),
                ("A1\\OBS00.HDR", new byte[16]),
                ("A1\\obs000000.dat", PQExportFile.Records(T0, T0.AddMinutes(10), T0.AddMinutes(10), T0.AddMinutes(10), T0.AddMinutes(30))));
            _handler = new PQExportFileHandler(_path);
            _handler.OpenFile();
        }

        public void Dispose()
        {
            _handler.CloseFile();
            File.Delete(_path);
        }

        private EquipmentSDObservation Observation()
        {
            return _handler.GetObservations(_handler.GetAreaInformation().Single().AreaPath).Single();
        }

        [Fact]
        public void The_file_lists_its_area_and_the_observation_with_its_records()
        {
            SDAreaInformation area = _handler.GetAreaInformation().Single();
            EquipmentSDObservation observation = Observation();

            Assert.Equal("A1", area.AreaName);
            Assert.Equal(ObservationType.Measures, observation.ObservationType);
            Assert.Equal(5u, observation.TotalRecords);
            Assert.Equal(600, observation.LogTime);
        }

        [Fact]
        public void A_start_time_finds_the_first_record_of_that_time_and_an_end_time_the_last()
        {
            EquipmentSDObservation observation = Observation();

            Assert.Equal(1, _handler.FindRecordIndex(observation, T0.AddMinutes(10), true, false));
            Assert.Equal(3, _handler.FindRecordIndex(observation, T0.AddMinutes(10), false, false));
        }

        [Fact]
        public void A_time_outside_the_records_is_not_found()
        {
            EquipmentSDObservation observation = Observation();

            Assert.Equal(-1, _handler.FindRecordIndex(observation, T0.AddHours(1), true, false));
            Assert.Equal(-1, _handler.FindRecordIndex(observation, T0.AddHours(-1), false, false));
        }

        [Fact]
        public void The_area_size_counts_four_bytes_a_header_and_record_and_the_selection_sums_the_latest_counts()
        {
            var area = new AreaSelector(_handler.GetAreaInformation().Single(), null);
            var selector = new ObservationSelector(Observation(), new List<Header> { new Header(), new Header() }, new List<Header> { new Header() });
            area.Observations = new List<ObservationSelector> { selector };

            Assert.Equal(2 * 4 * 5, area.AreaSize);
            Assert.Equal(5 * 2 * 4, area.MaxAreaSize);

            area.UpdateObservationCount(selector, 24);
            area.UpdateObservationCount(selector, 16);
            Assert.Equal(16, area.SelectedAreaSize);
        }
    }
}
