/*
 * Defines the interharmonic observation, its 3 s and 200 ms variants, and a protobuf surrogate for
 * each. The variants inherit the strict timestamp check, CorrectRegister and the prefix set from
 * InterharmonicsObservation, and differ only in the ObservationType they report. ProtoInclude
 * registers the two variant surrogates under the base surrogate so protobuf-net can write and read
 * them through it. Each surrogate copies the sizing, interval and register fields and the headers
 * from an observation and takes the columns from the caller, and each surrogate-taking constructor
 * copies those fields back and appends the records.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using DorroVik.Log;
using DorroVik.Log.Quantities;

namespace DorroVik.Data
{
    [Serializable]
    public class InterharmonicsObservation : ObservationBase
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Interharmonics;
            }
        }

        /// <summary>
        /// Records are checked in list order regardless of validity. For example, 10:00, 10:01,
        /// 10:00:30 stops at the third record with UNORDERED_TIMESTAMPS. Both variants use this
        /// same check.
        /// </summary>
        public override ObservationBase.STATE GetState()
        {
            DateTime timeStamp = DateTime.MinValue;
            for (int i = 0; i < this.Records.Count; i++)
            {
                LogRecord logRecord = this.Records[i];
                if (logRecord.TimeStamp > timeStamp)
                {
                    timeStamp = logRecord.TimeStamp;
                }
                else
                {
                    if (logRecord.TimeStamp == timeStamp)
                    {
                        return ObservationBase.STATE.DUPLICATED_TIMESTAMPS;
                    }
                    return ObservationBase.STATE.UNORDERED_TIMESTAMPS;
                }
            }
            return ObservationBase.STATE.OK;
        }

        /// <summary>
        /// Overwrites rec in place: its timestamp and Data[0] become expected_timestamp, IsValid
        /// becomes false, and Data[1] onward are taken from previous_rec at the same indexes.
        /// previous_rec.Data must have at least rec.Data.Length entries, or the copy throws. Both
        /// variants share this method.
        /// </summary>
        public void CorrectRegister(DateTime expected_timestamp, LogRecord rec, LogRecord previous_rec)
        {
            rec.TimeStamp = expected_timestamp;
            rec.IsValid = false;
            rec.Data[0] = expected_timestamp;
            for (int i = 1; i < rec.Data.Length; i++)
            {
                rec.Data[i] = previous_rec.Data[i];
            }
            return;
        }

        /// <summary>
        /// True for HarmonicsPrefix, HarmonicsStatisticsPrefix and InterharmonicsPrefix, so this
        /// type also claims both prefixes that HarmonicsObservation claims.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix)
        {
            switch (prefix)
            {
                case GroupPrefix.HarmonicsPrefix:
                case GroupPrefix.HarmonicsStatisticsPrefix:
                case GroupPrefix.InterharmonicsPrefix:
                    return true;
            }
            return false;
        }

        public InterharmonicsObservation()
        {
        }

        /// <summary>
        /// Reads only ObservationBaseSurrogate members, so any surrogate type is accepted. Headers
        /// and records are appended in order.
        /// </summary>
        public InterharmonicsObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
        {
            this.DependenciesObservation = surrogate.DependenciesObservation;
            this.ColumnsCount = surrogate.ColumnsCount;
            this.RowsCount = surrogate.RowsCount;
            this.LogInterval = surrogate.LogInterval;
            this.FirstRegister = surrogate.FirstRegister;
            this.LastRegister = surrogate.LastRegister;
            this.RecordSize = surrogate.RecordSize;
            this.ObservationSize = surrogate.ObservationSize;
            this.FirstLogInterval = surrogate.FirstLogInterval;
            this.Headers.AddRange(surrogate.Headers);
            this.Records.AddRange(records);
        }
    }
    /// <summary>
    /// The ProtoInclude tags mark which derived surrogate was written. protobuf-net needs them to
    /// rebuild a 3s or 200ms surrogate through this base, so changing them breaks reading data
    /// written earlier. They must not clash with any member number used by this type.
    /// </summary>
    [ProtoBuf.ProtoContract]
    [ProtoInclude(714, typeof(InterharmonicsObservationSurrogate3s))]
    [ProtoInclude(718, typeof(InterharmonicsObservationSurrogate200ms))]
    public class InterharmonicsObservationSurrogate : ObservationBaseSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Interharmonics;
            }
            // Ignores the value, so the getter decides the type every time it is read.
            set
            {
            }
        }

        /// <summary>
        /// Columns come from the caller; every other field is copied from the observation.
        /// </summary>
        public InterharmonicsObservationSurrogate(ObservationBase observation, List<ILogColumn> columns)
        {
            this.DependenciesObservation = observation.DependenciesObservation;
            this.ColumnsCount = observation.ColumnsCount;
            this.RowsCount = observation.RowsCount;
            this.LogInterval = observation.LogInterval;
            this.FirstRegister = observation.FirstRegister;
            this.LastRegister = observation.LastRegister;
            this.RecordSize = observation.RecordSize;
            this.ObservationSize = observation.ObservationSize;
            this.FirstLogInterval = observation.FirstLogInterval;
            this.Columns = columns;
            this.Headers = observation.Headers;
        }

        public InterharmonicsObservationSurrogate()
        {
        }
    }

    /// <summary>
    /// Only ObservationType differs from the base class; state checking, CorrectRegister and the
    /// prefixes are inherited.
    /// </summary>
    [Serializable]
    public class InterharmonicsObservation3s : InterharmonicsObservation
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Interharmonics3s;
            }
        }

        public InterharmonicsObservation3s()
        {
        }

        /// <summary>
        /// Follows the same restore steps as the base constructor, after the base's parameterless
        /// constructor has run.
        /// </summary>
        public InterharmonicsObservation3s(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
        {
            this.DependenciesObservation = surrogate.DependenciesObservation;
            this.ColumnsCount = surrogate.ColumnsCount;
            this.RowsCount = surrogate.RowsCount;
            this.LogInterval = surrogate.LogInterval;
            this.FirstRegister = surrogate.FirstRegister;
            this.LastRegister = surrogate.LastRegister;
            this.RecordSize = surrogate.RecordSize;
            this.ObservationSize = surrogate.ObservationSize;
            this.FirstLogInterval = surrogate.FirstLogInterval;
            this.Headers.AddRange(surrogate.Headers);
            this.Records.AddRange(records);
        }
    }
    /// <summary>
    /// Registered with the base surrogate through its first ProtoInclude tag, so it is serialized
    /// as that subtype.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class InterharmonicsObservationSurrogate3s : InterharmonicsObservationSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Interharmonics3s;
            }
            // Discarded, so member 1 always reads back as Interharmonics3s.
            set
            {
            }
        }

        /// <summary>
        /// Repeats the base surrogate's copying; the base's parameterless constructor runs first
        /// and sets nothing.
        /// </summary>
        public InterharmonicsObservationSurrogate3s(ObservationBase observation, List<ILogColumn> columns)
        {
            this.DependenciesObservation = observation.DependenciesObservation;
            this.ColumnsCount = observation.ColumnsCount;
            this.RowsCount = observation.RowsCount;
            this.LogInterval = observation.LogInterval;
            this.FirstRegister = observation.FirstRegister;
            this.LastRegister = observation.LastRegister;
            this.RecordSize = observation.RecordSize;
            this.ObservationSize = observation.ObservationSize;
            this.FirstLogInterval = observation.FirstLogInterval;
            this.Columns = columns;
            this.Headers = observation.Headers;
        }

        public InterharmonicsObservationSurrogate3s()
        {
        }
    }

    /// <summary>
    /// Differs from the base class only in reporting Interharmonics200ms.
    /// </summary>
    [Serializable]
    public class InterharmonicsObservation200ms : InterharmonicsObservation
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Interharmonics200ms;
            }
        }

        public InterharmonicsObservation200ms()
        {
        }

        /// <summary>
        /// Follows the same restore steps as the base constructor, after the base's parameterless
        /// constructor has run.
        /// </summary>
        public InterharmonicsObservation200ms(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
        {
            this.DependenciesObservation = surrogate.DependenciesObservation;
            this.ColumnsCount = surrogate.ColumnsCount;
            this.RowsCount = surrogate.RowsCount;
            this.LogInterval = surrogate.LogInterval;
            this.FirstRegister = surrogate.FirstRegister;
            this.LastRegister = surrogate.LastRegister;
            this.RecordSize = surrogate.RecordSize;
            this.ObservationSize = surrogate.ObservationSize;
            this.FirstLogInterval = surrogate.FirstLogInterval;
            this.Headers.AddRange(surrogate.Headers);
            this.Records.AddRange(records);
        }
    }
    /// <summary>
    /// Registered with the base surrogate through its second ProtoInclude tag.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class InterharmonicsObservationSurrogate200ms : InterharmonicsObservationSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Interharmonics200ms;
            }
            // Ignores the value, so member 1 always reads back as Interharmonics200ms.
            set
            {
            }
        }

        /// <summary>
        /// Columns come from the caller; every other field is copied from the observation.
        /// </summary>
        public InterharmonicsObservationSurrogate200ms(ObservationBase observation, List<ILogColumn> columns)
        {
            this.DependenciesObservation = observation.DependenciesObservation;
            this.ColumnsCount = observation.ColumnsCount;
            this.RowsCount = observation.RowsCount;
            this.LogInterval = observation.LogInterval;
            this.FirstRegister = observation.FirstRegister;
            this.LastRegister = observation.LastRegister;
            this.RecordSize = observation.RecordSize;
            this.ObservationSize = observation.ObservationSize;
            this.FirstLogInterval = observation.FirstLogInterval;
            this.Columns = columns;
            this.Headers = observation.Headers;
        }

        /// <summary>
        /// Lets protobuf-net create the subtype before it fills the members.
        /// </summary>
        public InterharmonicsObservationSurrogate200ms()
        {
        }
    }
}
