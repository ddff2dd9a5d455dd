/*
 * Reads time-of-use energy and demand registers from a meter and returns them as one flat object
 * row for a DownloadConfig. Register names come from a three-level lookup: the period picks one of
 * two map sets, the rate string picks a map within it, and the measure picks the register name.
 * doDownload first loads every mapped register in two batches. FetchMeasure then reads each
 * requested measure from those loaded registers, and the info columns are filled by separate
 * protocol calls. Download wraps all of this so that any exception yields null instead of a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DorroVik.Core;
using DorroVik.TimeOfUse;
using DorroVik.TOUDownload.Data;
using PnPAL;
using PnPAL.Register;
using DorroVik.Instantanea;

namespace DorroVik.TOUDownload.BRAVAZO
{
    public class TOUDownloadBRAVAZO : ITOUDownloadHandler
    {
        
        /// <summary>
        /// Register names for the P1 map set with rate "P". Each of the six maps keys the same six
        /// measures, so FetchMeasure returns null for any other measure.
        /// </summary>
        private static readonly Dictionary<TimeOfUseMeasures, String> RegNamesMap_P1Ponta = new Dictionary<TimeOfUseMeasures, string>()
        {
            {TimeOfUseMeasures.Phfwd, "fpPontaP1EnergiaAtiva[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Qhfwd, "fpPontaP1EnergiaReativa[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Phrev, "fpPontaP1EnergiaAtiva[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Qhrev, "fpPontaP1EnergiaReativa[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Pd_max, "fpPontaP1MaximaDemanda" },
            {TimeOfUseMeasures.Pd_lst, "fpPontaP1DemandaUltimaIntegracao" },
        };
        private static readonly Dictionary<TimeOfUseMeasures, String> RegNamesMap_P1FPc = new Dictionary<TimeOfUseMeasures, string>()
        {
            {TimeOfUseMeasures.Phfwd, "fpForaPontaCapP1EnergiaAtiva[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Qhfwd, "fpForaPontaCapP1EnergiaReativa[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Phrev, "fpForaPontaCapP1EnergiaAtiva[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Qhrev, "fpForaPontaCapP1EnergiaReativa[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Pd_max,  "fpForaPontaCapP1MaximaDemanda" },
            {TimeOfUseMeasures.Pd_lst,  "fpForaPontaCapP1DemandaUltimaIntegracao" },
        };
        private static readonly Dictionary<TimeOfUseMeasures, String> RegNamesMap_P1FPi = new Dictionary<TimeOfUseMeasures, string>()
        {
            {TimeOfUseMeasures.Phfwd, "fpForaPontaIndP1EnergiaAtiva[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Qhfwd, "fpForaPontaIndP1EnergiaReativa[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Phrev, "fpForaPontaIndP1EnergiaAtiva[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Qhrev, "fpForaPontaIndP1EnergiaReativa[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Pd_max, "fpForaPontaIndP1MaximaDemanda" },
            {TimeOfUseMeasures.Pd_lst, "fpForaPontaIndP1DemandaUltimaIntegracao" },
        };
        private static readonly Dictionary<TimeOfUseMeasures, String> RegNamesMap_P2Ponta = new Dictionary<TimeOfUseMeasures, string>()
        {
            {TimeOfUseMeasures.Phfwd, "fpPontaP2EnergiaAtiva[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Qhfwd, "fpPontaP2EnergiaReativa[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Phrev, "fpPontaP2EnergiaAtiva[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Qhrev, "fpPontaP2EnergiaReativa[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Pd_max, "fpPontaP2MaximaDemanda" },
            {TimeOfUseMeasures.Pd_lst, "fpPontaP2DemandaUltimaIntegracao" },
        };
        private static readonly Dictionary<TimeOfUseMeasures, String> RegNamesMap_P2FPc = new Dictionary<TimeOfUseMeasures, string>()
        {
            {TimeOfUseMeasures.Phfwd, "fpForaPontaCapP2EnergiaAtiva[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Qhfwd, "fpForaPontaCapP2EnergiaReativa[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Phrev, "fpForaPontaCapP2EnergiaAtiva[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Qhrev, "fpForaPontaCapP2EnergiaReativa[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Pd_max,  "fpForaPontaCapP2MaximaDemanda" },
            {TimeOfUseMeasures.Pd_lst,  "fpForaPontaCapP2DemandaUltimaIntegracao" },
        };
        private static readonly Dictionary<TimeOfUseMeasures, String> RegNamesMap_P2FPi = new Dictionary<TimeOfUseMeasures, string>()
        {
            {TimeOfUseMeasures.Phfwd, "fpForaPontaIndP2EnergiaAtiva[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Qhfwd, "fpForaPontaIndP2EnergiaReativa[IDX_ENERGY_IMPORT]" },
            {TimeOfUseMeasures.Phrev, "fpForaPontaIndP2EnergiaAtiva[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Qhrev, "fpForaPontaIndP2EnergiaReativa[IDX_ENERGY_EXPORT]" },
            {TimeOfUseMeasures.Pd_max, "fpForaPontaIndP2MaximaDemanda" },
            {TimeOfUseMeasures.Pd_lst, "fpForaPontaIndP2DemandaUltimaIntegracao" },
        };

        /// <summary>
        /// Rate keys matched against DownloadColumns.Rate. CheckConfig accepts a measure column
        /// only if its Rate is one of these three strings.
        /// </summary>
        private static readonly String rateNameP = "P", rateNameFPc = "FPc", rateNameFPi = "FPi";

        private static readonly Dictionary<String, Dictionary<TimeOfUseMeasures, String>> DictMapping_P1 = 
            new Dictionary<string, Dictionary<TimeOfUseMeasures, string>>() { {rateNameP, RegNamesMap_P1Ponta}, { rateNameFPc, RegNamesMap_P1FPc }, { rateNameFPi, RegNamesMap_P1FPi }};
        private static readonly Dictionary<String, Dictionary<TimeOfUseMeasures, String>> DictMapping_P2 =
            new Dictionary<string, Dictionary<TimeOfUseMeasures, string>>() { { rateNameP, RegNamesMap_P2Ponta }, { rateNameFPc, RegNamesMap_P2FPc }, { rateNameFPi, RegNamesMap_P2FPi } };

        /// <summary>
        /// The Current period reads the P2 maps and Last reads the P1 maps. Any other period throws
        /// KeyNotFoundException inside FetchMeasure, which turns that value into null.
        /// </summary>
        private static readonly Dictionary<TimeOfUsePeriods, Dictionary<String, Dictionary<TimeOfUseMeasures, String>>> DictMapping_Periods =
            new Dictionary<TimeOfUsePeriods, Dictionary<string, Dictionary<TimeOfUseMeasures, string>>>() { { TimeOfUsePeriods.Current, DictMapping_P2 }, { TimeOfUsePeriods.Last, DictMapping_P1 } };

        /// <summary>
        /// Flattens every register name of both periods and all three rates, giving 2 × 3 × 6 = 36
        /// names. doDownload loads all of them before any value is read.
        /// </summary>
        private static readonly String[] allRegNames = DictMapping_Periods.SelectMany(o => o.Value).SelectMany(o => o.Value).Select(o => o.Value).ToArray();

        /// <summary>
        /// Returns the measure as a converted float. It returns null when the Definition does not
        /// list the measure, when no register name is mapped for the column's period, rate and
        /// measure, or when the register holds no value.
        /// </summary>
        private Object FetchMeasure(Meter e, DownloadColumns column, TimeOfUseMeasures msr)
        {
            if (this.Definition.AvailableMeasures.Contains(msr))
                try
                {
                    int? regVal = e.Registers[DictMapping_Periods[column.Period][column.Rate][msr]].Value;
                    // A null int? boxes to a plain null, so a register without a value reaches the
                    // row as null.
                    if (!regVal.HasValue)
                        return regVal;

                    // Only float-typed measures are converted. Any other type throws
                    // NotSupportedException, which is not caught here and makes Download return
                    // null for the whole row.
                    if (msr.GetAssociatedType() == typeof(float))
                        return DataConversionHub.HexToFloat(regVal);
                    throw new NotSupportedException();
                }
                catch (KeyNotFoundException)
                {
                    return null;
                }
            else return null;
        }

        /// <summary>
        /// Any exception from doDownload, including a failed register load or an unsupported
        /// measure type, is written to the console and turns into a null result instead of a
        /// partial row.
        /// </summary>
        public object[] Download(Meter e, DownloadConfig cfg)
        {
            try
            {
                return doDownload(e, cfg);
            }
            catch (Exception ex)
            {
                Console.WriteLine("BRAVAZO TOUDownload exception: {0}", ex);
                return null;
            }

        }

        /// <summary>
        /// Packs the flags into an int with index i as bit i, so {true, false, true} gives 1 + 4 =
        /// 5. An empty array gives 0.
        /// </summary>
        private int BoolArrayToInt(bool[] Array) {
            int n = 0;
            for (int i = 0; i < Array.Length; i++)
            {
                if (Array[i])
                    n += (int)Math.Pow(2, i);
            }

            return n;
        }




        /// <summary>
        /// Builds the row with all measure values first, in column then measure order, followed by
        /// the info columns. Definition must be set beforehand, since FetchMeasure reads its
        /// AvailableMeasures.
        /// </summary>
        public object[] doDownload(Meter e, DownloadConfig cfg)
        {
            var allRegs = allRegNames.Select(o => e.Registers[o]).ToArray();
            // The 36 registers are loaded in two calls of 18 each. Because of &&, the second half
            // is skipped when the first fails, and either failure throws, so Download returns
            // null.
            if (!(e.Protocol.LoadRegisters(allRegs.Take(allRegs.Count() / 2).ToArray()) &&
                  e.Protocol.LoadRegisters(allRegs.Skip(allRegs.Count() / 2).ToArray())))
                throw new InvalidProgramException();


            int infoColsCnt = cfg.InfoColumns.Count;
            int measColsCnt = cfg.MeasureColumns.Sum(o => o.Measures.Count);

            Object[] ret = new object[infoColsCnt + measColsCnt];

            int i = 0;
            var measColsMerged = cfg.MeasureColumns.GetEnumerator();
            if (measColsMerged.MoveNext())
            {
                var cmsr = measColsMerged.Current.Measures.GetEnumerator();

                for (int j = 0; j < measColsCnt; j++)
                {
                    // When the current column's measures run out, the loop moves to the next
                    // column and takes its first measure. For example, column A with 2 measures
                    // and column B with 1 give A0, A1, B0 at j = 0, 1, 2. This relies on the next
                    // column having at least one measure, as only one MoveNext follows the switch.
                    if (!cmsr.MoveNext())
                    {
                        measColsMerged.MoveNext();
                        cmsr = measColsMerged.Current.Measures.GetEnumerator();
                        cmsr.MoveNext();
                    }

                    var cc = measColsMerged.Current;
                    var cm = cmsr.Current;
                    Object o = FetchMeasure(e, cc, cm);

                    ret[j + i] = o;
                }
            }

            // Info values start right after the last measure value, so ret holds measures at 0 to
            // measColsCnt-1 and info columns after them.
            i = measColsCnt;
            for (int j = 0; j < infoColsCnt; j++)
            {
                var ci = cfg.InfoColumns[j];
                object o = null;
                switch(ci)
                {
                    case TimeOfUseInformations.StatusDevice:
                        // Asks the protocol for its exception flags at the meter's address cast to
                        // a byte, then packs the returned bool array into an int.
                        o = BoolArrayToInt(((bool[])e.Protocol.RunFunction("GetExceptionFlags", (byte)e.Protocol.Address)));
                        break;
                    case TimeOfUseInformations.StatusTOU:
                        var touReg = e.Registers["TouStatus"];
                        if (e.Protocol.LoadRegisters(new[] { touReg }))
                        {
                            int? touVal = touReg.Value;
                            // Keeps only bits 4 to 6 of the status register, so 0xF5 gives 0x70 &
                            // 0xF5 = 0x70. A failed load or an empty register leaves the value
                            // null.
                            if (touVal.HasValue)
                                o = 0x70 & touVal.Value;
                        }
                        break;
                    // Info columns without a case here stay null in the row.
                    default:
                        break;
                }
                ret[j + i] = o;
            }

            return ret;

        }

        /// <summary>
        /// Checks only that each measure column's rate is P, FPc or FPi. P1 and P2 share these
        /// keys, so checking P1 covers both. Periods and measures are not checked, and an empty
        /// column list passes.
        /// </summary>
        public bool CheckConfig(Meter e, DownloadConfig cfg)
        {
            foreach (var o in cfg.MeasureColumns)
            {
                if (!DictMapping_P1.Keys.Contains(o.Rate))
                    return false;
            }
            return true;
        }

        public DownloadDefinition Definition { get; set; }

        public ITimeOfuseHandler TimeOfUseHandler { get; set; }

        public List<Instantanea.Grupo> LoadMonitorableGroups()
        {
            throw new NotSupportedException();
        }
    }
}
