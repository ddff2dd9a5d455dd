/*
 * Handler signature for a preference commit, passing only the sender and no event args.
 */
using DorroVik.DataView.Reports;
using DorroVik.DataView.Tables;

namespace DorroVik.Backstage.Preferences
{
    public delegate void CommittedPreferenceEventHandler(object sender);
}
