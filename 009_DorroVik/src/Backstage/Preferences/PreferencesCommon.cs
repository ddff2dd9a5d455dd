using DorroVik.DataView.Reports;
using DorroVik.DataView.Tables;
using DorroVik.Presentation.Reports;
using DorroVik.Presentation.Reports.Preferences;
using DorroVik.ViewModel;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Handlers receive only the sender; no event data is passed with the commit.
    /// </summary>
    public delegate void CommittedPreferenceEventHandler(object sender);
}
