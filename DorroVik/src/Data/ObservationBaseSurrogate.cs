/*
 * Converts observations to protobuf-net surrogates and back through two implicit operators. Going
 * out, each header's values are gathered from every record into a typed column, and the
 * observation's runtime type picks the concrete surrogate. Coming back, the columns are read row
 * by row into LogRecords, validity and timestamp are recovered from the cells, and the surrogate's
 * runtime type picks the observation to build. Both directions test more derived types first,
 * because an is check also matches every base class.
 */
using DorroVik.Log;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using static DorroVik.Utils;

namespace DorroVik.Data
{
    using Header = DorroVik.Log.Header;

	/// <summary>
	/// SkipConstructor makes protobuf-net create instances without running constructors, so the
	/// list setup in the constructor applies only to surrogates built in code. Each ProtoInclude
	/// number identifies one derived surrogate in the stream and must stay stable for stored data.
	/// </summary>
	[ProtoContract(SkipConstructor = true)]
	[ProtoInclude(700, typeof(CycleObservationSurrogate))]
	[ProtoInclude(701, typeof(DisturbancesObservationSurrogate))]
	[ProtoInclude(702, typeof(FlickerObservationSurrogate))]
	[ProtoInclude(703, typeof(HarmonicsObservationSurrogate))]
	[ProtoInclude(704, typeof(InrushObservationSurrogate))]
	[ProtoInclude(705, typeof(InterharmonicsObservationSurrogate))]
	[ProtoInclude(706, typeof(MeasureObservationSurrogate))]
	[ProtoInclude(707, typeof(UnbalanceObservationSurrogate))]
	[ProtoInclude(708, typeof(WaveformObservationSurrogate))]
	[ProtoInclude(709, typeof(MainsSignallingSurrogate))]
	[ProtoInclude(710, typeof(MainsSignalling200msSurrogate))]
	[ProtoInclude(711, typeof(RVCObservationSurrogate))]
	[ProtoInclude(720, typeof(FrequencyObservationSurrogate))]
	[ProtoInclude(721, typeof(IoObservation.IoObservationSurrogate))]
	
	public abstract class ObservationBaseSurrogate
    {
        /// <summary>
        /// Each concrete surrogate returns a fixed value here; the conversion operators choose
        /// types by runtime type, not by this property.
        /// </summary>
        [Obfuscation(Feature ="renaming")]
        [ProtoIgnore]
        public abstract ObservationType ObservationType { get; set; }
        /// <summary>
        /// The getter always builds a one-element list holding ObservationType, and the setter
        /// discards its input. Whatever a constructor or deserializer assigns, the dependency list
        /// follows the concrete surrogate type.
        /// </summary>
        [ProtoMember(1)]

		public List<ObservationType> DependenciesObservation { get { return new List<ObservationType>() { ObservationType }; } set { } }

        [Obfuscation(Feature = "renaming")]
        [ProtoMember(2)]
        public int ColumnsCount { get; set; }

        [Obfuscation(Feature = "renaming")]
        [ProtoMember(3)]
        public int RowsCount { get; set; }

        [Obfuscation(Feature = "renaming")]
        [ProtoMember(4)]
        public float LogInterval { get; set; }

        [Obfuscation(Feature = "renaming")]
        [ProtoMember(5)]
        public DateTime FirstRegister { get; set; }

        [Obfuscation(Feature = "renaming")]
        [ProtoMember(6)]
        public DateTime LastRegister { get; set; }

        [Obfuscation(Feature = "renaming")]
        [ProtoMember(7)]
        public int RecordSize { get; set; }

        [Obfuscation(Feature = "renaming")]
        [ProtoMember(8)]
        public int ObservationSize { get; set; }

        [Obfuscation(Feature = "renaming")]
        [ProtoMember(9)]
        public float FirstLogInterval { get; set; }

        /// <summary>
        /// Built by the conversion operator, in header order, one column per header of a supported
        /// type; a header of any other type adds no column.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(10)]
        public List<ILogColumn> Columns { get; protected set; }

        /// <summary>
        /// Each header gives a column's name and type and, on the observation side, the cell index
        /// in each record's Data.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        [ProtoMember(11)]
        public List<DorroVik.Log.Header> Headers { get; protected set; }

        /// <summary>
        /// Starts with empty lists for surrogates created in code.
        /// </summary>
        public ObservationBaseSurrogate()
        {
            Columns = new List<ILogColumn>();
            Headers = new List<DorroVik.Log.Header>();
        }

        /// <summary>
        /// Turns an observation into its surrogate, and a null observation gives null. For each
        /// header it projects every record's Data at the header's position, checks the value types
        /// and builds one typed column.
        /// </summary>
        public static implicit operator ObservationBaseSurrogate(ObservationBase observation)
        {
            if (observation == null)
                return null;
            List<ILogColumn> logColumns = new List<ILogColumn>();
            foreach (Header header in observation.Headers)
            {
                // This is a deferred LINQ projection, so the checks below and the column
                // constructor each enumerate it again.
                var headerData = observation.Records.Select(x => x.Data[header.PositionInRawData]);
                // A value whose runtime type name differs from the header type passes only through
                // the EnumObject branch, where just the first value is inspected and its Tipo must
                // equal the header type. First cannot fail here because Any has already found at
                // least one value.
                if (headerData.Any(x => string.Equals(x.GetType().Name, header.Type.Name) == false))
                {
                    var firstColumnObject = headerData.First();
                    if (firstColumnObject.GetType() == typeof(EnumObject))
                    {
                        if (((EnumObject)firstColumnObject).Tipo != header.Type)
                            throw new FormatException("Invalid type");
                    }
                    else
                        throw new FormatException("Invalid type");
                }
                if (headerData.Count() != observation.Records.Count)
                    throw new IndexOutOfRangeException("Rows count is different");
                // Picks the column element type from the header type: DateTime, float and int
                // become struct columns, any enum becomes EnumObject values, and string a string
                // column. A float header over three records, for example, yields a three-value
                // LogColumnStruct<float>.
                ILogColumn column = null;
                if (header.Type == typeof(DateTime))
                    column = new LogColumnStruct<DateTime>(headerData.Select(x => Convert.ToDateTime(x)));
                else if (header.Type == typeof(float))
                    column = new LogColumnStruct<float>(headerData.Select(x => Convert.ToSingle(x)));
                else if (header.Type.BaseType.FullName == "System.Enum")
                    column = new LogColumn<EnumObject>(headerData.Select(x => (EnumObject)x));
                else if (header.Type == typeof(string))
                    column = new LogColumn<string>(headerData.Select(x => Convert.ToString(x)));

                else if (header.Type == typeof(int))
                    column = new LogColumnStruct<int>(headerData.Select(x => Convert.ToInt32(x)));
                // Headers of any other type produce no column and are left out of Columns.
                if (column != null)
                    logColumns.Add(column);

            }

            // Cycle, MainsSignalling200ms and Waveform surrogates also receive each record's
            // IsValid flag as a list, so per-row validity is stored beside the columns.
            if (observation is CycleObservation)
                return new CycleObservationSurrogate(observation, logColumns, observation.Records.Select(x => x.IsValid).ToList());
            if (observation is FrequencyObservation)
                return new FrequencyObservationSurrogate(observation, logColumns);
            // Specific types are tested before general ones: a MeasureObservation3s also matches
            // is MeasureObservation, so it must be caught here or it would become a plain
            // MeasureObservationSurrogate and lose its 3s type on the way back.
            if (observation is MeasureObservation3s)
                return new MeasureObservationSurrogate3s(observation, logColumns);
            else if (observation is MeasureObservation200ms)
                return new MeasureObservationSurrogate200ms(observation, logColumns);
            else if (observation is MainsSignalling3sObservation)
                return new MainsSignallingSurrogate(observation, logColumns);
            if (observation is HarmonicsObservation3s)
                return new HarmonicsObservationSurrogate3s(observation, logColumns);
            else if (observation is HarmonicsObservation200ms)
                return new HarmonicsObservationSurrogate200ms(observation, logColumns);
            if (observation is InterharmonicsObservation3s)
                return new InterharmonicsObservationSurrogate3s(observation, logColumns);
            else if (observation is InterharmonicsObservation200ms)
                return new InterharmonicsObservationSurrogate200ms(observation, logColumns);
            if (observation is UnbalanceObservation3s)
                return new UnbalanceObservationSurrogate3s(observation, logColumns);
            else if (observation is UnbalanceObservation200ms)
                return new UnbalanceObservationSurrogate200ms(observation, logColumns);
            if (observation is DisturbancesObservation)
                return new DisturbancesObservationSurrogate(observation, logColumns);
            if (observation is FlickerObservation)
                return new FlickerObservationSurrogate(observation, logColumns);
            if (observation is HarmonicsObservation)
                return new HarmonicsObservationSurrogate(observation, logColumns);
            if (observation is InrushObservation)
                return new InrushObservationSurrogate(observation, logColumns);
            if (observation is InterharmonicsObservation)
                return new InterharmonicsObservationSurrogate(observation, logColumns);
            if (observation is MeasureObservation)
                return new MeasureObservationSurrogate(observation, logColumns);
            if (observation is UnbalanceObservation)
                return new UnbalanceObservationSurrogate(observation, logColumns);
            if (observation is MainsSignalling200msObservation)
                return new MainsSignalling200msSurrogate(observation, logColumns, observation.Records.Select(x => x.IsValid).ToList());
            if (observation is RVCObservation)
                return new RVCObservationSurrogate(observation, logColumns);
            if (observation is WaveformObservation)
                return new WaveformObservationSurrogate(observation, logColumns, observation.Records.Select(x => x.IsValid).ToList());
            // An observation matching none of the checks throws FormatException.
            if (observation is IoObservation)
                return new IoObservation.IoObservationSurrogate(observation, logColumns);
            else throw new FormatException("Unknown Observation");
        }

        /// <summary>
        /// Rebuilds an observation from a surrogate, and null gives null. Columns hold one header's
        /// values each, so row r is rebuilt by taking element r of every column in order.
        /// </summary>
        public static implicit operator ObservationBase(ObservationBaseSurrogate surrogate)
        {
            if (surrogate == null)
                return null;

            // Sets Tipo on every value of each enum header's column, found by that header's index
            // in Headers, to the header's type. The validity lookup below compares Tipo, so this
            // must run before the rows are built.
            foreach (Header enumHeader in surrogate.Headers.Where(x => x.Type.BaseType.FullName == "System.Enum"))
            {
                int column = surrogate.Headers.IndexOf(enumHeader);
                if (((LogColumn<EnumObject>)surrogate.Columns[column]).Values != null)
                    ((LogColumn<EnumObject>)surrogate.Columns[column]).Values.ToList().ForEach(x => x.Tipo = enumHeader.Type);
            }
            List<LogRecord> records = new List<LogRecord>();
            // Turns columns back into rows: with 3 columns and 2 rows, row 0 gets element 0 of
            // columns 0, 1 and 2, and row 1 gets element 1 of each. RowsCount and ColumnsCount
            // must not exceed the real column lengths and count.
            for (int row = 0; row < surrogate.RowsCount; row++)
            {
                LogRecord record = new LogRecord();
                List<object> cells = new List<object>();
                for (int column = 0; column < surrogate.ColumnsCount; column++)
                {
                    cells.Add(surrogate.Columns[column].ElementAt(row));
                }
                // The first EnumObject cell of type ValidRecord decides validity: Valid,
                // ValidStart or ValidEnd makes the record valid and any other name makes it
                // invalid. With no such cell, IsValid keeps its default.
                object validField = cells.FirstOrDefault(x => x is EnumObject && ((EnumObject)x).Tipo == typeof(ValidRecord));
                if(validField!=null)
                    record.IsValid = string.Equals(((EnumObject)validField).NomeEnumeracao, "Valid") || string.Equals(((EnumObject)validField).NomeEnumeracao, "ValidStart") || string.Equals(((EnumObject)validField).NomeEnumeracao, "ValidEnd");
                
                // The timestamp comes from the column named tsNow when one exists, otherwise from
                // the first DateTime cell. With neither, FirstOrDefault gives null and
                // Convert.ToDateTime returns DateTime.MinValue.
                var tsNowHeader = surrogate.Headers.FirstOrDefault(x => x.Name == "tsNow");
                if (tsNowHeader != null)
                    record.TimeStamp = Convert.ToDateTime(cells[surrogate.Headers.IndexOf(tsNowHeader)]);
                else
                    record.TimeStamp = Convert.ToDateTime(cells.FirstOrDefault(x => x is DateTime));
                record.Data = cells.ToArray();
                records.Add(record);
            }
            // Cycle surrogates carry a stored per-row flag list that overrides the enum-derived
            // IsValid. Each parallel iteration writes a different record, and the list needs at
            // least as many entries as there are records.
            if (surrogate is CycleObservationSurrogate)
            {
                System.Threading.Tasks.Parallel.For(0, records.Count, (i) =>
                {
                    records[i].IsValid = ((CycleObservationSurrogate)surrogate).IsIndexValid[i];
                });
                return new CycleObservation(surrogate, records);

            }
            if (surrogate is FrequencyObservationSurrogate)
                return new FrequencyObservation(surrogate, records);

            // As when serializing, subclasses are tested before their bases.
            // MeasureObservationSurrogate3s and 200ms derive from MeasureObservationSurrogate, so
            // moving the general check up would turn them into plain MeasureObservation instances.
            if (surrogate is UnbalanceObservationSurrogate3s)
                return new UnbalanceObservation3s(surrogate, records);
            else if (surrogate is UnbalanceObservationSurrogate200ms)
                return new UnbalanceObservation200ms(surrogate, records);

            if (surrogate is InterharmonicsObservationSurrogate3s)
                return new InterharmonicsObservation3s(surrogate, records);
            else if (surrogate is InterharmonicsObservationSurrogate200ms)
                return new InterharmonicsObservation200ms(surrogate, records);

            if (surrogate is MeasureObservationSurrogate3s)
                return new MeasureObservation3s(surrogate, records);
            else if (surrogate is MeasureObservationSurrogate200ms)
                return new MeasureObservation200ms(surrogate, records);

            if (surrogate is HarmonicsObservationSurrogate3s)
                return new HarmonicsObservation3s(surrogate, records);
            else if (surrogate is HarmonicsObservationSurrogate200ms)
                return new HarmonicsObservation200ms(surrogate, records);

            if (surrogate is DisturbancesObservationSurrogate)
                return new DisturbancesObservation(surrogate, records);
            if (surrogate is FlickerObservationSurrogate)
                return new FlickerObservation(surrogate, records);
            if (surrogate is HarmonicsObservationSurrogate)
                return new HarmonicsObservation(surrogate, records);
            if (surrogate is InrushObservationSurrogate)
                return new InrushObservation(surrogate, records);
            if (surrogate is InterharmonicsObservationSurrogate)
                return new InterharmonicsObservation(surrogate, records);
            if (surrogate is MeasureObservationSurrogate)
                return new MeasureObservation(surrogate, records);
            if (surrogate is UnbalanceObservationSurrogate)
                return new UnbalanceObservation(surrogate, records);

            if (surrogate is MainsSignallingSurrogate)
                return new MainsSignalling3sObservation(surrogate, records);
            if (surrogate is MainsSignalling200msSurrogate)
                return new MainsSignalling200msObservation(surrogate, records);

            if (surrogate is RVCObservationSurrogate)
                return new RVCObservation(surrogate, records);

            // Waveform rows also take their validity from the stored flag list, the same way as
            // cycle rows.
            if (surrogate is WaveformObservationSurrogate)
            {
                System.Threading.Tasks.Parallel.For(0, records.Count, (i) =>
                {
                    records[i].IsValid = ((WaveformObservationSurrogate)surrogate).IsIndexValid[i];
                });
                return new WaveformObservation(surrogate, records);
            }
            // A surrogate matching none of the checks throws FormatException.
            if (surrogate is IoObservation.IoObservationSurrogate)
                return new IoObservation(surrogate, records);
            else throw new FormatException("Unknown Observation");
        }
    }
}
