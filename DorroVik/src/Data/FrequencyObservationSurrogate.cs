/*
 * protobuf-net form of a frequency observation. The constructor copies the observation's scalar
 * fields and headers and takes the column list from the caller. The parameterless constructor lets
 * the serializer create instances when reading.
 */
using System.Collections.Generic;
using ProtoBuf;
using DorroVik.Log;

namespace DorroVik.Data
{
    [ProtoContract]
    public class FrequencyObservationSurrogate : ObservationBaseSurrogate {
        /// <summary>
        /// Written as member 1 but fixed: the empty setter discards whatever is read back, so the
        /// type always reports Frequency.
        /// </summary>
        [ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get { return ObservationType.Frequency; }
            set { }
        }

        /// <summary>
        /// Records are not part of the surrogate. The matching FrequencyObservation constructor
        /// takes them as a separate argument.
        /// </summary>
        public FrequencyObservationSurrogate(ObservationBase observation, List<ILogColumn> columns) {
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

        public FrequencyObservationSurrogate() { }
    }
}
