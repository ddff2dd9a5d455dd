/*
 * Marks demand-type log records, checks that their timestamps rise strictly, and claims the energy
 * and demand group prefixes.
 */
using System;
using ProtoBuf;
using DorroVik.Log;
using DorroVik.Log.Quantities;

namespace DorroVik.Data
{
    [Serializable]
    public class DemandObservation : ObservationBase
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Demand;
            }
        }

        /// <summary>
        /// Every record is checked, whether valid or not, and the scan stops at the first record
        /// that is not later than the latest so far. For example, 10:00, 10:15, 10:15 gives
        /// DUPLICATED_TIMESTAMPS, and an empty list gives OK.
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
        /// True only for EnergyPrefix and DemandPrefix; every other prefix gives false.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix)
        {
            switch (prefix)
            {
                case GroupPrefix.EnergyPrefix:
                case GroupPrefix.DemandPrefix:
                    {
                        return true;
                    }
            }
            return false;
        }

        public DemandObservation()
        {
        }
    }
}
