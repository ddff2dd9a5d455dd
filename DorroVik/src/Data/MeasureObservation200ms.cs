/*
 * Measures observation for the 200 ms type; it keeps the base timestamp and prefix rules and
 * changes only the ObservationType it reports. The surrogate conversion recognizes it by its
 * runtime type.
 */
using DorroVik.Log;
using System;
using System.Collections.Generic;

namespace DorroVik.Data
{
    [Serializable]
    public class MeasureObservation200ms : MeasureObservation
    {
        public override ObservationType ObservationType
        {
            get { return ObservationType.Measures200ms; }
        }

        public MeasureObservation200ms() : base() { }

        public MeasureObservation200ms(List<Log.LogRecord> records) : base(records) { }

        /// <summary>
        /// Rebuilds from a MeasureObservationSurrogate200ms: the metadata is copied, then the
        /// surrogate's headers and the decoded records are appended to the existing lists.
        /// </summary>
        public MeasureObservation200ms(ObservationBaseSurrogate surrogate, IEnumerable<Log.LogRecord> records)
        {
            DependenciesObservation = surrogate.DependenciesObservation;
            ColumnsCount = surrogate.ColumnsCount;
            RowsCount = surrogate.RowsCount;
            LogInterval = surrogate.LogInterval;
            FirstRegister = surrogate.FirstRegister;
            LastRegister = surrogate.LastRegister;
            RecordSize = surrogate.RecordSize;
            ObservationSize = surrogate.ObservationSize;
            FirstLogInterval = surrogate.FirstLogInterval;
            Headers.AddRange(surrogate.Headers);
            Records.AddRange(records);
        }
    }
}
