using DorroVik.Presentation.Reports;
using System.Windows;
using System.Windows.Controls;
using DorroVik.Generics;
using DorroVik.Data;
using System.Windows.Media.Effects;
using DorroVik.Presentation.Reports.Preferences;
using DorroVik.Presentation.Controls.ColorPicker;
using DorroVik.Core;
using DorroVik.Enumerator;
using DorroVik.Presentation.Events;
using DorroVik.DataView.Tables;
using DorroVik.Debugger;

namespace DorroVik.DataView.Reports
{
    public enum ConfigureValuesMode
    {
        Percentage,
        Unit
    }

    /// <summary>
    /// LowVoltage is 0 and the default reference.
    /// </summary>
    public enum VoltageReference
    {
        LowVoltage,
        MediumVoltage,
        HighVoltage
    }
}
