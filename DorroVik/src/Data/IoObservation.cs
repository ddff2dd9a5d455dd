/*
 * IO observation and its nested protobuf surrogate. GetState checks that record timestamps rise
 * strictly, and HasPrefix admits only the IO prefix. IoObservationSurrogate copies scalar fields
 * and headers out of an observation. The IoObservation constructor that takes a surrogate copies
 * them back in, with the records arriving as a separate argument.
 */
using DorroVik.Log;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace DorroVik.Data {
    [Serializable]
    public class IoObservation : ObservationBase {
        public override ObservationType ObservationType {
            get { return ObservationType.IO; }
        }

        /// <summary>
        /// DateTime.MinValue is the starting bound, so a first record stamped MinValue already
        /// counts as a duplicate. Example: 08:00, 08:05, 08:03 returns UNORDERED_TIMESTAMPS at the
        /// third record.
        /// </summary>
        public override STATE GetState() {
            DateTime lastTimestamp = DateTime.MinValue;
            for (int i = 0; i < Records.Count; i++) {
                LogRecord record = Records[i];
                if (record.TimeStamp > lastTimestamp) {
                    lastTimestamp = record.TimeStamp;
                } else {
                    if (record.TimeStamp == lastTimestamp)
                        return STATE.DUPLICATED_TIMESTAMPS;
                    else
                        return STATE.UNORDERED_TIMESTAMPS;
                }
            }
            return STATE.OK;
        }

        /// <summary>
        /// Returns true only for the IO prefix.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix) {
            switch (prefix) {
                case GroupPrefix.IOPrefix:
                    return true;
                default:
                    return false;
            }
        }

        public IoObservation() : base() { }

        public IoObservation(List<LogRecord> records) : base(records) { }

        /// <summary>
        /// Headers and records are appended with AddRange after the implicit parameterless base
        /// constructor, so the lists they go into must already exist at that point.
        /// </summary>
        public IoObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records) {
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

        /// <summary>
        /// Nested inside IoObservation, so outside code names it
        /// IoObservation.IoObservationSurrogate.
        /// </summary>
        [ProtoContract]
        public class IoObservationSurrogate : ObservationBaseSurrogate {
            /// <summary>
            /// The getter pins member 1 to IO, and the empty setter drops the value read back.
            /// </summary>
            [ProtoMember(1)]
            public override ObservationType ObservationType {
                get { return ObservationType.IO; }
                set { }
            }

            /// <summary>
            /// Columns come from the caller rather than from the observation, and records are left
            /// out.
            /// </summary>
            public IoObservationSurrogate(ObservationBase observation, List<ILogColumn> columns) {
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
            /// Parameterless constructor that protobuf-net uses to create the object on
            /// deserialization.
            /// </summary>
            public IoObservationSurrogate() { }
        }
    }
}
