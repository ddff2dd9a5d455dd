/*
 * Surrogate for the 3s measures observation, the same as its base except for the fixed
 * ObservationType it reports.
 */
using DorroVik.Log;
using ProtoBuf;
using System.Collections.Generic;

namespace DorroVik.Data
{
    [ProtoContract]
    public class MeasureObservationSurrogate3s : MeasureObservationSurrogate
    {
        /// <summary>
        /// The setter ignores any value written to it, so the reported type always matches this
        /// class.
        /// </summary>
        [ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get { return ObservationType.Measures3s; }
            set { }
        }

        /// <summary>
        /// Copies metadata from the observation, shares its Headers list by reference and stores
        /// the prebuilt columns.
        /// </summary>
        public MeasureObservationSurrogate3s(ObservationBase observation, List<ILogColumn> columns)
        {
            DependenciesObservation = observation.DependenciesObservation;
            ColumnsCount = observation.ColumnsCount;
            RowsCount = observation.RowsCount;
            LogInterval = observation.LogInterval;
            FirstRegister = observation.FirstRegister;
            LastRegister = observation.LastRegister;
            RecordSize = observation.RecordSize;
            ObservationSize = observation.ObservationSize;
            FirstLogInterval = observation.FirstLogInterval;
            Columns = columns;
            Headers = observation.Headers;
        }

        public MeasureObservationSurrogate3s() { }
    }
}
