/*
 * Event data carrying the charts of a set of harmonic plots, an equipment string and an
 * instantaneous tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.Instantanea.Harmonics
{
    public class HarmonicChartEventArgs : EventArgs {
        public List<IHarmonicsChart> Charts { get; private set; }
        public string EquipmentString { get; private set; }
        public IInstantaneousTab InstantaneousTab { get; private set; }
        public HarmonicChartEventArgs(List<HarmonicsPlot> plots, string eqString, IInstantaneousTab tab) {
            // Takes each plot's Chart into a new list when the event args are built. A null plots
            // argument makes Select throw ArgumentNullException.
            this.Charts = plots.Select(x => x.Chart).ToList();
            this.EquipmentString = eqString;
            this.InstantaneousTab = tab;
        }
    }
}
