using System.Windows;
using System.Windows.Controls;
using DorroVik.DataView.Tables;
using DorroVik.Core.Data;
using DorroVik.Core;
using DorroVik.Presentation.Reports;
using DorroVik.Data;
using DorroVik.Instantanea.Consumption;
using DorroVik.Generics;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using DorroVik.Enumerator;
using DorroVik.Presentation.ViewModel;
using DorroVik.Presentation.Tools;
using DorroVik.Integration;
using DorroVik.Debugger;

namespace DorroVik.DataView.Reports
{
    public enum ANEELDisturbanceEventType { Momentary, Temporary }
    public enum ANEELSensitivityRegion { None, A, B, C, D, E, F, G, H, I }
    /// <summary>
    /// None is 0; the n-suffixed phases take 1 to 3 and the U phases 4 to 6.
    /// </summary>
    public enum ANEELDisturbancePhase { None, Van, Vbn, Vcn, Uab, Ubc, Uca }
}
