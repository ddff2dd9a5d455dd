/*
 * Turns a PQI XML document into header lists and LogRecord rows for a SuperBlob. The constructor
 * loads the document, passes three fields of XML.Parametros to SetBlobHeaders and passes the
 * number of entries in XML.Registros to InsertRecordsIntoBlob. The overrides then serve
 * XMLFromBlobBase. PopulateHeadersNamesAndTypes declares every possible column with its type, and
 * SetAllObservationHeaders keeps the columns whose blocks are present in the first record. The
 * Get...ObservationRecords methods write each record's values into an array in that same column
 * order. Every override reads the shared XML property, so it must be set before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using DorroVik.Data;
using DorroVik.Log;
using QEE761;

namespace DorroVik.Applications
{    
    /// <summary>
    /// Specialization of XMLFromBlobBase for the PQI schema from the QEE761 namespace. Each
    /// override maps parts of a PQIRegistro to named columns in one of three groups: measures,
    /// unbalance and harmonics. Columns are identified by fixed string names such as "AvgIa" or
    /// "HarmI05ChBavg". The same names appear in three places: the type table, the header selection
    /// and the row builders. A column renamed or reordered in one place has to be changed in the
    /// others too, or values will no longer line up with their headers.
    /// </summary>
    class XMLFromBlobPQI : XMLFromBlobBase
    {
        /// <summary>
        /// Root object of the deserialized document. Deserialize assigns it, and the constructor
        /// and every data override read XML.Registros or XML.Parametros from it. It stays null
        /// until deserialization succeeds, so any override called before that throws
        /// NullReferenceException on its first access. The setter is public, so callers can also
        /// swap in a document built in code.
        /// </summary>
        public PQI XML { get; set; }

        /// <summary>
        /// The base constructor runs first with the blob. Then three steps run in a fixed order.
        /// Reordering them breaks the constructor, because both later steps dereference XML.
        /// </summary>
        public XMLFromBlobPQI(string path, SuperBlob blob) : base(blob)
        {
            // ReadXML comes from the base class and is given the file path. By the time it
            // returns, XML must hold the parsed document, because the very next line reads
            // XML.Parametros. If parsing fails, the exception leaves the constructor and the
            // object is never returned.
            ReadXML(path);
            // Copies three identifying values from the document's Parametros element onto the
            // blob, in the order NumeroDeSerieDoFabricante, Fabricante, Modelo. A Parametros
            // element missing from the XML leaves XML.Parametros null and fails here.
            SetBlobHeaders(XML.Parametros.NumeroDeSerieDoFabricante, XML.Parametros.Fabricante, XML.Parametros.Modelo);
            // Count() on the Registros array equals its length. For example, a file with 144
            // Registro entries passes 144. An empty array passes 0.
            InsertRecordsIntoBlob(XML.Registros.Count());
        }

        #region Abstract methods

        /// <summary>
        /// Reader supplied by the base class. It must be positioned at the start of an XML document
        /// whose root maps to the PQI type.
        /// </summary>
        protected override void Deserialize(StreamReader reader)
        {
            try
            {
                // The serializer is built for PQI on every call. Its element and attribute mapping
                // comes entirely from the PQI type definition, so schema changes belong there and
                // not here.
                XmlSerializer ser = new XmlSerializer(typeof(PQI));
                XML = (PQI)ser.Deserialize(reader);
            }
            catch
            {
                // A bare throw rethrows with the original stack trace. XmlSerializer failures,
                // usually an InvalidOperationException wrapping the parse error, therefore reach
                // the caller unchanged, and XML keeps its previous value.
                throw;
            }
        }

        /// <summary>
        /// Returns the Intervalo timestamp of each record in document order, one entry per element
        /// of Registros. The list is as long as the array and in the same sequence, so index n of
        /// the result pairs with record n.
        /// </summary>
        protected override List<System.DateTime> GetIntervals()
        {
            List<System.DateTime> intervalos = new List<System.DateTime>();
            // A missing Registros element leaves this null, and the foreach below then throws. An
            // empty array yields an empty list.
            PQIRegistro[] registros = XML.Registros;

            foreach (PQIRegistro reg in registros)
            {
                // Timestamps are copied as they are, with no sorting or duplicate removal. Two
                // records with the same Intervalo give two equal entries.
                intervalos.Add(reg.Intervalo);
            }

            return intervalos;
        }        

        /// <summary>
        /// Builds the full catalogue of possible columns as (name, type) tuples in three lists.
        /// Measures ends with 30 entries: tsNow, 12 current columns, RecordValidation, then 16
        /// power-factor and power columns. Unbalance gets 2 entries. Harmonics gets 130: tsNow, 12
        /// THD columns, and 39 individual harmonics for each of three phases. Every value column is
        /// Single, matching the Convert.ToSingle calls in the row builders. tsNow is DateTime.
        /// Names here have to match the strings added in SetAllObservationHeaders exactly. The
        /// method adds entries without clearing first, so a second call would duplicate every
        /// entry.
        /// </summary>
        protected override void PopulateHeadersNamesAndTypes()
        {
            // tsNow heads each of the three lists and carries the record's Intervalo. Each row
            // builder stores that timestamp in slot 0.
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("tsNow", typeof(DateTime)));

            //correntes
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("AvgIa", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("AvgIb", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("AvgIc", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("InAvg", typeof(Single)));

            // Minimum-current group. Like the average and maximum groups, its fourth column
            // (InMin) is filled from the Neutro field, not from a Total.
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("MinIa", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("MinIb", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("MinIc", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("InMin", typeof(Single)));

            // Maximum-current group. It is emitted from CorrenteMaxima in the same Ia, Ib, Ic,
            // neutral order.
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("MaxIa", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("MaxIb", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("MaxIc", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("InMax", typeof(Single)));

            // The one measure column that is neither Single nor DateTime. Its type is
            // DorroVik.Data.ValidRecord, and the value stored in it comes from
            // GetValidationRecord(registro.RegistroValido).
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("RecordValidation", typeof(DorroVik.Data.ValidRecord)));


  

            //desequilibrio de corrente
            NamesAndTypesForUnbalance.Add(new Tuple<string, Type>("tsNow", typeof(DateTime)));            
            // The unbalance list has a single value column. It is filled from
            // DesequilibrioDeCorrente.SequenciaNegativa in GetUnbalanceObservationRecords.
            NamesAndTypesForUnbalance.Add(new Tuple<string, Type>("IUnbAvgNeg", typeof(Single)));


            //fp
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("AvgPFa", typeof(Single)));
            // Power-factor group. Unlike the current groups, its fourth column (AvgPF) comes from
            // the block's Total field.
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("AvgPFb", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("AvgPFc", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("AvgPF", typeof(Single)));

            //pot ativa
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("PanAvg", typeof(Single)));
            // Active-power group: three phase values plus Pavg from PotenciaAtiva.Total.
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("PbnAvg", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("PcnAvg", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("Pavg", typeof(Single)));            

            //pot reativa
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("QanAvg", typeof(Single)));
            // Reactive-power group, filled from PotenciaReativa with Qavg taken from Total.
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("QbnAvg", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("QcnAvg", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("Qavg", typeof(Single)));

            //pot aparente
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("SanAvg", typeof(Single)));
            // Apparent-power group, filled from PotenciaAparente with Savg taken from Total. It is
            // the last group of the measures catalogue.
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("SbnAvg", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("ScnAvg", typeof(Single)));
            NamesAndTypesForMeasures.Add(new Tuple<string, Type>("Savg", typeof(Single)));



            //Harmonicas
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("tsNow", typeof(DateTime)));

            // THD columns come in four groups of three, for phases A, B and C with no neutral.
            // This first group maps to DistorcaoHarmonicaTotal.Total.
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDIaAvg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDIbAvg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDIcAvg", typeof(Single)));

            // The e-suffixed group maps to DistorcaoHarmonicaTotal.ComponentesPares.
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDeIaAvg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDeIbAvg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDeIcAvg", typeof(Single)));

            // The o-suffixed group maps to DistorcaoHarmonicaTotal.ComponentesImpares.
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDoIaAvg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDoIbAvg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDoIcAvg", typeof(Single)));

            // The 3-suffixed group maps to DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres.
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THD3IaAvg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THD3IbAvg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THD3IcAvg", typeof(Single)));


            // fase A
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI02ChAavg", typeof(Single)));
            // Individual harmonic orders 2 through 40 give 39 names per phase. Each order is
            // written with two digits, so order 3 becomes "HarmI03ChAavg".
            // SetAllObservationHeaders builds the same names with a loop, so the spelling and
            // padding here must stay identical.
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI03ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI04ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI05ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI06ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI07ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI08ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI09ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI10ChAavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI11ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI12ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI13ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI14ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI15ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI16ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI17ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI18ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI19ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI20ChAavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI21ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI22ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI23ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI24ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI25ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI26ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI27ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI28ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI29ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI30ChAavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI31ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI32ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI33ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI34ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI35ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI36ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI37ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI38ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI39ChAavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI40ChAavg", typeof(Single)));


            // fase B
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI02ChBavg", typeof(Single)));
            // Phase B repeats the 39 phase A names with ChB in place of ChA.
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI03ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI04ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI05ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI06ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI07ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI08ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI09ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI10ChBavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI11ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI12ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI13ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI14ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI15ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI16ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI17ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI18ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI19ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI20ChBavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI21ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI22ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI23ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI24ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI25ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI26ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI27ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI28ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI29ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI30ChBavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI31ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI32ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI33ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI34ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI35ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI36ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI37ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI38ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI39ChBavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI40ChBavg", typeof(Single)));


            // fase C
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI02ChCavg", typeof(Single)));
            // Phase C repeats the 39 phase A names with ChC in place of ChA.
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI03ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI04ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI05ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI06ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI07ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI08ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI09ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI10ChCavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI11ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI12ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI13ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI14ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI15ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI16ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI17ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI18ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI19ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI20ChCavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI21ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI22ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI23ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI24ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI25ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI26ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI27ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI28ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI29ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI30ChCavg", typeof(Single)));

            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI31ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI32ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI33ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI34ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI35ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI36ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI37ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI38ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI39ChCavg", typeof(Single)));
            NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmI40ChCavg", typeof(Single)));
        }

        /// <summary>
        /// Picks the observation headers from the first record only. Each optional block that is
        /// non-null in registros[0] contributes its fixed group of names to the matching header
        /// list. The measures list gets tsNow and RecordValidation no matter which blocks are
        /// present, so it holds 2 to 30 names. For example, a first record with only CorrenteMedia
        /// and PotenciaAtiva gives tsNow, AvgIa, AvgIb, AvgIc, InAvg, PanAvg, PbnAvg, PcnAvg, Pavg,
        /// RecordValidation, which is 10 names. The row builders later size and fill their arrays
        /// from these lists.
        /// </summary>
        protected override void SetAllObservationHeaders()
        {
            // Every decision below reads registros[0]. An empty Registros array throws
            // IndexOutOfRangeException at the first check, and later records never influence which
            // columns exist.
            PQIRegistro[] registros = XML.Registros;

            #region HEADERS MEDIDAS
            //Headers Medidas
            MeasuresObservationHeaders.Add("tsNow");

            // corrente
            if (registros[0].CorrenteMedia != null)
            {
                // Groups are added in a fixed order: average, minimum and maximum current, then
                // power factor, active, reactive and apparent power. GetMeasuresObservationRecords
                // writes values in this same order.
                MeasuresObservationHeaders.Add("AvgIa");
                MeasuresObservationHeaders.Add("AvgIb");
                MeasuresObservationHeaders.Add("AvgIc");
                MeasuresObservationHeaders.Add("InAvg");
            }                          

            // The minimum-current names follow the average ones only when CorrenteMinima exists.
            // If it is absent, the maximum-current names move up four positions.
            if (registros[0].CorrenteMinima != null)
            {
                MeasuresObservationHeaders.Add("MinIa");
                MeasuresObservationHeaders.Add("MinIb");
                MeasuresObservationHeaders.Add("MinIc");
                MeasuresObservationHeaders.Add("InMin");
            }

            
            if (registros[0].CorrenteMaxima != null)
            {
                MeasuresObservationHeaders.Add("MaxIa");
                MeasuresObservationHeaders.Add("MaxIb");
                MeasuresObservationHeaders.Add("MaxIc");
                MeasuresObservationHeaders.Add("InMax");
            }            

            // Unbalance headers go to their own list. Without a DesequilibrioDeCorrente block in
            // the first record, that list stays empty and GetUnbalanceObservationRecords returns
            // no rows.
            if (registros[0].DesequilibrioDeCorrente != null)
            {
                UnbalanceObservationHeaders.Add("tsNow");
                UnbalanceObservationHeaders.Add("IUnbAvgNeg");
            }

            //pot fp
            if (registros[0].FatorDePotencia != null)
            {
                // The power-factor group is added here, after the three current groups. The
                // unbalance check just above does not affect the position of measures names.
                MeasuresObservationHeaders.Add("AvgPFa");
                MeasuresObservationHeaders.Add("AvgPFb");
                MeasuresObservationHeaders.Add("AvgPFc");
                MeasuresObservationHeaders.Add("AvgPF");
            }

            //pot ativa
            if (registros[0].PotenciaAtiva != null)
            {
                MeasuresObservationHeaders.Add("PanAvg");
                MeasuresObservationHeaders.Add("PbnAvg");
                MeasuresObservationHeaders.Add("PcnAvg");
                MeasuresObservationHeaders.Add("Pavg");
            }

            //pot reativa
            if (registros[0].PotenciaReativa != null)
            {
                MeasuresObservationHeaders.Add("QanAvg");
                MeasuresObservationHeaders.Add("QbnAvg");
                MeasuresObservationHeaders.Add("QcnAvg");
                MeasuresObservationHeaders.Add("Qavg");
            }

            //pot aparente
            if (registros[0].PotenciaAparente != null)
            {
                MeasuresObservationHeaders.Add("SanAvg");
                MeasuresObservationHeaders.Add("SbnAvg");
                MeasuresObservationHeaders.Add("ScnAvg");
                MeasuresObservationHeaders.Add("Savg");
            }

            // Added last, after every optional group. GetMeasuresObservationRecords stores the
            // validation value as its final write, so the two end up at the same index.
            MeasuresObservationHeaders.Add("RecordValidation");
            #endregion
            #region HEADERS HARMONICAS
            //Headers Harmonicas
            // tsNow is added to the harmonics list when either distortion block is present in
            // the first record.
            if (registros[0].DistorcaoHarmonicaTotal != null || registros[0].DistorcaoHarmonicaIndividual != null)
            {
                HarmonicsObservationHeaders.Add("tsNow");
            }

            // The four THD subgroups are tested one by one. A DistorcaoHarmonicaTotal whose four
            // children are all null adds nothing beyond tsNow.
            if (registros[0].DistorcaoHarmonicaTotal != null)
            {

                // Total feeds the first THD triple. The later triples move up three positions for
                // each earlier one that is absent.
                if (registros[0].DistorcaoHarmonicaTotal.Total != null)
                {
                    HarmonicsObservationHeaders.Add("THDIaAvg");
                    HarmonicsObservationHeaders.Add("THDIbAvg");
                    HarmonicsObservationHeaders.Add("THDIcAvg");
                }

                if (registros[0].DistorcaoHarmonicaTotal.ComponentesPares != null)
                {
                    HarmonicsObservationHeaders.Add("THDeIaAvg");
                    HarmonicsObservationHeaders.Add("THDeIbAvg");
                    HarmonicsObservationHeaders.Add("THDeIcAvg");
                }

                if (registros[0].DistorcaoHarmonicaTotal.ComponentesImpares != null)
                {
                    HarmonicsObservationHeaders.Add("THDoIaAvg");
                    HarmonicsObservationHeaders.Add("THDoIbAvg");
                    HarmonicsObservationHeaders.Add("THDoIcAvg");
                }

                if (registros[0].DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres != null)
                {
                    HarmonicsObservationHeaders.Add("THD3IaAvg");
                    HarmonicsObservationHeaders.Add("THD3IbAvg");
                    HarmonicsObservationHeaders.Add("THD3IcAvg");
                }
            }

            // Each phase of the individual harmonics is handled separately. Any combination of
            // FaseA, FaseB and FaseC can be present, and each adds 39 names.
            if (registros[0].DistorcaoHarmonicaIndividual != null)
            {
                if (registros[0].DistorcaoHarmonicaIndividual.FaseA != null)
                {
                    // Orders 2 to 40 inclusive. Numbers below 10 get a leading zero, so i = 7
                    // gives "HarmI07ChAavg" and i = 23 gives "HarmI23ChAavg".
                    for (int i = 2; i <= 40; i++)
                    {
                        HarmonicsObservationHeaders.Add("HarmI" + (i < 10 ? "0" + i.ToString() : i.ToString()) + "ChAavg");
                    }
                }

                // Phase B names come after phase A, in the same order as the row builder's FaseB
                // block.
                if (registros[0].DistorcaoHarmonicaIndividual.FaseB != null)
                {
                    for (int i = 2; i <= 40; i++)
                    {
                        HarmonicsObservationHeaders.Add("HarmI" + (i < 10 ? "0" + i.ToString() : i.ToString()) + "ChBavg");
                    }
                }

                // Phase C names come last. With all blocks present, the harmonics list ends at 130
                // names.
                if (registros[0].DistorcaoHarmonicaIndividual.FaseC != null)
                {
                    for (int i = 2; i <= 40; i++)
                    {
                        HarmonicsObservationHeaders.Add("HarmI" + (i < 10 ? "0" + i.ToString() : i.ToString()) + "ChCavg");
                    }
                }
            }
            #endregion
        }  
        
        /// <summary>
        /// Builds one measures row per record. Each value is written at the next free index of an
        /// array sized to MeasuresObservationHeaders, following the group order used in
        /// SetAllObservationHeaders. The array index matches the header index only if every record
        /// has the same non-null blocks as registros[0]. If a record has a block the first lacked,
        /// the extra writes run past the array end and throw IndexOutOfRangeException. If a record
        /// lacks a block the first had, its later values land in earlier columns and the final
        /// slots stay null. With no headers, the method returns an empty list without reading any
        /// record.
        /// </summary>
        protected override List<LogRecord> GetMeasuresObservationRecords()
        {
            // Registros is read again at each call. The rows therefore reflect the current XML,
            // even if that changed since the headers were chosen.
            PQIRegistro[] registros = XML.Registros;
            List<LogRecord> records = new List<LogRecord>();

            if (MeasuresObservationHeaders.Count() > 0)
            {
                foreach (PQIRegistro registro in registros)
                {
                    // A fresh array for each record. Its length is the header count, so for the
                    // 10-header example above each row has 10 slots, indexed 0 to 9.
                    object[] data = new object[MeasuresObservationHeaders.Count];
                    int i = 0;

                    if (MeasuresObservationHeaders.Count > 0)
                    {                        
                        // Slot 0 holds the interval timestamp, matching the tsNow header.
                        data[i++] = registro.Intervalo;

                        // The per-record null checks mirror the first-record checks in
                        // SetAllObservationHeaders. They decide how far i moves, and every value
                        // after this point depends on that.
                        if (registro.CorrenteMedia != null)
                        {
                            // Convert.ToSingle narrows each value to Single to match the declared
                            // column type. Values beyond Single's precision are rounded.
                            data[i++] = Convert.ToSingle(registro.CorrenteMedia.FaseA);
                            data[i++] = Convert.ToSingle(registro.CorrenteMedia.FaseB);
                            data[i++] = Convert.ToSingle(registro.CorrenteMedia.FaseC);
                            data[i++] = Convert.ToSingle(registro.CorrenteMedia.Neutro);
                        }                        

                        if (registro.CorrenteMinima != null)
                        {
                            data[i++] = Convert.ToSingle(registro.CorrenteMinima.FaseA);
                            data[i++] = Convert.ToSingle(registro.CorrenteMinima.FaseB);
                            data[i++] = Convert.ToSingle(registro.CorrenteMinima.FaseC);
                            data[i++] = Convert.ToSingle(registro.CorrenteMinima.Neutro);
                        }

                        if (registro.CorrenteMaxima != null)
                        {
                            data[i++] = Convert.ToSingle(registro.CorrenteMaxima.FaseA);
                            data[i++] = Convert.ToSingle(registro.CorrenteMaxima.FaseB);
                            data[i++] = Convert.ToSingle(registro.CorrenteMaxima.FaseC);
                            data[i++] = Convert.ToSingle(registro.CorrenteMaxima.Neutro);
                        }

                        // From here on, each group's fourth value is the block's Total and not a
                        // neutral reading.
                        if (registro.FatorDePotencia != null)
                        {
                            data[i++] = Convert.ToSingle(registro.FatorDePotencia.FaseA);
                            data[i++] = Convert.ToSingle(registro.FatorDePotencia.FaseB);
                            data[i++] = Convert.ToSingle(registro.FatorDePotencia.FaseC);
                            data[i++] = Convert.ToSingle(registro.FatorDePotencia.Total);
                        }

                        if (registro.PotenciaAtiva != null)
                        {
                            data[i++] = Convert.ToSingle(registro.PotenciaAtiva.FaseA);
                            data[i++] = Convert.ToSingle(registro.PotenciaAtiva.FaseB);
                            data[i++] = Convert.ToSingle(registro.PotenciaAtiva.FaseC);
                            data[i++] = Convert.ToSingle(registro.PotenciaAtiva.Total);
                        }

                        if (registro.PotenciaReativa != null)
                        {
                            data[i++] = Convert.ToSingle(registro.PotenciaReativa.FaseA);
                            data[i++] = Convert.ToSingle(registro.PotenciaReativa.FaseB);
                            data[i++] = Convert.ToSingle(registro.PotenciaReativa.FaseC);
                            data[i++] = Convert.ToSingle(registro.PotenciaReativa.Total);
                        }

                        if (registro.PotenciaAparente != null)
                        {
                            data[i++] = Convert.ToSingle(registro.PotenciaAparente.FaseA);
                            data[i++] = Convert.ToSingle(registro.PotenciaAparente.FaseB);
                            data[i++] = Convert.ToSingle(registro.PotenciaAparente.FaseC);
                            data[i++] = Convert.ToSingle(registro.PotenciaAparente.Total);
                        }

                        // The final write. Its position must match RecordValidation, the last
                        // header.
                        data[i++] = GetValidationRecord(registro.RegistroValido);

                        // The row's TimeStamp repeats slot 0. Its validity flag comes from
                        // IsRegValid on the same RegistroValido value that produced the validation
                        // column.
                        records.Add(new LogRecord { Data = data, TimeStamp = registro.Intervalo, IsValid = IsRegValid(registro.RegistroValido) });
                    }
                }
            }

            // Rows are returned in document order, one per element of Registros. When there are no
            // headers, the list is empty.
            return records;

        }        
        
        /// <summary>
        /// Builds one harmonics row per record in the column order of HarmonicsObservationHeaders.
        /// A full row has 130 values: timestamp, four THD triples, then 39 harmonics for each of
        /// phases A, B and C. As with measures, the index lines up with its header only when each
        /// record has the same blocks as the first. An extra block overruns the array, and a
        /// missing one shifts the later values. With no harmonics headers, it returns an empty
        /// list.
        /// </summary>
        protected override List<LogRecord> GetHarmonicsObservationRecords()
        {
            PQIRegistro[] registros = XML.Registros;
            List<LogRecord> records = new List<LogRecord>();

            if (HarmonicsObservationHeaders.Count() > 0)
            {
                foreach (PQIRegistro registro in registros)
                {
                    // Sized by the harmonics header count, which does not include any measures or
                    // unbalance columns.
                    object[] data = new object[HarmonicsObservationHeaders.Count];
                    int i = 0;

                    if (HarmonicsObservationHeaders.Count() > 0)
                    {
                        // Slot 0 is the timestamp, matching the leading tsNow header added when
                        // either distortion block was present.
                        data[i++] = registro.Intervalo;

                        // THD triples are written in the order Total, ComponentesPares,
                        // ComponentesImpares, ComponentesMultiplasDeTres, matching the header
                        // order.
                        if (registro.DistorcaoHarmonicaTotal != null)
                        {
                            if (registro.DistorcaoHarmonicaTotal.Total != null)
                            {
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.Total.FaseA);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.Total.FaseB);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.Total.FaseC);
                            }

                            if (registro.DistorcaoHarmonicaTotal.ComponentesPares != null)
                            {
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesPares.FaseA);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesPares.FaseB);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesPares.FaseC);
                            }

                            if (registro.DistorcaoHarmonicaTotal.ComponentesImpares != null)
                            {
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesImpares.FaseA);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesImpares.FaseB);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesImpares.FaseC);
                            }

                            if (registro.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres != null)
                            {
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres.FaseA);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres.FaseB);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres.FaseC);
                            }
                        }

                        // Individual harmonics follow every THD value. Within each phase, the 39
                        // writes run in ascending order to line up with the header loop.
                        if (registro.DistorcaoHarmonicaIndividual != null)
                        {
                            //fase a
                            if (registro.DistorcaoHarmonicaIndividual.FaseA != null)
                            {
                                // ComponenteHarmonica2 through ComponenteHarmonica40 are read one
                                // property at a time, 39 writes per phase, the same count as the
                                // loop bound in SetAllObservationHeaders.
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica2);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica3);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica4);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica5);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica6);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica7);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica8);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica9);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica10);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica11);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica12);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica13);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica14);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica15);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica16);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica17);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica18);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica19);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica20);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica21);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica22);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica23);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica24);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica25);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica26);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica27);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica28);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica29);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica30);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica31);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica32);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica33);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica34);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica35);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica36);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica37);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica38);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica39);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica40);

                            }

                            //fase b
                            if (registro.DistorcaoHarmonicaIndividual.FaseB != null)
                            {
                                // Phase B follows phase A. If FaseA is absent, these values start
                                // where phase A would have started.
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica2);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica3);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica4);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica5);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica6);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica7);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica8);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica9);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica10);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica11);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica12);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica13);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica14);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica15);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica16);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica17);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica18);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica19);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica20);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica21);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica22);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica23);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica24);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica25);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica26);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica27);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica28);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica29);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica30);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica31);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica32);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica33);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica34);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica35);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica36);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica37);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica38);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica39);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica40);

                            }

                            //fase c
                            if (registro.DistorcaoHarmonicaIndividual.FaseC != null)
                            {
                                // Phase C is written last. In a complete record the final index
                                // written is 129.
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica2);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica3);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica4);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica5);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica6);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica7);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica8);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica9);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica10);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica11);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica12);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica13);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica14);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica15);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica16);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica17);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica18);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica19);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica20);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica21);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica22);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica23);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica24);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica25);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica26);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica27);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica28);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica29);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica30);

                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica31);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica32);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica33);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica34);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica35);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica36);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica37);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica38);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica39);
                                data[i++] = Convert.ToSingle(registro.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica40);

                            }                            
                        }      

                        // Unlike the measures rows, IsValid is not set here. The record keeps
                        // whatever default LogRecord gives that property.
                        records.Add(new LogRecord { Data = data, TimeStamp = registro.Intervalo});
                    }
                }
            }            

            // One row per record in document order, or an empty list when there are no harmonics
            // headers.
            return records;
        }        
        
        /// <summary>
        /// This source produces no disturbance rows. The empty list is returned without touching
        /// XML, so this override works even before a document is loaded.
        /// </summary>
        protected override List<LogRecord> GetDisturbancesObservationRecords()
        {
            return new List<LogRecord>();
        }
        
        /// <summary>
        /// No flicker rows either. A new empty list is returned on each call.
        /// </summary>
        protected override List<LogRecord> GetFlickerObservationRecords()
        {
            return new List<LogRecord>();
        }
                
        /// <summary>
        /// Builds the unbalance rows, two slots each: the interval timestamp and the
        /// negative-sequence current unbalance converted to Single. Rows are produced only when the
        /// unbalance header list is non-empty, which requires DesequilibrioDeCorrente in the first
        /// record.
        /// </summary>
        protected override List<LogRecord> GetUnbalanceObservationRecords()
        {
            PQIRegistro[] registros = XML.Registros;
            List<LogRecord> records = new List<LogRecord>();

            if (UnbalanceObservationHeaders.Count() > 0)
            {
                foreach (PQIRegistro registro in registros)
                {
                    // Length 2 when the headers were set by SetAllObservationHeaders: tsNow and
                    // IUnbAvgNeg.
                    object[] data = new object[UnbalanceObservationHeaders.Count];
                    int i = 0;

                    if (MeasuresObservationHeaders.Count() > 0)
                    {
                        data[i++] = registro.Intervalo;

                        if (registro.DesequilibrioDeCorrente != null)
                        {
                            // A later record without DesequilibrioDeCorrente leaves slot 1 null
                            // but still produces a row.
                            data[i++] = Convert.ToSingle(registro.DesequilibrioDeCorrente.SequenciaNegativa);
                        }

                        // As with harmonics, only Data and TimeStamp are set. Validity is not
                        // carried into unbalance rows.
                        records.Add(new LogRecord { Data = data, TimeStamp = registro.Intervalo });
                    }
                }
            }

            // An empty list means no unbalance data was detected in the first record.
            return records;
        }

        #endregion
    }
}
