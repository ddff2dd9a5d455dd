/*
 * Adapts the M500 log downloader to P600_2 equipment, which offers fewer observation areas than
 * its base class. The device's area flags decide which observations ObservationList builds.
 * GetM500ObservationIndex maps each observation type to its slot. Both switch layout when the
 * firmware is "3.0.0i" on the P600_2 family, so the flag-bit order and the index order stay
 * aligned. Register timestamps come from the base class, with milliseconds added from a device
 * register.
 */
using System.Collections.Generic;

using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using EquipmentCore;

namespace DorroVik.Log.Sockets
{
    class P600_2LogDownload : PQ600LogDownload
    {
        private const string ReadingBlockMilliRegister = "LMM leitura[1]";

        public P600_2LogDownload(LogSettings _logSettings)
            : base(_logSettings)
        {
        }

        protected override int? GetM500ObservationIndex(ObservationType obsType)
        {
            // With firmware "3.0.0i" on the P600_2 family, Inrush takes index 3 and Unbalance
            // moves to 4. Otherwise Inrush has no slot and Unbalance is 3. In both layouts any
            // other type, such as Flicker, throws.
            if ((Equipment.Descriptor as EquipInfo).Firmware == "3.0.0i" && Equipment.EquipFamily == EquipmentUtils.P600_2)
            {
                switch (obsType)
                {
                    case ObservationType.Measures:
                        return 0;
                    case ObservationType.Harmonics:
                        return 1;
                    case ObservationType.Disturbances:
                        return 2;
                    case ObservationType.Inrush:
                        return 3;
                    case ObservationType.Unbalance:
                        return 4;
                    default:
                        throw new System.Exception("Unexpected observation type.");
                }
            }

            switch (obsType)
            {
                case ObservationType.Measures:
                    return 0;
                case ObservationType.Harmonics:
                    return 1;
                case ObservationType.Disturbances:
                    return 2;
                case ObservationType.Unbalance:
                    return 3;
                default:
                    throw new System.Exception("Unexpected observation type.");
            }
        }

        protected override System.DateTime EvaluateRegisterDateTime(int registerIndex)
        {
            // The base timestamp is computed first, and the milliseconds are added to it
            // afterwards.
            var date = base.EvaluateRegisterDateTime(registerIndex);

            // A milissegundagem é obtida do registrador "LMM leitura[1]" e é considerada a mesma para todos os
            // arquivos de aquisição.
            Equipment.Registers[ReadingBlockMilliRegister].Invalidate();
            int rVal = (int)Equipment.Registers[ReadingBlockMilliRegister];
            // A register value of 250 yields the date plus 250 ms. Any value above 999 adds
            // nothing and leaves the base date unchanged.
            return date.AddMilliseconds(rVal > 999 ? 0 : rVal);
        }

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
                    ret.Add(new DisturbancesObservation());
                // The 0x08 bit means Inrush under firmware "3.0.0i" on P600_2 but Unbalance
                // otherwise. For example, flags 0x0B give Measures, Harmonics, Inrush on that
                // firmware and Measures, Harmonics, Unbalance elsewhere, matching the order of the
                // indexes from GetM500ObservationIndex.
                if ((Equipment.Descriptor as EquipInfo).Firmware == "3.0.0i" && Equipment.EquipFamily == EquipmentUtils.P600_2)
                {
                    if ((flags & 0x08) != 0)
                        ret.Add(new InrushObservation());
                    if ((flags & 0x10) != 0)
                        ret.Add(new UnbalanceObservation());
                }
                else
                {
                    if ((flags & 0x08) != 0)
                        ret.Add(new UnbalanceObservation());
                }

                return ret;
            }
        }


    }
}
