/*
 * Reads six registers, one per date and time field, and stores the built DateTime in the block's
 * single DateTimeP600Value. The year register is keyed by StartBinding and the other five by the
 * value's bindings.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Linq;

namespace DorroVik.Instantanea
{
    public class BlocoDateTimeP600 : Bloco
    {
        public override void UpdateTargets(Meter equip)
        {
            if (Grandeza.Count() > 1 || !(Grandeza.First() is DateTimeP600Value)) throw new Exception("Invalid Block Lenght.");
            DateTimeP600Value val = (DateTimeP600Value)Grandeza.First();

            RegisterBase YearReg = equip.Registers[StartBinding];
            RegisterBase MonthReg = equip.Registers[val.MonthBinding];
            RegisterBase DayReg = equip.Registers[val.DayBinding];
            RegisterBase HourReg = equip.Registers[val.HourBinding];
            RegisterBase MinuteReg = equip.Registers[val.MinuteBinding];
            RegisterBase SecondReg = equip.Registers[val.SecondBinding];

            YearReg.Invalidate();
            MonthReg.Invalidate();
            DayReg.Invalidate();
            HourReg.Invalidate();
            MinuteReg.Invalidate();
            SecondReg.Invalidate();

            val.UpdateValue(this.ConvertFromDateTimeP600(YearReg, MonthReg, DayReg, HourReg, MinuteReg, SecondReg));
        }

        /// <summary>
        /// Each register arrives already converted to an int and is used as it is, so the year
        /// register must hold the full year. Any field out of range makes the DateTime constructor
        /// throw.
        /// </summary>
        private DateTime? ConvertFromDateTimeP600(int Year, int Month, int Day, int Hour, int Minute, int Second)
        {
           
            return new DateTime(Year, Month, Day, Hour, Minute, Second);
        }

    }
}
