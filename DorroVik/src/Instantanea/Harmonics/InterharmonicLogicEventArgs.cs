/*
 * Event arguments for interharmonic views. One type carries the logic object; the other carries
 * the charts of a set of plots together with an equipment text and a tab.
 */
namespace DorroVik.Instantanea.Harmonics
{
  using System.Collections.Generic;
  using System.Linq;

  public class InterharmonicLogicEventArgs : System.EventArgs {
    public InterharmonicLogic Logic { get; private set; }

    public InterharmonicLogicEventArgs(InterharmonicLogic logic) {
        Logic = logic;
    }
  }

  public class InterharmonicChartEventArgs : System.EventArgs {
    public List<IInterharmonicsChart> Charts { get; private set; }
    public string EquipmentString { get; private set; }
    public IInstantaneousTab InstantaneousTab { get; private set; }

    public InterharmonicChartEventArgs(List<InterharmonicsPlot> plots, string eqString, IInstantaneousTab tab) {
        // Takes each plot's Chart in the order of the plots; a plot without a chart gives a null
        // entry.
        Charts = plots.Select(x => x.Chart).ToList();
        EquipmentString = eqString;
        InstantaneousTab = tab;
    }
  }
}
