/*
 * Reads a PQE XML file and loads its events into a SuperBlob as a single disturbances observation.
 * The constructor follows the base sequence: ReadXML deserializes into XML and registers five
 * disturbance columns with their types, SetBlobHeaders copies serial number, manufacturer and
 * model from Parametros, and InsertRecordsIntoBlob builds the observation. Each Registros entry
 * becomes one disturbance record whose values follow the column order. The measures, harmonics,
 * flicker and unbalance getters return empty lists and their header lists stay empty, so no
 * observation of those kinds is added.
 */
using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static DorroVik.Utils;
using System.IO;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using QEE7CDD;

namespace DorroVik.Applications
{
    public class XMLFromBlobPQE : XMLFromBlobBase
    {
        /// <summary>
        /// Set by Deserialize during ReadXML and null until then, so nothing that reads it may run
        /// before ReadXML.
        /// </summary>
        public PQE XML { get; set; }

        public XMLFromBlobPQE(string path,SuperBlob blob) : base(blob)
        {
            ReadXML(path);

            SetBlobHeaders(XML.Parametros.NumeroDeSerieDoFabricante, XML.Parametros.Fabricante, XML.Parametros.Modelo);
            InsertRecordsIntoBlob(XML.Registros.Count());
        }
        protected override void Deserialize(StreamReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PQE));
            XML = (PQE)serializer.Deserialize(reader);
        }
        /// <summary>
        /// The order of these names fixes the column positions. GetDisturbancesObservationRecords
        /// writes its values in the same order, and GetObservationHeaders assigns positions by
        /// index in this list.
        /// </summary>
        protected override void SetAllObservationHeaders()
        {
            // Reads the first register, so a file with no Registros makes this step throw.
            var maxima1 = XML.Registros[0].Intervaloi;

            DisturbancesObservationHeaders.Add("tsNow");
            DisturbancesObservationHeaders.Add("DistCatID");
            DisturbancesObservationHeaders.Add("DistPhaseID");
            DisturbancesObservationHeaders.Add("DistDuration");
            DisturbancesObservationHeaders.Add("DistLevel");
        }

        /// <summary>
        /// Every name added in SetAllObservationHeaders needs an entry here, because
        /// GetObservationHeaders reads the type of each matched name.
        /// </summary>
        protected override void PopulateHeadersNamesAndTypes()
        {
            NamesAndTypesForDisturbances.Add(new Tuple<string, Type>(("tsNow"), typeof(DateTime)));
            NamesAndTypesForDisturbances.Add(new Tuple<string, Type>(("DistCatID"), typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600)));
            NamesAndTypesForDisturbances.Add(new Tuple<string, Type>(("DistPhaseID"), typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600)));
            NamesAndTypesForDisturbances.Add(new Tuple<string, Type>(("DistDuration"), typeof(float)));
            NamesAndTypesForDisturbances.Add(new Tuple<string, Type>(("DistLevel"), typeof(float)));
        }

        /// <summary>
        /// Maps event kinds in pairs to Sag, Swell or Interruption; any other kind becomes None
        /// rather than failing.
        /// </summary>
        private Utils.EnumObject ParseDist(TipoDoEvento dist)
        {
            switch (dist)
            {
                case TipoDoEvento.AMT:
                case TipoDoEvento.ATT:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600), "Sag", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600.Sag);
                case TipoDoEvento.EMT:
                case TipoDoEvento.ETT:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600), "Swell", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600.Swell);
                case TipoDoEvento.IMT:
                case TipoDoEvento.ITT:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600), "Interruption", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600.Interruption);
                default:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600), "None", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.DisturbiosPQ600.None);
            }
        }
        /// <summary>
        /// Single phases and phase pairs map to the member with the same name; any other value
        /// becomes None.
        /// </summary>
        private Utils.EnumObject ParsePhase(Fases dist)
        {
            switch (dist)
            {
                case Fases.A:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600), "A", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600.A);
                case Fases.B:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600), "B", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600.B);
                case Fases.C:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600), "C", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600.C);
                case Fases.AB:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600), "AB", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600.AB);
                case Fases.BC:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600), "BC", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600.BC);
                case Fases.CA:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600), "CA", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600.CA);
                default:
                    return PopulateEnumObj(typeof(DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600), "None", (uint)DorroVik.MemoriaMassa.MemoriaMassaM500.FaseDisturbiosPQ600.None);
            }
        }
        /// <summary>
        /// Returns one timestamp per register, in file order. The base class uses them for the log
        /// interval and for the first and last register.
        /// </summary>
        protected override List<DateTime> GetIntervals()
        {
            List<DateTime> regIntervals = new List<DateTime>();
            foreach (var reg in XML.Registros)
            {
                regIntervals.Add(reg.Intervaloi);
            }

                return regIntervals;
        }

        /// <summary>
        /// Returns an empty list. MeasuresObservationHeaders is never filled here, so no measures
        /// observation is inserted.
        /// </summary>
        protected override List<LogRecord> GetMeasuresObservationRecords()
        {
            return new List<LogRecord>();
        }
        protected override List<LogRecord> GetHarmonicsObservationRecords()
        {
            return new List<LogRecord>();
        }
        /// <summary>
        /// Builds one record per register with values in header order: timestamp, event kind,
        /// phase, duration in seconds and amplitude. Returns an empty list when no disturbance
        /// headers are registered, which would happen if this ran before SetAllObservationHeaders.
        /// </summary>
        protected override List<LogRecord> GetDisturbancesObservationRecords()
        {
            var regs = XML.Registros;
            List<LogRecord> records = new List<LogRecord>();

            if (DisturbancesObservationHeaders.Any())
            {
                foreach (var dist in regs)
                {
                    // Sized from the header list, which holds exactly the five names written
                    // below.
                    object[] current = new object[DisturbancesObservationHeaders.Count];
                    int index = 0;

                    DateTime timestamp = dist.Intervaloi;

                    if (DisturbancesObservationHeaders.Count > 0)
                    {
                        current[index++] = dist.Intervaloi;
                        current[index++] = ParseDist(dist.TipoDoEvento);
                        current[index++] = ParsePhase(dist.FaseDoEvento);
                        // Duration is text in milliseconds parsed as an integer, so "1500" becomes
                        // 1.5 seconds; a non-integer string makes int.Parse throw.
                        current[index++] = int.Parse(dist.DuracaoMSDoEvento) / (float)1000;
                        current[index++] = Convert.ToSingle(dist.AmplitudeDoEvento);
                    }
                    records.Add(new LogRecord()
                    {
                        Data = current,
                        TimeStamp = dist.Intervaloi
                    });
                }
            }

            return records;
        }

        protected override List<LogRecord> GetFlickerObservationRecords()
        {
            return new List<LogRecord> { };
        }

        protected override List<LogRecord> GetUnbalanceObservationRecords()
        {
            return new List<LogRecord>();
        }
    }
}
