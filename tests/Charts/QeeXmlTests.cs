using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using DorroVik.Applications;
using DorroVik.Data;
using DorroVik.DataView.Reports;
using DorroVik.DefEquipamentos;
using DorroVik.Log;
using DorroVik.tools.applications;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using QEE761;
using QEE7CDD;
using Xunit;

namespace DorroVik.Tests.Charts
{
    using Header = DorroVik.Log.Header;

    public class QeeXmlTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 10, 0, 0);

        private static Utils.EnumObject Enum(Type type, string name, uint value) =>
            new Utils.EnumObject { Tipo = type, NomeEnumeracao = name, NomeLocalizacao = name, Valor = value };

        private static SuperBlob Blob(ObservationBase obs, string[] names, params object[][] rows)
        {
            for (int i = 0; i < names.Length; i++)
                obs.Headers.Add(new Header { Name = names[i], Label = names[i], Position = i, PositionInRawData = i });
            foreach (object[] row in rows)
                obs.Records.Add(new LogRecord { TimeStamp = (DateTime)row[0], Data = row });
            obs.RowsCount = rows.Length;
            obs.LogInterval = 600;
            var blob = new SuperBlob(obs.ObservationType) { ExtendedSerialNumber = "123", EquipmentDescription = { Fabricante = "Contoso", Equipamento = new EquipDesc { Name = "PQ700" } } };
            blob.Observations.Add(obs);
            return blob;
        }

        private static T Export<T>(Func<XMLFileExportInfo, BlobFromXMLBase> exporter, string prefix)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                Assert.True(exporter(new XMLFileExportInfo("ABC", "42", "7", dir, "99", false, TipoDeMedicao.Permanente)).Convert());
                string file = Directory.GetFiles(dir).Single();
                Assert.Equal($"{prefix}000000000ABC000000000042000000000007_{DateTime.Now:ddMMyyyy}.xml", Path.GetFileName(file));
                using (var reader = new StreamReader(file))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void The_voltage_document_of_a_blob_holds_its_parameters_and_one_record_per_interval()
        {
            SuperBlob blob = Blob(new MeasureObservation(), new[] { "tsNow", "AvgVaN", "AvgVbN", "AvgVcN" },
                new object[] { T0, 220f, 221f, 222f }, new object[] { T0.AddMinutes(10), 219f, 220.5f, 223f });

            PQV pqv = Export<PQV>(info => new BlobFromXMLPQV(blob, info), "PQV");

            Assert.Equal(new[] { "Contoso", "PQ700", "123", "99" }, new[] { pqv.Parametros.Fabricante, pqv.Parametros.Modelo, pqv.Parametros.NumeroDeSerieDoFabricante, pqv.Parametros.NumeroDeSerieDoAgente });
            Assert.Equal(new[] { T0, T0.AddMinutes(10) }, pqv.Registros.Select(x => x.Intervalo));
            Assert.Equal(new[] { 219m, 220.5m, 223m }, new[] { pqv.Registros[1].TensaoMedia.FaseA, pqv.Registros[1].TensaoMedia.FaseB, pqv.Registros[1].TensaoMedia.FaseC });
            Assert.Null(pqv.Registros[0].Frequencia);
        }

        /// <summary>
        /// Exports the blob's document and opens it again as the XML importer does
        /// (SuperBlob.GenerateBlobFromXML), over the header definitions of the meter memory file
        /// that the import reads (the repository holds none): the smallest such file, one header a
        /// name, written in a temporary folder that Utils' paths point at while the test runs.
        /// </summary>
        private static SuperBlob Import(Func<XMLFileExportInfo, BlobFromXMLBase> exporter, XMLFileType type, string[] names)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(dir, "defs"));
            Directory.CreateDirectory(Path.Combine(dir, "memory"));
            string definitions = Utils.PathXMLEquipmentDefinitions, memory = Utils.PathXMLEquipmentMemory;
            try
            {
                Assert.True(exporter(new XMLFileExportInfo("ABC", "42", "7", dir, "99", false, TipoDeMedicao.Permanente)).Convert());
                Utils.PathXMLEquipmentDefinitions = Path.Combine(dir, "defs");
                Utils.PathXMLEquipmentMemory = Path.Combine(dir, "memory");
                File.WriteAllText(Utils.PathXMLEquipmentMemory + @"\memhdr_ims_PQ700_2.1.0", "<Headers><Values>"
                    + string.Concat(names.Select((x, i) => $"<ValueHeader Code=\"{i + 1:X}\"><Name>{x}</Name><Label>{x}</Label></ValueHeader>")) + "</Values></Headers>");

                return SuperBlob.GenerateBlobFromXML(Directory.GetFiles(dir, type + "*.xml").Single(), type, ConnectionType.Wye, 220);
            }
            finally
            {
                Utils.PathXMLEquipmentDefinitions = definitions;
                Utils.PathXMLEquipmentMemory = memory;
                // The definitions read from the temporary folder are not kept for later tests.
                typeof(Utils).GetField("_allEquipments", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_voltage_document_opens_as_a_blob_of_its_measures_with_the_connection_and_Udin_given()
        {
            SuperBlob exported = Blob(new MeasureObservation(), new[] { "tsNow", "AvgVaN", "AvgVbN", "AvgVcN" },
                new object[] { T0, 220f, 221f, 222f }, new object[] { T0.AddMinutes(10), 219f, 220.5f, 223f });
            string[] names = new[] { "tsNow" }.Concat(from v in new[] { "Min", "Avg", "Max" } from phase in new[] { "VaN", "VbN", "VcN" } select v + phase)
                .Concat(new[] { "RecordValidation" }).ToArray();

            SuperBlob blob = Import(info => new BlobFromXMLPQV(exported, info), XMLFileType.PQV, names);

            ObservationBase obs = Assert.Single(blob.Observations);
            Assert.Equal(ObservationType.Measures, obs.ObservationType);
            Assert.Equal(names, obs.Headers.Select(x => x.Name));
            Assert.Equal(new object[] { 221f, 220.5f }, obs.GetAllObjects(obs.GetHeaderByName("AvgVbN")));
            Assert.Equal(new object[] { T0, T0.AddMinutes(10) }, obs.GetAllObjects(obs.GetHeaderByName("tsNow")));
            Assert.Equal(600, obs.LogInterval);
            Assert.Equal(new[] { "Contoso", "PQ700", "123" }, new[] { blob.EquipmentDescription.Fabricante, blob.EquipmentDescription.Equipamento.Name, blob.ExtendedSerialNumber });
            Assert.Equal(220, blob.GetUdin());
            Assert.Equal(DorroVik.Log.Quantities.Quantities.SysConn.Estrela, blob.GetSysConn());
        }

        [Fact]
        public void An_event_document_opens_as_a_blob_of_its_disturbances()
        {
            SuperBlob exported = Blob(new DisturbancesObservation(), new[] { "tsNow", "DistCatID", "DistPhaseID", "DistDuration", "DistLevel" },
                new object[] { T0, Enum(typeof(DisturbiosPQ600), "Sag", 1), Enum(typeof(FaseDisturbiosPQ600), "A", 1), 0.25f, 0.8f },
                new object[] { T0.AddMinutes(2), Enum(typeof(DisturbiosPQ600), "Swell", 2), Enum(typeof(FaseDisturbiosPQ600), "CA", 6), 2f, 1.2f });
            string[] names = { "tsNow", "DistCatID", "DistPhaseID", "DistDuration", "DistLevel" };

            ObservationBase obs = Assert.Single(Import(info => new BlobFromXMLPQE(exported, info), XMLFileType.PQE, names).Observations);

            Assert.Equal(ObservationType.Disturbances, obs.ObservationType);
            Assert.Equal(new[] { "Sag", "Swell" }, obs.GetAllObjects(obs.GetHeaderByName("DistCatID")).Select(x => ((Utils.EnumObject)x).NomeEnumeracao));
            Assert.Equal(new[] { "A", "CA" }, obs.GetAllObjects(obs.GetHeaderByName("DistPhaseID")).Select(x => ((Utils.EnumObject)x).NomeEnumeracao));
            Assert.Equal(new object[] { 0.25f, 2f }, obs.GetAllObjects(obs.GetHeaderByName("DistDuration")));
        }

        [Fact]
        public void The_event_document_lists_sags_swells_and_interruptions_and_skips_other_categories()
        {
            Type category = typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600);
            Type phase = typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600);
            SuperBlob blob = Blob(new DisturbancesObservation(), new[] { "tsNow", "DistCatID", "DistPhaseID", "DistDuration", "DistLevel" },
                new object[] { T0, Enum(category, "Sag", 1), Enum(phase, "A", 1), 0.25f, 0.8f },
                new object[] { T0.AddMinutes(1), Enum(category, "Shortage", 4), Enum(phase, "B", 2), 1f, 0f },
                new object[] { T0.AddMinutes(2), Enum(category, "Swell", 2), Enum(phase, "CA", 6), 2f, 1.2f });

            PQE pqe = Export<PQE>(info => new BlobFromXMLPQE(blob, info), "PQE");

            Assert.Equal(new[] { "1", "2" }, pqe.Registros.Select(x => x.NumeroDoEvento));
            Assert.Equal(new[] { TipoDoEvento.AMT, TipoDoEvento.EMT }, pqe.Registros.Select(x => x.TipoDoEvento).ToArray());
            Assert.Equal(new[] { Fases.A, Fases.CA }, pqe.Registros.Select(x => x.FaseDoEvento).ToArray());
            Assert.Equal("250", pqe.Registros[0].DuracaoMSDoEvento);
            Assert.Equal(T0.AddSeconds(0.25), pqe.Registros[0].Intervalof);
        }

        [Fact]
        public void Events_on_all_three_phases_or_the_neutral_are_written_to_the_event_document()
        {
            SuperBlob blob = Blob(new DisturbancesObservation(), new[] { "tsNow", "DistCatID", "DistPhaseID", "DistDuration", "DistLevel" },
                new object[] { T0, Enum(typeof(DisturbiosPQ600), "Sag", 1), Enum(typeof(FaseDisturbiosPQ600), "ABC", 7), 0.5f, 0.7f },
                new object[] { T0.AddMinutes(1), Enum(typeof(DisturbiosPQ600), "Swell", 2), Enum(typeof(FaseDisturbiosPQ600), "N", 8), 1f, 1.1f });

            PQE pqe = Export<PQE>(info => new BlobFromXMLPQE(blob, info), "PQE");

            Assert.Equal(new[] { TipoDoEvento.AMT, TipoDoEvento.EMT }, pqe.Registros.Select(x => x.TipoDoEvento).ToArray());
            Assert.Equal(Fases.ABC, pqe.Registros[0].FaseDoEvento);
            Assert.False(pqe.Registros[1].FaseDoEventoSpecified);
        }
    }
}
