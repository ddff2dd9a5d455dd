/*
 * Contract for a closure handler that reads and writes ClosureData on a Meter, performs a closure
 * on it and holds a ClosureDefinition; each operation returns a bool.
 */
using DorroVik.Core;
using DorroVik.Eventos;
using DorroVik.Closure.Data;
using System.Windows.Controls;
using System.Windows;
using DorroVik.DataView.Tables;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DorroVik.AuthenticationSvc;

namespace DorroVik.Closure
{
    public interface IClosureHandler
    {
        bool Write(Meter e, ClosureData data);
        bool Read(Meter e, ClosureData data);
        bool PerformClosure(Meter e);

        ClosureDefinition Definition { get; set; }

    }
}
