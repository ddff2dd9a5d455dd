/*
 * Reads a run of consecutive registers and scales each one by a shared scale register. The scale
 * register is loaded first on its own. The run starting at StartBinding is then loaded in one
 * request, and each raw value is passed with the scale to its AutoScaledInt.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class BlocoM150 : Bloco
    {
        [XmlAttribute("AutoScaleReg")]
        public string AutoScaleReg { get; set; } 

        public override void UpdateTargets(Meter equip)
        {
            RegisterBase ScaleRegister = equip.Registers[AutoScaleReg];
            ScaleRegister.Invalidate();
            equip.Protocol.LoadRegister(ScaleRegister);

            var count  = Grandeza.Count();
            var regs = equip.Protocol.GetRegisters(StartBinding, count);
            foreach (var reg in regs) reg.Invalidate();
            equip.Protocol.LoadRegisters(StartBinding,null,count);

            for (var i = 0; i < count; i++)
            {
                (Grandeza[i] as AutoScaledInt).UpdateValueAutoScale(regs[i].Value, ScaleRegister.Value);
            }
        }
    }
}
