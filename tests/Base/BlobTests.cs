using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using DorroVik.Data;
using DorroVik.Log;
using Xunit;

namespace DorroVik.Tests.Base
{
    public class BlobTests
    {
        [Fact]
        public void A_saved_blob_opens_with_its_description_and_observation_values()
        {
            var blob = new SuperBlob(ObservationType.Measures) { AreaName = "Feeder 3", Description = "weekly survey", ExtendedSerialNumber = "SN-4242" };
            blob.Observations.Add(BlobFixture.Build(typeof(MeasureObservation)));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".blb");
            try
            {
                blob.ProtoSave(path);
                // SuperBlob.ProtoOpen first waits on the WPF dispatcher (none under Mono): its read is this one.
                SuperBlob opened = ProtoSerializer.ProtoOpen<SuperBlob>(path);

                Assert.Equal(ObservationBase.STATE.OK, blob.State);

                Assert.Equal("Feeder 3", opened.AreaName);
                Assert.Equal("weekly survey", opened.Description);
                Assert.Equal("SN-4242", opened.ExtendedSerialNumber);
                Assert.Equal(ObservationType.Measures, opened.OriginalObservations);
                Assert.True(opened.Select(ObservationType.Measures));
                ObservationBase obs = opened.GetCurrentObservation();
                Assert.IsType<MeasureObservation>(obs);
                Assert.Equal(60f, obs.LogInterval);
                BlobFixture.AssertRows(obs);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void A_blob_saved_by_the_binary_formatter_reads_back_and_one_holding_a_foreign_type_is_refused()
        {
            var blob = new SuperBlob(ObservationType.Measures) { AreaName = "Feeder 3" };
            blob.Observations.Add(BlobFixture.Build(typeof(MeasureObservation)));
            blob.ProductAreaHeaders = new List<ProductHeaderData> { new ProductHeaderData(new ProductHeader(), 230) };
            // Saved as the conversion wizard saves a blob. SuperBlob.Open and OpenOtherThread first wait on the
            // WPF dispatcher (none under Mono): their read is this one.
            Func<object> saveAndRead = () =>
            {
                var stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, blob);
                stream.Position = 0;
                return new BinaryFormatter { AssemblyFormat = FormatterAssemblyStyle.Simple, Binder = new AllowAllVersionsDeserializationBinder() }.Deserialize(stream);
            };

            var opened = (SuperBlob)saveAndRead();
            Assert.Equal("Feeder 3", opened.AreaName);
            Assert.Equal(230, opened.ProductAreaHeaders.Single().Data);
            BlobFixture.AssertRows(opened.Observations.Single());

            blob.ProductAreaHeaders = new List<ProductHeaderData> { new ProductHeaderData(new ProductHeader(), new Uri("http://example.com/")) };
            Assert.Throws<SerializationException>(saveAndRead);
        }

        [Fact]
        public void Saving_a_blob_with_repeated_timestamps_marks_it_as_an_error()
        {
            var obs = BlobFixture.Build(typeof(MeasureObservation));
            obs.Records[1].TimeStamp = obs.Records[0].TimeStamp;
            var blob = new SuperBlob(ObservationType.Measures);
            blob.Observations.Add(obs);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".blb");
            try
            {
                blob.ProtoSave(path);
                Assert.Equal(ObservationBase.STATE.GENERAL_ERROR, blob.State);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void A_blob_converted_to_a_longer_interval_keeps_its_oldest_record()
        {
            var obs = BlobFixture.Build(typeof(MeasureObservation));
            DateTime third = BlobFixture.First.AddMinutes(2);
            obs.Records.Add(new LogRecord { TimeStamp = third, IsValid = true, Data = new object[] { third, 231f, obs.Records[0].Data[2] } });
            obs.RowsCount = 3;
            obs.FirstLogInterval = 60;
            var blob = new SuperBlob(ObservationType.Measures) { EquipmentDescription = { Equipamento = new DorroVik.DefEquipamentos.EquipDesc() } };
            blob.Observations.Add(obs);

            // As the table's interval box does (TableView.ConvertObservationInterval): 1 min to 2 min.
            blob.ConvertObservationInterval(120);

            Assert.Equal(new[] { BlobFixture.First, third }, obs.Records.Select(x => x.TimeStamp));
        }

        [Theory]
        [InlineData(typeof(MeasureObservation))]
        [InlineData(typeof(MeasureObservation3s))]
        [InlineData(typeof(MeasureObservation200ms))]
        [InlineData(typeof(HarmonicsObservation))]
        [InlineData(typeof(HarmonicsObservation3s))]
        [InlineData(typeof(HarmonicsObservation200ms))]
        [InlineData(typeof(InterharmonicsObservation))]
        [InlineData(typeof(InterharmonicsObservation3s))]
        [InlineData(typeof(InterharmonicsObservation200ms))]
        [InlineData(typeof(UnbalanceObservation))]
        [InlineData(typeof(UnbalanceObservation3s))]
        [InlineData(typeof(UnbalanceObservation200ms))]
        [InlineData(typeof(CycleObservation))]
        [InlineData(typeof(WaveformObservation))]
        [InlineData(typeof(DisturbancesObservation))]
        [InlineData(typeof(FlickerObservation))]
        [InlineData(typeof(InrushObservation))]
        [InlineData(typeof(FrequencyObservation))]
        [InlineData(typeof(MainsSignalling3sObservation))]
        [InlineData(typeof(MainsSignalling200msObservation))]
        [InlineData(typeof(RVCObservation))]
        [InlineData(typeof(IoObservation))]
        public void Each_observation_kind_comes_back_from_its_surrogate_with_its_kind_and_rows(Type kind)
        {
            ObservationBaseSurrogate surrogate = BlobFixture.Build(kind);
            var stream = new MemoryStream();
            surrogate.Serialize(stream);

            ObservationBase back = stream.Deserialize<ObservationBaseSurrogate>();

            Assert.IsType(kind, back);
            BlobFixture.AssertRows(back);
        }
    }
}
