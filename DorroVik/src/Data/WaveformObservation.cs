/*
 * Stores waveform-type records with no timestamp check, no group prefix and no interval
 * conversion, plus a protobuf surrogate that also carries a valid-index list from the caller. The
 * header-list constructor builds an observation from headers with no records. The surrogate-taking
 * constructor copies the sizing, interval and register fields and the headers from any
 * ObservationBaseSurrogate, and appends records given separately.
 */
using System;
using System.Collections.Generic;
using DorroVik.Log.Quantities;
using ProtoBuf;
using DorroVik.Log;

namespace DorroVik.Data
{
    [Serializable()]
    public class WaveformObservation : ObservationBase, ISplittableObservation
    {
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Waveform;
            }
        }

        public bool HasInvalidRegister
        {
            get;
            set;
        }

        /// <summary>
        /// Always OK, so timestamps are never checked for order.
        /// </summary>
        public override ObservationBase.STATE GetState()
        {
            return ObservationBase.STATE.OK;
        }

        /// <summary>
        /// Empty, so the recorded interval is kept.
        /// </summary>
        protected internal override void ConvertInterval(float newInterval)
        {
            return;
        }

        protected override bool HasPrefix(GroupPrefix prefix)
        {
            return false;
        }

        /// <summary>
        /// Appends the headers in order and sets ColumnsCount to their count; for example, three
        /// headers give ColumnsCount 3. No records are added.
        /// </summary>
        public WaveformObservation(List<Log.Header> headers)
        {
            foreach (Log.Header header in headers)
            {
                this.Headers.Add(header);
            }
            this.ColumnsCount = headers.Count;
        }

        public WaveformObservation()
        {
        }

        public WaveformObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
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
            Records.AddRange(records);
        }
    }

    [ProtoBuf.ProtoContract]
    public class WaveformObservationSurrogate : ObservationBaseSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Waveform;
            }
            // Ignores the value, so member 1 always reads back as Waveform.
            set
            {
            }
        }

        /// <summary>
        /// Serialized as member 2, and set only from the constructor argument or by
        /// deserialization.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public List<bool> IsIndexValid
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the cycle surrogate, this one reads nothing type-specific from the observation,
        /// so any ObservationBase can be passed.
        /// </summary>
        public WaveformObservationSurrogate(ObservationBase observation, List<ILogColumn> columns, List<bool> isIndexValidList)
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
            this.IsIndexValid = isIndexValidList;
        }

        /// <summary>
        /// Used by protobuf-net, which creates the object before setting members 1 and 2 and the
        /// base members.
        /// </summary>
        public WaveformObservationSurrogate()
        {
        }
    }
}
