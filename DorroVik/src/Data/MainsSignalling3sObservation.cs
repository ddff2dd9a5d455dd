/*
 * Mains-signalling observation at 3 s. It has a plain strictly-increasing timestamp check that
 * does not skip invalid records, and accepts the same seven group prefixes as the 200 ms variant.
 * A constructor rebuilds it from a surrogate's fields plus separately supplied records.
 */
using DorroVik.Log;
using System;
using System.Collections.Generic;

namespace DorroVik.Data {
    [Serializable]
    public class MainsSignalling3sObservation : ObservationBase {
        public override ObservationType ObservationType {
            get { return ObservationType.MainsSignalling3s; }
        }

        /// <summary>
        /// Any record not later than the previous one stops the scan: an equal timestamp gives
        /// DUPLICATED_TIMESTAMPS and an earlier one gives UNORDERED_TIMESTAMPS. An empty list, or a
        /// single record not stamped DateTime.MinValue, is OK.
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
        /// Any prefix outside these seven returns false.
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

        public MainsSignalling3sObservation() : base() { }

        public MainsSignalling3sObservation(List<LogRecord> records) : base(records) { }

        /// <summary>
        /// Fields are copied one by one after the implicit parameterless base constructor, and
        /// headers and records are appended to this observation's lists.
        /// </summary>
        public MainsSignalling3sObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records) {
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
