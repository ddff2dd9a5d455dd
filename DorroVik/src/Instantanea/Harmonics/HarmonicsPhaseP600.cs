/*
 * Reads one phase's harmonic values from a P600 as integers in tenths, finding each visible
 * order's register by its key instead of by its offset.
 */
using System.Linq;
using PnPAL.Register;
using DorroVik.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.Harmonics
{
    public class HarmonicsPhaseP600 : HarmonicsPhase
    {
        public override void UpdateTargets(Meter equip, int MinHarmonic)
        {
            // The value must be refreshed for P600 if a existing value came from another source/device
            List<RegisterBase> regList = new List<RegisterBase>(equip.Protocol.GetRegisters(StartingAddress, Length));
            regList.ForEach(r => r.Invalidate());

            // Read the THD register directly
            if (!string.IsNullOrEmpty(THDAddress))
                THDValue = EvaluateTHD(equip.Protocol.Registers[THDAddress]);

            // Loads the block by starting address and length after the THD read; the register
            // objects collected above are then read from.
            equip.Protocol.LoadRegisters(StartingAddress, null, Length);
            lock (syncLock) {
                Values = new ObservableCollection<HarmonicsValue>();
                for (int o = 0; o < AvailableOrders.Count; o++) {
                    int ord = AvailableOrders[o];
                    // Takes the first register whose key contains the order's digits and divides
                    // its integer value by 10, so a raw 57 becomes 5.7.
                    float valor = (int)regList.First(x => x.Key.Contains(ord.ToString()));

                    if (float.IsNaN(valor))
                        valor = 0;

                    Values.Add(new HarmonicsValue(ord, valor / 10d));
                }
            }
        }
    }
}
