/*
 * Computes summary statistics for a SuperBlob's measurement data. The constructor loads quantity
 * groups in a fixed order. For each group, GetHeaders selects the matching observation type on the
 * blob, builds header names from _headerByGroups, and looks those names up on the current
 * observation. It uses average-named headers when the blob's first observation has average series.
 * LoadGroup then reads each header's float series with the tsNow timestamps and appends a
 * StatisticValue with the average and the three lowest and three highest values, each with its
 * timestamp. Quantities is therefore ordered by group load order and, within a group, by base name
 * order.
 */
using DorroVik.Data;
using DorroVik.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Reports
{
    using Header = DorroVik.Log.Header;

    public class DigestLogic
    {
        public SuperBlob DataSource
        {
            get; private set;
        }
        public List<StatisticValue> Quantities
        {
            get; private set;
        } = new List<StatisticValue>();

        private Dictionary<string, string> _headerLabels = new Dictionary<string, string>()
        {
            { "AvgVaN", "Fase A" },
            { "AvgVbN", "Fase B" },
            { "AvgVcN", "Fase C" },
            { "AvgUab", "Linha AB" },
            { "AvgUbc", "Linha BC" },
            { "AvgUca", "Linha CA" },

            { "AvgIa", "Fase A" },
            { "AvgIb", "Fase B" },
            { "AvgIc", "Fase C" },

            { "AvgPFa", "Fase A" },
            { "AvgPFb", "Fase B" },
            { "AvgPFc", "Fase C" },

            { "Pavg", "Ativa" },
            { "Qavg", "Reativa" },
            { "Savg", "Aparente" },

            { "Ph", "Total" },
            { "Phfwd", "Direta" },
            { "Phrev", "Reversa" },
            { "Qh", "Total" },
            { "Sh", "Total" },

            { "THDVaAvg", "Todas Componentes Fase A" },
            { "THDVbAvg", "Todas Componentes Fase B" },
            { "THDVcAvg", "Todas Componentes Fase C" },

            { "THDeVaAvg", "Componentes Pares Fase A" },
            { "THDeVbAvg", "Componentes Pares Fase B" },
            { "THDeVcAvg", "Componentes Pares Fase C" },

            { "THDoVaAvg", "Componentes Ímpares Fase A" },
            { "THDoVbAvg", "Componentes Ímpares Fase B" },
            { "THDoVcAvg", "Componentes Ímpares Fase C" },

            { "THD3VaAvg", "Componentes Múltiplas de 3 Fase A" },
            { "THD3VbAvg", "Componentes Múltiplas de 3 Fase B" },
            { "THD3VcAvg", "Componentes Múltiplas de 3 Fase C" },


        };


        /// <summary>
        /// Each StatisticValue is tagged with one of these values; DigestReportView groups by the
        /// tag and looks up TitleByGroup with it.
        /// </summary>
        public enum QuantityGroup
        {
            Voltage,
            Current,
            PowerFactor,
            Power,
            Energy,
            Frequency,
            Harmonics,
            Flicker,
            Unbalance
        }
        /// <summary>
        /// Base header names for each group. The Harmonics and Unbalance entries contain a {0}
        /// placeholder that String.Format fills in. GetHeadersFullname adds "avg" before or after
        /// the other names. Energy and Flicker names are used exactly as they stand.
        /// </summary>
        private Dictionary<QuantityGroup, string[]> _headerByGroups = new Dictionary<QuantityGroup, string[]>()
        {
            {QuantityGroup.Voltage, new string[] { "Van", "Vbn", "Vcn", "Uab", "Ubc", "Uca" } },
            {QuantityGroup.Current, new string[] { "Ia", "Ib", "Ic" } },
            {QuantityGroup.PowerFactor, new string[] { "PFa", "PFb", "PFc" } },
            {QuantityGroup.Power, new string[] { "P", "Q", "S" } },
            {QuantityGroup.Energy, new string[] { "Ph", "Phfwd", "Phrev", "Qh", "Qhfwdi", "Qhrevi", "Qhfwdc", "Qhrevc", "Sh" } },
            {QuantityGroup.Frequency, new string[] { "Freq" } },
            {QuantityGroup.Harmonics, new string[] { "THD{0}Va", "THD{0}Vb", "THD{0}Vc" } },
            {QuantityGroup.Flicker, new string[] { "FlickerPstVan", "FlickerPstVbn", "FlickerPstVcn" } },
            {QuantityGroup.Unbalance, new string[] { "Unb{0}Zero", "Unb{0}Neg", "IUnb{0}Zero", "IUnb{0}Neg" } }

        };

        /// <summary>
        /// DigestReportView indexes this dictionary with each StatisticValue's Group, so every
        /// group that can reach Quantities needs an entry here.
        /// </summary>
        public Dictionary<QuantityGroup, string> TitleByGroup = new Dictionary<QuantityGroup, string>()
        {
            { QuantityGroup.Voltage, "Tensão" },
            { QuantityGroup.Current, "Corrente" },
            { QuantityGroup.PowerFactor, "Fator de Potência" },
            { QuantityGroup.Power, "Potência" },
            { QuantityGroup.Energy, "Energia" },
            { QuantityGroup.Frequency, "Frequência" },
            { QuantityGroup.Harmonics, "Harmônicos" },
            { QuantityGroup.Flicker, "Flutuação de Tensão" },
            { QuantityGroup.Unbalance, "Desequilíbrio" },

        };

        /// <summary>
        /// The order of these calls sets the order of Quantities, and so the order of the summaries
        /// and pages built from it. Power and Energy are not loaded.
        /// </summary>
        public DigestLogic(SuperBlob blob)
        {
            DataSource = blob;

            LoadGroup(QuantityGroup.Voltage);
            LoadGroup(QuantityGroup.Current);
            LoadGroup(QuantityGroup.Frequency);
            LoadGroup(QuantityGroup.PowerFactor);
            LoadGroup(QuantityGroup.Harmonics);
            LoadGroup(QuantityGroup.Unbalance);
            LoadGroup(QuantityGroup.Flicker);
        }

        /// <summary>
        /// GetHeaders returns null when the group's observation type cannot be selected, and the
        /// group is then skipped. The returned query is deferred, so GetHeaderByName runs for each
        /// name only while the loop enumerates it, which is after the tsNow series has been read.
        /// </summary>
        private void LoadGroup(QuantityGroup group)
        {
            var hdrs = GetHeaders(group, HasStatistics());
            if(hdrs != null)
            {
                var timestamps = GetData<DateTime>(GetHeaderByName("tsNow"));
                foreach(var h in hdrs)
                {
                    // Values and timestamps are matched by position, so the header's series and
                    // the tsNow series must line up index by index.
                    this.Quantities.Add(CreateStatistics(h, GetData<float>(h), timestamps, group));
                }
            }
            
        }

        /// <summary>
        /// isAverage chooses the "avg" text, and each group's mode decides where that text goes.
        /// With averages, Voltage gives "avgVan", Frequency gives "Freqavg", and Unbalance turns
        /// "Unb{0}Zero" into "UnbavgZero". Without averages, the same three give "Van", "Freq" and
        /// "UnbZero". Energy and Flicker ignore isAverage.
        /// </summary>
        private IEnumerable<Header> GetHeaders(QuantityGroup group, bool isAverage)
        {
            string prefix = isAverage ? "avg" : "";

            switch (group)
            {
                case QuantityGroup.Voltage:
                    // Select is called before any name is resolved, and GetHeaderByName reads from
                    // GetCurrentObservation, so the lookups go to the observation that is current
                    // after the call.
                    if (DataSource.Select(ObservationType.Measures))
                        return GetHeadersFullname(group, prefix, FindStatisticsHeadersMode.Prefix).Select(x => GetHeaderByName(x));
                    break;
                case QuantityGroup.Current:
                    if (DataSource.Select(ObservationType.Measures))
                        return GetHeadersFullname(group, prefix, FindStatisticsHeadersMode.Prefix).Select(x => GetHeaderByName(x));
                    break;
                case QuantityGroup.PowerFactor:
                    if (DataSource.Select(ObservationType.Measures))
                        return GetHeadersFullname(group, prefix, FindStatisticsHeadersMode.Prefix).Select(x => GetHeaderByName(x));
                    break;
                case QuantityGroup.Frequency:
                    if (DataSource.Select(ObservationType.Measures))
                        return GetHeadersFullname(group, prefix, FindStatisticsHeadersMode.Suffix).Select(x => GetHeaderByName(x));
                    break;
                case QuantityGroup.Power:
                    if (DataSource.Select(ObservationType.Measures))
                        return GetHeadersFullname(group, prefix, FindStatisticsHeadersMode.Suffix).Select(x => GetHeaderByName(x));
                    break;
                case QuantityGroup.Harmonics:
                    // Harmonic names first get the suffix ("THD{0}Va" becomes "THD{0}Vaavg") and
                    // are then expanded by GetAllTHDNames.
                    if (DataSource.Select(ObservationType.Harmonics))
                        return GetAllTHDNames(GetHeadersFullname(group, prefix, FindStatisticsHeadersMode.Suffix)).Select(x => GetHeaderByName(x));
                    break;
                case QuantityGroup.Energy:
                    if (DataSource.Select(ObservationType.Measures))
                        return _headerByGroups[group].Select(x => GetHeaderByName(x));
                    break;
                case QuantityGroup.Flicker:
                    if (DataSource.Select(ObservationType.Flicker))
                        return _headerByGroups[group].Select(x => GetHeaderByName(x));
                    break;
                case QuantityGroup.Unbalance:
                    if (DataSource.Select(ObservationType.Unbalance))
                        return GetHeadersFullname(group, prefix, FindStatisticsHeadersMode.Infix).Select(x => GetHeaderByName(x));
                    break;
            }

            return null;
        }

        /// <summary>
        /// Only the blob's first observation is checked, for any header whose ValueType is the
        /// average series type.
        /// </summary>
        private bool HasStatistics()
        {
           return DataSource.Observations.First().Headers.Any(x => x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG);
        }
        private Header GetFirstHeader(Func<Header, bool> predicate)
        {
            return DataSource.GetCurrentObservation().Headers.First(predicate);
        }
        private Header GetHeaderByName(string name)
        {
            return DataSource.GetCurrentObservation().GetHeaderByName(name);
        }
        private IEnumerable<Header> GetHeaders(Func<Header, bool> predicate)
        {
            return DataSource.GetCurrentObservation().Headers.Where(predicate);
        }
             
        /// <summary>
        /// Enumerable.Average throws InvalidOperationException on an empty series, so each loaded
        /// header needs at least one value. Group is nullable, but LoadGroup always passes one.
        /// </summary>
        private StatisticValue CreateStatistics(Header header, IEnumerable<float> values, IEnumerable<DateTime> timestamps, QuantityGroup ?group = null)
        {
            return new StatisticValue()
            {
                Name = header.Label,
                Average = values.Average(),
                Minimums = new List<Tuple<float, DateTime>>(GetTuple(values, timestamps, true)),
                Maximums = new List<Tuple<float, DateTime>>(GetTuple(values, timestamps, false)),
                Group = group
            };
        }

        /// <summary>
        /// Takes up to three extreme values, smallest first when orderAscending is true and largest
        /// first otherwise. A series with fewer than three values gives fewer tuples. Values and
        /// dates are paired by index.
        /// </summary>
        private IEnumerable<Tuple<float, DateTime>> GetTuple(IEnumerable<float> original, IEnumerable<DateTime> timestamps, bool orderAscending)
        {
            var ordered = orderAscending ? original.OrderBy(x => x).Take(3) : original.OrderByDescending(x => x).Take(3);
            var dates = ValuesAt(ordered, original.ToList(), timestamps);

            var ret = new List<Tuple<float, DateTime>>();
            for(int i = 0; i < ordered.Count(); i++)
            {
                ret.Add(new Tuple<float, DateTime>(ordered.ElementAt(i), dates.ElementAt(i)));
            }
            return ret;
        }

        /// <summary>
        /// Each value's timestamp is found through IndexOf, which returns the first matching
        /// position. For values [5, 2, 8, 2] in ascending order, ordered is 2, 2, 5. Both 2s
        /// resolve to index 1, so the two minimums carry the same timestamp.
        /// </summary>
        private IEnumerable<DateTime> ValuesAt(IEnumerable<float> ordered, List<float> original, IEnumerable<DateTime> timestamps)
        {
            var ret = new List<DateTime>();
            foreach(var val in ordered)
            {
                ret.Add(timestamps.ElementAt(original.IndexOf(val)));
            }
            return ret;
        }

        /// <summary>
        /// Builds one full name for each base name, keeping the same order. Prefix puts the
        /// additional text in front, Suffix puts it after, and Infix puts it in place of {0}.
        /// </summary>
        private IEnumerable<string> GetHeadersFullname(QuantityGroup group, string additional, FindStatisticsHeadersMode mode)
        {
            List<string> ret = new List<string>();
            foreach(var h in _headerByGroups[group])
            {
                if(mode == FindStatisticsHeadersMode.Prefix)
                    ret.Add(additional + h);
                else if(mode == FindStatisticsHeadersMode.Infix)
                    ret.Add(String.Format(h, additional));
                else if(mode == FindStatisticsHeadersMode.Suffix)
                    ret.Add(h + additional);
            }

            return ret;
        }

        /// <summary>
        /// Fills the {0} placeholder with "", "e", "o" and "3", grouped by variant. Three phase
        /// names give twelve names: all phases with "" first, then all with "e", and so on. For
        /// example, "THD{0}Vaavg" yields "THDVaavg", "THDeVaavg", "THDoVaavg" and "THD3Vaavg".
        /// </summary>
        private IEnumerable<string> GetAllTHDNames(IEnumerable<string> headerNames)
        {
            var ret = new List<string>();
            var names = new List<string>() { "", "e", "o", "3" };
            foreach(var begin in names)
            {
                foreach(var hdr in headerNames)
                {
                    ret.Add(String.Format(hdr, begin));
                }
            }

            return ret;
            
        }

        /// <summary>
        /// Reads every stored object for the header from the current observation and casts each one
        /// to T, so each stored object must be castable to T.
        /// </summary>
        private IEnumerable<T> GetData<T>(Header header)
        {
            return DataSource.GetCurrentObservation().GetAllObjects(header).ConvertAll(x => (T)x);
        }

    }
}
