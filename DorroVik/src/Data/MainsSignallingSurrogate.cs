/*
 * protobuf-net surrogate whose type is fixed to MainsSignalling3s. It copies an observation's
 * scalar fields and headers, takes columns from the caller and leaves records out.
 */
using DorroVik.Log;
using ProtoBuf;
using System.Collections.Generic;

namespace DorroVik.Data {
    [ProtoContract]
    public class MainsSignallingSurrogate : ObservationBaseSurrogate {
        /// <summary>
        /// The empty setter drops whatever is read for member 1, so the type always stays
        /// MainsSignalling3s.
        /// </summary>
        [ProtoMember(1)]
        public override ObservationType ObservationType {
            get { return ObservationType.MainsSignalling3s; }
            set { }
        }

        public MainsSignallingSurrogate(ObservationBase observation, List<ILogColumn> columns) {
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

        /// <summary>
        /// Lets protobuf-net instantiate the surrogate when reading.
        /// </summary>
        public MainsSignallingSurrogate() { }
    }
}
