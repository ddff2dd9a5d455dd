/*
 * Four color array schemes; Standard is 0 and the default value.
 */
using System.Reflection;
using OxyPlot;

namespace DorroVik.DataView.Charts
{
    [Obfuscation(Feature = "renaming")]
    public enum ColorArrayTypes { Standard, Phase, Similar, KeepTrackOfUsedColors }      
}
