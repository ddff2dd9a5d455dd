/*
 * 3 s unbalance observation and its surrogate. The observation changes only the reported type and
 * inherits timestamp checking and prefix matching from UnbalanceObservation. The surrogate derives
 * from UnbalanceObservationSurrogate, where ProtoInclude tag 715 registers it, and differs from
 * its base only in reporting Unbalance3s.
 */
using DorroVik.Log;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace DorroVik.Data {
    [Serializable]
    public class UnbalanceObservation3s : UnbalanceObservation {
        public override ObservationType ObservationType {
            // The only override here; order checking and the seven accepted prefixes come from
            // UnbalanceObservation.
            get { return ObservationType.Unbalance3s; }
        }

        public UnbalanceObservation3s() : base() { }

        public UnbalanceObservation3s(List<LogRecord> records) : base(records) { }

        /// <summary>
        /// Implicitly runs UnbalanceObservation's parameterless constructor, then copies the
        /// surrogate's fields and appends headers and records.
        /// </summary>
        public UnbalanceObservation3s(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records) {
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

    [ProtoContract]
    public class UnbalanceObservationSurrogate3s : UnbalanceObservationSurrogate {
        /// <summary>
        /// Fixes member 1 to Unbalance3s, and the setter ignores the stored value.
        /// </summary>
        [ProtoMember(1)]
        public override ObservationType ObservationType {
            get { return ObservationType.Unbalance3s; }
            set { }
        }

        public UnbalanceObservationSurrogate3s(ObservationBase observation, List<ILogColumn> columns) {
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
        /// Lets protobuf-net create the object when reading tag 715 data.
        /// </summary>
        public UnbalanceObservationSurrogate3s() { }
    }
}
