using System.Collections.ObjectModel;
using System.Linq;
using DorroVik.Core;
using DorroVik.WindowsAdapter;
using Microsoft.Win32;
using DorroVik.Core.Framegroups;
using DorroVik.Core.Framegroups.m500.X3;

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
