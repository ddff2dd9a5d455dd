/*
 * Analyzer log download for a device with six observation types. GetM500ObservationIndex and
 * ObservationList share one numbering: type index n corresponds to flag bit n, from Measures at 0
 * to Unbalance at 5. Adding a type therefore means changing both in step.
 */
using System;
using System.Collections.Generic;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using PnPAL.Register;

namespace DorroVik.Log.Sockets
{
    public class PQ300LogDownload : AnalyzerLogDownload
    {
		private const string ReadingBlockMilliRegister = "LMM leitura[1]";

        public PQ300LogDownload(LogSettings logSettings)
            : base(logSettings)
        {
        }

        /// <summary>
        /// Types outside the six listed, such as Inrush or Waveform, throw instead of returning
        /// null.
        /// </summary>
        protected override int? GetM500ObservationIndex(ObservationType obsType)
        {
            switch (obsType)
            {
                case ObservationType.Measures:
                    return 0;
                case ObservationType.Harmonics:
                    return 1;
                case ObservationType.Flicker:
                    return 2;
                case ObservationType.Disturbances:
                    return 3;
                case ObservationType.Interharmonics:
                    return 4;
                case ObservationType.Unbalance:
                    return 5;
                default:
                    throw new Exception("Unexpected observation type.");
            }
        }

        /// <summary>
        /// Only forwards to the base timestamp reading, so this device keeps the inherited
        /// behaviour.
        /// </summary>
        protected override DateTime EvaluateRegisterDateTime(int registerIndex)
        {
            return base.EvaluateRegisterDateTime(registerIndex);
        }
        #region ILogDownload Members

        public override List<ObservationBase> ObservationList
        {
            get
            {
                List<ObservationBase> observationsToExport = new List<ObservationBase>();
                int observationFlags = this.GetAreaObservationFlags();
                // Types are added in bit order from the area flag word. Flags 0b000011 give
                // measures and harmonics, and bits above 5 are ignored.
                if ((observationFlags & (1 << 0)) != 0)
                    observationsToExport.Add(new MeasureObservation());
                if ((observationFlags & (1 << 1)) != 0)
                    observationsToExport.Add(new HarmonicsObservation());
                if ((observationFlags & (1 << 2)) != 0)
                    observationsToExport.Add(new FlickerObservation());
                if ((observationFlags & (1 << 3)) != 0)
                    observationsToExport.Add(new DisturbancesObservation());
                if ((observationFlags & (1 << 4)) != 0)
                    observationsToExport.Add(new InterharmonicsObservation());
                if ((observationFlags & (1 << 5)) != 0)
                    observationsToExport.Add(new UnbalanceObservation());
                return observationsToExport;
            }
        }

        #endregion

    }
}
