/*
 * Combines a power factor register with its characteristic register into one PFValueHolder for the
 * block's single PFValue.
 */
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Linq;

namespace DorroVik.Instantanea
{
    public class BlocoPF : Bloco
    {
        public override void UpdateTargets(Meter equip)
        {
            if (Grandeza.Count() > 1 || !(Grandeza.First() is PFValue)) throw new Exception("Invalid block length.");
            RegisterBase reg1 = equip.Registers[StartBinding];
            RegisterBase reg2 = equip.Registers[((PFValue)Grandeza.First()).PFCharacteristic];
            reg1.Invalidate();
            reg2.Invalidate();

            Grandeza.First().UpdateValue(new PFValueHolder() { Value  =  reg1.Value, Charact  =  reg2.Value});
        }
    }

    /// <summary>
    /// Carries the raw power factor and its characteristic together; either can be null when its
    /// register holds no value.
    /// </summary>
    public class PFValueHolder
    {
        public int? Value { get; set; }
        public int? Charact { get; set; }
    }
}
