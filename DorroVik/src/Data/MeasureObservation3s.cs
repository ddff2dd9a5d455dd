/*
 * Measures observation for the 3s type; it keeps the base timestamp and prefix rules and changes
 * only the ObservationType it reports. The surrogate conversion recognizes it by its runtime type.
 */
using DorroVik.Log;
using System;
using System.Collections.Generic;

namespace DorroVik.Data
{
    [Serializable]
    public class MeasureObservation3s : MeasureObservation
    {
        public override ObservationType ObservationType
        {
            get { return ObservationType.Measures3s; }
        }

        public MeasureObservation3s() : base() { }

        public MeasureObservation3s(List<Log.LogRecord> records) : base(records) { }

        /// <summary>
        /// Rebuilds from a MeasureObservationSurrogate3s: the metadata is copied, then the
        /// surrogate's headers and the decoded records are appended to the lists set up by the base
        /// constructor.
        /// </summary>
        public MeasureObservation3s(ObservationBaseSurrogate surrogate, IEnumerable<LogRecord> records) : base()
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
