/*
 * Closure data selectors and the contract a closure control exposes: four display toggles and the
 * ClosureData it shows.
 */
using Microsoft.Win32;
using DorroVik.Eventos;
using DorroVik.Core;
using System.Windows;

namespace DorroVik.Closure.Data
{
    public enum ClosureDataMonths
    {
        /// <summary>
        /// General takes 0, so January through December get 1 to 12, the same numbers as calendar
        /// months.
        /// </summary>
        General,
        January,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    public enum HandlerTypes
    {
        IMS,
        BRAVAZO,
        IMST500
    }

    public interface IClosureControl
    {
        bool ShowGeneral { get; set; }
        bool ShowMonthly { get; set; }
        bool ShowDay { get; set; }
        bool ShowTime { get; set; }
        ClosureData ClosureData { get; set; }
    }
}
