using DorroVik.Core;
using DorroVik.Eventos;
using DorroVik.WindowsAdapter;
using DorroVik.Closure.Data;
using DorroVik.Closure.ViewModel;
using DorroVik.Instantanea.Consumption;
using System.Windows.Controls;
using System.Windows;
using DorroVik.Precos;
using DorroVik.DataView.Tables;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DorroVik.AuthenticationSvc;
using DorroVik.Presentation.ViewModel;

namespace DorroVik.Closure
{
    /// <summary>
    /// Every operation takes the target meter and reports its outcome only as a bool, so callers
    /// learn success or failure, not a reason.
    /// </summary>
    public interface IClosureHandler
    {
        bool Write(Meter e, ClosureData data);
        bool Read(Meter e, ClosureData data);
        bool PerformClosure(Meter e);

        ClosureDefinition Definition { get; set; }

    }
}
