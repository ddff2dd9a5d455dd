/*
 * Report kinds numbered from ANEELUnbalance at 0 to EXTERNAL at 11; inserting a member shifts the
 * numbers of every member after it.
 */
using DorroVik.Core;
using DorroVik.DataView.Charts;

namespace DorroVik.DataView.Reports
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum ReportType
    {        
        ANEELUnbalance,
        ANEELDisturbances,
        ANEELFlicker,
        ANEELHarmonics,
        ANEELConformity,
        Outage,
        TimeOfUse,
        Digest,
        MonthDigest,
        ANEELFrequencies,
        Area,
        EXTERNAL
    }
}
