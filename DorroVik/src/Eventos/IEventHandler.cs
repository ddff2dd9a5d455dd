using System.Collections.ObjectModel;
using System.Linq;
using DorroVik.Core;
using Microsoft.Win32;

namespace DorroVik.Eventos
{
    /// <summary>
    /// Read and Write share one signature: the meter plus an ObservableCollection of events, with a
    /// bool result.
    /// </summary>
    public interface IEventHandler
    {
        // This method can populate events from an equipment, as well as the events from a .CEV file
        bool Read(Meter equip, ObservableCollection<Event> Event);
        bool Write(Meter equip, ObservableCollection<Event> Event);
        EventSerialization.EventDefinitions Definition { get; set; }
    }
}
