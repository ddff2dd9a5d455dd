/*
 * Downloads M500 acquisition logs for equipment with seven observation areas. ObservationList
 * tests one flag bit per area, from 0x01 for Measures up to 0x40 for Unbalance.
 * GetM500ObservationIndex gives each type the index equal to its bit position, so the list order
 * and the indexes agree. Timestamps are taken unchanged from the base class.
 */
using System;
using System.Collections.Generic;

using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;

namespace DorroVik.Log.Sockets
{
    /// <summary>
    /// Downloader dos arquivos da aquisição contínua/periódica do M500.
    /// </summary>
    public class PQ600LogDownload : AnalyzerLogDownload
    {
        private const string ReadingBlockMilliRegister = "LMM leitura[1]";

        public PQ600LogDownload(LogSettings _logSettings)
            : base(_logSettings)
        {
        }

        /// <summary>
        /// Index n corresponds to flag bit 1 &lt;&lt; n in ObservationList, so Inrush is index 4
        /// and bit 0x10. Any type not listed here throws.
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
                case ObservationType.Inrush:
                    return 4;
                case ObservationType.Interharmonics:
                    return 5;
                case ObservationType.Unbalance:
                    return 6;
                default:
                    throw new System.Exception("Unexpected observation type.");
            }
        }

        protected override System.DateTime EvaluateRegisterDateTime(int registerIndex)
        {
            return base.EvaluateRegisterDateTime(registerIndex);
        }

        /// <summary>
        /// The list is built anew from the device flags on each read. Flags 0x49 (bits 0x01, 0x08,
        /// 0x40) give Measures, Disturbances, Unbalance in that order, and zero flags give an empty
        /// list.
        /// </summary>
        public override List<ObservationBase> ObservationList
        {
            get
            {
                var ret = new List<ObservationBase>();
                var flags = GetAreaObservationFlags();
                if ((flags & 0x01) != 0)
                    ret.Add(new MeasureObservation());
                if ((flags & 0x02) != 0)
                    ret.Add(new HarmonicsObservation());
                if ((flags & 0x04) != 0)
                    ret.Add(new FlickerObservation());
                if ((flags & 0x08) != 0)
                    ret.Add(new DisturbancesObservation());
                if ((flags & 0x10) != 0)
                    ret.Add(new InrushObservation());
                if ((flags & 0x20) != 0)
                    ret.Add(new InterharmonicsObservation());
                if ((flags & 0x40) != 0)
                    ret.Add(new UnbalanceObservation());
               

                return ret;
            }
        }
    }
}
