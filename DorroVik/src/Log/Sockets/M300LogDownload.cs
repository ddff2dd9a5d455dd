/*
 * Reuses the M500 download flow for a device that names its record count and row index registers
 * differently and offers only measure and I/O logs. The index returned by GetM500ObservationIndex
 * equals the flag bit that ObservationList tests, so the two must change together.
 */
using System;
using System.Collections.Generic;
using DorroVik.Data;
using DorroVik.Core;
using PnPAL.Register;

namespace DorroVik.Log.Sockets
{
    public class M300LogDownload : M500LogDownload
    {
        public M300LogDownload(LogSettings _logSettings)
            : base(_logSettings)
        {

        }

        protected override string RecordCountRegister
        {
            get { return "u32TotalLinhas"; }
        }

        protected override string RowIndexRegister
        {
            get { return "u32IndiceLinhas"; }
        }

        /// <summary>
        /// Any type other than Measures or IO throws rather than returning null.
        /// </summary>
        protected override int? GetM500ObservationIndex(ObservationType obsType)
        {
            switch (obsType)
            {
                case ObservationType.Measures:
                    return 0;
                case ObservationType.IO:
                    return 1;
                default:
                    throw new Exception("Unexpected observation type.");
            }
        }

        public override List<ObservationBase> ObservationList
        {
            get
            {
                List<ObservationBase> observationsToExport = new List<ObservationBase>();
                int observationFlags = this.GetAreaObservationFlags();
                // Bit 0 of the area flags marks measure records and bit 1 marks I/O records. Flags
                // 3 list both, and flags 0 give an empty list.
                if ((observationFlags & (1 << 0)) != 0)
                    observationsToExport.Add(new MeasureObservation());
                if ((observationFlags & (1 << 1)) != 0)
                    observationsToExport.Add(new IoObservation());
                return observationsToExport;
            }
        }
    }
}
