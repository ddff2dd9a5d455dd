/*
 * Holds one measured quantity as a set of three headers, one per value type (min, max, average),
 * plus the tables that give such sets a display name. ChartLogic builds the sets by calling
 * trytoAdd with each header that VerifyEqualityBetweenHeaders matches against a set's getNotNull
 * representative, then hands the list to FinalizeList, which keeps full sets and names them from
 * dicObservationName. Each slot is filled at most once: the first header of a value type wins and
 * later ones are ignored. Both dictionaries are static and are built once, when the class is first
 * used.
 */
using DorroVik;
using DorroVik.Log;
using System.Collections.Generic;
using Header = DorroVik.Log.Header;

namespace PluginStatisticalAnalysis
{
    internal class CompleteHeaders
    {
        /// <summary>
        /// Filled by trytoAdd; each slot stays null until a header of the matching value type
        /// arrives and is never replaced afterwards.
        /// </summary>
        public Header min;
        public Header max;
        public Header avg;
        /// <summary>
        /// Empty until FinalizeList sets it to the looked-up display text;
        /// ChartLogic.GetHeaderNames reads it.
        /// </summary>
        public string name;

        /// <summary>
        /// A new set is empty, so getNotNull returns null for it until trytoAdd stores something.
        /// </summary>
        public CompleteHeaders()
        {
            min = null;
            max = null;
            avg = null;
            name = "";
        }

        /// <summary>
        /// Keeps only complete sets. The display name is looked up by the raw name of the min
        /// header, so a complete set whose min name is not a key in dicObservationName is
        /// skipped.
        /// </summary>
        public static List<CompleteHeaders> FinalizeList(List<CompleteHeaders> myL)
        {
            List<CompleteHeaders> auxL = new List<CompleteHeaders>();
            // Sets with any empty slot are dropped, including sets left fully empty because their
            // only header had a value type other than NONE, MIN or MAX.
            foreach (CompleteHeaders item in myL)
            {
                // Example: a set holding AvgIa, MinIa and MaxIa passes, is looked up by "MinIa"
                // and kept with the phase A current text; a set holding only AvgIa is dropped.
                if (item.avg != null && item.min != null && item.max != null)
                {
                    string displayName;
                    // Only the min header's name is looked up, so the Max and Avg keys of
                    // dicObservationName are not consulted here; an unknown name skips the set
                    // instead of throwing as the indexer would.
                    if (!dicObservationName.TryGetValue(item.min.Name, out displayName))
                    {
                        continue;
                    }
                    item.name = displayName;
                    // The name is assigned before this check, so dropped sets still carry the
                    // looked-up text. Entries whose value is the literal "False", such as MinLCa,
                    // are dropped; entries built as StringLocalizavel("False") are dropped only if
                    // the localizer returns that same text.
                    if (item.name != "False") //Use for validation purpose
                    {
                        auxL.Add(item);
                    }
                }
            }

            // The input order is kept, so sets appear in the order in which AllHeaders created
            // them.
            return auxL;
        }

        /// <summary>
        /// Stores the header only into an empty slot and reports whether it did; a filled slot is
        /// kept as it is and false is returned.
        /// </summary>
        public bool setMin(Header m)
        {
            if (this.min == null)
            {
                this.min = m;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same first-wins rule as setMin, applied to the max slot.
        /// </summary>
        public bool setMax(Header m)
        {
            if (this.max == null)
            {
                this.max = m;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Routes a header by its value type: NONE (no value type) goes to avg, MIN to min, MAX to max.
        /// Any other type, or a filled slot, is ignored. Always returns true, even when nothing was
        /// stored.
        /// </summary>
        public bool trytoAdd(Header m)
        {
            // The three checks are separate ifs, but a header has one value type, so at most one
            // slot changes per call. The null checks repeat those inside the setters, which is why
            // their return values can be ignored here.
            if (m.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_NONE && this.avg == null)
            {
                this.setAvg(m);
            }
            if (m.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_MIN && this.min == null)
            {
                this.setMin(m);
            }
            if (m.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_MAX && this.max == null)
            {
                this.setMax(m);
            }
            return true;
        }



        /// <summary>
        /// Same first-wins rule as setMin, applied to the average slot, which takes headers with no
        /// value type.
        /// </summary>
        public bool setAvg(Header m)
        {
            if (this.avg == null)
            {
                this.avg = m;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Maps raw header names to display text. FinalizeList reads only the key of each set's min
        /// header, such as "MinVaN", "FreqMin" or "FlickerPinstMinVan"; the Min, Max and Avg keys
        /// of one quantity share a value. Some values are literal text that bypasses the localizer,
        /// and the "False" values mark quantities to drop. The collection initializer calls Add for
        /// each entry, so a repeated key would throw while the class is being initialized.
        /// </summary>
        public static Dictionary<string, string> dicObservationName = new Dictionary<string, string>()
        {
            //A phase Tension
                {"MinVaN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseA")},
                {"MaxVaN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseA")},
                {"AvgVaN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseA")},
            //B phase Tension
                {"MinVbN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseB")},
                {"MaxVbN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseB")},
                {"AvgVbN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseB")},
            //C phase Tension
                {"MinVcN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseC")},
                {"MaxVcN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseC")},
                {"AvgVcN", Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseC")},
            //Line A Tension
                {"MinUab", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaA")},
                {"MaxUab", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaA")},
                {"AvgUab", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaA")},
            //Line B Tension
                {"MinUbc", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaB")},
                {"MaxUbc", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaB")},
                {"AvgUbc", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaB")},
            //Line C Tension
                {"MinUca", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaC")},
                {"MaxUca", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaC")},
                {"AvgUca", Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaC")},
            //A phase Current
                {"MinIa", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseA")},
                {"MaxIa", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseA")},
                {"AvgIa", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseA")},
            //B phase Current
                {"MinIb", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseB")},
                {"MaxIb", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseB")},
                {"AvgIb", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseB")},
            //C phase Current
                {"MinIc", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseC")},
                {"MaxIc", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseC")},
                {"AvgIc", Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseC")},
            //PowerFactors a
                {"MinPFa", Utils.StringLocalizavel("False")},
                {"MaxPFa", Utils.StringLocalizavel("False")},
                {"AvgPFa", Utils.StringLocalizavel("False")},
            //PowerFactor b
                {"MinPFb", Utils.StringLocalizavel("False")},
                {"MaxPFb", Utils.StringLocalizavel("False")},
                {"AvgPFb", Utils.StringLocalizavel("False")},
            //PowerFactor c
                {"MinPFc", Utils.StringLocalizavel("False")},
                {"MaxPFc", Utils.StringLocalizavel("False")},
                {"AvgPFc", Utils.StringLocalizavel("False")},
             //Lower A Char
                {"MinLCa", "False"},
                {"MaxLCa", "False"},
                {"AvgLCa", "False"},
            //Lower B Char
                {"MinLCb", "False"},
                {"MaxLCb", "False"},
                {"AvgLCb", "False"},
            //Lower C Char
                {"MinLCc", "False"},
                {"MaxLCc", "False"},
                {"AvgLCc", "False"},
           //Frequencies
                {"FreqMin", Utils.StringLocalizavel("INSTANTANEA_Frequencia")},
                {"FreqMax", Utils.StringLocalizavel("INSTANTANEA_Frequencia")},
                {"FreqAvg", Utils.StringLocalizavel("INSTANTANEA_Frequencia")},
           //Sag Dip unbalances
                {"UnbMinNeg", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqNegativa")},
                {"UnbMinZero", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqZero")},
                {"UnbMaxNeg", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqNegativa")},
                {"UnbMaxZero", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqZero")},
                {"UnbAvgNeg", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqNegativa")},
                {"UnbAvgZero", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqZero")},
          //Flicker PinsA
                {"FlickerPinstAvgVan", Utils.StringLocalizavel("INSTANTANEAS_PinstA")},
                {"FlickerPinstMaxVan", Utils.StringLocalizavel("INSTANTANEAS_PinstA")},
                {"FlickerPinstMinVan", Utils.StringLocalizavel("INSTANTANEAS_PinstA")},
            //Flicker PinstB
                {"FlickerPinstAvgVbn", Utils.StringLocalizavel("INSTANTANEAS_PinstB")},
                {"FlickerPinstMaxVbn", Utils.StringLocalizavel("INSTANTANEAS_PinstB")},
                {"FlickerPinstMinVbn", Utils.StringLocalizavel("INSTANTANEAS_PinstB")},
            //Flicker PinstC
                {"FlickerPinstAvgVcn", Utils.StringLocalizavel("INSTANTANEAS_PinstC")},
                {"FlickerPinstMaxVcn", Utils.StringLocalizavel("INSTANTANEAS_PinstC")},
                {"FlickerPinstMinVcn", Utils.StringLocalizavel("INSTANTANEAS_PinstC")},
            //Flicker Pinst Average
                {"FlickerPinstMinVavg", Utils.StringLocalizavel("INSTANTANEAS_STA_PinstAvg")},
                {"FlickerPinstMaxVavg", Utils.StringLocalizavel("INSTANTANEAS_STA_PinstAvg")},
                {"FlickerPinstAvgVavg", Utils.StringLocalizavel("INSTANTANEAS_STA_PinstAvg")},
            //Flick Line AB
                {"FlickerPinstMinUab", "PInst Tensão de Linha AB"},
                {"FlickerPinstMaxUab", "PInst Tensão de Linha AB"},
                {"FlickerPinstAvgUab", "PInst Tensão de Linha AB"},
            //Flick Line BC
                {"FlickerPinstMinUbc", "PInst Tensão de Linha BC"},
                {"FlickerPinstMaxUbc", "PInst Tensão de Linha BC"},
                {"FlickerPinstAvgUbc", "PInst Tensão de Linha BC"},
            //Flick Line CA
                {"FlickerPinstMinUca", "PInst Tensão de Linha CA"},
                {"FlickerPinstMaxUca", "PInst Tensão de Linha CA"},
                {"FlickerPinstAvgUca", "PInst Tensão de Linha CA"},
            //Flick Line Avg
                {"FlickerPinstMinUavg", "PInst Tensão de Linha Média"},
                {"FlickerPinstMaxUavg", "PInst Tensão de Linha Média"},
                {"FlickerPinstAvgUavg", "PInst Tensão de Linha Média"}
        };

        /// <summary>
        /// Holds two kinds of keys. For voltages and currents, localized display text maps back to
        /// the short quantity name, e.g. the phase A voltage text to "VaN". For the other
        /// quantities, raw header names map to display text as in dicObservationName, but power
        /// factor, characteristic and some flicker entries have different values. Because the first
        /// keys are localized strings, two of them localizing to the same text would make Add throw
        /// during class initialization.
        /// </summary>
        public static Dictionary<string, string> dicReverseObservationName = new Dictionary<string, string>()
        {
            //A phase Tension
                {Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseA"), "VaN"},
            //B phase Tension
                {Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseB"), "VbN"},
            //C phase Tension
                {Utils.StringLocalizavel("INSTANTANEAS_TensaoFaseC"), "VcN"},
            //Line A Tension
                {Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaA"), "Uab"},
            //Line B Tension
                {Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaB"), "Ubc"},
            //Line C Tension
                {Utils.StringLocalizavel("INSTANTANEAS_TensaoLinhaC"), "Uca"},
            //A phase Current
                {Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseA"), "Ia"},
            //B phase Current
                {Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseB"), "Ib"},
            //C phase Current
                {Utils.StringLocalizavel("INSTANTANEAS_CorrenteFaseC"), "Ic"},
            //PowerFactors a
                {"MinPFa", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseA")},
                {"MaxPFa", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseA")},
                {"AvgPFa", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseA")},
            //PowerFactor b
                {"MinPFb", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseB")},
                {"MaxPFb", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseB")},
                {"AvgPFb", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseB")},
            //PowerFactor c
                {"MinPFc", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseC")},
                {"MaxPFc", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseC")},
                {"AvgPFc", Utils.StringLocalizavel("INSTANTANEAS_FatorDePotenciaFaseC")},

             //Lower A Char
                {"MinLCa", @"Característica do Fator de Potência Fase A"},
                {"MaxLCa", @"Característica do Fator de Potência Fase A"},
                {"AvgLCa", @"Característica do Fator de Potência Fase A"},
            //Lower B Char
                {"MinLCb", @"Característica do Fator de Potência Fase B"},
                {"MaxLCb", @"Característica do Fator de Potência Fase B"},
                {"AvgLCb", @"Característica do Fator de Potência Fase B"},
            //Lower C Char
                {"MinLCc", @"Característica do Fator de Potência Fase C"},
                {"MaxLCc", @"Característica do Fator de Potência Fase C"},
                {"AvgLCc", @"Característica do Fator de Potência Fase C"},
           //Frequencies
                {"FreqMin", Utils.StringLocalizavel("INSTANTANEA_Frequencia")},
                {"FreqMax", Utils.StringLocalizavel("INSTANTANEA_Frequencia")},
                {"FreqAvg", Utils.StringLocalizavel("INSTANTANEA_Frequencia")},
           //Sag Dip unbalances
                {"UnbMinNeg", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqNegativa")},
                {"UnbMinZero", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqZero")},
                {"UnbMaxNeg", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqNegativa")},
                {"UnbMaxZero", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqZero")},
                {"UnbAvgNeg", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqNegativa")},
                {"UnbAvgZero", Utils.StringLocalizavel("INSTANTANEAS_DeseqTensaoSeqZero")},
          //Flicker PinsA
                {"FlickerPinstAvgVan", Utils.StringLocalizavel("INSTANTANEAS_PinstA")},
                {"FlickerPinstMaxVan", Utils.StringLocalizavel("INSTANTANEAS_PinstA")},
                {"FlickerPinstMinVan", Utils.StringLocalizavel("INSTANTANEAS_PinstA")},
            //Flicker PinstB
                {"FlickerPinstAvgVbn", Utils.StringLocalizavel("INSTANTANEAS_PinstB")},
                {"FlickerPinstMaxVbn", Utils.StringLocalizavel("INSTANTANEAS_PinstB")},
                {"FlickerPinstMinVbn", Utils.StringLocalizavel("INSTANTANEAS_PinstB")},
            //Flicker PinstC
                {"FlickerPinstAvgVcn", Utils.StringLocalizavel("INSTANTANEAS_PinstC")},
                {"FlickerPinstMaxVcn", Utils.StringLocalizavel("INSTANTANEAS_PinstC")},
                {"FlickerPinstMinVcn", Utils.StringLocalizavel("INSTANTANEAS_PinstC")},
            //Flicker Pinst Average
                {"FlickerPinstMinVavg", "Nao sei o nome"},
                {"FlickerPinstMaxVavg", "Nao sei o nome"},
                {"FlickerPinstAvgVavg", "Nao sei o nome"},
            //Flick Line AB
                {"FlickerPinstMinUab", "Nao sei o nome"},
                {"FlickerPinstMaxUab", "Nao sei o nome"},
                {"FlickerPinstAvgUab", "Nao sei o nome"},
            //Flick Line BC
                {"FlickerPinstMinUbc", "Nao sei o nome"},
                {"FlickerPinstMaxUbc", "Nao sei o nome"},
                {"FlickerPinstAvgUbc", "Nao sei o nome"},
            //Flick Line CA
                {"FlickerPinstMinUca", "Nao sei o nome"},
                {"FlickerPinstMaxca", "Nao sei o nome"},
                {"FlickerPinstAvgUca", "Nao sei o nome"},
            //Flick Line Avg
                {"FlickerPinstMinUavg", "Nao sei o nome"},
                {"FlickerPinstMaxUavg", "Nao sei o nome"},
                {"FlickerPinstAvgUavg", "Nao sei o nome"}
        };
        /// <summary>
        /// Picks the header that stands for the set in comparisons: max first, then min, then
        /// average, and null for an empty set. Every stored header matched the set's representative
        /// on all compared attributes, so any of them carries the same attributes.
        /// </summary>
        public Header getNotNull()
        {
            if(this.max != null)
            {
                return this.max;
            }
            if (this.min != null)
            {
                return this.min;
            }
            if (this.avg != null)
            {
                return this.avg;
            }
            return null;
        }
        /// <summary>
        /// Treats two headers as the same quantity when nine descriptive attributes match. Name and
        /// ValueType are not compared, which lets MinVaN, MaxVaN and AvgVaN fall into one set. A
        /// null on either side never matches, so an empty set's null representative attracts no
        /// header.
        /// </summary>
        public static bool VerifyEqualityBetweenHeaders(Header a, Header b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            // One differing attribute is enough to put headers in separate sets. Two quantities
            // with identical attributes share one set, and the later header of each value type is
            // ignored by the first-wins slots.
            if (a.PhysicalType != b.PhysicalType ||
                a.QuantityCharacteristic != b.QuantityCharacteristic ||
                a.QuantityUnit != b.QuantityUnit ||
                a.StorageMethod != b.StorageMethod ||
                a.QuantityType != b.QuantityType ||
                a.QuantityMeasured != b.QuantityMeasured ||
                a.Phase != b.Phase ||
                a.ChannelFrequency != b.ChannelFrequency ||
                a.GreekPrefix != b.GreekPrefix)
            {
                return false;
            }
            return true;
        }
    }
}
