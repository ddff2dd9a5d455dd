/*
 * Stores disturbance-type records that need no timestamp ordering and keep their interval on
 * conversion, along with a protobuf surrogate. The surrogate takes the sizing, interval and
 * register fields and the headers from a live observation, plus a column list from the caller. The
 * surrogate-taking constructor puts those fields back and appends records passed in separately.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using DorroVik.Log;
using DorroVik.Log.Quantities;


namespace DorroVik.Data
{
    [Serializable]
    public class DisturbancesObservation : ObservationBase
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Disturbances;
            }
        }

        /// <summary>
        /// Always OK, so records pass whatever their timestamp order, duplicates included.
        /// </summary>
        public override ObservationBase.STATE GetState()
        {
            return ObservationBase.STATE.OK;
        }

        /// <summary>
        /// Empty, so a new interval leaves the records and LogInterval unchanged.
        /// </summary>
        protected internal override void ConvertInterval(float newInterval)
        {
            return;
        }

        /// <summary>
        /// Only DisturbancesPrefix gives true.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix)
        {
            switch (prefix)
            {
                case GroupPrefix.DisturbancesPrefix:
                    {
                        return true;
                    }
            }
            return false;
        }

        public DisturbancesObservation()
        {
        }

        /// <summary>
        /// Passes the records to the ObservationBase constructor.
        /// </summary>
        public DisturbancesObservation(List<LogRecord> records) : base(records)
        {
        }

        /// <summary>
        /// Reads only ObservationBaseSurrogate members, so any surrogate type is accepted. Headers
        /// and records are appended, keeping the order of the surrogate and the enumerable.
        /// </summary>
        public DisturbancesObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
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

    [ProtoBuf.ProtoContract]
    public class DisturbancesObservationSurrogate : ObservationBaseSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Disturbances;
            }
            // The setter ignores its value, so protobuf member 1 always reads back as
            // Disturbances.
            set
            {
            }
        }

        /// <summary>
        /// Columns are taken from the caller; every other field comes from the observation.
        /// </summary>
        public DisturbancesObservationSurrogate(ObservationBase observation, List<ILogColumn> columns)
        {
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

        public DisturbancesObservationSurrogate()
        {
        }
    }
}
