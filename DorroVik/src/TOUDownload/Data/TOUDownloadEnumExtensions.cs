/*
 * Gives each time-of-use measure a localization key for its display name and the .NET type of its
 * value. Start in the download UI reads names through LocalizedNameMappingDict, and
 * GetAssociatedType reads the type table. Both are static tables filled once when the type loads
 * and shared by all callers.
 */
using System;
using System.Collections.Generic;

namespace DorroVik.TOUDownload.Data {
    public static class TOUDownloadEnumExtensions {
        /// <summary>
        /// Looks the measure up in MeasureTypeMappingDict; a measure with no entry throws
        /// KeyNotFoundException instead of returning null.
        /// </summary>
        public static Type GetAssociatedType(this TimeOfUseMeasures m) {
            return MeasureTypeMappingDict[m];
        }

        /// <summary>
        /// Holds keys for Utils.StringLocalizavel, not display text. It covers the thirteen energy
        /// measures and five maximum-demand measures but none of the _lst measures, so indexing it
        /// with one of those throws KeyNotFoundException. readonly only stops the field being
        /// reassigned; any caller can still change the dictionary's entries.
        /// </summary>
        public readonly static Dictionary<TimeOfUseMeasures, string> LocalizedNameMappingDict = new Dictionary<TimeOfUseMeasures, string> {
            { TimeOfUseMeasures.Ph, "INSTANTANEAS_EnergiaAtivaNet" },
            { TimeOfUseMeasures.Phsum, "INSTANTANEAS_EnergiaAtivaSoma" },
            { TimeOfUseMeasures.Phfwd, "INSTANTANEAS_EnergiaEA+" },
            { TimeOfUseMeasures.Phrev, "INSTANTANEAS_EnergiaEA-" },
            { TimeOfUseMeasures.Qh, "INSTANTANEAS_EnergiaReativaNet" },
            { TimeOfUseMeasures.Qhsum, "INSTANTANEAS_EnergiaReativaSoma" },
            { TimeOfUseMeasures.Qhfwd, "INSTANTANEAS_EnergiaER+" },
            { TimeOfUseMeasures.Qhfwd_c, "INSTANTANEAS_EnergiaReativaCapDir" },
            { TimeOfUseMeasures.Qhfwd_i, "INSTANTANEAS_EnergiaReativaIndDir" },
            { TimeOfUseMeasures.Qhrev, "INSTANTANEAS_EnergiaER-" },
            { TimeOfUseMeasures.Qhrev_c, "INSTANTANEAS_EnergiaReativaCapRev" },
            { TimeOfUseMeasures.Qhrev_i, "INSTANTANEAS_EnergiaReativaIndRev" },
            { TimeOfUseMeasures.Sh, "INSTANTANEAS_EnergiaAparente" },

            { TimeOfUseMeasures.Pd_max, "INSTANTANEAS_DemandaMaxAtiva" },
            { TimeOfUseMeasures.Qd_max, "INSTANTANEAS_DemandaMaxReativa" },
            { TimeOfUseMeasures.Qdc_max, "INSTANTANEAS_DemandaReativaCapMax" },
            { TimeOfUseMeasures.Qdi_max, "INSTANTANEAS_DemandaReativaIndMax" },
            { TimeOfUseMeasures.Sd_max, "INSTANTANEAS_DemandaMaxAparente" },
        };

        /// <summary>
        /// Covers the same eighteen measures as the name table plus five _lst measures, 23 in all,
        /// and maps each one to float.
        /// </summary>
        public readonly static Dictionary<TimeOfUseMeasures, Type> MeasureTypeMappingDict = new Dictionary<TimeOfUseMeasures, Type> {
            { TimeOfUseMeasures.Ph, typeof(float) },
            { TimeOfUseMeasures.Phsum, typeof(float) },
            { TimeOfUseMeasures.Phfwd, typeof(float) },
            { TimeOfUseMeasures.Phrev, typeof(float) },
            { TimeOfUseMeasures.Qh, typeof(float) },
            { TimeOfUseMeasures.Qhsum, typeof(float) },
            { TimeOfUseMeasures.Qhfwd, typeof(float) },
            { TimeOfUseMeasures.Qhfwd_c, typeof(float) },
            { TimeOfUseMeasures.Qhfwd_i, typeof(float) },
            { TimeOfUseMeasures.Qhrev, typeof(float) },
            { TimeOfUseMeasures.Qhrev_c, typeof(float) },
            { TimeOfUseMeasures.Qhrev_i, typeof(float) },
            { TimeOfUseMeasures.Sh, typeof(float) },
            
            { TimeOfUseMeasures.Pd_max, typeof(float) },
            { TimeOfUseMeasures.Qd_max, typeof(float) },
            { TimeOfUseMeasures.Qdc_max, typeof(float) },
            { TimeOfUseMeasures.Qdi_max, typeof(float) },
            { TimeOfUseMeasures.Sd_max, typeof(float) },
            
            { TimeOfUseMeasures.Pd_lst, typeof(float) },
            { TimeOfUseMeasures.Qd_lst, typeof(float) },
            { TimeOfUseMeasures.Qdc_lst, typeof(float) },
            { TimeOfUseMeasures.Qdi_lst, typeof(float) },
            { TimeOfUseMeasures.Sd_lst, typeof(float) },
        };
    }
}
