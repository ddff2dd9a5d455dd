using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps;
using DorroVik.Core;
using DorroVik.Core.Data;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Tables;
using DorroVik.Enumerator;
using DorroVik.Generics;
using DorroVik.Instantanea;
using DorroVik.Instantanea.BasicMeasures;
using DorroVik.Presentation.Reports;
using DorroVik.Presentation.Tools;
using DorroVik.Presentation.ViewModel;
using DorroVik.Presentation.Events;
using DorroVik.Presentation;
using DorroVik.WindowsAdapter;
using Microsoft.Win32;
using DorroVik.Debugger;
using DorroVik.DataView.Reports;
using System.Windows.Threading;
using DorroVik.Core.Framegroups.m500.X3;
using DorroVik.Data;
using System.Windows.Media.Effects;
using DorroVik.Presentation.ANEEL;
using DorroVik.Integration;
using DorroVik.Presentation.Networking;
using DorroVik.Instantanea.Parser;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// High is 0 and Under is 1.
    /// </summary>
    public enum ConformityLimit { High, Under }
    /// <summary>
    /// Adequate is 0 and the default value, so an unset status reads as Adequate.
    /// </summary>
    public enum ConformityStatus { Adequate, Precarious, Critical }
}
