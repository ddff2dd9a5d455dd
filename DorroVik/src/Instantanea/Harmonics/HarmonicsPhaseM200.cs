/*
 * Reads one phase's harmonic values from an M200. It invalidates and reloads the phase's register
 * block, reads THD with the base class's legacy scaling, then rebuilds Values from the visible
 * orders.
 */
using DorroVik.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using PnPAL.Register;

namespace DorroVik.Instantanea.Harmonics
{
  public class HarmonicsPhaseM200 : HarmonicsPhase
  {
    public override void UpdateTargets(Meter equip, int MinHarmonic)
    {
        List<RegisterBase> regList = new List<RegisterBase>(equip.Protocol.GetRegisters(StartingAddress, Length));

        regList.ForEach(r => r.Invalidate());
        equip.Protocol.LoadRegisters(regList);

        if (!string.IsNullOrEmpty(THDAddress))
            THDValue = EvaluateTHD(equip.Protocol.Registers[THDAddress]);

        lock (syncLock)
        {
            this.Values = new ObservableCollection<HarmonicsValue>();
            for (int i = 0; i < this.AvailableOrders.Count; i++)
            {
                // Registers are laid out from MinHarmonic upward, so with MinHarmonic 2, order 5
                // reads regList[3]. NaN readings are stored as 0.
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
