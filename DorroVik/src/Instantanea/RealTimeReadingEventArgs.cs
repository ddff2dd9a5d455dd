/*
 * Event argument types for the real-time tab: one carries the reading handler, the other carries
 * the view built for display together with the equipment name and the tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PnPAL;
using DorroVik.Core;
using DorroVik.StatusServices;

namespace DorroVik.Instantanea
{
    public class RealTimeReadingEventArgs : EventArgs
    {
        public RealTimeHandler Logic { get; private set; }

        public RealTimeReadingEventArgs(RealTimeHandler logic)
        {
            Logic = logic;
        }
    }

    public class RealTimeGridEventArgs : EventArgs
    {
        public Grid Grid { get; private set; }
        public ScrollViewer GridWithSV { get; private set; }
        public string EquipmentString { get; private set; }
        public IInstantaneousTab InstantaneousTab { get; private set; }

        /// <summary>
        /// This form sets GridWithSV and leaves Grid null; the Grid form below does the reverse, so
        /// handlers must check which one is set.
        /// </summary>
        public RealTimeGridEventArgs(ScrollViewer g, string eqString, IInstantaneousTab tab)
        {
                GridWithSV = g;
                EquipmentString = eqString;
                InstantaneousTab = tab;
        }

        public RealTimeGridEventArgs(Grid g, string eqString, IInstantaneousTab tab)
        {
            Grid = g;
            EquipmentString = eqString;
            InstantaneousTab = tab;
        }
    }
}
