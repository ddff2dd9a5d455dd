/*
 * Reads a date and time packed into three registers (year, day-hour and minute-second) and stores
 * it in the block's single DateTimeSharkValue. The unpacking is left to
 * EquipShark200.ConvertDateTime; this block only looks up and invalidates the registers.
 */
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Linq;

namespace DorroVik.Instantanea
{
    public class BlocoDateTimeShark : Bloco
    {
        public override void UpdateTargets(Meter equip)
        {
            if (Grandeza.Count() > 1 || !(Grandeza.First() is DateTimeSharkValue)) throw new Exception("Invalid block length.");
            DateTimeSharkValue val = (DateTimeSharkValue)Grandeza.First();

            RegisterBase yearReg = equip.Registers[StartBinding];
            RegisterBase dayHourReg = equip.Registers[val.DayHourBinding];
            RegisterBase minSecReg = equip.Registers[val.MinuteSecondBinding];

			yearReg.Invalidate(); 
            dayHourReg.Invalidate();
            minSecReg.Invalidate();
            
            val.UpdateValue(EquipShark200.ConvertDateTime(yearReg, dayHourReg, minSecReg));
        }
    }
}
