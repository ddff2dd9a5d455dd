/*
 * A chart contract exposing settable callbacks: an UpdateChart handler, a zoom handler taking an
 * axis and two doubles, and a supplier of the colored element collection.
 */
using System;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using System.Reflection;

namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public interface IUnknownChart
    {
        EventHandler UpdateChart { get; set; }
        Action<Axis, double, double> ZoomHandler { get; set; }

        Func<ChartView.ColoredElementCollection> RetrieveColoredElementCollection { get; set; }
        void SendControls(object[] Controls);
        string LocalizedName { get; set; }
        object Plot { get; set; }
        void UpdateUI();
    }
}
