/*
 * Reads a device date, a time zone index and daylight-saving hours, shifts the date by both, and
 * writes the three results to the block's values. The date register is keyed by StartBinding; the
 * other two keys come from XML attributes on the block.
 */
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class BlocoDateTimeWithZone : Bloco
    {
        [XmlAttribute("Timezone")]
        public string TimezoneBinding { get; set; }

        [XmlAttribute("DaylightSaving")]
        public string DaylightSavingBinding { get; set; }

        public override void UpdateTargets(Meter equip)
        {
            // Up to three values pass this check, but positions 1 and 2 are then cast to
            // TimezoneValue and DaylightSavingValue, so the list must hold all three in that
            // order.
            if (Grandeza.Count() > 3 || !(Grandeza.First() is DateTimeValue)) throw new Exception("Invalid Block Lenght.");
            DateTimeValue date = (DateTimeValue)Grandeza.First();
            TimezoneValue timeZone = (TimezoneValue)Grandeza[1];
            DaylightSavingValue daylight = (DaylightSavingValue)Grandeza[2];

            RegisterBase DateTimeReg = equip.Registers[StartBinding];
            RegisterBase DaylightSavingReg = equip.Registers[DaylightSavingBinding];
            RegisterBase TimezoneReg = equip.Registers[TimezoneBinding];

            DateTimeReg.Invalidate();
            DaylightSavingReg.Invalidate();
            TimezoneReg.Invalidate();

            DateTime dateTime = DataConversionHub.HexToDateTime(DateTimeReg.Value);

            // The timezone register is an index into s32TimeZoneMin, not a count of minutes: index
            // 13 adds -120 minutes and index 15 adds 0. Values outside 0 to 38 throw. The daylight
            // register is added as whole hours.
            dateTime = dateTime.AddMinutes(s32TimeZoneMin[TimezoneReg.Value.Value]);
            dateTime = dateTime.AddHours(DaylightSavingReg.Value.Value);

                     
            date.UpdateValue(DataConversionHub.DateTimeToHex(dateTime));
            timeZone.UpdateValue(s32TimeZoneMin[TimezoneReg.Value.Value]);
            daylight.UpdateValue(DaylightSavingReg.Value.Value);
            
        }
        
        private DateTime? ConvertFromDateTimeP600(int Year, int Month, int Day, int Hour, int Minute, int Second)
        {
            return new DateTime(Year, Month, Day, Hour, Minute, Second);
        }

        private readonly int[] s32TimeZoneMin = new int[]{-720, -660,-600, -570,-540, -480,-420,-360,-300,-270,-240,-210,-180,-120,-60,0,60,120,180,210,240,270,300,330,345,360,390,420,480,540,570,600,630,660,690,720,765,780,840};
    }
}
