/*
 * Builds the delimited text export that mixes voltage measures with harmonic distortion columns.
 * ExportToTxt can first write a metadata preamble. It then picks the Delta or Wye column map from
 * the connection type and resolves each mapped name against the headers of either the Measures or
 * the Harmonics observation, recording each found column's position in the inherited Indices. Each
 * data row then reads every column from the observation that column came from, using the Measures
 * observation's row count. Output builds up in the inherited Rows and HeaderRow, and
 * DateTimeToString supplies the split date and time fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Logic = DorroVik.DataView.Tables.TableLogic;
using Properties = DorroVik.Properties;
using System.Windows;
using DorroVik.Data;

namespace DorroVik.DataView.Tables
{
    /// <summary>
    /// Formato de exportação de TXT padrão para Harmônicas
    /// </summary>
    public class TextExportModeFive : TextExportModeAny
    {
        /// <summary>
        /// Associação do nome do cabeçalho com o nome exibido em conexões Estrela
        /// </summary>
        List<Tuple<string, string, ObservationType>> _wyeHeaders = new List<Tuple<string, string, ObservationType>>()
        {
            new Tuple<string,string, ObservationType>("tsNow", "DATA\tHORA", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("AvgVaN", "V1", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("AvgVbN", "V2", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("AvgVcN", "V3", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MinVaN", "V1MIN", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MinVbN", "V2MIN", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MinVcN", "V3MIN", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MaxVaN", "V1MAX", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MaxVbN", "V2MAX", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MaxVcN", "V3MAX", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("THDVa", "THDV1", ObservationType.Harmonics),
            new Tuple<string,string, ObservationType>("THDVb", "THDV2", ObservationType.Harmonics),
            new Tuple<string,string, ObservationType>("THDVc", "THDV3", ObservationType.Harmonics),
            new Tuple<string,string, ObservationType>("RecordValidation", "REGISTRO", ObservationType.Measures),
        };

        /// <summary>
        /// Associação do nome do cabeçalho com o nome exibido em conexões Delta
        /// </summary>
        List<Tuple<string, string, ObservationType>> _deltaHeaders = new List<Tuple<string, string, ObservationType>>()
        {
            new Tuple<string,string, ObservationType>("tsNow", "DATA\tHORA", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("AvgUab", "U12", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("AvgUbc", "U23", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("AvgUca", "U31", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MinUab", "U12MIN", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MinUbc", "U23MIN", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MinUca", "U31MIN", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MaxUab", "U12MAX", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MaxUbc", "U23MAX", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("MaxUca", "U31MAX", ObservationType.Measures),
            new Tuple<string,string, ObservationType>("THDVa", "THDV1", ObservationType.Harmonics),
            new Tuple<string,string, ObservationType>("THDVb", "THDV2", ObservationType.Harmonics),
            new Tuple<string,string, ObservationType>("THDVc", "THDV3", ObservationType.Harmonics),
            new Tuple<string,string, ObservationType>("RecordValidation", "REGISTRO", ObservationType.Measures),
        };

        /// <summary>
        /// Cria o exportador a partir da lógica da tabela e do separador
        /// </summary>
        public TextExportModeFive(Logic logic, char separator) : base(logic, separator)
        {
        }

        /// <summary>
        /// Exporta as informações de medições e harmônicas para o formato de texto
        /// </summary>
        /// <remarks>Este método faz o tratamento específico ente os campos e a
        ///  inserção dos cabeçalhos do texto exportado</remarks>
        public override string[] ExportToTxt()
        {
            // The preamble goes in before the column header row, so when this setting is on, the
            // returned array starts with five metadata lines.
            if (Properties.Settings.Default.CSVInsertHeader)
                InsertFileHeader();

            // Delta and Delta4W both use the line-to-line labels U12, U23 and U31; any other value
            // returned by GetSysConn selects the Wye map.
            List<Tuple<string, string, ObservationType>> format = 
                    GetSysConn() == Log.Quantities.Quantities.SysConn.Delta || GetSysConn() == Log.Quantities.Quantities.SysConn.Delta4W
                    ? _deltaHeaders 
                    : _wyeHeaders;

            // These two lists are filled together, so entry i of the header list and entry i of
            // the type list describe the same output column; this later tells each row which
            // observation to read.
            List<Log.Header> formattedHeadersGroup = new List<Log.Header>();
            List<ObservationType> formattedTypesGroup = new List<ObservationType>();

            // Entries are visited in map order, so output columns follow the tables above rather
            // than the observation's own header order; an entry with no matching header is skipped
            // and adds no column.
            foreach (Tuple<string, string, ObservationType> header in format)
            {
                // First throws if the data source has no observation of the entry's type.
                // Assigning CurrentObservation here leaves it pointing at the last entry's
                // observation, which is Measures, once the loop ends.
                CurrentObservation = Logic.DataSource.Observations.First(x => x.ObservationType == header.Item3);
                // Matching uses substring containment, not equality, so any header whose name
                // contains the key is accepted; when several do, the first in the observation's
                // header order wins.
                var currHeader = CurrentObservation.Headers.FirstOrDefault(x => x.Name.Contains(header.Item1));
                if(currHeader != null)
                {
                    formattedHeadersGroup.Add(currHeader);
                    formattedTypesGroup.Add(header.Item3);
                }
            }

            // This pass adds positions to Indices in the same order as the type list, which keeps
            // the y-th position paired with the y-th observation type.
            foreach (var fh in formattedHeadersGroup)
            {
                Indices.Add(fh.Position);
                // The display label is found again by taking the first map entry whose key is
                // contained in the header name; if none is found, the header's own Label is used.
                var name = format.FirstOrDefault(x => fh.Name.Contains(x.Item1))?.Item2;
                HeaderRow.AppendWithSeparator(name ?? fh.Label, SeparatorTXT);
            }

            // The header row lands after any preamble lines and before every data row.
            Rows.Add(HeaderRow.ToString());

            // Both observations are fetched once, outside the row loop, so each cell only has to
            // choose between these two references.
            ObservationBase observationMeasures = Logic.DataSource.Observations.First(x => x.ObservationType == ObservationType.Measures);
            ObservationBase observationHarmonics = Logic.DataSource.Observations.First(x => x.ObservationType == ObservationType.Harmonics);

            // The number of data rows comes from the Measures observation alone, and record x of
            // Harmonics is read as part of the same output row.
            for (int x = 0, count = observationMeasures.RowsCount; x < count; x++)
            {
                var rowBuilder = new StringBuilder();
                var typeGroup = formattedTypesGroup;

                // Reads Indices[y] for every header found, in the order the headers were found.
                for (int y = 0, num = formattedTypesGroup.Count; y < num; y++)
                {
                    // The column's stored type decides the source. For example, THDV1 reads from
                    // Harmonics, while V1 and REGISTRO read from Measures.
                    CurrentObservation = typeGroup.ElementAt(y) == ObservationType.Measures ? observationMeasures : observationHarmonics;
                    // Indices[y] is the column position inside the chosen observation's record
                    // data, and DataToString turns the raw value at that position into text.
                    rowBuilder.AppendWithSeparator(DataToString(CurrentObservation.Records[x].Data[Indices[y]]), SeparatorTXT);
                }

                Rows.Add(rowBuilder.ToString());
            }

            // Rows holds the preamble, then the header row, then the data rows, in the order they
            // were added.
            return Rows.ToArray();
        }

        /// <summary>
        /// Converte o tipo <see cref="DateTime"/> em <see cref="String"/> para exportação TXT
        /// </summary>
        /// <param name="timestamp">Valor do campo do tipo <see cref="DateTime"/></param>
        protected override string DateTimeToString(DateTime timestamp, int? index = null)
        {
            // The tab between date and time makes one timestamp fill two columns, matching the
            // two-part "DATA\tHORA" label; "ff" writes hundredths of a second after a colon.
            return timestamp.ToString("dd/MM/yyyy\tHH:mm:ss:ff");
        }

        /// <summary>
        /// Writes five lines: manufacturer and model with a version text, serial number, area with
        /// record count and log interval, first and last record times, and the TP values with the
        /// connection type. Counts and times come from CurrentObservation as it stands when this
        /// runs, before ExportToTxt reassigns it.
        /// </summary>
        private void InsertFileHeader()
        {
            // RTP fills both the original TP and TP fields, and any null among RTP and
            // ConnectionType prints as "---".
            Rows.AddRange(new string[]
            {
                $"{Logic.DataSource.EquipmentDescription.Fabricante} {Logic.DataSource.EquipmentDescription.Equipamento.Name}-{Utils.StringLocalizavel("LABEL_Versao")}  2.11.65",
                $"{Utils.StringLocalizavel("LABEL_Equipnum")}: {SerialNumber}",
                $"{Utils.StringLocalizavel("LABEL_Area")}: {Logic.DataSource.AreaName}\t{Utils.StringLocalizavel("TXTEXPORT_NumeroRegistros")}: {CurrentObservation.Records.Count}\t{Utils.StringLocalizavel("TXTEXPORT_IntervaloRegistros")}: {FormatTimeSpan(CurrentObservation.LogInterval)}",
                $"{Utils.StringLocalizavel("HOROSAZONAL_Start")}:  {CurrentObservation.FirstRegister.ToString("dd/MM/yyyy HH:mm:ss:ff")}\t{Utils.StringLocalizavel("HOROSAZONAL_End")}:  {CurrentObservation.LastRegister.ToString("dd/MM/yyyy HH:mm:ss:ff")}",
                $"{Utils.StringLocalizavel("LABEL_originalTP")}: {RTP ?? "---"}\t{Utils.StringLocalizavel("TP")}: {RTP ?? "---"}\t{Utils.StringLocalizavel("INSTANTANEAS_TipoLigacao")}: {ConnectionType ?? "---"}",
            });
        }
    }
}
