/*
 * DoNotNeedRefresh is -1, so an unset AutoFitStatus defaults to Refreshing, which is 0.
 */
using DorroVik.DataView.Charts;
using DorroVik.Core;
using System.Timers;

namespace DorroVik.Instantanea.TrianglePower
{
    public enum AutoFitStatus { DoNotNeedRefresh = -1, Refreshing = 0, WillRefreshAtNextStep = 1, NeedRefresh = 2 }
}
