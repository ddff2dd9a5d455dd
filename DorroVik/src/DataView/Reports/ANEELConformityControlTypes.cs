/*
 * Two report settings: whether values are entered as a percentage or in units, and the voltage
 * level reference, with LowVoltage at 0.
 */
using System.Windows;
using System.Windows.Controls;
using DorroVik.Data;
using System.Windows.Media.Effects;
using DorroVik.Core;
using DorroVik.DataView.Tables;

namespace DorroVik.DataView.Reports
{
    public enum ConfigureValuesMode
    {
        Percentage,
        Unit
    }

    public enum VoltageReference
    {
        LowVoltage,
        MediumVoltage,
        HighVoltage
    }
}
