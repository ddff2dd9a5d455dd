/*
 * Button coloring choice for the backstage; ColorOnlyOnHover is 0 and the default.
 */
using DorroVik.Backstage.Preferences;
using DorroVik.DataView.Tables;

namespace DorroVik.Backstage
{
    public enum BackstageButtonStyle
    {
        ColorOnlyOnHover,
        AlwaysColor
    }
}
