/*
 * Reads one phase's register block and its optional TID register, then stores one value for each
 * visible order.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DorroVik.Core;
using PnPAL.Register;

namespace DorroVik.Instantanea.Harmonics
{
    public class InterharmonicsPhaseTest : InterharmonicsPhase
    {
        public override void UpdateTargets(Meter equip, int MinHarmonic)
        {
            var Regs = equip.Protocol.GetRegisters(StartingAddress, Length).ToList();
            Regs.ForEach(r => r.Invalidate());
            equip.Protocol.LoadRegisters(Regs);

            if (!string.IsNullOrEmpty(TIDAddress))
                TIDValue = EvaluateTID(equip.Protocol.Registers[TIDAddress]);

            lock (syncLock)
            {
                Values = new ObservableCollection<InterharmonicsValue>();

                for (var i = 0; i < AvailableOrders.Count; i++)
                {
                    // Registers start at MinHarmonic, so order 5 with a MinHarmonic of 2 reads
                    // Regs[3], and Length must reach the highest visible order. NaN readings are
                    // stored as 0.
                    var index = AvailableOrders[i] - MinHarmonic;

                    float val = (float)Regs[index];
                    if (float.IsNaN(val)) val = 0;

                    Values.Add(new InterharmonicsValue(AvailableOrders[i], val));
                }

            }
        }
    }
}
