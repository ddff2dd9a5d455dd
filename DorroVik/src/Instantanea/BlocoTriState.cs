using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Linq;

namespace DorroVik.Instantanea
{
    public class BlocoTriState : Bloco
    {
        /// <summary>
        /// The block must hold exactly one TriStateValue; an empty list makes First() throw. The
        /// array holds SecondBoolRegister's value first, then StartBinding's.
        /// </summary>
        public override void UpdateTargets(Meter equip)
        {
            if (Grandeza.Count() > 1 || !(Grandeza.First() is TriStateValue)) throw new Exception("Invalid block length.");
            //This binding is going to have 2 boolean fields, neither can be null to be valid
            RegisterBase reg1 = equip.Registers[StartBinding];
            RegisterBase reg2 = equip.Registers[((TriStateValue)Grandeza.First()).SecondBoolRegister];
            reg1.Invalidate();
            reg2.Invalidate();

            //the ui class have to deal appropriately with the order of these fields
            Grandeza.First().UpdateValue(new object[] { reg2.Value, reg1.Value });
        }
    }
}
