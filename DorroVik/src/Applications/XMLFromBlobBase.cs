/*
 * Abstract base that turns an external XML file into observations inside a SuperBlob. A subclass
 * constructor calls ReadXML first, which deserializes and then fills the names-and-types lists and
 * the header-name lists through the abstract hooks; it then calls SetBlobHeaders and finally
 * InsertRecordsIntoBlob. InsertRecordsIntoBlob asks the subclass for records of all five kinds but
 * adds an observation only for kinds whose header-name list is non-empty. Header metadata comes
 * from an equipment header file deserialized through XMLCrypto, matched by name to the subclass's
 * header names, and typed from its names-and-types lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using IMS.Crypto;
using System.IO;
using DorroVik.Data;
using DorroVik.Log;
using static DorroVik.Utils;
using QEE761;

namespace DorroVik.Applications
{
    /// <summary>
    /// Métodos relacionados a importação classe para SuperBlob
    /// </summary>
    public abstract class XMLFromBlobBase
    {
        /// <summary>
        /// For each record kind, holds the observation with that kind's records, its header-name
        /// list and its names-and-types list. InsertRecordsIntoBlob(int) builds it, and the private
        /// overload reads it, so it must be filled first.
        /// </summary>
        private Dictionary<RecordType, Tuple<ObservationBase, List<string>, List<Tuple<string, Type>>>> _getObservationInfo;

        private enum RecordType
        {
            Measures,
            Harmonics,
            Unbalance,
            Flicker,
            Disturbances
        }

        public SuperBlob SBlob { get; set; }
        public Tuple<int, string> HeadersEquipIDAndFile { get; set; }
        public List<Tuple<string, Type>> NamesAndTypesForHarmonics { get; set; }
        public List<Tuple<string, Type>> NamesAndTypesForMeasures { get; set; }
        public List<Tuple<string, Type>> NamesAndTypesForDisturbances { get; set; }
        public List<Tuple<string, Type>> NamesAndTypesForFlicker { get; set; }
        public List<Tuple<string, Type>> NamesAndTypesForUnbalance { get; set; }
        public List<string> HarmonicsObservationHeaders { get; set; }
        public List<string> MeasuresObservationHeaders { get; set; }
        public List<string> DisturbancesObservationHeaders { get; set; }
        public List<string> FlickerObservationHeaders { get; set; }
        public List<string> UnbalanceObservationHeaders { get; set; }
        public List<ValueHeader> AllRecords { get; set; }


        public XMLFromBlobBase(SuperBlob blob)
        {
            // Equipment ID and header file name read by GetDefaultHeaderValues; they must be set
            // before AllRecords is loaded a few lines below.
            HeadersEquipIDAndFile = new Tuple<int, string>(139, @"\memhdr_ims_PQ700_2.1.0");
            HarmonicsObservationHeaders = new List<string>();
            MeasuresObservationHeaders = new List<string>();
            DisturbancesObservationHeaders = new List<string>();
            FlickerObservationHeaders = new List<string>();
            UnbalanceObservationHeaders = new List<string>();
            AllRecords = GetDefaultHeaderValues();
            NamesAndTypesForHarmonics = new List<Tuple<string, Type>>();
            NamesAndTypesForMeasures = new List<Tuple<string, Type>>();
            NamesAndTypesForDisturbances = new List<Tuple<string, Type>>();
            NamesAndTypesForFlicker = new List<Tuple<string, Type>>();
            NamesAndTypesForUnbalance = new List<Tuple<string, Type>>();

            SBlob = blob;
            // Any observations already on the passed blob are discarded, so the blob ends up
            // holding only what InsertRecordsIntoBlob adds.
            SBlob.Observations = new List<ObservationBase>();
        }

        protected abstract void Deserialize(StreamReader reader);
        protected abstract void PopulateHeadersNamesAndTypes();
        protected abstract void SetAllObservationHeaders();
        protected Tuple<string, Type> GetTupleByName(string name, List<Tuple<string, Type>> NamesAndTypes)
        {
            // Uses an exact, case-sensitive name match and returns null when no entry matches.
            return NamesAndTypes.FirstOrDefault(x => x.Item1.Equals(name));
        }

        protected List<ValueHeader> GetDefaultHeaderValues()
        {
            var equs = Utils.GetAllEquipmentDefinitions();
            var equipment = equs.GetEquipmentByID(HeadersEquipIDAndFile.Item1);

            XMLCrypto deserializer = new XMLCrypto(ImageConverterData());
            // The path is PathXMLEquipmentMemory followed by the file name from
            // HeadersEquipIDAndFile. The result is cast with as, so a different root type yields
            // null.
            var temp = deserializer.GetDeserializedXML(PathXMLEquipmentMemory + HeadersEquipIDAndFile.Item2, typeof(Headers)) as Headers;
            return temp.Values;
        }

        /// <summary>
        /// Builds Log.Header entries in headerNames order, taking label, code and description from
        /// the matching xmlHeaders entry and the type from namesAndTypes. Names with no xmlHeaders
        /// match are skipped, but Position keeps the index in headerNames, so positions can have
        /// gaps and still line up with record arrays built in headerNames order. Every matched name
        /// must also appear in namesAndTypes, because a null tuple makes the Item2 read throw.
        /// </summary>
        protected List<Log.Header> GetObservationHeaders(List<ValueHeader> xmlHeaders, List<string> headerNames, List<Tuple<string, Type>> namesAndTypes)
        {
            List<Log.Header> observationHeaders = new List<Log.Header>();

            foreach (var headerName in headerNames)
            {
                var xmlHeader = xmlHeaders.FirstOrDefault(x => x.Name == headerName);
                if (xmlHeader != null)
                {
                    // IndexOf returns the first occurrence, so a duplicated name gets the position
                    // of its first copy.
                    int position = headerNames.IndexOf(headerName);
                    observationHeaders.Add(new Log.Header
                    {
                        Name = xmlHeader.Name,
                        Label = xmlHeader.Label,
                        HexValue = Convert.ToUInt64(xmlHeader.Code, 16),
                        Description = xmlHeader.Description,
                        Position = position,
                        PositionInRawData = position,
                        Type = GetTupleByName(headerName, namesAndTypes).Item2
                    });
                }
            }
            return observationHeaders;
        }

        protected abstract List<DateTime> GetIntervals();

        protected abstract List<LogRecord> GetMeasuresObservationRecords();
        protected abstract List<LogRecord> GetHarmonicsObservationRecords();
        protected abstract List<LogRecord> GetDisturbancesObservationRecords();
        protected abstract List<LogRecord> GetFlickerObservationRecords();
        protected abstract List<LogRecord> GetUnbalanceObservationRecords();

        /// <summary>
        /// Returns the most frequent gap in seconds between consecutive timestamps, rounded. The
        /// array has one slot more than there are gaps, and that last slot stays 0, so 0 takes part
        /// in the vote. Example: 00:00, 00:10, 00:20 gives [600, 600, 0] and returns 600. Two
        /// timestamps 300 s apart give [300, 0], a tie that goes to 300 because groups keep
        /// first-seen order and the sort is stable. A single timestamp yields only 0, which becomes
        /// 600.
        /// </summary>
        protected float GetLogInterval(List<DateTime> regIntervals)
        {
            float[] allDifs = new float[regIntervals.Count];

            for (int i = 0; i < regIntervals.Count - 1; i++)
            {
                allDifs[i] = (float)(regIntervals[i + 1] - regIntervals[i]).TotalSeconds;
            }

            // An empty timestamp list gives an empty array, and First then throws
            // InvalidOperationException.
            var commonintereval = allDifs.GroupBy(item => item)
                                   .OrderByDescending(g => g.Count())
                                   .Select(g => g.Key)
                                   .First();

            if (commonintereval == 0) { commonintereval = 600; }

            return (float)Math.Round(commonintereval);
        }
        /// <summary>
        /// Runs the three abstract steps in order so the later steps can read the deserialized
        /// object. The reader is disposed before the names-and-types and header-name steps run.
        /// </summary>
        protected void ReadXML(string path)
        {
            using (var reader = new StreamReader(path))
            {
                Deserialize(reader);
            }
            PopulateHeadersNamesAndTypes();
            SetAllObservationHeaders();
        }

        /// <summary>
        /// EquipmentDescription and its Equipamento must already exist on the blob; this method
        /// only overwrites three fields.
        /// </summary>
        protected void SetBlobHeaders(string serialNumb, string manufacturer, string model)
        {
            //equipment records
            SBlob.ExtendedSerialNumber = serialNumb;
            SBlob.EquipmentDescription.Fabricante = manufacturer;
            SBlob.EquipmentDescription.Equipamento.Name = model;
        }

        /// <summary>
        /// All five record getters run here while the dictionary is built, even for kinds that will
        /// not be inserted, so each getter must not fail when its kind has no headers. Observations
        /// are appended in the fixed order measures, harmonics, unbalance, flicker, disturbances.
        /// </summary>
        protected void InsertRecordsIntoBlob(int regCount)
        {
            _getObservationInfo = new Dictionary<RecordType, Tuple<ObservationBase, List<string>, List<Tuple<string, Type>>>>
                                                                    {
                                                                        { RecordType.Measures,      new Tuple<ObservationBase, List<string>, List<Tuple<string, Type>>>(new MeasureObservation(GetMeasuresObservationRecords()), MeasuresObservationHeaders, NamesAndTypesForMeasures) },
                                                                        { RecordType.Harmonics,     new Tuple<ObservationBase, List<string>, List<Tuple<string, Type>>>(new HarmonicsObservation(GetHarmonicsObservationRecords()), HarmonicsObservationHeaders, NamesAndTypesForHarmonics) },
                                                                        { RecordType.Unbalance,     new Tuple<ObservationBase, List<string>, List<Tuple<string, Type>>>(new UnbalanceObservation(GetUnbalanceObservationRecords()), UnbalanceObservationHeaders, NamesAndTypesForUnbalance) },
                                                                        { RecordType.Flicker,       new Tuple<ObservationBase, List<string>, List<Tuple<string, Type>>>(new FlickerObservation(GetFlickerObservationRecords()), FlickerObservationHeaders, NamesAndTypesForFlicker) },
                                                                        { RecordType.Disturbances,  new Tuple<ObservationBase, List<string>, List<Tuple<string, Type>>>(new DisturbancesObservation(GetDisturbancesObservationRecords()), DisturbancesObservationHeaders, NamesAndTypesForDisturbances) }
                                                                    };

            if (MeasuresObservationHeaders.Any())
            {
                InsertRecordsIntoBlob(RecordType.Measures);
            }
            if (HarmonicsObservationHeaders.Any())
            {
                InsertRecordsIntoBlob(RecordType.Harmonics);
            }

            if(UnbalanceObservationHeaders.Any())
            {
                InsertRecordsIntoBlob(RecordType.Unbalance );
            }

            if (FlickerObservationHeaders.Any())
            {
                InsertRecordsIntoBlob(RecordType.Flicker);
            }
            if (DisturbancesObservationHeaders.Any())
            {
                InsertRecordsIntoBlob(RecordType.Disturbances);
            }
        }

        /// <summary>
        /// Each inserted kind recomputes intervals and log interval from GetIntervals, so all kinds
        /// share the same first register, last register and interval. Headers come from a fresh
        /// read of the header file. ColumnsCount counts matched headers only, so it can be smaller
        /// than the header-name list.
        /// </summary>
        private void InsertRecordsIntoBlob(RecordType type)
        {
            List<DateTime> regIntervals = GetIntervals();
            float logInterval = GetLogInterval(regIntervals);

            var observationTuple = _getObservationInfo[type];
            var headers = GetObservationHeaders(GetDefaultHeaderValues(), observationTuple.Item2, observationTuple.Item3);

            ObservationBase obs = observationTuple.Item1;

            obs.FirstLogInterval = logInterval;
            obs.LogInterval = logInterval;
            // First and Last throw on an empty interval list.
            obs.FirstRegister = regIntervals.First();
            obs.LastRegister = regIntervals.Last();

            obs.Headers = headers;
            obs.RowsCount = obs.Records.Count;
            obs.ColumnsCount = headers.Count;

            SBlob.Observations.Add(obs);
        }

        /// <summary>
        /// A present value supplies both the text (its IsValidRecord member name) and the number.
        /// Null is reported as ValidRecord.Valid.
        /// </summary>
        protected EnumObject GetValidationRecord(IsValidRecord? validator)
        {
            if (validator.HasValue)
            {
                return PopulateEnumObj(typeof(ValidRecord), validator.ToString(), (uint)validator.Value);
            }
            else
            {
                return PopulateEnumObj(typeof(ValidRecord), "Valid", (uint)ValidRecord.Valid);
            }
        }

        /// <summary>
        /// A missing validator counts as valid, as in GetValidationRecord.
        /// </summary>
        protected bool IsRegValid(IsValidRecord? validator)
        {
            return !validator.HasValue || validator.Value == IsValidRecord.Valid;
        }

        /// <summary>
        /// The same text fills both the enumeration name and the localized name.
        /// </summary>
        protected EnumObject PopulateEnumObj(Type type, string msg, uint value)
        {
            return new EnumObject()
            {
                NomeEnumeracao = msg,
                NomeLocalizacao = msg,
                Tipo = type,
                Valor = value
            };
        }
    }
}
