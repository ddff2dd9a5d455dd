/*
 * Builds a text export whose titles are each visible column's Label in quotes, with an optional
 * localized banner. ExportToTxt first sets SeparatorTXT from settings. It then records each
 * visible column's Position in Indices while building the title row. Those Indices go to GetRow
 * for every row of Logic.Rows, so titles and values follow the same column order. DateTimeToString
 * formats timestamps, optionally splitting the first column into date and time fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik;
using System.Data;
using static DorroVik.MemoriaMassa.MemoriaMassaM500;
using DorroVik.MemoriaMassa;
using DorroVik.Log;

namespace DorroVik.DataView.Tables
{
    using Header = DorroVik.Log.Header;

    public class TextExportModeSeven : TextExportModeAny
    {
        public TextExportModeSeven(TableLogic logic, char separator) : base(logic, separator)
        {

        }

        public override string[] ExportToTxt()
        {
            // Every title and value below is joined with the separator from settings, whose codes 't' and 'e'
            // stand for the tab and the space (Preferencias).
            SeparatorTXT = Properties.Settings.Default.CSVSeparador == 't' ? '\t' : Properties.Settings.Default.CSVSeparador == 'e' ? ' ' : Properties.Settings.Default.CSVSeparador;
            if(Properties.Settings.Default.CSVInsertHeader)
                InsertFileHeader();

            // Every visible column is exported, with no name map and no value-type filtering.
            var visibleAndOrderedHeaders = CurrentObservation.Headers.Where(x => x.IsVisible).OrderBy(x => x.Position).ToList();

            foreach (Header visibleHeader in visibleAndOrderedHeaders)
            {
                // Indices has to be complete before the GetRow calls below, which read cells at
                // these positions.
                Indices.Add(visibleHeader.Position);
                // Two titles here keep the title count equal to the two separator-joined fields
                // DateTimeToString writes for this column.
                if (visibleHeader.Name == "tsNow" && Properties.Settings.Default.CSVSeparateTSNow)
                {
                    TableExport.AppendWithSeparator(HeaderRow, "\"DATE\"", SeparatorTXT);
                    TableExport.AppendWithSeparator(HeaderRow, "\"TIME\"", SeparatorTXT);
                }
                else
                TableExport.AppendWithSeparator(HeaderRow, "\"" + visibleHeader.Label + "\"", SeparatorTXT);
            }
            Rows.Add(HeaderRow.ToString());

            foreach (DataRow row in Logic.Rows)
            {
                Rows.Add(GetRow(row, visibleAndOrderedHeaders, Indices));
            }

            return Rows.ToArray();
        }
        protected override string DateTimeToString(DateTime timestamp, int? index = default(int?))
        {
           

            // Only column index 0 gets the split form, and it puts the separator between date and
            // time.
            if (index == 0 && Properties.Settings.Default.CSVSeparateTSNow)
            {
                // Milliseconds here use three digits (fff).
                return timestamp.ToString("dd/MM/yyyy") + SeparatorTXT + timestamp.ToString("HH:mm:ss:fff");
            }
            else {
                // A timestamp whose year is earlier than the first register's year is written as
                // "-" rather than as a date.
                if (timestamp.Year >= CurrentObservation.FirstRegister.Year)
                    return string.Format("{0:dd/MM/yyyy HH:mm:ss:fff}", timestamp);
                }

            return "-";
        }

        /// <summary>
        /// Labels come from Utils.StringLocalizavel. A null RTP or ConnectionType prints as "---".
        /// The start and end registers are passed to FormatWith as DateTime values with no explicit
        /// format.
        /// </summary>
        private void InsertFileHeader()
        {
            Rows.AddRange(new[]
            {
                "Contoso Corp. " + Publish.SoftwareName +" " +  Utils.StringLocalizavel("LABEL_Versao") + " 2.11.65",

                Utils.StringLocalizavel("LABEL_Equipnum") + ": " + SerialNumber,

                "{0}: {1}\t{2}: {3}\t{4}: {5}".FormatWith(Utils.StringLocalizavel("LABEL_Area"), Logic.DataSource.AreaName, Utils.StringLocalizavel("TXTEXPORT_NumeroRegistros"), CurrentObservation.RowsCount, Utils.StringLocalizavel("TXTEXPORT_IntervaloRegistros"), SecondsToTimeSpan(CurrentObservation.LogInterval).ToString(@"hh\:mm\:ss\.ff")),

                "{0} {1}\t{2} {3}".FormatWith(Utils.StringLocalizavel("LOG_AGENDA_Inicio"), CurrentObservation.FirstRegister, Utils.StringLocalizavel("LOG_AGENDA_Fim"), CurrentObservation.LastRegister),

                "{0}: {1}\t{2}: {3}\t{4}: {5}".FormatWith(Utils.StringLocalizavel("LABEL_originalTP"), RTP ?? "---", Utils.StringLocalizavel("TP"), RTP ?? "---", Utils.StringLocalizavel("INSTANTANEAS_TipoLigacao"), ConnectionType ?? "---"),
            });
        }

    }
}
