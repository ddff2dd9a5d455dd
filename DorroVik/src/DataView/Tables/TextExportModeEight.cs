/*
 * Builds a text export of the table in a fixed layout: an optional banner with device and
 * observation details, one title row whose titles come from a fixed name-to-title map, then one
 * line per data row. ExportToTxt keeps only the visible columns named in the map. FilterHeaders
 * then narrows them to averaged, minimum, maximum, time, status, power and energy columns. For
 * voltage, current, power and frequency it falls back to instantaneous values when no averaged
 * column of that kind is left. GetRow writes each kept column and makes power factor values
 * negative when the matching characteristic column holds IND.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorroVik;
using System.Data;
using DorroVik.Data;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using DorroVik.MemoriaMassa;
using DorroVik.Log;

namespace DorroVik.DataView.Tables
{
    using Header = DorroVik.Log.Header;

    public class TextExportModeEight : TextExportModeAny
    {
        /// <summary>
        /// Maps column names to the titles in the title row. The averaged and instantaneous forms
        /// of a quantity share one title, so the titles read the same whichever form FilterHeaders
        /// keeps. A column whose name is not a key here never reaches the export, and "tsNow" maps
        /// to two tab-joined titles for date and time.
        /// </summary>
        private Dictionary<string, string> _formatHeaders = new Dictionary<string, string>
        {
            {"tsNow", "DATA\tHORA"},
            {"Van", "V1"},
            {"Vbn", "V2"},
            {"Vcn", "V3"},
            {"AvgVaN", "V1"},
            {"AvgVbN", "V2"},
            {"AvgVcN", "V3"},
            {"Uab", "V12"},
            {"Ubc", "V23"},
            {"Uca", "V31"},
            {"AvgUab", "V12"},
            {"AvgUbc", "V23"},
            {"AvgUca", "V31"},
            {"AvgIa", "I1"},
            {"AvgIb", "I2"},
            {"AvgIc", "I3"},
            {"Ia", "I1"},
            {"Ib", "I2"},
            {"Ic", "I3"},
            {"Pan", "KW1"},
            {"Pbn", "KW2"},
            {"Pcn", "KW3"},
            {"PanAvg", "KW1"},
            {"PbnAvg", "KW2"},
            {"PcnAvg", "KW3"},
            {"QanAvg", "KVAR1"},
            {"QbnAvg", "KVAR2"},
            {"QcnAvg", "KVAR3"},
            {"Qan", "KVAR1"},
            {"Qbn", "KVAR2"},
            {"Qcn", "KVAR3"},
            {"AvgPFa", "FP1"},
            {"AvgPFb", "FP2"},
            {"AvgPFc", "FP3"},
            {"PFa", "FP1"},
            {"PFb", "FP2"},
            {"PFc", "FP3"},
            {"SanAvg", "KVA1"},
            {"SbnAvg", "KVA2"},
            {"ScnAvg", "KVA3"},
            {"San", "KVA1"},
            {"Sbn", "KVA2"},
            {"Scn", "KVA3"},
            {"MinVaN", "V1MIN"},
            {"MinVbN", "V2MIN"},
            {"MinVcN", "V3MIN"},
            {"MaxVaN", "V1MAX"},
            {"MaxVbN", "V2MAX"},
            {"MaxVcN", "V3MAX"},
            {"MinIa", "I1MIN"},
            {"MinIb", "I2MIN"},
            {"MinIc", "I3MIN"},
            {"MaxIa", "I1MAX"},
            {"MaxIb", "I2MAX"},
            {"MaxIc", "I3MAX"},
            {"MinPFa", "FP1MIN"},
            {"MinPFb", "FP2MIN"},
            {"MinPFc", "FP3MIN"},
            {"MaxPFa", "FP1MAX"},
            {"MaxPFb", "FP2MAX"},
            {"MaxPFc", "FP3MAX"},
            {"Phfwd", "KHW_TOTAL"},
            {"Qhfwdc", "KVAR_CAP"},
            {"Qhfwdi", "KVAR_IND"},
            {"Phrev", "ENATIVAREV"},
            {"Qhrevi", "ENINDUREV"},
            {"Qhrevc", "ENCAPREV"},
            {"AvgVavg", "V_MEDIO"},
            {"AvgIavg", "I_MEDIO"},
            {"AvgPF", "FP_MEDIO"},
            {"PF", "FP_MEDIO"},
            {"Pavg", "KW_MEDIO"},
            {"P", "KW_MEDIO"},
            {"QAvg", "KVAR_MEDIO"},
            {"Q", "KVAR_MEDIO"},
            {"SAvg", "KVA_MEDIO"},
            {"S", "KVA_MEDIO"},
            {"InAvg", "I_NEUTRO"},
            {"FreqAvg", "HZ"},
            {"Freq", "HZ"},
            {"RecordValidation", "REGISTRO" }
        };

        public TextExportModeEight(TableLogic logic, char separator) : base(logic, separator)
        {
            
        }

        /// <summary>
        /// Returns the columns to export, ordered by Position. Example: if AvgVaN and an
        /// instantaneous phase voltage are both visible, only AvgVaN survives the first filter and
        /// no fallback runs. If only the instantaneous one is visible, the first filter drops it
        /// and the phase-voltage fallback adds it back.
        /// </summary>
        private List<Header> FilterHeaders(List<Header> VisibleHeaders)
        {
            // Power and energy columns pass here whatever their value type, so instantaneous power
            // is already included before the fallback loop runs.
            var resultHeaders = VisibleHeaders.Where(x => x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG ||
                                                          x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_MIN ||
                                                          x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_MAX ||
                                                          x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_TIME ||
                                                          x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_STATUS ||
                                                          x.QuantityMeasured == tagquantitymeasured.ID_QM_POWER ||
                                                          x.QuantityMeasured == tagquantitymeasured.ID_QM_ENERGY).ToList();


            // Quantities that fall back to their instantaneous (VAL) columns when no averaged
            // column of that quantity was kept.
            List<tagquantitymeasured> listQuantityTag = new List<tagquantitymeasured>();
            listQuantityTag.Add(tagquantitymeasured.ID_QM_CURRENT);
            listQuantityTag.Add(tagquantitymeasured.ID_QM_POWER);
            listQuantityTag.Add(tagquantitymeasured.ID_QM_FREQUENCY);



            // Line-to-line and phase voltages are told apart by whether the name contains "U" (Uab
            // versus Van in the map). An averaged phase voltage therefore does not suppress
            // instantaneous line voltages, and an averaged line voltage does not suppress
            // instantaneous phase voltages.
            if (!resultHeaders.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG && x.Name.Contains("U")).Any())
            {
                resultHeaders.AddRange(VisibleHeaders.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL && x.Name.Contains("U")));
            }
            if (!resultHeaders.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG && !x.Name.Contains("U")).Any())
            {
                resultHeaders.AddRange(VisibleHeaders.Where(x => x.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL && !x.Name.Contains("U")));
            }

            foreach (var quantityTag in listQuantityTag)
            {
                if (!resultHeaders.Where(x => x.QuantityMeasured == quantityTag && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_AVG).Any())
                {
                    resultHeaders.AddRange(VisibleHeaders.Where(x => x.QuantityMeasured == quantityTag && x.ValueType == tagvaluetype.ID_SERIES_VALUE_TYPE_VAL));
                }
            }

            // OrderBy restores column order after the AddRange appends. Distinct drops headers
            // added twice, such as instantaneous power columns that pass both the first filter and
            // the power fallback.
            return resultHeaders.OrderBy(x => x.Position).Distinct().ToList();

        }

        /// <summary>
        /// Output order is the optional banner (only when CSVInsertHeader is set), the title row,
        /// then one line per row of Logic.Rows, all gathered in Rows.
        /// </summary>
        public override string[] ExportToTxt()
        {
            if (Properties.Settings.Default.CSVInsertHeader)
                InsertFileHeader();

            // This name check comes first, so FilterHeaders never sees a column missing from
            // _formatHeaders.
            var visibleAndOrderedHeaders = CurrentObservation.Headers.Where(x => x.IsVisible && _formatHeaders.ContainsKey(x.Name)).OrderBy(x => x.Position).ToList();


            var filteredHeaders = FilterHeaders(visibleAndOrderedHeaders);

            Rows.Add(GetHeaderRow(filteredHeaders, _formatHeaders, SeparatorTXT));

            foreach (DataRow row in Logic.Rows)
            {
                // With TXTExportUseAllColumns set, the loop counter itself is the column position;
                // otherwise Indices must hold an entry for each kept header.
                Rows.Add(GetRow(row, filteredHeaders, Indices, Properties.Settings.Default.TXTExportUseAllColumns));
            }

            return Rows.ToArray();
        }

        /// <summary>
        /// Takes the column position from the loop counter or from indices, then looks up the
        /// header with that Position. When no header matches, the cell is still written through the
        /// plain branch. Every value is appended with SeparatorTXT.
        /// </summary>
        protected override string GetRow(DataRow dataRow, IEnumerable<Header> visibleAndOrderedHeaders, List<int> indices, bool useAllColumns = false)
        {
            StringBuilder rowBuilder = new StringBuilder();



            Header currentHeader = new Header();
            Header secondHeader = new Header();
            // A power factor whose characteristic column holds IND (lagging) is written negative.
            uint IND = (uint) CaracteristicaFPM500.IND;
            object dataToExport = null;
            for (int i = 0, n = visibleAndOrderedHeaders.Count(); i < n; i++)
            {
                int index = useAllColumns ? i : indices[i];
                currentHeader = visibleAndOrderedHeaders.FirstOrDefault(x => x.Position == index);
                // Any name containing "PF" (PF, AvgPF, PFa, MinPFa and so on) takes the sign path.
                if (currentHeader != null && currentHeader.Name.Contains("PF"))
                {
                    // The total PF pairs with the column that Utils.IsHeaderOfPFCharacteristic
                    // accepts. A per-phase column needs a CaracteristicaFPM500 column with the
                    // same phase and value type, so MinPFa pairs with phase a's minimum
                    // characteristic.
                    if (currentHeader.Name.Equals("PF"))
                        secondHeader = CurrentObservation.Headers.FirstOrDefault(x => Utils.IsHeaderOfPFCharacteristic(x));
                    else
                        secondHeader = CurrentObservation.Headers.FirstOrDefault(x => x.Type == typeof(CaracteristicaFPM500) && x.Phase == currentHeader.Phase && x.ValueType == currentHeader.ValueType);
                    // The reset to null matters because dataToExport lives outside the loop;
                    // without it, an earlier column's characteristic would carry over.
                    if (secondHeader != null) dataToExport = dataRow.ItemArray[secondHeader.Position]; else dataToExport = null;
                    if (dataToExport != null && dataToExport is Utils.EnumObject && ((Utils.EnumObject)dataToExport).Tipo == typeof(CaracteristicaFPM500) && ((Utils.EnumObject)dataToExport).Valor == IND)
                    {
                        // The cast expects the PF cell to hold a boxed float. Only positive values
                        // are negated: 0.95 with IND becomes -0.95, while 0 or an already negative
                        // value is written unchanged.
                        float value = (float) dataRow.ItemArray[index];
                        if (value > 0) value = -value;
                        TableExport.AppendWithSeparator(rowBuilder, DataToString(value, index), SeparatorTXT);
                    }
                    else
                    {
                        TableExport.AppendWithSeparator(rowBuilder, DataToString(dataRow.ItemArray[index], index), SeparatorTXT);
                    }

                }
                else
                {
                    TableExport.AppendWithSeparator(rowBuilder, DataToString(dataRow.ItemArray[index], index), SeparatorTXT);
                }
            }

            return rowBuilder.ToString();
        }

        /// <summary>
        /// Writes date and time as two fields, with a tab between them unless the separator is ';'.
        /// The time carries hundredths of a second, as in 14:07:09:35.
        /// </summary>
        protected override string DateTimeToString(DateTime timestamp, int? index = default(int?))
        {
			return SeparatorTXT != ';' ? string.Format("{0:dd/MM/yyyy\tHH:mm:ss:ff}", timestamp) : string.Format("{0:dd/MM/yyyy;HH:mm:ss:ff}", timestamp);
        }

        /// <summary>
        /// Record-validity values become "Válido" or "*Inválido*"; every other enum type goes to
        /// the base formatting.
        /// </summary>
        protected override string EnumObjectToString(Utils.EnumObject enumObj)
        {
            if (enumObj.Tipo == typeof(ValidRecord))
            {
                return enumObj.Valor == (uint)ValidRecord.Valid ? "Válido" : "*Inválido*";
            }
            return base.EnumObjectToString(enumObj);
        }

        /// <summary>
        /// Adds banner lines before the title row. Whether an "Ia" header exists selects which of
        /// two analyser lines is written first and which transformer-ratio line ends the banner.
        /// </summary>
        private void InsertFileHeader()
        {
            if(CurrentObservation.HasHeader("Ia", true))  // para p600
                Rows.Add("Contoso Corp. Analisador P600-Versão  2.41.0");
            else
                Rows.Add("Contoso Corp. Analisador P300-Versão  2.43.0");

            Rows.AddRange(new[]
            {
                
                "Equipamento Número: " + SerialNumber,

                "Área: {0}\tNúmero de Registros: {1}\tIntervalo de Registros: {2}".FormatWith(Logic.DataSource.AreaName, CurrentObservation.RecordSize, SecondsToTimeSpan(CurrentObservation.LogInterval).ToString(@"mm\:ss\'ff")),

                "Início:  " + CurrentObservation.FirstRegister.ToString("dd/MM/yyyy HH:mm:ss:ff") + "\tFim: Fim:  " + CurrentObservation.LastRegister.ToString("dd/MM/yyyy HH:mm:ss:ff"),
            });

            // RTP fills both TP fields and RTC fills both TC fields.
            if (CurrentObservation.HasHeader("Ia",true))
                Rows.Add("TP Original: {0}\tTP: {1}\tLigação: {2}\tTc Original: {3}\tTC: {4}\tAlicate:  Escala: ".FormatWith(RTP, RTP, ConnectionType, RTC, RTC));
            else
                Rows.Add("TP Original: {0}\tTP: {1}\tLigação: {2}".FormatWith(RTP, RTP, ConnectionType));
        }

    }
}
