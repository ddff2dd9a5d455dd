using System;
using System.Collections.Generic;
using System.Linq;
using Logic = DorroVik.DataView.Tables.TableLogic;
using Properties = DorroVik.Properties;
using System.Windows;

namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Formato de exportação de TXT utilizado pela concessionária
    /// </summary>
    public class TextExportModeTwo : TextExportModeAny
    {
        /// <summary>
        /// Associação do nome do cabeçalho com o nome exibido em conexões Estrela
        /// </summary>
        private Dictionary<string, string> _formatWyeHeaders = new Dictionary<string, string>
        {
            { "tsNow", "DATA\tHORA" },
            { "AvgVaN", "V1" },
            { "AvgVbN", "V2" },
            { "AvgVcN", "V3" },
            { "AvgIa", "I1" },
            { "AvgIb", "I2" },
            { "AvgIc", "I3" }
        };

        /// <summary>
        /// Associação do nome do cabeçalho com o nome exibido em conexões Delta
        /// </summary>
        private Dictionary<string, string> _formatDeltaHeaders = new Dictionary<string, string>
        {
            { "tsNow", "DATA\tHORA" },
            { "AvgUab", "U12" },
            { "AvgUbc", "U23" },
            { "AvgUca", "U31" },
            { "AvgIa", "I1" },
            { "AvgIb", "I2" },
            { "AvgIc", "I3" }
        };

        /// <summary>
        /// Cria o exportador a partir da lógica da tabela e do separador
        /// </summary>
        public TextExportModeTwo(Logic logic, char separator) : base(logic, separator)
        {
        }

        /// <summary>
        /// Exporta as informações para o formato de texto da concessionária
        /// </summary>
        /// <remarks>Este método faz o tratamento específico ente os campos e a
        ///  inserção dos cabeçalhos do texto exportado</remarks>
        public override string[] ExportToTxt()
        {
            // The descriptive block must go into Rows before the column titles, because Rows is
            // returned in insertion order.
            if (Properties.Settings.Default.CSVInsertHeader)
                InsertFileHeader();

            // Delta and Delta4W use the line-to-line titles U12, U23 and U31. Any other
            // connection, including none, uses the phase-to-neutral titles.
            var format = GetSysConn() == Log.Quantities.Quantities.SysConn.Delta || GetSysConn() == Log.Quantities.Quantities.SysConn.Delta4W 
                ? _formatDeltaHeaders 
                : _formatWyeHeaders;

            IEnumerable<Log.Header> formattedHeaders;
            // With this setting on, every visible column is exported, ordered by Position.
            // Otherwise only the columns named in the map are exported.
            if (Properties.Settings.Default.TXTExportUseAllColumns)
            { // usar todas as colunas
                var view = from x in CurrentObservation.Headers
                            where x.IsVisible
                            orderby x.Position
                            select x;

                formattedHeaders = view;
            }
            else
            { // usar somente as colunas conhecidas pela concessionária
                // Map keys that the observation lacks are dropped. If two headers share a name,
                // First takes the earlier one. The query is deferred and re-runs each time it is
                // enumerated.
                formattedHeaders = from x in format.Keys
                        where CurrentObservation.Headers.Select(y => y.Name).Contains(x)
                        select CurrentObservation.Headers.First(z => z.Name == x);
            }
            // The same header sequence feeds the title row and every data row, so each cell lines
            // up with its title.
            Rows.Add(GetHeaderRow(formattedHeaders, format, SeparatorTXT));

            foreach (System.Data.DataRow r in Logic.Rows)
            {
                // One output line is written per table row, after the title row.
                Rows.Add(GetRow(r, formattedHeaders, Indices, Properties.Settings.Default.TXTExportUseAllColumns));
            }

            return Rows.ToArray();
        }

        /// <summary>
        /// Converte o tipo <see cref="DateTime"/> em <see cref="String"/> para exportação TXT
        /// </summary>
        /// <param name="timestamp">Valor do campo do tipo <see cref="DateTime"/></param>
        protected override string DateTimeToString(DateTime timestamp, int? index = null)
        {
            // ff adds hundredths of a second after a further colon, so 9.25 seconds is written as
            // 09:25.
            return String.Format("{0:dd/MM/yyyy HH:mm:ss:ff}", timestamp);
        }

        /// <summary>
        /// Writes the descriptive block: equipment, serial number, site, record count and interval,
        /// first and last record, ratios, connection type and per-phase voltage extremes. A missing
        /// ratio or connection type prints as ---. Each maximum is the largest value in that
        /// phase's Max column, and each minimum is the smallest in its Min column. The last line is
        /// a label that the column titles follow.
        /// </summary>
        private void InsertFileHeader()
        {
            Rows.AddRange(new string[]
            {
                $"{Utils.StringLocalizavel("TXTEXPORT_FabricanteMedidor")}: {Logic.DataSource.EquipmentDescription.Fabricante}\t{Utils.StringLocalizavel("TXTEXPORT_ModeloMedidor")}: {Logic.DataSource.EquipmentDescription.Equipamento.Name}\t{Utils.StringLocalizavel("TXTEXPORT_VersaoSoftware")}: 2.11.65",
                $"{Utils.StringLocalizavel("TXTEXPORT_NumSerieMedidor")}: {SerialNumber}",
                $"{Utils.StringLocalizavel("TXTEXPORT_CodLocal")}: {Logic.DataSource.AreaName}\t{Utils.StringLocalizavel("TXTEXPORT_NumeroRegistros")}: {CurrentObservation.Records.Count}\t{Utils.StringLocalizavel("TXTEXPORT_IntervaloRegistros")}: {FormatTimeSpan(CurrentObservation.LogInterval)}",
                $"{Utils.StringLocalizavel("TXTEXPORT_IntervaloAmostragem")}: 00:00:00:20",
                $"{Utils.StringLocalizavel("HOROSAZONAL_Start")}: {CurrentObservation.FirstRegister.ToString("dd/MM/yyyy HH:mm:ss:ff")}\t{Utils.StringLocalizavel("HOROSAZONAL_End")}: {CurrentObservation.LastRegister.ToString("dd/MM/yyyy HH:mm:ss:ff")}",
                $"{Utils.StringLocalizavel("LABEL_RelacaoTP")}: {RTP ?? "---"}\t{Utils.StringLocalizavel("INSTANTANEAS_TipoLigacao")}: {ConnectionType ?? "---"}\t{Utils.StringLocalizavel("LABEL_RelacaoTC")}: {RTC ?? "---"}",
                $"V1max:\t{FormatFloat(this.Calculate<float>(CurrentObservation, "MaxVaN", a => a.Max()))}" +
                $"\tV1min:\t{FormatFloat(Calculate<float>(CurrentObservation, "MinVaN", a => a.Min()))}",
                $"V2max:\t{FormatFloat(this.Calculate<float>(CurrentObservation, "MaxVbN", a => a.Max()))}" +
                $"\tV2min:\t{FormatFloat(Calculate<float>(CurrentObservation, "MinVbN", a => a.Min()))}",
                $"V3max:\t{FormatFloat(this.Calculate<float>(CurrentObservation, "MaxVcN", a => a.Max()))}" +
                $"\tV3min:\t{FormatFloat(Calculate<float>(CurrentObservation, "MinVcN", a => a.Min()))}",
                $"{Utils.StringLocalizavel("TXTEXPORT_Registros")}:"
            });
        }
    }
}
