/*
 * Inherits PQ700LogDownload's timestamp reading, binary search and type index mapping, and narrows
 * only the offered observation list. ObservationList tests bits 0 to 8 in the parent's order. A
 * set bit 9 is therefore not offered here, although the inherited mapping still accepts Frequency.
 */
using System.Collections.Generic;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;

namespace DorroVik.Log.Sockets
{
    public class PQ600SLogDownload : PQ700LogDownload
    {
        public PQ600SLogDownload(LogSettings logSettings)
            : base(logSettings)
        {
        }

        #region ILogDownload Members     
   
        public override List<ObservationBase> ObservationList
        {
            get
            {
                List<ObservationBase> observationsToExport = new List<ObservationBase>();
                int observationFlags = this.GetAreaObservationFlags();
                // Bit n enables the type the parent maps to index n. Flags 0b100000001 list only
                // measures and unbalance.
                if ((observationFlags & (1 << 0)) != 0)
                    observationsToExport.Add(new MeasureObservation());
                if ((observationFlags & (1 << 1)) != 0)
                    observationsToExport.Add(new HarmonicsObservation());
                if ((observationFlags & (1 << 2)) != 0)
                    observationsToExport.Add(new FlickerObservation());
                if ((observationFlags & (1 << 3)) != 0)
                    observationsToExport.Add(new DisturbancesObservation());
                if ((observationFlags & (1 << 4)) != 0)
                    observationsToExport.Add(new InrushObservation());
                if ((observationFlags & (1 << 5)) != 0)
                    observationsToExport.Add(new CycleObservation());
                if ((observationFlags & (1 << 6)) != 0)
                    observationsToExport.Add(new InterharmonicsObservation());
                if ((observationFlags & (1 << 7)) != 0)
                    observationsToExport.Add(new WaveformObservation());
                if ((observationFlags & (1 << 8)) != 0)
                    observationsToExport.Add(new UnbalanceObservation());
                return observationsToExport;
            }
        }
        #endregion

    }
}
