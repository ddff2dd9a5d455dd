/*
 * Disturbance report enums: the event duration class, a sensitivity region from A to I, and the
 * phase; None is 0 in the last two, so it is their default.
 */
using System.Windows;
using System.Windows.Controls;
using DorroVik.DataView.Tables;
using DorroVik.Core;
using DorroVik.Data;
using System.Windows.Threading;
using System.ComponentModel.Composition;

namespace DorroVik.DataView.Reports
{
    public enum ANEELDisturbanceEventType { Momentary, Temporary }
    public enum ANEELSensitivityRegion { None, A, B, C, D, E, F, G, H, I }
    public enum ANEELDisturbancePhase { None, Van, Vbn, Vcn, Uab, Ubc, Uca }
}
