using System;
using System.Collections.Generic;
using ProtoBuf;
using DorroVik.Log;
using DorroVik.Log.Quantities;

namespace DorroVik.Data
{
    /// <summary>
    /// Inrush log. It has no timestamp check, matches no group prefix, and does no interval
    /// conversion.
    /// </summary>
    [Serializable]
    public class InrushObservation : ObservationBase
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Inrush;
            }
        }

        /// <summary>
        /// Always OK: inrush records are not checked for order or duplicates.
        /// </summary>
        public override ObservationBase.STATE GetState()
        {
            return ObservationBase.STATE.OK;
        }

        protected override bool HasPrefix(GroupPrefix prefix)
        {
            return false;
        }

        /// <summary>
        /// No-op; the interval stays as loaded.
        /// </summary>
        protected internal override void ConvertInterval(float newInterval)
        {
            return;
        }

        public InrushObservation()
        {
        }

        /// <summary>
        /// Rebuilds from a deserialized surrogate, appending headers and records to this instance's
        /// lists.
        /// </summary>
        public InrushObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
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
    public class InrushObservationSurrogate : ObservationBaseSurrogate
    {
        /// <summary>
        /// The setter drops the value read back, so the type always follows the class.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Inrush;
            }
            set
            {
            }
        }

        public InrushObservationSurrogate(ObservationBase observation, List<ILogColumn> columns)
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
            // Assigned as a reference, not copied item by item.
            this.Headers = observation.Headers;
        }

        public InrushObservationSurrogate()
        {
        }
    }
}
