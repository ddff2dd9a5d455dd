/*
 * protobuf-net surrogate carrying a measures observation's metadata, headers and column data, with
 * the 3s and 200ms variants registered as its subtypes.
 */
using ProtoBuf;
using DorroVik.Log;
using System.Collections.Generic;

namespace DorroVik.Data
{
    /// <summary>
    /// These numbers tag which derived surrogate was written, so they must stay unchanged for
    /// stored data to read back as the right type.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(712, typeof(MeasureObservationSurrogate3s))]
    [ProtoInclude(716, typeof(MeasureObservationSurrogate200ms))]
    public class MeasureObservationSurrogate : ObservationBaseSurrogate
    {
        [ProtoMember(1)]
        public override ObservationType ObservationType
        {
            get { return ObservationType.Measures; }
            set { }
        }

        /// <summary>
        /// Headers is assigned by reference, so the surrogate and the observation share one list;
        /// the columns come prebuilt from the conversion operator.
        /// </summary>
        public MeasureObservationSurrogate(ObservationBase observation, List<ILogColumn> columns)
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

        public MeasureObservationSurrogate() { }
    }
}
