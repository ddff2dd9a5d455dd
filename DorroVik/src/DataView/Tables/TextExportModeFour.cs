using System;
using System.Collections.Generic;
using System.Linq;
using Logic = DorroVik.DataView.Tables.TableLogic;
using Properties = DorroVik.Properties;
using System.Windows;

namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Formato de TXT de exportação padrão utilizado para Qualidade de Energia
    /// </summary>
    public class TextExportModeFour : TextExportModeAny
    {
        /// <summary>
        /// Associação do nome do cabeçalho com o nome exibido em conexões Estrela
        /// </summary>
        Dictionary<string, string> _formatWyeHeaders = new Dictionary<string, string>
        {
            { "tsNow", "DATA\tHORA" },
            { "AvgVaN", "V1" },
            { "AvgVbN", "V2" },
            { "AvgVcN", "V3" },
            { "MinVaN", "V1MIN" },
            { "MinVbN", "V2MIN" },
            { "MinVcN", "V3MIN" },
            { "MaxVaN", "V1MAX" },
            { "MaxVbN", "V2MAX" },
            { "MaxVcN", "V3MAX" },
            { "RecordValidation", "REGISTRO" }
        };

        /// <summary>
        /// Associação do nome do cabeçalho com o nome exibido em conexões Delta
        /// </summary>
        Dictionary<string, string> _formatDeltatHeaders = new Dictionary<string, string>
        {
            { "tsNow", "DATA\tHORA" },
            { "AvgUab", "U12" },
            { "AvgUbc", "U23" },
            { "AvgUca", "U31" },
            { "MinUab", "U12MIN" },
            { "MinUbc", "U23MIN" },
            { "MinUca", "U31MIN" },
            { "MaxUab", "U12MAX" },
            { "MaxUbc", "U23MAX" },
            { "MaxUca", "U31MAX" },
            { "RecordValidation", "REGISTRO" }
        };

        /// <summary>
        /// Cria o exportador a partir da lógica da tabela e do separador
        /// </summary>
        public TextExportModeFour(Logic logic, char separator) : base(logic, separator)
        {
        }

        /// <summary>
        /// Exporta as informações em formato do padrão do DorroVik
        /// </summary>
        /// <remarks>Este método faz o tratamento específico ente os campos e a
        ///  inserção dos cabeçalhos do texto exportado</remarks>
        public override string[] ExportToTxt()
        {
            // The descriptive block must precede the title row, because Rows keeps insertion
            // order.
            if (Properties.Settings.Default.CSVInsertHeader)
                InsertFileHeader();

            // Delta and Delta4W take the line-to-line titles. Any other connection, including
            // none, takes the phase-to-neutral titles.
            Dictionary<string, string> format = 
                GetSysConn() == Log.Quantities.Quantities.SysConn.Delta || GetSysConn() == Log.Quantities.Quantities.SysConn.Delta4W
                ? _formatDeltatHeaders 
                :  _formatWyeHeaders;

            // Only mapped columns present in the observation are kept, so REGISTRO appears only
            // when the RecordValidation column exists.
            var formattedHeaders = from x in format.Keys
                                    where CurrentObservation.Headers.Select(y => y.Name).Contains(x)
                                    select CurrentObservation.Headers.First(z => z.Name == x);

            foreach (var fh in formattedHeaders)
            {
                // Indices and the titles are filled in the same order, so each data cell sits
                // under its own title.
                Indices.Add(fh.Position);
                var name = (format.ContainsKey(fh.Name)) ? format[fh.Name] : fh.Label;
                TableExport.AppendWithSeparator(HeaderRow, name, SeparatorTXT);
            }

            Rows.Add(HeaderRow.ToString());

            foreach (System.Data.DataRow currRow in Logic.Rows)
            {
                // Passes false for the all-columns flag regardless of the setting, so this layout
                // never depends on it.
                Rows.Add(GetRow(currRow, formattedHeaders, Indices, false));
            }

            return Rows.ToArray();
        }

        /// <summary>
        /// Converte o tipo <see cref="DateTime"/> em <see cref="String"/> para exportação TXT
        /// </summary>
        /// <param name="timestamp">Valor do campo do tipo <see cref="DateTime"/></param>
        protected override string DateTimeToString(DateTime timestamp, int? index = null)
        {
            // The tab inside the format is literal, so date and time fill the two cells under DATA
            // and HORA. HH is the 24-hour clock and ff the hundredths, for example 14:07:09:25.
            return timestamp.ToString("dd/MM/yyyy\tHH:mm:ss:ff");
        }

        /// <summary>
        /// Writes the descriptive block: equipment and software version, serial number, site with
        /// record count and interval, then first and last record, ratios and connection type. A
        /// missing value prints as ---.
        /// </summary>
        private void InsertFileHeader()
        {
            Rows.AddRange(new string[]
            {
                $"{Logic.DataSource.EquipmentDescription.Fabricante} {Logic.DataSource.EquipmentDescription.Equipamento.Name}-{Utils.StringLocalizavel("LABEL_Versao")}  2.11.65",
                $"{Utils.StringLocalizavel("LABEL_Equipnum")}: {SerialNumber}",
                $"{Utils.StringLocalizavel("LABEL_Area")}:  {Logic.DataSource.AreaName}\t{Utils.StringLocalizavel("TXTEXPORT_NumeroRegistros")}: {CurrentObservation.Records.Count}\t{Utils.StringLocalizavel("TXTEXPORT_IntervaloRegistros")}: {FormatTimeSpan(CurrentObservation.LogInterval)}",
                $"{Utils.StringLocalizavel("HOROSAZONAL_Start")}:  {CurrentObservation.FirstRegister.ToString("dd/MM/yyyy HH:mm:ss:ff")}\t{Utils.StringLocalizavel("HOROSAZONAL_End")}:  {CurrentObservation.LastRegister.ToString("dd/MM/yyyy HH:mm:ss:ff")}",
                $"{Utils.StringLocalizavel("LABEL_originalTP")}: {RTP ?? "---"}\t{Utils.StringLocalizavel("TP")}: {RTP ?? "---"}\t{Utils.StringLocalizavel("INSTANTANEAS_TipoLigacao")}: {ConnectionType ?? "---"}",
            });
        }
    }
}
