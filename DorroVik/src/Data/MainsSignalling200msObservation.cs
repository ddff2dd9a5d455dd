/*
 * Mains-signalling observation at 200 ms, plus its protobuf surrogate. Unlike the plain
 * observations, its timestamp check treats invalid records as breaks that restart the ordering
 * check. It also carries a HasInvalidRegister flag, which both surrogate constructors move across
 * by casting to the 200 ms types. The surrogate stores a caller-supplied IsIndexValid list as
 * member 3. Seven group prefixes are accepted, covering main measure, energy, demand, statistic
 * and unbalance.
 */
using DorroVik.Log;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace DorroVik.Data {
    [Serializable]
    public class MainsSignalling200msObservation : ObservationBase, ISplittableObservation {
        public override ObservationType ObservationType {
            get { return ObservationType.MainsSignalling200ms; }
        }

        /// <summary>
        /// Carried through MainsSignalling200msSurrogate as member 2.
        /// </summary>
        public bool HasInvalidRegister { get; set; }

        /// <summary>
        /// An invalid record resets the bound to DateTime.MinValue, so order is only checked within
        /// each run between invalid records. Example: 10:00, invalid, 09:00 returns OK, while
        /// 10:00, 09:00 returns UNORDERED_TIMESTAMPS.
        /// </summary>
        public override STATE GetState() {
            DateTime lastTimestamp = DateTime.MinValue;
            for (int i = 0; i < Records.Count; i++) {
                LogRecord record = Records[i];
                if (IsEmptyRecord(record)) {
                    lastTimestamp = DateTime.MinValue;
                    continue;
                }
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
        /// Whether a record counts as empty depends only on its IsValid flag.
        /// </summary>
        private bool IsEmptyRecord(LogRecord rec) {
            return !rec.IsValid;
        }

        /// <summary>
        /// Any prefix outside these seven, such as the frequency, IO or RVC prefixes, returns
        /// false.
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

        public MainsSignalling200msObservation() : base() { }

        public MainsSignalling200msObservation(List<LogRecord> records) : base(records) { }

        /// <summary>
        /// Expects a MainsSignalling200msSurrogate. For any other surrogate type the as-cast yields
        /// null, and reading HasInvalidRegister then throws NullReferenceException.
        /// </summary>
        public MainsSignalling200msObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records) {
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
            this.HasInvalidRegister = (surrogate as MainsSignalling200msSurrogate).HasInvalidRegister;
        }
    }

    [ProtoContract]
    public class MainsSignalling200msSurrogate : ObservationBaseSurrogate {
        [ProtoMember(1)]
        public override ObservationType ObservationType {
            get { return ObservationType.MainsSignalling200ms; }
            set { }
        }

        [ProtoMember(2)]
        public bool HasInvalidRegister { get; set; }

        /// <summary>
        /// Stored exactly as the caller passes it. No constructor in this file derives it from the
        /// observation.
        /// </summary>
        [ProtoMember(3)]
        public List<bool> IsIndexValid { get; set; }

        /// <summary>
        /// Requires a MainsSignalling200msObservation, for the same as-cast reason as the reverse
        /// constructor.
        /// </summary>
        public MainsSignalling200msSurrogate(ObservationBase observation, List<ILogColumn> columns, List<bool> isIndexValidList) {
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
            this.HasInvalidRegister = (observation as MainsSignalling200msObservation).HasInvalidRegister;
            this.IsIndexValid = isIndexValidList;
        }

        public MainsSignalling200msSurrogate() { }
    }
}
