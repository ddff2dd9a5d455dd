/*
 * Describes a meter's time-of-use data as monitorable groups, one per index in the Definition,
 * with bindings built from per-measure register name templates. Each template takes the index's
 * UniqueID as {0} and a second number as {1}, and each measure's unit comes from a parallel map
 * with the same keys. Download and CheckConfig throw NotSupportedException.
 */
using DorroVik.Core;
using DorroVik.Instantanea;
using DorroVik.TimeOfUse;
using DorroVik.TOUDownload.Data;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DorroVik.TOUDownload.IMST500
{
    public class TOUDownloadIMST500 : ITOUDownloadHandler
    {
        /// <summary>
        /// Register name templates. Only the Ph entry is formatted here, as the start binding of
        /// each group's first block.
        /// </summary>
        private static readonly Dictionary<TimeOfUseMeasures, string> MeasureMappingDict = new Dictionary<TimeOfUseMeasures, string>() {
            {TimeOfUseMeasures.Ph, "fpTOUdEnergiaAtiva[IDX_ENERGY_NET]_{0}_{1}" },
            {TimeOfUseMeasures.Phsum, "fpTOUdEnergiaAtiva[IDX_ENERGY_SUM]_{0}_{1}" },
            {TimeOfUseMeasures.Phfwd, "fpTOUdEnergiaAtiva[IDX_ENERGY_IMPORT]_{0}_{1}" },
            {TimeOfUseMeasures.Phrev, "fpTOUdEnergiaAtiva[IDX_ENERGY_EXPORT]_{0}_{1}" },
            {TimeOfUseMeasures.Qh, "fpTOUdEnergiaReativa[IDX_ENERGY_NET]_{0}_{1}" },
            {TimeOfUseMeasures.Qhsum, "fpTOUdEnergiaReativa[IDX_ENERGY_SUM]_{0}_{1}" },
            {TimeOfUseMeasures.Qhfwd, "fpTOUdEnergiaReativa[IDX_ENERGY_IMPORT]_{0}_{1}" },
            {TimeOfUseMeasures.Qhfwd_c, "fpTOUdEnergiaReativa[IDX_ENERGY_IMPORT_CAPACITIVE]_{0}_{1}" },
            {TimeOfUseMeasures.Qhfwd_i, "fpTOUdEnergiaReativa[IDX_ENERGY_IMPORT_INDUCTIVE]_{0}_{1}" },
            {TimeOfUseMeasures.Qhrev, "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT]_{0}_{1}" },
            {TimeOfUseMeasures.Qhrev_c, "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT_CAPACITIVE]_{0}_{1}" },
            {TimeOfUseMeasures.Qhrev_i, "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT_INDUCTIVE]_{0}_{1}" },
            {TimeOfUseMeasures.Sh, "fpTOUdEnergiaAparente_{0}_{1}" },
            {TimeOfUseMeasures.Pd_max, "fpTOUDemandaAtivaMax_{0}_{1}" },
            {TimeOfUseMeasures.Qd_max, "fpTOUDemandaReativaMax_{0}_{1}" },
            {TimeOfUseMeasures.Qdc_max, "fpTOUDemandaReativaCapacitivaMax_{0}_{1}" },
            {TimeOfUseMeasures.Qdi_max, "fpTOUDemandaReativaIndutivaMax_{0}_{1}" },
            {TimeOfUseMeasures.Sd_max, "fpTOUDemandaAparenteMax_{0}_{1}" },
        };
        /// <summary>
        /// Must cover every measure in Definition.AvailableMeasures, since LoadMonitorableGroups
        /// indexes it directly and a missing key throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<TimeOfUseMeasures, string> UnitMappingDict = new Dictionary<TimeOfUseMeasures, string>() {
            {TimeOfUseMeasures.Ph, "W" },
            {TimeOfUseMeasures.Phsum, "W" },
            {TimeOfUseMeasures.Phfwd, "W" },
            {TimeOfUseMeasures.Phrev, "W" },
            {TimeOfUseMeasures.Qh, "VAr" },
            {TimeOfUseMeasures.Qhsum, "VAr" },
            {TimeOfUseMeasures.Qhfwd, "VAr" },
            {TimeOfUseMeasures.Qhfwd_c, "VAr" },
            {TimeOfUseMeasures.Qhfwd_i, "VAr" },
            {TimeOfUseMeasures.Qhrev, "VAr" },
            {TimeOfUseMeasures.Qhrev_c, "VAr" },
            {TimeOfUseMeasures.Qhrev_i, "VAr" },
            {TimeOfUseMeasures.Sh, "VA" },
            {TimeOfUseMeasures.Pd_max, "W" },
            {TimeOfUseMeasures.Qd_max, "VAr" },
            {TimeOfUseMeasures.Qdc_max, "VAr" },
            {TimeOfUseMeasures.Qdi_max, "VAr" },
            {TimeOfUseMeasures.Sd_max, "VA" },
        };

        public object[] Download(Meter e, DownloadConfig cfg)
        {
            throw new NotSupportedException();
        }

        public bool CheckConfig(Meter e, DownloadConfig cfg)
        {
            throw new NotSupportedException();
        }

        public DownloadDefinition Definition { get; set; }

        public ITimeOfuseHandler TimeOfUseHandler { get; set; }

        /// <summary>
        /// Needs both Definition and TimeOfUseHandler set. The rate count comes from the handler's
        /// definition, while the indexes and measures come from this class's own Definition.
        /// </summary>
        public List<Grupo> LoadMonitorableGroups()
        {
            int rateCount = TimeOfUseHandler.Definition.MaxRates;

            List<Grupo> retVal = new List<Grupo>();
            foreach (var index in Definition.Indexes)
            {
                var grp = new Grupo() { _name = index.LocalizedName, Icon = index.Icon };

                var blocks = new List<Bloco>();

                // MaxRate is set only when the index has more than one rate. The binding is the Ph
                // template with {1} fixed at 0, so UniqueID 3 gives
                // "fpTOUdEnergiaAtiva[IDX_ENERGY_NET]_3_0". Grandeza repeats the available
                // measures once per rate and concatenates them, so measures [Ph, Qh] with
                // rateCount 3 give six FloatValues: Ph, Qh, Ph, Qh, Ph, Qh. A rateCount of 0 makes
                // Aggregate throw on the empty sequence.
                blocks.Add(new Bloco() {
                    MaxRate = index.Rate > 1 ? (int?) index.Rate : (int?) null,
                    StartBinding = string.Format(MeasureMappingDict[TimeOfUseMeasures.Ph], index.UniqueID, 0),
                    Grandeza = Enumerable.Range(0, rateCount).Select(x => Definition.AvailableMeasures).Aggregate((a, b) => a.Concat(b).ToList()).Select(z => new FloatValue() { _name = TOUDownloadEnumExtensions.LocalizedNameMappingDict[z], Unit = UnitMappingDict[z] }).ToArray(),
                });
                // A second block is added only when the index has a self-read time. It is bound to
                // the SelfReadTime string itself and holds one date value with an empty name.
                if (!string.IsNullOrEmpty(index.SelfReadTime))
                    blocks.Add(new Bloco()
                    {
                        StartBinding = index.SelfReadTime,
                        Grandeza = new Instantanea.Grandeza[] { new DateTimeValue() { _name = string.Empty } },
                    });

                grp.Bloco = blocks.ToArray();

                retVal.Add(grp);
            }

            return retVal;
        }
    }
}
