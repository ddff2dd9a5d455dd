/*
 * Defines the protobuf-net surrogate classes for harmonics observations, plus the 3s and 200ms
 * harmonics observation classes that are rebuilt from a surrogate. Each surrogate constructor
 * copies an observation's scalar metadata and headers, and takes its column list from the caller.
 * Each observation constructor does the reverse: it takes a surrogate and a record sequence,
 * copies the same fields back, and appends the headers and records. ObservationType is written as
 * member 1, but every setter discards its value, so after reading, the type comes from the
 * concrete class that protobuf-net creates through the ProtoInclude tags.
 */
using ProtoBuf;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.Data
{
    /// <summary>
    /// The ProtoInclude numbers are written into the stream to mark which subclass was saved, so
    /// 713 and 717 must not change or be reused while existing data has to be read.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(713, typeof(HarmonicsObservationSurrogate3s))]
    [ProtoInclude(717, typeof(HarmonicsObservationSurrogate200ms))]
    public class HarmonicsObservationSurrogate : ObservationBaseSurrogate
    {
        /// <summary>
        /// The setter is empty, so a value read from the stream is dropped and the getter always
        /// reports the type fixed by this class.
        /// </summary>
        [ProtoMember(1)]
        public override ObservationType ObservationType { get =>  ObservationType.Harmonics; set { } }

        /// <summary>
        /// Copy necessary data from the original ObservationBase object
        /// </summary>
        /// <param name="observation">Original Observation</param>
        public HarmonicsObservationSurrogate(ObservationBase observation, List<ILogColumn> columns)
        {
            // Only metadata is carried over here, not the records; Columns comes from the caller's
            // list rather than from the observation.
            DependenciesObservation = observation.DependenciesObservation;
            ColumnsCount = observation.ColumnsCount;
            RowsCount = observation.RowsCount;
            LogInterval = observation.LogInterval;
            FirstRegister = observation.FirstRegister;
            LastRegister = observation.LastRegister;
            RecordSize = observation.RecordSize;
            ObservationSize = observation.ObservationSize;
            FirstLogInterval = observation.FirstLogInterval;
            Columns = columns;
            Headers = observation.Headers;

        }

        /// <summary>
        /// A parameterless constructor lets an instance be created before its members are filled,
        /// as when the serializer builds one.
        /// </summary>
        public HarmonicsObservationSurrogate()
        {
        }

    }

    /// <summary>
    /// A harmonics observation whose ObservationType is Harmonics3s; loading and conversion come
    /// from the inherited classes.
    /// </summary>
    [Serializable]
    public class HarmonicsObservation3s : HarmonicsObservation
    {
        public override ObservationType ObservationType => ObservationType.Harmonics3s;

        public HarmonicsObservation3s() :base()
        {
        }

        public HarmonicsObservation3s(List<LogRecord> records) : base(records)
        {
        }

        /// <summary>
        /// Rebuilds an observation from saved metadata and records, for example after a surrogate
        /// has been deserialized.
        /// </summary>
        public HarmonicsObservation3s(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
        {
            DependenciesObservation = surrogate.DependenciesObservation;
            ColumnsCount = surrogate.ColumnsCount;
            RowsCount = surrogate.RowsCount;
            LogInterval = surrogate.LogInterval;
            FirstRegister = surrogate.FirstRegister;
            LastRegister = surrogate.LastRegister;
            RecordSize = surrogate.RecordSize;
            ObservationSize = surrogate.ObservationSize;
            FirstLogInterval = surrogate.FirstLogInterval;
            // Headers and records are appended with AddRange, so anything already in these lists
            // is kept and the saved entries follow it.
            Headers.AddRange(surrogate.Headers);
            Records.AddRange(records);
        }
    }

    /// <summary>
    /// Surrogate picked through tag 713; it differs from the harmonics surrogate only in the type
    /// it reports.
    /// </summary>
    [ProtoContract]
    public class HarmonicsObservationSurrogate3s : HarmonicsObservationSurrogate
    {
        [ProtoMember(1)]
        public override ObservationType ObservationType { get => ObservationType.Harmonics3s; set { } }

        /// <summary>
        /// Copy necessary data from the original ObservationBase object
        /// </summary>
        /// <param name="observation">Original Observation</param>
        public HarmonicsObservationSurrogate3s(ObservationBase observation, List<ILogColumn> columns)
        {
            DependenciesObservation = observation.DependenciesObservation;
            ColumnsCount = observation.ColumnsCount;
            RowsCount = observation.RowsCount;
            LogInterval = observation.LogInterval;
            FirstRegister = observation.FirstRegister;
            LastRegister = observation.LastRegister;
            RecordSize = observation.RecordSize;
            ObservationSize = observation.ObservationSize;
            FirstLogInterval = observation.FirstLogInterval;
            Columns = columns;
            Headers = observation.Headers;

        }

        public HarmonicsObservationSurrogate3s()
        {
        }

    }

    /// <summary>
    /// The 200 ms counterpart of HarmonicsObservation3s, reporting Harmonics200ms.
    /// </summary>
    [Serializable]
    public class HarmonicsObservation200ms : HarmonicsObservation
    {
        public override ObservationType ObservationType => ObservationType.Harmonics200ms;

        public HarmonicsObservation200ms() : base()
        {
        }

        public HarmonicsObservation200ms(List<LogRecord> records) : base(records)
        {
        }

        /// <summary>
        /// Same restoration as the 3s constructor: metadata is copied, then headers and records are
        /// appended.
        /// </summary>
        public HarmonicsObservation200ms(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
        {
            DependenciesObservation = surrogate.DependenciesObservation;
            ColumnsCount = surrogate.ColumnsCount;
            RowsCount = surrogate.RowsCount;
            LogInterval = surrogate.LogInterval;
            FirstRegister = surrogate.FirstRegister;
            LastRegister = surrogate.LastRegister;
            RecordSize = surrogate.RecordSize;
            ObservationSize = surrogate.ObservationSize;
            FirstLogInterval = surrogate.FirstLogInterval;
            Headers.AddRange(surrogate.Headers);
            Records.AddRange(records);
        }
    }

    /// <summary>
    /// Surrogate picked through tag 717, reporting Harmonics200ms.
    /// </summary>
    [ProtoContract]
    public class HarmonicsObservationSurrogate200ms : HarmonicsObservationSurrogate
    {
        [ProtoMember(1)]
        public override ObservationType ObservationType { get => ObservationType.Harmonics200ms; set { } }

        /// <summary>
        /// Copy necessary data from the original ObservationBase object
        /// </summary>
        /// <param name="observation">Original Observation</param>
        public HarmonicsObservationSurrogate200ms(ObservationBase observation, List<ILogColumn> columns)
        {
            DependenciesObservation = observation.DependenciesObservation;
            ColumnsCount = observation.ColumnsCount;
            RowsCount = observation.RowsCount;
            LogInterval = observation.LogInterval;
            FirstRegister = observation.FirstRegister;
            LastRegister = observation.LastRegister;
            RecordSize = observation.RecordSize;
            ObservationSize = observation.ObservationSize;
            FirstLogInterval = observation.FirstLogInterval;
            Columns = columns;
            Headers = observation.Headers;

        }

        public HarmonicsObservationSurrogate200ms()
        {
        }

    }

}
