/*
 * Stores flicker-type records, checks that their timestamps rise strictly, claims only the flicker
 * prefix, and pairs with a protobuf surrogate for saving and restoring. The surrogate copies the
 * sizing, interval and register fields and the headers from a live observation, and takes the
 * columns from the caller. The surrogate-taking constructor copies the same fields back and
 * appends records given separately. Interval conversion is inherited from ObservationBase.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using DorroVik.Log;
using DorroVik.Log.Quantities;


namespace DorroVik.Data
{
    [Serializable]
    public class FlickerObservation : ObservationBase
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Flicker;
            }
        }

        /// <summary>
        /// Timestamps must rise strictly. For example, 10:00, 10:10, 10:10 gives
        /// DUPLICATED_TIMESTAMPS, and 10:00, 10:10, 10:05 gives UNORDERED_TIMESTAMPS. An empty
        /// record list gives OK, and a first record stamped DateTime.MinValue counts as a duplicate.
        /// </summary>
        public override ObservationBase.STATE GetState()
        {
            DateTime timeStamp = DateTime.MinValue;
            for (int i = 0; i < this.Records.Count; i++)
            {
                LogRecord logRecord = this.Records[i];
                if (!(logRecord.TimeStamp > timeStamp))
                {
                    if (logRecord.TimeStamp == timeStamp)
                    {
                        return ObservationBase.STATE.DUPLICATED_TIMESTAMPS;
                    }
                    return ObservationBase.STATE.UNORDERED_TIMESTAMPS;
                }
                timeStamp = logRecord.TimeStamp;
            }
            return ObservationBase.STATE.OK;
        }

        /// <summary>
        /// True only for FlickerPrefix.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix)
        {
            switch (prefix)
            {
                case GroupPrefix.FlickerPrefix:
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Passes the records to the ObservationBase constructor.
        /// </summary>
        public FlickerObservation(List<LogRecord> records) : base(records)
        {
        }

        public FlickerObservation()
        {
        }

        /// <summary>
        /// Accepts any ObservationBaseSurrogate, since it reads only base members. Headers and
        /// records are appended in order.
        /// </summary>
        public FlickerObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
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

    [ProtoBuf.ProtoContract]
    public class FlickerObservationSurrogate : ObservationBaseSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Flicker;
            }
            // Discards any value, including one read from protobuf member 1, so the class alone
            // fixes the type.
            set
            {
            }
        }

        /// <summary>
        /// Copies the shared fields from the observation; Columns is the caller's list.
        /// </summary>
        public FlickerObservationSurrogate(ObservationBase observation, List<ILogColumn> columns)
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
        /// Needed by protobuf-net to create the object before it fills the members.
        /// </summary>
        public FlickerObservationSurrogate()
        {
        }
    }
}
