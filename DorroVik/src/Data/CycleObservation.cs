/*
 * Holds cycle-type log records with a per-class timestamp check, reads the mains frequency setting
 * from a SuperBlob, and pairs with a protobuf surrogate for saving and restoring. The surrogate
 * constructor copies the sizing, interval and register fields, the headers and HasInvalidRegister
 * from a live observation, and takes the columns and valid-index list from the caller. The
 * surrogate-taking constructor copies the same fields back and appends records passed in
 * separately. Invalid records interrupt the timestamp sequence instead of failing it, and interval
 * conversion does nothing for this type.
 */
using System;
using System.Collections.Generic;
using DorroVik.Log.Quantities;
using ProtoBuf;
using System.Linq;
using DorroVik.Log;

namespace DorroVik.Data
{
    [Serializable()]
    public class CycleObservation : ObservationBase, ISplittableObservation
    {
        /// <summary>
        /// Compared with each product-area header's HexValue to find the header whose data holds
        /// the nominal frequency setting.
        /// </summary>
        private const ulong HEX_FREQ = 0x8001E0004602009F;

        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Cycle;
            }
        }

        /// <summary>
        /// No group prefix belongs to cycle observations, so every prefix gives false.
        /// </summary>
        protected override bool HasPrefix(GroupPrefix prefix)
        {
            return false;
        }

        /// <summary>
        /// Carried by the surrogate as protobuf member 2, so it survives a save and restore.
        /// </summary>
        public bool HasInvalidRegister
        {
            get;
            set;
        }

        /// <summary>
        /// Only valid records must rise strictly in time, because an invalid record resets the
        /// running latest timestamp to DateTime.MinValue and is itself never compared. Example:
        /// valid 10:00, invalid, valid 09:00 gives OK; valid 10:00, valid 10:00 gives
        /// DUPLICATED_TIMESTAMPS; valid 10:00, valid 09:00 gives UNORDERED_TIMESTAMPS. An empty
        /// list gives OK.
        /// </summary>
        public override ObservationBase.STATE GetState()
        {
            DateTime timeStamp = DateTime.MinValue;
            for (int i = 0; i < this.Records.Count; i++)
            {
                LogRecord logRecord = this.Records[i];
                if (IsEmptyRecord(logRecord))
                {
                    timeStamp = DateTime.MinValue;
                }
                else if (logRecord.TimeStamp > timeStamp)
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
        private bool IsEmptyRecord(LogRecord rec)
        {
            return !rec.IsValid;
        }

        public CycleObservation()
        {
        }

        /// <summary>
        /// Appends each header in order and takes ColumnsCount from the count of the same list.
        /// </summary>
        public CycleObservation(List<Log.Header> headers)
        {
            foreach (Log.Header header in headers)
            {
                this.Headers.Add(header);
            }
            this.ColumnsCount = headers.Count;
        }

        /// <summary>
        /// The surrogate must be a CycleObservationSurrogate: for any other type the cast reading
        /// HasInvalidRegister yields null and the read throws. Headers and records are appended in
        /// their given order.
        /// </summary>
        public CycleObservation(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records)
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
            this.HasInvalidRegister = (surrogate as CycleObservationSurrogate).HasInvalidRegister;
        }

        /// <summary>
        /// Returns -1 when no header matches. Otherwise it reads only the first matching header,
        /// converts its data to NominalFrequency and then to int, and returns 50 for 0 and 60 for
        /// any other value. For example, data 0 gives 50 and data 1 gives 60.
        /// </summary>
        public static int GetNominalFrequency(SuperBlob blob)
        {
            int hertz = -1;
            ProductHeaderData productHeader = blob.ProductAreaHeaders.FirstOrDefault<ProductHeaderData>(x => x.Header.HexValue == HEX_FREQ);
            if (productHeader != null)
            {
                hertz = (((int)(DorroVik.Log.Quantities.Quantities.NominalFrequency)productHeader.Data == 0) ? 50 : 60);
            }
            return hertz;
        }

        /// <summary>
        /// Empty, so any requested interval leaves this observation unchanged.
        /// </summary>
        protected internal override void ConvertInterval(float newInterval)
        {
            return;
        }
    }

    [ProtoBuf.ProtoContract]
    public class CycleObservationSurrogate : ObservationBaseSurrogate
    {
        [ProtoBuf.ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get
            {
                return ObservationType.Cycle;
            }
            // Empty setter: any value written here, including one from deserializing member 1, is
            // dropped, so the getter always reports Cycle.
            set
            {
            }
        }
        [ProtoBuf.ProtoMember(2)]
        public bool HasInvalidRegister
        {
            get;
            set;
        }

        [ProtoBuf.ProtoMember(3)]
        public List<bool> IsIndexValid
        {
            get;
            set;
        }

        /// <summary>
        /// The observation must be a CycleObservation, or the cast used for HasInvalidRegister
        /// gives null and the read throws. Columns and the valid-index list come from the caller,
        /// not from the observation.
        /// </summary>
        public CycleObservationSurrogate(ObservationBase observation, List<ILogColumn> columns, List<bool> isIndexValidList)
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
            this.HasInvalidRegister = (observation as CycleObservation).HasInvalidRegister;
            this.IsIndexValid = isIndexValidList;
        }

        /// <summary>
        /// Used by protobuf-net, which creates the instance first and then sets its serialized
        /// members.
        /// </summary>
        public CycleObservationSurrogate()
        {
        }
    }
}
