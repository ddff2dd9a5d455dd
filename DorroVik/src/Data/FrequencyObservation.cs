/*
 * Frequency observation: checks that its log records carry strictly increasing timestamps, accepts
 * only the frequency group prefix, and can be rebuilt from a protobuf surrogate plus a separate
 * record sequence. GetState does the validation. The surrogate constructor does the reverse of
 * FrequencyObservationSurrogate's constructor, copying the same scalar fields back into an
 * observation.
 */
using DorroVik.Log;
using System;
using System.Collections.Generic;

namespace DorroVik.Data {
    [Serializable]
    public class FrequencyObservation : ObservationBase {
        public override ObservationType ObservationType {
            get { return ObservationType.Frequency; }
        }

        /// <summary>
        /// One pass keeps the newest timestamp seen, and the first record that fails to exceed it
        /// decides the result. Example: 10:00, 10:01, 10:01 returns DUPLICATED_TIMESTAMPS at the
        /// third record, and 10:00, 09:59 returns UNORDERED_TIMESTAMPS. An empty list returns OK.
        /// </summary>
        public override STATE GetState() {
            DateTime lastTimestamp = DateTime.MinValue;
            for (int i = 0; i < Records.Count; i++) {
                LogRecord record = Records[i];
                if (record.TimeStamp > lastTimestamp) {
                    lastTimestamp = record.TimeStamp;
                }
                else {
                    if (record.TimeStamp == lastTimestamp)
                        return STATE.DUPLICATED_TIMESTAMPS;
                    else
                        return STATE.UNORDERED_TIMESTAMPS;
                }
            }
            return STATE.OK;
        }

        /// <summary>
        /// Only the frequency prefix matches; every other prefix returns false.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix) {
            switch (prefix)
            {
                case GroupPrefix.FrequencyPrefix:
                    return true;
                default:
                    return false;
            }
        }

        public FrequencyObservation(List<LogRecord> records) : base(records) { }

        public FrequencyObservation() : base() { }

        /// <summary>
        /// Runs the parameterless base constructor implicitly, then copies the surrogate's fields
        /// one by one and appends its headers and the given records to this observation's Headers
        /// and Records with AddRange.
        /// </summary>
        public FrequencyObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records) {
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
}
