/*
 * Reads a date and time spread over four 16-bit registers and writes it into the block's single
 * DateTimeBravazoValue. UpdateTargets finds the registers through the value's bindings,
 * invalidates them and hands them to ConvertFromDateTimeBravazo, which cuts each register into
 * bytes and builds a DateTime.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.Instantanea
{
    public class BlocoDateTimeBravazo : Bloco
    {
        /// <summary>
        /// The block must hold exactly one DateTimeBravazoValue; all four registers are fetched in a
        /// single LoadRegisters request.
        /// </summary>
        public override void UpdateTargets(Meter equip)
        {
            // More than one value, or a first value of another type, throws here; an empty list
            // makes First throw instead.
            if (Grandeza.Count() > 1 || !(Grandeza.First() is DateTimeBravazoValue)) throw new Exception("Invalid Block Lenght.");
            DateTimeBravazoValue val = (DateTimeBravazoValue)Grandeza.First();
             
            // The seconds register comes from the block's own StartBinding; the other three keys
            // come from the value.
            RegisterBase SecondReg = equip.Registers[StartBinding];
            RegisterBase MinuteHourReg = equip.Registers[val.MinuteHourBinding];
            RegisterBase DowDayReg = equip.Registers[val.DowDayBinding];
            RegisterBase MounthYearReg = equip.Registers[val.MounthYearBinding];

            SecondReg.Invalidate();
            MinuteHourReg.Invalidate();
            DowDayReg.Invalidate();
            MounthYearReg.Invalidate();
            
            equip.Protocol.LoadRegisters(new List<RegisterBase> { SecondReg, MinuteHourReg, DowDayReg, MounthYearReg });
             
            val.UpdateValue(this.ConvertFromDateTimeBravazo(SecondReg, MinuteHourReg, DowDayReg, MounthYearReg));
        }

        /// <summary>
        /// The four registers are read by byte. In MounthYear the high byte is the year offset from
        /// 2000 and the low byte is the month. In DowDay the high byte is the day and the low byte
        /// is unused. In MinuteHour the high byte is the hour and the low byte the minute. In
        /// Second the high byte is the seconds. For MinuteHour 0x1530 the shift and mask give 0x15
        /// for the hour and 0x30 for the minute, and both go through ConvertFromBCD. A component
        /// out of range makes the DateTime constructor throw.
        /// </summary>
        private DateTime? ConvertFromDateTimeBravazo(int Second, int MinuteHour, int DowDay, int MounthYear)
        {
            int[] value = new int[]  {Second, MinuteHour, DowDay, MounthYear};

            return new DateTime(
                DataConversionHub.ConvertFromBCD((value[3] >> 8) & 0xFF) + 2000,
                DataConversionHub.ConvertFromBCD(value[3] & 0xFF),
                DataConversionHub.ConvertFromBCD((value[2] >> 8) & 0xFF),
                DataConversionHub.ConvertFromBCD((value[1] >> 8) & 0xFF),
                DataConversionHub.ConvertFromBCD(value[1] & 0xFF),
                DataConversionHub.ConvertFromBCD((value[0] >> 8) & 0xFF)
            );
        }
    }
}
