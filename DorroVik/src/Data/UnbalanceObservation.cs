/*
 * Unbalance observation, which is also the base of the 3 s and 200 ms unbalance types. It checks
 * strict timestamp order and accepts seven group prefixes, and both derived observations inherit
 * these checks unchanged. Its surrogate declares the two derived surrogates with ProtoInclude, so
 * protobuf-net can write and read them through the base surrogate type and restore the right
 * subclass. Records stay outside every surrogate and go to the observation constructors as a
 * separate argument.
 */
using DorroVik.Log;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace DorroVik.Data {
    [Serializable]
    public class UnbalanceObservation : ObservationBase {
        public override ObservationType ObservationType {
            get { return ObservationType.Unbalance; }
        }

        /// <summary>
        /// Shared by UnbalanceObservation3s and UnbalanceObservation200ms, which do not override
        /// it. The first record not strictly later than the previous one decides which failure is
        /// reported. Example: 07:00, 06:59 returns UNORDERED_TIMESTAMPS.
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
        /// Also inherited by both derived types. The list is the same one the mains-signalling
        /// observations accept.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix) {
            switch (prefix) {
                case GroupPrefix.MainMeasurePrefix:
                case GroupPrefix.EnergyPrefix:
                case GroupPrefix.LogEnergyPrefix:
                case GroupPrefix.DemandPrefix:
                case GroupPrefix.StatisticMeasurePrefix:
                case GroupPrefix.UnbalancePrefix:
                case GroupPrefix.UnbalanceStatPrefix:
                    return true;
                default:
                    return false;
            }
        }

        public UnbalanceObservation() : base() { }

        public UnbalanceObservation(List<LogRecord> records) : base(records) { }

        /// <summary>
        /// Copies fields after the implicit parameterless base constructor and appends headers and
        /// records.
        /// </summary>
        public UnbalanceObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records) {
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
    /// ProtoInclude tags 715 and 719 identify the derived surrogates in the stream. Changing either
    /// makes data already written with it unreadable as that subclass, and each tag must differ
    /// from this type's member numbers.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(715, typeof(UnbalanceObservationSurrogate3s))]
    [ProtoInclude(719, typeof(UnbalanceObservationSurrogate200ms))]
    public class UnbalanceObservationSurrogate : ObservationBaseSurrogate {
        /// <summary>
        /// Member 1 reports Unbalance here, and the derived surrogates override it with their own
        /// fixed values.
        /// </summary>
        [ProtoMember(1)]
        public override ObservationType ObservationType {
            get { return ObservationType.Unbalance; }
            set { }
        }

        /// <summary>
        /// Columns come from the caller. Records are not part of the surrogate.
        /// </summary>
        public UnbalanceObservationSurrogate(ObservationBase observation, List<ILogColumn> columns) {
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

        public UnbalanceObservationSurrogate() { }
    }
}
