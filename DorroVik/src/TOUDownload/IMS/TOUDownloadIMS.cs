/*
 * Reads time-of-use energy and demand values from a meter into a flat result row. CheckConfig must
 * run first: it asks TimeOfUseHandler for the meter's rates and stores the ids of the configured
 * rate names in RateMapping. Download then, for each measure column, writes the column's period
 * and rate ids into two selector registers. It reads each requested measure from the register
 * named in MeasureMappingDict. Any exception during the download is printed to the console and
 * makes the whole result null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PnPAL.Register;
using DorroVik.Core;
using System.Collections.ObjectModel;
using PnPAL;
using DorroVik.TimeOfUse;
using DorroVik.TOUDownload.Data;

namespace DorroVik.TOUDownload.IMS
{
    class TOUDownloadIMS : ITOUDownloadHandler
    {
        public DownloadDefinition Definition { get; set; }
        public ITimeOfuseHandler TimeOfUseHandler { get; set; }

        private string _error;

        public TOUDownloadIMS()
        {
            _error = null;
            RateMapping = null;
        }


        /// <summary>
        /// Maps rate name to the meter's rate id and is filled by FetchRates. It stays null until
        /// CheckConfig has run, and in that case Download fails and returns null.
        /// </summary>
        private Dictionary<string, int> RateMapping;

        /// <summary>
        /// Throws InvalidOperationException when Definition or TimeOfUseHandler is unset, which
        /// CheckConfig catches and turns into false. Rates the meter does not have are simply left
        /// unmapped.
        /// </summary>
        private void FetchRates(Meter e, IEnumerable<string> rates)
        {
            if (RateMapping == null) RateMapping = new Dictionary<string, int>();
            else RateMapping.Clear();

            if (Definition == null || TimeOfUseHandler == null)
                throw new InvalidOperationException();

            var qtRates = new Collection<DorroVik.TimeOfUse.Rate>();

            TimeOfUseHandler.QuickFetchRates(e, qtRates);

            foreach (var rate in qtRates)
                if (rates.Contains(rate.Name))
                    RateMapping[rate.Name] = rate.ID;
        }

        /// <summary>
        /// Maps each measure to a register name in the meter's register dictionary. A measure
        /// marked available but missing here throws KeyNotFoundException in FetchMeasure.
        /// </summary>
        private static readonly Dictionary<TimeOfUseMeasures, string> MeasureMappingDict = new Dictionary<TimeOfUseMeasures, string>
        {
            { TimeOfUseMeasures.Ph, "fpTOUdEnergiaAtiva[IDX_ENERGY_NET]" },
            { TimeOfUseMeasures.Phsum, "fpTOUdEnergiaAtiva[IDX_ENERGY_SUM]" },
            { TimeOfUseMeasures.Phfwd, "fpTOUdEnergiaAtiva[IDX_ENERGY_IMPORT]" },
            { TimeOfUseMeasures.Phrev, "fpTOUdEnergiaAtiva[IDX_ENERGY_EXPORT]" },
            { TimeOfUseMeasures.Qh, "fpTOUdEnergiaReativa[IDX_ENERGY_NET]" },
            { TimeOfUseMeasures.Qhsum, "fpTOUdEnergiaReativa[IDX_ENERGY_SUM]" },
            { TimeOfUseMeasures.Qhfwd, "fpTOUdEnergiaReativa[IDX_ENERGY_IMPORT]" },
            { TimeOfUseMeasures.Qhfwd_c, "fpTOUdEnergiaReativa[IDX_ENERGY_IMPORT_CAPACITIVE]" },
            { TimeOfUseMeasures.Qhfwd_i, "fpTOUdEnergiaReativa[IDX_ENERGY_IMPORT_INDUCTIVE]" },
            { TimeOfUseMeasures.Qhrev, "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT]" },
            { TimeOfUseMeasures.Qhrev_c, "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT_CAPACITIVE]" },
            { TimeOfUseMeasures.Qhrev_i, "fpTOUdEnergiaReativa[IDX_ENERGY_EXPORT_INDUCTIVE]" },
            { TimeOfUseMeasures.Sh, "fpTOUdEnergiaAparente" },
            { TimeOfUseMeasures.Pd_max, "fpTOUDemandaAtiva_Max" },
            { TimeOfUseMeasures.Qd_max, "fpTOUDemandaReativa_Max" },
            { TimeOfUseMeasures.Qdc_max, "fpTOUDemandaReativaCapacitiva_Max" },
            { TimeOfUseMeasures.Qdi_max, "fpTOUDemandaReativaIndutiva_Max" },
            { TimeOfUseMeasures.Sd_max, "fpTOUDemandaAparente_Max" },
            { TimeOfUseMeasures.Pd_lst, "fpTOUDemandaAtiva_Lst" },
            { TimeOfUseMeasures.Qd_lst, "fpTOUDemandaReativa_Lst" },
            { TimeOfUseMeasures.Qdc_lst, "fpTOUDemandaReativaCapacitiva_Lst" },
            { TimeOfUseMeasures.Qdi_lst, "fpTOUDemandaReativaIndutiva_Lst" },
            { TimeOfUseMeasures.Sd_lst, "fpTOUDemandaAparente_Lst" },
        };

        private static string regNameSelectPeriod = "u32TOUdSelectPeriod";
        private static string regNameSelectRate = "u32TOUdSelectRate";

        /// <summary>
        /// Value written to the period selector register. Periods other than Last and Current have
        /// no entry here and make the download fail.
        /// </summary>
        private static Dictionary<TimeOfUsePeriods, int> PeriodMappingDict = new Dictionary<TimeOfUsePeriods, int>
        {
            {TimeOfUsePeriods.Last, 0},
            {TimeOfUsePeriods.Current, 1},
        };

        /// <summary>
        /// Returns null for measures the definition does not offer, leaving their slot empty.
        /// Otherwise it invalidates and reads the register, then converts the raw 32-bit value with
        /// HexToFloat. Only float measures are handled; any other type throws
        /// NotImplementedException and aborts the whole download.
        /// </summary>
        private object FetchMeasure(Meter e, DownloadColumns columnDef, TimeOfUseMeasures measure)
        {
            if (Definition.AvailableMeasures.Contains(measure))
            {
                var reg = e.Registers[MeasureMappingDict[measure]];
                reg.Invalidate();

                int valCode = reg.Value.Value;

                if (measure.GetAssociatedType() == typeof(float))
                {
                    return ((int?)valCode).HexToFloat();
                }

                throw new NotImplementedException();
            }

            return null;
        }

        public object[] Download(Meter e, DownloadConfig cfg)
        {
            try { return doDownload(e, cfg); }
            catch (Exception ex) { Console.WriteLine("IMS TOUDownload exception: {0}", ex); return null; }
        }

        private object[] doDownload(Meter e, DownloadConfig cfg)
        {
            int numInfoColumns = cfg.InfoColumns.Count;
            // Each measure column contributes one slot per measure. For example, 2 info columns
            // and measure columns of 3 and 2 measures give 7 slots: 0-1 for info, 2-4 for the
            // first column and 5-6 for the second.
            int numMeasureColumns = cfg.MeasureColumns.Select(o => o.Measures.Count).Sum();

            object[] result = new object[numInfoColumns + numMeasureColumns];

            int resultStartIdx = 0;

            for (int i = 0; i < numInfoColumns; i++)
            {
                var colDef = cfg.InfoColumns[i];

                result[i + resultStartIdx] = Definition.AvailableInfos.Contains(colDef) ?
                    null :
                    (object)null;
            }

            // Selector registers that choose which period and rate the fpTOU registers report.
            // They must be written before each column's measures are read.
            var selPerReg = e.Registers[regNameSelectPeriod];
            var selRateReg = e.Registers[regNameSelectRate];

            resultStartIdx = numInfoColumns;

            var colEnumerator = cfg.MeasureColumns.GetEnumerator();

            if (colEnumerator.MoveNext())
            {
                var measureEnumerator = colEnumerator.Current.Measures.GetEnumerator();

                selPerReg.Invalidate();
                selRateReg.Invalidate();

                selPerReg.Value = PeriodMappingDict[colEnumerator.Current.Period];
                selRateReg.Value = RateMapping[colEnumerator.Current.Rate];

                // One pass per result slot. When the current column's measures run out, the next
                // column is taken, and its period and rate are written to the selectors before any
                // of its measures are read.
                for (int i = 0; i < numMeasureColumns; i++)
                {
                    if (!measureEnumerator.MoveNext())
                    {
                        selPerReg.Invalidate();
                        selRateReg.Invalidate();

                        colEnumerator.MoveNext();

                        measureEnumerator = colEnumerator.Current.Measures.GetEnumerator();
                        measureEnumerator.MoveNext();

                        selPerReg.Invalidate();
                        selRateReg.Invalidate();

                        selPerReg.Value = PeriodMappingDict[colEnumerator.Current.Period];
                        selRateReg.Value = RateMapping[colEnumerator.Current.Rate];
                    }

                    var colDef = colEnumerator.Current;
                    var measureDef = measureEnumerator.Current;

                    var val = FetchMeasure(e, colDef, measureDef);

                    result[i + resultStartIdx] = val;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false when the rates cannot be fetched, or when any configured rate name has no
        /// id on the meter. ConfigError is not updated on either path.
        /// </summary>
        public bool CheckConfig(Meter e, DownloadConfig cfg)
        {
            // Distinct is lazy, so FetchRates and the check below each enumerate
            // cfg.MeasureColumns again.
            var rates = cfg.MeasureColumns
                .Select(o => o.Rate)
                .Distinct();

            try
            {
                FetchRates(e, rates);
            }
            catch (Exception ex)
            {
                Console.WriteLine("TOU Download Config Exception: {0}", ex);
                return false;
            }

            if (rates
                .Where(o => !RateMapping.Keys.Contains(o))
                .Count() != 0)
                return false;

            return true;
        }

        public string ConfigError
        {
            get { return _error; }
        }

        /// <summary>
        /// Returns a new, empty list on each call.
        /// </summary>
        public List<Instantanea.Grupo> LoadMonitorableGroups() { return new List<Instantanea.Grupo>(); }
    }
}
