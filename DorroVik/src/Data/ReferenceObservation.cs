/*
 * Marks reference-type records, checks that their timestamps rise strictly, and claims the main
 * measure, energy, log energy, demand and statistic measure prefixes.
 */
using System;
using ProtoBuf;
using DorroVik.Log;
using DorroVik.Log.Quantities;


namespace DorroVik.Data
{
    [Serializable]
    public class ReferenceObservation : ObservationBase
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Reference;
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
        /// Five prefixes give true and every other prefix gives false. EnergyPrefix and
        /// DemandPrefix are also claimed by DemandObservation, so one prefix can match more than
        /// one observation type.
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
                    {
                        return true;
                    }
            }
            return false;
        }

        public ReferenceObservation()
        {
        }
    }
}
