using System.Collections.Generic;
using DorroVik.Core;
using DorroVik.TimeOfUse.Serialization;

namespace DorroVik.TimeOfUse
{
    /// <summary>
    /// Reads and writes a meter's time-of-use programme (rates, day definitions, seasons) in the
    /// layout that its model keeps; TimeOfUseDefinition.GetHandler picks the model's handler.
    /// </summary>
    public interface ITimeOfuseHandler
    {
        TimeOfUseEquipDefinition.TimeOfUseDefinition Definition { get; set; }

        bool Read(Meter equip, ICollection<Rate> rates, ICollection<DayDefinition> ranges);

        bool Write(Meter equip, ICollection<Rate> rates, ICollection<DayDefinition> ranges);

        void QuickFetchRates(Meter equip, ICollection<Rate> rates);

        bool ReadSeasons(Meter meter, ICollection<Season> seasons);

        bool WriteSeasons(Meter meter, ICollection<Season> seasons);
    }

    /// <summary>
    /// Reads and writes a meter's holiday list; HolidayDefinition.GetHandler picks the model's
    /// handler.
    /// </summary>
    public interface IHolidayHandler
    {
        TimeOfUseEquipDefinition.HolidayDefinition Definition { get; set; }

        bool Read(Meter equip, ICollection<Holiday> holidays);

        bool Write(Meter equip, ICollection<Holiday> holidays);
    }
}
