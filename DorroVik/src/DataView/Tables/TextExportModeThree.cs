/*
 * Produces the flickermeter text export. After a modal dialog confirms extra information, it
 * writes an optional identification preamble, then a header row with the timestamp and three phase
 * voltages, then three yes/no columns for each phase event column present. Column positions go
 * into the inherited Indices, fixed columns first and event columns after, and each table row
 * reads both groups through that list. The event flags are decoded from separate bytes of an
 * EnumObject value. Returns null when the dialog does not report valid input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Logic = DorroVik.DataView.Tables.TableLogic;
using Properties = DorroVik.Properties;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Formato de TXT utilizado para flickermetro exportado pela funcionalidade OUTROS
    /// </summary>
    public class TextExportModeThree : TextExportModeAny
    {
        /// <summary>
        /// Cria o exportador a partir da lógica da tabela e do separador
        /// </summary>
        public TextExportModeThree(Logic logic, char separator) : base(logic, separator)
        {
        }

        /// <summary>
        /// Exporta as informações para o formato de texto do flickermetro
        /// </summary>
        /// <remarks>Este método faz o tratamento específico ente os campos e a
        ///  inserção dos cabeçalhos do texto exportado</remarks>
        public override string[] ExportToTxt()
        {
            #region Abertura de Janela com informações extras

            // ShowDialog blocks until the window closes, so everything below runs only after the
            // user has finished with it.
            ExportToTxtMode3FurtherInfoWindow window = new ExportToTxtMode3FurtherInfoWindow();
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();

            // Returning here leaves Rows untouched, and callers receive null instead of an array.
            if (!window.IsValid)
                return null;

            #endregion

            #region Declaração de variáveis

            // Keys are whatever names GetHeader returns for each pair of candidate names; only
            // keys matching a header name exactly become columns.
            var formatWyeHeaders = new Dictionary<string, string>
            {
                { "tsNow", "Data\tHora" },
                { GetHeader(CurrentObservation, "AvgVaN", "VaN"), "Va" },
                { GetHeader(CurrentObservation, "AvgVbN", "VbN"), "Vb" },
                { GetHeader(CurrentObservation, "AvgVcN", "VcN"), "Vc" },
            };

            var formatDeltaHeaders = new Dictionary<string, string>
            {
                { "tsNow", "Data\tHora" },
                { GetHeader(CurrentObservation, "AvgUab", "Uab"), "Uab" },
                { GetHeader(CurrentObservation, "AvgUbc", "Ubc"), "Ubc" },
                { GetHeader(CurrentObservation, "AvgUca", "Uca"), "Uca" },
            };

            // Position x in recValidation, units and the three flag labels refer to the same
            // phase.
            var recValidation = new string[] { "RecordEventsVa", "RecordEventsVb", "RecordEventsVc" };
            var unitsWyeHeaders = new[] { "A", "B", "C" };
            var unitsDeltaHeaders = new[] { "UAB", "UBC", "UCA" };
            #endregion

            #region Preparação e inserção de cabeçalhos

            if (Properties.Settings.Default.CSVInsertHeader)
                InsertFileHeader();

            var sysConn = GetSysConn().Value;
            var format = GetSysConn() == Log.Quantities.Quantities.SysConn.Delta || GetSysConn() == Log.Quantities.Quantities.SysConn.Delta4W 
                ? formatDeltaHeaders 
                : formatWyeHeaders;
            var units = sysConn == Log.Quantities.Quantities.SysConn.Delta || sysConn == Log.Quantities.Quantities.SysConn.Delta4W
                ? unitsDeltaHeaders
                : unitsWyeHeaders;

            // This query is deferred, so it runs again each time it is enumerated, including every
            // Count() call in the row loop; missing names are dropped.
            var formattedHeaders = from x in format.Keys
                                    where CurrentObservation.Headers.Select(y => y.Name).Contains(x)
                                    select CurrentObservation.Headers.First(z => z.Name == x);

            // The first column gets no leading separator, and every later column is preceded by
            // SeparatorTXT.
            bool isFirst = true;
            foreach (var fh in formattedHeaders)
            {
                Indices.Add(fh.Position);
                var name = (format.ContainsKey(fh.Name)) ? format[fh.Name] : fh.Label;
                if (isFirst)
                    HeaderRow.Append(name);
                else
                    HeaderRow.AppendWithSeparator(SeparatorTXT, name);

                isFirst = false;
            }

            // Each event header found adds three labels but only one position. For example, a Wye
            // log with all three headers yields nine labels from VMT FASE A to FALTA FASE C and
            // three indices.
            var itemsRecValidation = new List<Tuple<string, string>>();
            for(int x = 0; x < 3; x++)
            {
                var currHeader = CurrentObservation.Headers.FirstOrDefault(y => y.Name == recValidation[x]);
                if (currHeader != null)
                {
                    itemsRecValidation.Add(new Tuple<string, string>(recValidation[x], $"VMT FASE {units[x]}"));
                    itemsRecValidation.Add(new Tuple<string, string>(recValidation[x], $"VTT FASE {units[x]}"));
                    itemsRecValidation.Add(new Tuple<string, string>(recValidation[x], $"FALTA FASE {units[x]}"));
                    // These positions come after the fixed-column positions, which is what the row
                    // loop's offset of formattedHeaders.Count() relies on.
                    Indices.Add(currHeader.Position);
                }
            }

            foreach (var item in itemsRecValidation)
            {
                HeaderRow.AppendWithSeparator(SeparatorTXT, item.Item2);
            }

            Rows.Add(HeaderRow.ToString());
            #endregion

            #region Preparação das linhas

            foreach (System.Data.DataRow currRow in Logic.Rows)
            {
                var rowBuilder = new StringBuilder();

                isFirst = true;

                // primeiro as colunas fixas
                for (int x = 0; x < formattedHeaders.Count(); x++)
                {
                    if (isFirst)
                    {
                        rowBuilder.Append(DataToString(((object[])currRow.ItemArray)[Indices[x]],
                        Properties.Settings.Default.TXTExportMode));
                    }
                    else
                    {
                        rowBuilder.AppendWithSeparator(SeparatorTXT, DataToString(((object[])currRow.ItemArray)[Indices[x]],
                        Properties.Settings.Default.TXTExportMode));
                    }

                    isFirst = false;
                }

                // depois outras colunas
                for (int x = 0; x < itemsRecValidation.Count() / 3; x++)
                {
                    Utils.EnumObject item = (Utils.EnumObject)((object[])currRow.ItemArray)[Indices[formattedHeaders.Count() + x]];

                    // The low byte gives the first flag, bits 8 to 15 the second, and the top byte
                    // the third, with "S" when any bit in that byte is set. For example,
                    // 0x01000100 gives N, S, S; bits 16 to 23 are not read.
                    rowBuilder.AppendWithSeparator(SeparatorTXT, ((item.Valor & 0x0000FF) > 0) ? "S" : "N");
                    rowBuilder.AppendWithSeparator(SeparatorTXT, ((item.Valor & 0x00FF00) >> 8) > 0 ? "S" : "N");
                    rowBuilder.AppendWithSeparator(SeparatorTXT, ((item.Valor & 0xFF000000) >> 24) > 0 ? "S" : "N");
                }

                Rows.Add(rowBuilder.ToString());
            }

            #endregion

            return Rows.ToArray();
        }

        /// <summary>
        /// Converte o tipo <see cref="DateTime"/> em <see cref="String"/> para exportação TXT
        /// </summary>
        /// <param name="timestamp">Valor do campo do tipo <see cref="DateTime"/></param>
        protected override string DateTimeToString(DateTime timestamp, int? index = null)
        {
            // The day and month have no leading zero, and dashes become slashes. The space becomes
            // a tab so date and time fill the "Data\tHora" columns, and splitting on '.' drops the
            // hundredths.
            return String.Format("{0:d-M-yyyy HH:mm:ss.ff}", timestamp).Replace(" ", "\t").Replace("-","/").Split('.')[0];
        }

        /// <summary>
        /// Writes the company name and identification from settings, the serial number, the model,
        /// the data source description, and a final empty line that separates this block from the
        /// column header row.
        /// </summary>
        private void InsertFileHeader()
        {
            Rows.AddRange(new string[]
            {
                $"NOME DA EMPRESA \t{Properties.Settings.Default.TxtExport3CompanyName}",
                $"{Properties.Settings.Default.TxtExport3Identification}",
                $"Equipamento\t{SerialNumber}",
                $"Modelo \t{Logic.DataSource.EquipmentDescription.Equipamento.Name}",
                $"Observações\t{Logic.DataSource.Description}",
                string.Empty,
            });
        }
    }
}
