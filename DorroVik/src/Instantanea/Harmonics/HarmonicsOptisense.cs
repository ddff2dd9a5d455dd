/*
 * Reads one phase's harmonic values in the Optisense register layout, mapping each visible order
 * to the register at its offset from MinHarmonic. It neither invalidates nor loads registers
 * itself, so the values are the ones the protocol already holds, such as after the combined load
 * in HarmonicsLogic.UpdateGroupsAtOnce.
 */
using PnPAL.Register;
using DorroVik.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.Harmonics
{
    public class HarmonicsOptisense : HarmonicsPhase
    {
        public override void UpdateTargets(Meter equip, int MinHarmonic)
        {
            List<RegisterBase> regList = new List<RegisterBase>(equip.Protocol.GetRegisters(StartingAddress, Length));

            if (!string.IsNullOrEmpty(THDAddress))
                THDValue = new HarmonicsValue(0, (float)equip.Protocol.Registers[THDAddress]);

            lock (syncLock)
            {
                this.Values = new ObservableCollection<HarmonicsValue>();
                for (int i = 0; i < this.AvailableOrders.Count; i++)
                {
                    int index = this.AvailableOrders[i] - MinHarmonic;
                    float valor = (float)regList[index];

                    if (float.IsNaN(valor)) 
                        valor = 0;

                    this.Values.Add(new HarmonicsValue(this.AvailableOrders[i], valor));
                }
            }
        }
    }
}
