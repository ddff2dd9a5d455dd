/*
 * Fills consecutive registers from a text stream rather than a protocol request. It then pushes
 * each register's value, in order, to the value at the same position. Every register must be an
 * OptisenseRegister.
 */
using System.Linq;
using PnPAL;
using PnPAL.Register;

namespace DorroVik.Instantanea
{
    public class BlocoOptisense : Bloco
    {
        public override void  UpdateTargets(Core.Meter equip, string stream)
        {
            int count = this.Grandeza.Count();
            var regs = equip.Protocol.GetRegisters(StartBinding, count);
            foreach (var reg in regs) 
            { 
                reg.Invalidate();
                (reg as OptisenseRegister).LoadStream(stream);
            }
            
            for (var i = 0; i < count; i++)
            {
                Grandeza[i].UpdateValue(regs[i].Value);
            }
        }
    }
}
