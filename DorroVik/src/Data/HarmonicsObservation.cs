/*
 * Holds harmonic-type records, checks that they rise strictly in time, and claims both harmonics
 * prefixes. CorrectRegister rewrites a record in place with an expected timestamp and its
 * predecessor's values, and flags it invalid. The surrogate-taking constructor rebuilds the fields
 * from any ObservationBaseSurrogate and appends the given records.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using DorroVik.Log;
using DorroVik.Log.Quantities;

namespace DorroVik.Data
{
    [Serializable]
    public class HarmonicsObservation : ObservationBase
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Harmonics;
            }
        }

        /// <summary>
        /// Every record counts. At the first record not strictly later than the latest kept, the
        /// scan stops with DUPLICATED_TIMESTAMPS if the times are equal or UNORDERED_TIMESTAMPS if
        /// it is earlier. An empty list gives OK.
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
        /// Data[0] receives the timestamp, and each later slot is taken from previous_rec at the
        /// same index, so previous_rec.Data must be at least as long as rec.Data. Example: with
        /// expected 10:20, rec gets TimeStamp and Data[0] of 10:20, IsValid false, and Data[1]
        /// onward equal to previous_rec's.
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
        /// True only for HarmonicsPrefix and HarmonicsStatisticsPrefix.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix)
        {
            switch (prefix)
            {
                case GroupPrefix.HarmonicsPrefix:
                case GroupPrefix.HarmonicsStatisticsPrefix:
                    {
                        return true;
                    }
            }
            return false;
        }

        public HarmonicsObservation()
        {
        }

        public HarmonicsObservation(List<LogRecord> records) : base(records)
        {
        }

        public HarmonicsObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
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
}
