/*
 * Two report enums: the limit side, High or Under, and a three-step status that runs from Adequate
 * at 0 to Critical at 2.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps;
using DorroVik.Core;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Tables;
using DorroVik.Instantanea;
using Microsoft.Win32;
using DorroVik.DataView.Reports;
using System.Windows.Threading;
using DorroVik.Data;
using System.Windows.Media.Effects;

namespace DorroVik.DataView.Reports
{
    public enum ConformityLimit { High, Under }
    public enum ConformityStatus { Adequate, Precarious, Critical }
}
