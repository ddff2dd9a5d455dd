/*
 * Defines the measures observation: log records with their headers and log metadata. It can check
 * that timestamps rise strictly, report which group prefixes it takes, and be rebuilt from a
 * serialized surrogate plus decoded records.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Data
{
    [Serializable]
    public class MeasureObservation : ObservationBase
    {
        public override ObservationType ObservationType
        {
            get { return ObservationType.Measures; }
        }

        /// <summary>
        /// Walks the records once and requires each timestamp to be strictly later than the
        /// previous one; an empty list gives OK. For 10:00, 10:01, 10:01 the third record returns
        /// DUPLICATED_TIMESTAMPS, while 10:01 then 10:00 returns UNORDERED_TIMESTAMPS. A first
        /// record stamped DateTime.MinValue counts as a duplicate because that is the start value.
        /// </summary>
        public override STATE GetState()
        {
            DateTime lastTimestamp = DateTime.MinValue;
            for (int i = 0; i < Records.Count; i++)
            {
                var record = Records[i];
                if (record.TimeStamp > lastTimestamp)
                    lastTimestamp = record.TimeStamp;
                else if (record.TimeStamp == lastTimestamp)
                    return STATE.DUPLICATED_TIMESTAMPS;
                else
                    return STATE.UNORDERED_TIMESTAMPS;
            }
            return STATE.OK;
        }

        /// <summary>
        /// Seven group prefixes count as belonging to this observation, and any other returns
        /// false.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix)
        {
            switch (prefix)
            {
                case GroupPrefix.MainMeasurePrefix:
                case GroupPrefix.EnergyPrefix:
                case GroupPrefix.LogEnergyPrefix:
                case GroupPrefix.DemandPrefix:
                case GroupPrefix.StatisticMeasurePrefix:
                case GroupPrefix.UnbalancePrefix:
                case GroupPrefix.UnbalanceStatPrefix: return true;
                default: return false;
            }
        }

        public MeasureObservation() : base() { }

        public MeasureObservation(List<Log.LogRecord> records) : base(records) { }

        /// <summary>
        /// Copies the surrogate's metadata, then appends its headers and the given records, so
        /// Headers and Records must already be lists when this runs.
        /// </summary>
        public MeasureObservation(ObservationBaseSurrogate surrogate, IEnumerable<Log.LogRecord> records)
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
}
