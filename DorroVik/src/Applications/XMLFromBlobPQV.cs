/*
 * Reads a PQV XML file into the XML property, writes its serial number, manufacturer and model as
 * blob headers, and then supplies per-register rows for measures, unbalance, flicker and
 * harmonics. PopulateHeadersNamesAndTypes lists every possible column with its type, and
 * SetAllObservationHeaders chooses the columns present by looking only at the first register. Each
 * Get...ObservationRecords method walks all registers and fills an object array sized to its
 * category's header list, in that list's order. The header lists must therefore be built before
 * the record methods run, and every register must carry the same sections as the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using DorroVik.Data;
using DorroVik.Log;
using DorroVik.Helpers;
using DorroVik.DataView.Reports;
using QEE761;

namespace DorroVik.Applications
{
    /// <summary>
    /// Deserialize the XML file and insert its data into the blob.
    /// </summary>
    public class XMLFromBlobPQV : XMLFromBlobBase
    {
        #region Enums

        /// <summary>
        /// BuildVoltageHeaderName passes these members to string.Format, so their names, not their
        /// numeric values, become the prefixes of voltage column names such as MinVaN. Renaming a
        /// member renames its columns. The declaration order has no effect on column order; the
        /// calls in PopulateHeadersNamesAndTypes and SetAllObservationHeaders fix that order as
        /// Min, Avg, Max.
        /// </summary>
        private enum Statistics
        {
            /// <summary>
            /// Used for voltage columns built from TensaoMinima.
            /// </summary>
            Min,
            /// <summary>
            /// Used for voltage columns built from TensaoMaxima.
            /// </summary>
            Max,
            /// <summary>
            /// Used for voltage columns built from TensaoMedia.
            /// </summary>
            Avg
        }

        #endregion Enums

        #region Properties

        /// <summary>
        /// Electrical connection type.
        /// </summary>
        public ConnectionType Connection { get; set; }

        /// <summary>
        /// The deserialized XML file.
        /// </summary>
        public PQV XML { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Runs the whole import during construction. The order of steps is fixed: SetBlobHeaders
        /// and InsertRecordsIntoBlob both dereference XML, which holds data only after ReadXML has
        /// run. Connection is assigned before either of them, so any voltage column name built
        /// during the import already sees the chosen connection. If the file lacks Parametros or
        /// Registros, the lines below throw and the object is never returned.
        /// </summary>
        public XMLFromBlobPQV(string path, SuperBlob blob, ConnectionType? connection)
            : base(blob)
        {
            // A null argument falls back to Wye, which gives voltage columns phase names such as
            // VaN. Any other ConnectionType passed in switches them to line names such as Uab.
            this.Connection = connection ?? ConnectionType.Wye;
            // ReadXML must leave XML populated, because the next line reads XML.Parametros with no
            // null check. Deserialize below is the override that assigns XML from a StreamReader.
            this.ReadXML(path);
            // The three header values are passed straight from the Parametros section in this
            // fixed order: serial number, manufacturer, model.
            this.SetBlobHeaders(XML.Parametros.NumeroDeSerieDoFabricante, XML.Parametros.Fabricante, XML.Parametros.Modelo);
            // The count comes from the deserialized registers through the LINQ Count() extension.
            // SetAllObservationHeaders reads register 0, so a file with no registers cannot get
            // through header building.
            this.InsertRecordsIntoBlob(XML.Registros.Count());
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The reader is only read here, never closed, so whoever opened it keeps ownership and
        /// must dispose it.
        /// </summary>
        protected override void Deserialize(StreamReader reader)
        {
            // The serializer is built for the PQV root type. XmlSerializer throws
            // InvalidOperationException when the stream does not match that shape.
            var serializer = new XmlSerializer(typeof(PQV));
            // XML is replaced only after deserialization succeeds. A throw leaves any earlier
            // value in place.
            this.XML = (PQV)serializer.Deserialize(reader);
        }

        /// <summary>
        /// Returns one timestamp per register in file order, taken from Intervalo. Duplicates are
        /// kept, and an empty Registros gives an empty list. These are the same values each record
        /// builder writes as the first cell and TimeStamp of its rows.
        /// </summary>
        protected override List<DateTime> GetIntervals()
        {
            var intervals = new List<DateTime>();

            // Iterates XML.Registros directly, so XML must already be deserialized; a null XML or
            // Registros throws here.
            foreach (var register in XML.Registros)
            {
                intervals.Add(register.Intervalo);
            }

            return intervals;
        }

        /// <summary>
        /// Fills the full catalogue of column names and types for all four categories, whatever
        /// sections the file actually contains. Every category starts with tsNow of type DateTime,
        /// matching the DateTime each record builder writes into cell 0. Names here are spelled the
        /// same as those added in SetAllObservationHeaders, including the voltage names taken from
        /// BuildVoltageHeaderName.
        /// </summary>
        protected override void PopulateHeadersNamesAndTypes()
        {
            // tsNow heads the measures catalogue as a DateTime, matching register.Intervalo
            // written first in each measures row.
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>("tsNow", typeof(DateTime)));
            // Voltage names depend on Connection at call time. For the channel whose index is 0,
            // this entry becomes MinVaN under Wye and MinUab under any other connection. Changing
            // Connection after this runs leaves these names out of step with names built later.
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Min, (int)ChannelIndex.A), typeof(Single)));
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Min, (int)ChannelIndex.B), typeof(Single)));
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Min, (int)ChannelIndex.C), typeof(Single)));
            // The voltage groups appear as Min, Avg, Max, the same order SetAllObservationHeaders
            // adds them and GetMeasuresObservationRecords writes TensaoMinima, TensaoMedia and
            // TensaoMaxima.
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Avg, (int)ChannelIndex.A), typeof(Single)));
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Avg, (int)ChannelIndex.B), typeof(Single)));
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Avg, (int)ChannelIndex.C), typeof(Single)));
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Max, (int)ChannelIndex.A), typeof(Single)));
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Max, (int)ChannelIndex.B), typeof(Single)));
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>(this.BuildVoltageHeaderName(Statistics.Max, (int)ChannelIndex.C), typeof(Single)));
            // Frequency contributes two Single columns, minimum then maximum. Both come from the
            // one Frequencia section of a register.
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>("FreqMin", typeof(Single)));
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>("FreqMax", typeof(Single)));
            // RecordValidation is the only non-numeric measures column and is typed ValidRecord.
            // Its value is produced by GetValidationRecord in the measures record builder.
            this.NamesAndTypesForMeasures.Add(new Tuple<string, Type>("RecordValidation", typeof(ValidRecord)));

            // The unbalance catalogue has one value column besides the timestamp; the record
            // builder fills it from DesequilibrioDeTensao.SequenciaNegativa.
            this.NamesAndTypesForUnbalance.Add(new Tuple<string, Type>("tsNow", typeof(DateTime)));
            this.NamesAndTypesForUnbalance.Add(new Tuple<string, Type>("UnbAvgNeg", typeof(Single)));


            // Flicker has two groups of three per-channel columns. The record builder fills the
            // Pst names from CurtaDuracao and the Plt names from LongaDuracao, each in channel
            // order A, B, C.
            this.NamesAndTypesForFlicker.Add(new Tuple<string, Type>("tsNow", typeof(DateTime)));
            this.NamesAndTypesForFlicker.Add(new Tuple<string, Type>("FlickerPstVan", typeof(Single)));
            this.NamesAndTypesForFlicker.Add(new Tuple<string, Type>("FlickerPstVbn", typeof(Single)));
            this.NamesAndTypesForFlicker.Add(new Tuple<string, Type>("FlickerPstVcn", typeof(Single)));
            this.NamesAndTypesForFlicker.Add(new Tuple<string, Type>("FlickerPltVan", typeof(Single)));
            this.NamesAndTypesForFlicker.Add(new Tuple<string, Type>("FlickerPltVbn", typeof(Single)));
            this.NamesAndTypesForFlicker.Add(new Tuple<string, Type>("FlickerPltVcn", typeof(Single)));

            // The harmonics catalogue holds tsNow, 12 THD columns and 117 individual columns. The
            // individual columns cover orders 2 to 40, which is 39 values, for each of three
            // channels, giving 130 entries in all.
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("tsNow", typeof(DateTime)));
            // This catalogue lists the THD groups as plain, e, o, 3. SetAllObservationHeaders and
            // the record builder put THDo before THDe, and row cells follow those observation
            // headers, not this list.
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDVaAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDVbAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDVcAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDeVaAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDeVbAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDeVcAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDoVaAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDoVbAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THDoVcAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THD3VaAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THD3VbAvg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("THD3VcAvg", typeof(Single)));
            // Orders below 10 carry a leading zero, so order 2 is HarmV02 and order 40 is HarmV40.
            // This spelling matches what the loops in SetAllObservationHeaders generate.
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV02ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV03ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV04ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV05ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV06ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV07ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV08ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV09ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV10ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV11ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV12ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV13ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV14ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV15ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV16ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV17ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV18ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV19ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV20ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV21ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV22ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV23ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV24ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV25ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV26ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV27ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV28ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV29ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV30ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV31ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV32ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV33ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV34ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV35ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV36ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV37ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV38ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV39ChAavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV40ChAavg", typeof(Single)));
            // All 39 channel B orders come after the whole channel A block, the same position the
            // record builder gives FaseB values.
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV02ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV03ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV04ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV05ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV06ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV07ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV08ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV09ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV10ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV11ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV12ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV13ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV14ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV15ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV16ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV17ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV18ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV19ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV20ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV21ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV22ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV23ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV24ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV25ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV26ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV27ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV28ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV29ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV30ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV31ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV32ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV33ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV34ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV35ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV36ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV37ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV38ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV39ChBavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV40ChBavg", typeof(Single)));
            // The channel C block closes the catalogue. It follows channel B exactly as FaseC
            // follows FaseB in the record builder.
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV02ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV03ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV04ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV05ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV06ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV07ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV08ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV09ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV10ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV11ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV12ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV13ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV14ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV15ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV16ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV17ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV18ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV19ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV20ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV21ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV22ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV23ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV24ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV25ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV26ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV27ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV28ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV29ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV30ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV31ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV32ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV33ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV34ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV35ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV36ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV37ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV38ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV39ChCavg", typeof(Single)));
            this.NamesAndTypesForHarmonics.Add(new Tuple<string, Type>("HarmV40ChCavg", typeof(Single)));
        }

        /// <summary>
        /// Chooses this file's columns by inspecting only the first register. Each optional section
        /// present there adds its group of names in a fixed order; absent sections add nothing. The
        /// record builders size their arrays from these counts and fill cells in this same order,
        /// so this method must run before them, and any change here needs the matching change
        /// there. A category with no section present keeps an empty header list, and its builder
        /// then returns no rows.
        /// </summary>
        protected override void SetAllObservationHeaders()
        {
            // Registros is read straight from the deserialized file; a null here throws on the
            // next line.
            var register = XML.Registros;
            // Element 0 is indexed without a check, so an empty Registros throws here. Later
            // registers are never consulted, so each one must carry the same sections as this one
            // for its values to line up with these headers.
            var firstRegister = register[0];

            // tsNow is added first and RecordValidation last, both unconditionally. The measures
            // list therefore holds at least two names after this method, even when the file has no
            // voltage or frequency section.
            this.MeasuresObservationHeaders.Add("tsNow");
            // Each voltage statistic adds three names, one per channel. With only TensaoMedia
            // present, the measures headers are tsNow, the three Avg names and RecordValidation:
            // five columns.
            if (firstRegister.TensaoMinima != null)
            {
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Min, (int)ChannelIndex.A));
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Min, (int)ChannelIndex.B));
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Min, (int)ChannelIndex.C));
            }
            // Avg names sit between Min and Max, the same slot TensaoMedia values take in each
            // measures row.
            if (firstRegister.TensaoMedia != null)
            {
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Avg, (int)ChannelIndex.A));
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Avg, (int)ChannelIndex.B));
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Avg, (int)ChannelIndex.C));
            }
            if (firstRegister.TensaoMaxima != null)
            {
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Max, (int)ChannelIndex.A));
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Max, (int)ChannelIndex.B));
                this.MeasuresObservationHeaders.Add(this.BuildVoltageHeaderName(Statistics.Max, (int)ChannelIndex.C));
            }
            // One Frequencia section adds both FreqMin and FreqMax, so the pair is never split.
            if (firstRegister.Frequencia != null)
            {
                this.MeasuresObservationHeaders.Add("FreqMin");
                this.MeasuresObservationHeaders.Add("FreqMax");
            }
            // RecordValidation goes last, matching the final cell written by
            // GetMeasuresObservationRecords after the voltage and frequency values.
            this.MeasuresObservationHeaders.Add("RecordValidation");

            // tsNow is added only together with UnbAvgNeg. A file without DesequilibrioDeTensao
            // leaves the unbalance list empty, so no unbalance rows are produced.
            if (firstRegister.DesequilibrioDeTensao != null)
            {
                this.UnbalanceObservationHeaders.Add("tsNow");
                this.UnbalanceObservationHeaders.Add("UnbAvgNeg");
            }

            // FlutuacaoDeTensao alone is enough to open the flicker list with tsNow. If it has
            // neither CurtaDuracao nor LongaDuracao, flicker rows are still produced but hold only
            // the timestamp.
            if (firstRegister.FlutuacaoDeTensao != null)
            {
                this.FlickerObservationHeaders.Add("tsNow");

                // Pst names are added before Plt names, the order in which the flicker builder
                // writes CurtaDuracao and then LongaDuracao values.
                if (firstRegister.FlutuacaoDeTensao.CurtaDuracao != null)
                {
                    this.FlickerObservationHeaders.Add("FlickerPstVan");
                    this.FlickerObservationHeaders.Add("FlickerPstVbn");
                    this.FlickerObservationHeaders.Add("FlickerPstVcn");
                }

                if (firstRegister.FlutuacaoDeTensao.LongaDuracao != null)
                {
                    this.FlickerObservationHeaders.Add("FlickerPltVan");
                    this.FlickerObservationHeaders.Add("FlickerPltVbn");
                    this.FlickerObservationHeaders.Add("FlickerPltVcn");
                }
            }

            // THD totals and individual harmonics share one header list. tsNow is added here when
            // the totals section exists, and the individual block adds it only if this block did
            // not.
            if (firstRegister.DistorcaoHarmonicaTotal != null)
            {
                this.HarmonicsObservationHeaders.Add("tsNow");

                if (firstRegister.DistorcaoHarmonicaTotal.Total != null)
                {
                    this.HarmonicsObservationHeaders.Add("THDVaAvg");
                    this.HarmonicsObservationHeaders.Add("THDVbAvg");
                    this.HarmonicsObservationHeaders.Add("THDVcAvg");
                }

                // THDo names are added before THDe names, the reverse of the catalogue.
                // GetHarmonicsObservationRecords writes ComponentesImpares before ComponentesPares
                // to match this order.
                if (firstRegister.DistorcaoHarmonicaTotal.ComponentesImpares != null)
                {
                    this.HarmonicsObservationHeaders.Add("THDoVaAvg");
                    this.HarmonicsObservationHeaders.Add("THDoVbAvg");
                    this.HarmonicsObservationHeaders.Add("THDoVcAvg");
                }

                if (firstRegister.DistorcaoHarmonicaTotal.ComponentesPares != null)
                {
                    this.HarmonicsObservationHeaders.Add("THDeVaAvg");
                    this.HarmonicsObservationHeaders.Add("THDeVbAvg");
                    this.HarmonicsObservationHeaders.Add("THDeVcAvg");
                }

                // THD3 names close the totals group, so individual harmonic columns start right
                // after them.
                if (firstRegister.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres != null)
                {
                    this.HarmonicsObservationHeaders.Add("THD3VaAvg");
                    this.HarmonicsObservationHeaders.Add("THD3VbAvg");
                    this.HarmonicsObservationHeaders.Add("THD3VcAvg");
                }
            }

            // Individual harmonics can be present without the totals section, so tsNow may still
            // be missing at this point.
            if (firstRegister.DistorcaoHarmonicaIndividual != null)
            {
                // A count of zero means the totals block added nothing, so tsNow must go first.
                // When totals were present, tsNow is already there, and adding it again would
                // shift every later harmonic column by one against the row cells.
                if (this.HarmonicsObservationHeaders.Count == 0)
                {
                    this.HarmonicsObservationHeaders.Add("tsNow");

                }
                if (firstRegister.DistorcaoHarmonicaIndividual.FaseA != null)
                {
                    // Orders 2 through 40 inclusive give 39 names per channel. That equals the
                    // count of ComponenteHarmonica2 to ComponenteHarmonica40 cells the record
                    // builder writes for each channel.
                    for (int i = 2; i <= 40; i++)
                    {
                        // The ternary pads single digits: i = 7 gives HarmV07ChAavg and i = 12
                        // gives HarmV12ChAavg, the same spelling as the catalogue.
                        this.HarmonicsObservationHeaders.Add("HarmV" + (i < 10 ? "0" + i.ToString() : i.ToString()) + "ChAavg");
                    }
                }

                if (firstRegister.DistorcaoHarmonicaIndividual.FaseB != null)
                {
                    for (int i = 2; i <= 40; i++)
                    {
                        // The channel B loop differs from the channel A loop only in the ChB tag,
                        // so B names follow all of A's whenever both are present.
                        this.HarmonicsObservationHeaders.Add("HarmV" + (i < 10 ? "0" + i.ToString() : i.ToString()) + "ChBavg");
                    }
                }

                if (firstRegister.DistorcaoHarmonicaIndividual.FaseC != null)
                {
                    for (int i = 2; i <= 40; i++)
                    {
                        // With all three channels present, these loops add 117 names after tsNow
                        // and any THD names.
                        this.HarmonicsObservationHeaders.Add("HarmV" + (i < 10 ? "0" + i.ToString() : i.ToString()) + "ChCavg");
                    }
                }
            }
        }

        /// <summary>
        /// Builds one measures row per register in the order SetAllObservationHeaders used:
        /// interval, then Min, Avg and Max voltages per channel, then frequency minimum and
        /// maximum, then the validation record. Each register's own null checks decide which values
        /// are written. Values land under the right column only when every register has the same
        /// voltage and frequency sections as the first.
        /// </summary>
        protected override List<LogRecord> GetMeasuresObservationRecords()
        {
            // Registros is read again here, so the rows reflect XML as it is when this method
            // runs, not as it was when the headers were built.
            var registers = XML.Registros;
            var measuresRecords = new List<LogRecord>();

            // After SetAllObservationHeaders this list is never empty, because tsNow and
            // RecordValidation are added unconditionally. An empty list can only mean the headers
            // were not built yet, and no rows are returned.
            if (MeasuresObservationHeaders.Any())
            {
                foreach (var register in registers)
                {
                    // Each row has one cell per header. With only TensaoMinima and Frequencia
                    // present, a row has 1 + 3 + 2 + 1 = 7 cells.
                    var measures = new object[this.MeasuresObservationHeaders.Count];

                    int index = 0;

                    if (this.MeasuresObservationHeaders.Count != 0)
                    {
                        // Cell 0 is the interval as a DateTime, matching the tsNow type in the
                        // catalogue.
                        measures[index++] = register.Intervalo;

                        // index only advances through present sections, so a missing TensaoMinima
                        // makes the Avg values start at cell 1.
                        if (register.TensaoMinima != null)
                        {
                            // Convert.ToSingle narrows each channel value to Single, the type the
                            // catalogue gives voltage columns.
                            measures[index++] = Convert.ToSingle(register.TensaoMinima.FaseA);
                            measures[index++] = Convert.ToSingle(register.TensaoMinima.FaseB);
                            measures[index++] = Convert.ToSingle(register.TensaoMinima.FaseC);
                        }

                        if (register.TensaoMedia != null)
                        {
                            measures[index++] = Convert.ToSingle(register.TensaoMedia.FaseA);
                            measures[index++] = Convert.ToSingle(register.TensaoMedia.FaseB);
                            measures[index++] = Convert.ToSingle(register.TensaoMedia.FaseC);
                        }

                        if (register.TensaoMaxima != null)
                        {
                            measures[index++] = Convert.ToSingle(register.TensaoMaxima.FaseA);
                            measures[index++] = Convert.ToSingle(register.TensaoMaxima.FaseB);
                            measures[index++] = Convert.ToSingle(register.TensaoMaxima.FaseC);
                        }

                        // Minima is written before Maxima, matching the order in which FreqMin and
                        // FreqMax were added.
                        if (register.Frequencia != null)
                        {
                            measures[index++] = Convert.ToSingle(register.Frequencia.Minima);
                            measures[index++] = Convert.ToSingle(register.Frequencia.Maxima);
                        }

                        // The validation record fills the last cell. The same RegistroValido value
                        // also sets IsValid on the row created just below.
                        measures[index++] = GetValidationRecord(register.RegistroValido);

                        // Measures rows are the only rows here that set IsValid; every other
                        // builder leaves it unset.
                        measuresRecords.Add(new LogRecord
                        {
                            Data = measures,
                            TimeStamp = register.Intervalo,
                            IsValid = this.IsRegValid(register.RegistroValido)
                        });
                    }
                }
            }

            // An empty list comes back when no headers exist or Registros is empty.
            return measuresRecords;
        }

        /// <summary>
        /// Builds one harmonics row per register in header order. Each row holds the interval, then
        /// up to four THD groups (Total, ComponentesImpares, ComponentesPares,
        /// ComponentesMultiplasDeTres), then 39 individual orders for each present channel. With
        /// every section present, a row has 1 + 12 + 117 = 130 cells. As with the headers, each
        /// register's sections must match the first register's.
        /// </summary>
        protected override List<LogRecord> GetHarmonicsObservationRecords()
        {
            var registers = XML.Registros;
            var harmonicsRecords = new List<LogRecord>();

            // With no totals and no individual section in the first register, this list is empty,
            // and no harmonics rows are built.
            if (this.HarmonicsObservationHeaders.Any())
            {
                foreach (var register in registers)
                {
                    // The array length equals the header count, so a register with more sections
                    // than the first would write past its end.
                    var harmonics = new object[this.HarmonicsObservationHeaders.Count];

                    int index = 0;

                    if (this.HarmonicsObservationHeaders.Count != 0)
                    {
                        // Exactly one timestamp is written, mirroring the single tsNow that either
                        // harmonic block adds in SetAllObservationHeaders.
                        harmonics[index++] = register.Intervalo;

                        // This outer check guards the nested sub-section checks. When totals are
                        // absent, individual values start right after the timestamp, at index 1.
                        if (register.DistorcaoHarmonicaTotal != null)
                        {
                            if (register.DistorcaoHarmonicaTotal.Total != null)
                            {
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.Total.FaseA);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.Total.FaseB);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.Total.FaseC);
                            }

                            // ComponentesImpares is written before ComponentesPares to line up
                            // with the THDo and then THDe header order.
                            if (register.DistorcaoHarmonicaTotal.ComponentesImpares != null)
                            {
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesImpares.FaseA);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesImpares.FaseB);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesImpares.FaseC);
                            }

                            if (register.DistorcaoHarmonicaTotal.ComponentesPares != null)
                            {
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesPares.FaseA);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesPares.FaseB);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesPares.FaseC);
                            }

                            // After the four groups, index has advanced 3 per present group: 13
                            // when all four exist.
                            if (register.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres != null)
                            {
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres.FaseA);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres.FaseB);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaTotal.ComponentesMultiplasDeTres.FaseC);
                            }
                        }

                        // Each present channel writes 39 consecutive cells. With no totals and
                        // only channels A and C present, C's order 2 lands at index 1 + 39 = 40,
                        // the same slot as its header.
                        if (register.DistorcaoHarmonicaIndividual != null)
                        {
                            // Channel A's orders run 2 to 40 with no gaps, matching the loop
                            // bounds used to build its header names.
                            if (register.DistorcaoHarmonicaIndividual.FaseA != null)
                            {
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica2);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica3);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica4);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica5);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica6);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica7);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica8);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica9);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica10);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica11);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica12);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica13);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica14);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica15);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica16);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica17);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica18);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica19);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica20);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica21);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica22);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica23);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica24);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica25);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica26);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica27);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica28);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica29);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica30);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica31);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica32);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica33);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica34);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica35);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica36);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica37);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica38);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica39);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseA.ComponenteHarmonica40);
                            }

                            // Channel B's block starts only after all of channel A's cells, or
                            // directly after the THD cells when A is absent.
                            if (register.DistorcaoHarmonicaIndividual.FaseB != null)
                            {
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica2);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica3);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica4);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica5);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica6);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica7);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica8);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica9);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica10);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica11);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica12);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica13);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica14);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica15);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica16);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica17);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica18);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica19);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica20);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica21);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica22);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica23);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica24);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica25);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica26);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica27);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica28);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica29);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica30);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica31);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica32);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica33);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica34);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica35);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica36);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica37);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica38);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica39);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseB.ComponenteHarmonica40);
                            }

                            // Channel C's block is written last, so with all sections present its
                            // order 40 fills cell 129.
                            if (register.DistorcaoHarmonicaIndividual.FaseC != null)
                            {
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica2);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica3);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica4);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica5);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica6);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica7);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica8);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica9);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica10);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica11);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica12);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica13);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica14);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica15);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica16);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica17);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica18);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica19);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica20);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica21);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica22);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica23);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica24);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica25);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica26);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica27);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica28);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica29);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica30);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica31);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica32);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica33);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica34);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica35);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica36);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica37);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica38);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica39);
                                harmonics[index++] = Convert.ToSingle(register.DistorcaoHarmonicaIndividual.FaseC.ComponenteHarmonica40);
                            }
                        }

                        // Harmonics rows set only Data and TimeStamp; IsValid is left unset.
                        harmonicsRecords.Add(new LogRecord
                        {
                            Data = harmonics,
                            TimeStamp = register.Intervalo
                        });
                    }
                }
            }

            // Returns one row per register when headers exist, otherwise an empty list.
            return harmonicsRecords;
        }

        /// <summary>
        /// A PQV file yields no disturbance rows. A new empty list is returned on every call, never
        /// null.
        /// </summary>
        protected override List<LogRecord> GetDisturbancesObservationRecords()
        {
            return new List<LogRecord>();
        }

        /// <summary>
        /// Builds flicker rows: the interval, then the three CurtaDuracao channel values, then the
        /// three LongaDuracao channel values, each only when that sub-section is present. A
        /// register with FlutuacaoDeTensao but neither sub-section gives a one-cell row holding
        /// just the interval.
        /// </summary>
        protected override List<LogRecord> GetFlickerObservationRecords()
        {
            var registers = XML.Registros;
            var flickerDisturbancesRecords = new List<LogRecord>();

            // The list is empty only when the first register had no FlutuacaoDeTensao, and then no
            // flicker rows are built.
            if (this.FlickerObservationHeaders.Any())
            {
                foreach (var register in registers)
                {
                    // The row size comes from the first register's sub-sections: 7 cells when both
                    // durations are present, 4 when only one is.
                    var flicker = new object[this.FlickerObservationHeaders.Count];

                    int index = 0;

                    if (this.FlickerObservationHeaders.Count != 0)
                    {
                        flicker[index++] = register.Intervalo;

                        // A register that lacks FlutuacaoDeTensao, though the first one had it,
                        // keeps null in every cell after the timestamp.
                        if (register.FlutuacaoDeTensao != null)
                        {
                            if (register.FlutuacaoDeTensao.CurtaDuracao != null)
                            {
                                flicker[index++] = Convert.ToSingle(register.FlutuacaoDeTensao.CurtaDuracao.FaseA);
                                flicker[index++] = Convert.ToSingle(register.FlutuacaoDeTensao.CurtaDuracao.FaseB);
                                flicker[index++] = Convert.ToSingle(register.FlutuacaoDeTensao.CurtaDuracao.FaseC);
                            }

                            // LongaDuracao values follow CurtaDuracao ones. When CurtaDuracao is
                            // absent they start at index 1, under the Plt headers.
                            if (register.FlutuacaoDeTensao.LongaDuracao != null)
                            {
                                flicker[index++] = Convert.ToSingle(register.FlutuacaoDeTensao.LongaDuracao.FaseA);
                                flicker[index++] = Convert.ToSingle(register.FlutuacaoDeTensao.LongaDuracao.FaseB);
                                flicker[index++] = Convert.ToSingle(register.FlutuacaoDeTensao.LongaDuracao.FaseC);
                            }
                        }

                        // Like harmonics rows, flicker rows set no IsValid value.
                        flickerDisturbancesRecords.Add(new LogRecord
                        {
                            Data = flicker,
                            TimeStamp = register.Intervalo
                        });
                    }
                }
            }

            // One row per register, or none if the file had no flicker section in its first
            // register.
            return flickerDisturbancesRecords;
        }

        /// <summary>
        /// Builds unbalance rows of two cells: the interval, then SequenciaNegativa converted to
        /// Single. If the first register had DesequilibrioDeTensao but a later one does not, that
        /// later row keeps null in its second cell.
        /// </summary>
        protected override List<LogRecord> GetUnbalanceObservationRecords()
        {
            var registers = XML.Registros;
            var unbalanceDisturbancesRecords = new List<LogRecord>();

            // This list is empty, and no rows are returned, when the first register had no
            // DesequilibrioDeTensao.
            if (this.UnbalanceObservationHeaders.Any())
            {
                foreach (var register in registers)
                {
                    // The header count here is exactly 2, since tsNow and UnbAvgNeg are only ever
                    // added together.
                    var unbalance = new object[this.UnbalanceObservationHeaders.Count];

                    int index = 0;

                    if (this.UnbalanceObservationHeaders.Count != 0)
                    {
                        unbalance[index++] = register.Intervalo;

                        if (register.DesequilibrioDeTensao != null)
                        {
                            // This cell sits under UnbAvgNeg, the only value column in the
                            // unbalance headers.
                            unbalance[index++] = Convert.ToSingle(register.DesequilibrioDeTensao.SequenciaNegativa);
                        }
                        // Unbalance rows carry only Data and TimeStamp, like the flicker and
                        // harmonics rows.
                        unbalanceDisturbancesRecords.Add(new LogRecord
                        {
                            Data = unbalance,
                            TimeStamp = register.Intervalo
                        });
                    }
                }
            }

            // One row per register, or an empty list when no unbalance headers were built.
            return unbalanceDisturbancesRecords;
        }

        /// <summary>
        /// Returns a <see cref="string"/> formatted as the statistics name followed by the phase
        /// (VaN, VbN or VcN) on a WYE circuit, or the line (Uab, Ubc or Uca) otherwise.
        /// </summary>
        /// <param name="value">The statistics being used.</param>
        /// <param name="channelIndex">The channel index (0, 1 or 2) selecting the phase or line.</param>
        /// <returns>The header name.</returns>
        private string BuildVoltageHeaderName(Statistics value, int channelIndex)
        {
            // Both lists are read with the same channel index, so index 1 gives VbN under Wye and
            // Ubc otherwise. An index outside 0 to 2 throws ArgumentOutOfRangeException from the
            // List indexer. The lists are built fresh on every call.
            var phasesLetters = new List<string> { "VaN", "VbN", "VcN"};
            var linesLetters = new List<string> { "Uab", "Ubc", "Uca" };

            // Only Wye selects phase names; every other ConnectionType falls through to the line
            // names.
            string phaseLetter = this.Connection == ConnectionType.Wye ? phasesLetters[channelIndex] : linesLetters[channelIndex];

            // Formatting an enum value through {0} writes its member name, so Statistics.Avg with
            // VcN gives AvgVcN.
            return string.Format("{0}{1}", value, phaseLetter);
        }

        #endregion Methods
    }
}
