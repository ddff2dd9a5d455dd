/*
 * Refreshes the start register and passes its value to the first value, paired with the register
 * named by Factor as a two-item array.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;

namespace DorroVik.Instantanea
{
    public class BlocoMult: Bloco
    {
        public string Factor { get; set; }

        public override void UpdateTargets(Meter equip)
        {
            equip.Protocol.Registers[StartBinding].Invalidate();
            equip.Protocol.LoadRegisters(StartBinding);

            Grandeza[0].UpdateValue(new int?[] { equip.Protocol.Registers[StartBinding].Value, equip.Protocol.Registers[Factor].Value });
            
        }
    }
}
