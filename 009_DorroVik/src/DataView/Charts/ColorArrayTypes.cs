using System.Reflection;
using OxyPlot;
using pm2 = DorroVik.Generics.WPFResProvider<OxyPlot.OxyColor>;

namespace DorroVik.DataView.Charts
{
    /// <summary>
    /// Standard is 0 and the default value of this enum.
    /// </summary>
    [Obfuscation(Feature = "renaming")]
    public enum ColorArrayTypes { Standard, Phase, Similar, KeepTrackOfUsedColors }      
}
