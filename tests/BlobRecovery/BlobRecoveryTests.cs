using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BlobRecoveryTool;
using DorroVik.Data;
using DorroVik.Log.SD;
using DorroVik.Param;
using Xunit;

namespace DorroVik.Tests.BlobRecovery
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// The blob recovery's handler on a PQ export file of a meter of family 440 (equip/defs/pq.xml)
    /// with one area and one measure observation (OBS00: time, voltage and current) of five
    /// records, ten minutes apart with a repeated time.
    /// </summary>
    public class BlobRecoveryTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2020, 3, 1, 10, 0, 0);
        private readonly string _path;
        private readonly PQExportFileHandler _handler;

        public BlobRecoveryTests()
        {
            _path = PQExportFile.Write(440, PQExportFile.Product(1234567).Concat(new[]
            {
                ("A1\\AREA.INF", new byte[4]),
                ("A1\\OBS00.INF", PQExportFile.Inf(5, 600, 3)),
                ("A1\\OBS00.HDR", PQExportFile.Hdr(PQExportFile.TimeHeader, PQExportFile.VoltageHeader, PQExportFile.CurrentHeader)),
                ("A1\\obs000000.dat", PQExportFile.Records(2, T0, T0.AddMinutes(10), T0.AddMinutes(10), T0.AddMinutes(10), T0.AddMinutes(30)))
            }).ToArray());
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
        public void An_end_time_between_two_records_finds_the_last_record_before_it()
        {
            Assert.Equal(3, _handler.FindRecordIndex(Observation(), T0.AddMinutes(20), false, false));
        }

        [Fact]
        public void A_time_outside_the_records_is_not_found()
        {
            EquipmentSDObservation observation = Observation();

            Assert.Equal(-1, _handler.FindRecordIndex(observation, T0.AddHours(1), true, false));
            Assert.Equal(-1, _handler.FindRecordIndex(observation, T0.AddHours(-1), false, false));
        }

        /// <summary>
        /// The viewer as the user leaves it after picking the quantities and the dates: a WPF
        /// control, made without its constructor (which builds the date pickers).
        /// </summary>
        private static ObservationViewer Viewer(IEnumerable<Header> chosen, int first, int last)
        {
            var viewer = (ObservationViewer)FormatterServices.GetUninitializedObject(typeof(ObservationViewer));
            viewer.quantitySelector = (PrefixQuantitySelectorView)FormatterServices.GetUninitializedObject(typeof(PrefixQuantitySelectorView));
            typeof(PrefixQuantitySelectorView).GetProperty("SelectedHeaders").SetValue(viewer.quantitySelector, new ObservableCollection<Header>(chosen));
            typeof(ObservationViewer).GetField("minimumDateTimeIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewer, first);
            typeof(ObservationViewer).GetField("maximumDateTimeIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewer, last);
            return viewer;
        }

        [Fact]
        public void The_chosen_quantity_and_records_merge_into_one_superblob()
        {
            SDAreaInformation area = _handler.GetAreaInformation().Single();
            EquipmentSDObservation obs = Observation();
            List<Header> headers = _handler.GetObservationHeaders(area, obs);
            // As the plug-in's area view splits them: the leading time column is always kept.
            var selector = new ObservationSelector(obs, headers.Skip(1).ToList(), headers.Take(1).ToList());
            selector.Viewer = Viewer(selector.Headers.Where(h => h.Name == "Current"),
                _handler.FindRecordIndex(obs, T0.AddMinutes(10), true, false), _handler.FindRecordIndex(obs, T0.AddMinutes(10), false, false));
            var areaSelector = new AreaSelector(area, _handler.GetProductAreaHeaders(area.AreaPath)) { Observations = new List<ObservationSelector> { selector } };

            _handler.ExportSelectedObservations(areaSelector);

            var blob = (SuperBlob)_handler.GetSuperBlob();
            Assert.Equal("A1", blob.AreaName);
            Assert.Equal(1234567, blob.SerialNumber);
            Assert.Equal(440, blob.EquipmentDescription.Equipamento.ID);
            ObservationBase merged = Assert.IsType<MeasureObservation>(blob.Observations.Single());
            Assert.Equal(new[] { "tsNow", "Current" }, merged.Headers.Select(h => h.Name));
            Assert.Equal(new object[] { 201f, 202f, 203f }, merged.Records.Select(r => r.Data[1]));
            Assert.Equal(T0.AddMinutes(10) + ObservationTools.LocalTimeZoneInfo.TimeOffset, merged.FirstRegister);
        }

        [Fact]
        public void A_meter_without_a_serial_number_header_gets_the_serial_number_of_its_product_file()
        {
            // No product headers: the model at byte 208, the serial number as seven digits at 232
            // and the firmware as four decimal digits at 240 ("0258" is 0.1.2i).
            var product = new byte[244];
            BitConverter.GetBytes((ushort)440).CopyTo(product, 208);
            System.Text.Encoding.ASCII.GetBytes("7654321").CopyTo(product, 232);
            System.Text.Encoding.ASCII.GetBytes("0258").CopyTo(product, 240);
            string path = PQExportFile.Write(440, new[]
            {
                ("GERAL\\PRODUCT.HDR", new byte[0]),
                ("GERAL\\PRODUCT.DAT", product),
                ("A1\\AREA.INF", new byte[4]),
                ("A1\\OBS00.INF", PQExportFile.Inf(2, 600, 3)),
                ("A1\\OBS00.HDR", PQExportFile.Hdr(PQExportFile.TimeHeader, PQExportFile.VoltageHeader, PQExportFile.CurrentHeader)),
                ("A1\\obs000000.dat", PQExportFile.Records(2, T0, T0.AddMinutes(10)))
            });
            var handler = new PQExportFileHandler(path);
            handler.OpenFile();
            try
            {
                SDAreaInformation area = handler.GetAreaInformation().Single();
                EquipmentSDObservation obs = handler.GetObservations(area.AreaPath).Single();
                List<Header> headers = handler.GetObservationHeaders(area, obs);
                var selector = new ObservationSelector(obs, headers.Skip(1).ToList(), headers.Take(1).ToList());
                selector.Viewer = Viewer(selector.Headers, 0, 1);
                var areaSelector = new AreaSelector(area, handler.GetProductAreaHeaders(area.AreaPath)) { Observations = new List<ObservationSelector> { selector } };

                handler.ExportSelectedObservations(areaSelector);

                var blob = (SuperBlob)handler.GetSuperBlob();
                Assert.Equal(7654321, blob.SerialNumber);
                Assert.Equal("7654321", blob.ExtendedSerialNumber);
            }
            finally
            {
                handler.CloseFile();
                File.Delete(path);
            }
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
