/*
 * Writes a FixedDocument out as XPS, either to a file or into a caller's stream, and as PDF by
 * first writing a temporary XPS and then running an external converter on it. The static
 * ExportMonthDigestCsv builds a monthly power-quality digest from a SuperBlob through
 * MonthDigestReportLogic and the Aneel limit settings. It passes every cell through EscapeCsv
 * before joining the cells with the chosen separator.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows;
using System.Diagnostics;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using DorroVik.Data;
using DorroVik.Relatorios;
using DorroVik.DataView.Reports;
using DorroVik.Properties;
using Aneel = DorroVik.Properties.Aneel;
using System.Text;
using System.Globalization;
using System.Linq;

namespace DorroVik.Relatorios
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class ReportExport
    {
        /// <summary>
        /// The document that every instance export reads. It is set by the constructor and can be
        /// replaced through the setter.
        /// </summary>
        public FixedDocument FixedDocument
        {
            get;
            set;
        }
        
        public ReportExport(FixedDocument report)
        {
            this.FixedDocument = report;
        }

        public void FixedDocumentToXPS(String savePath)
        {
            DocumentPaginator paginator = ((IDocumentPaginatorSource)FixedDocument).DocumentPaginator;
            
            // Page size is in WPF device-independent units of 1/96 inch and is set on the
            // paginator before writing.
            paginator.PageSize = new Size(798, 1102);

            // The using block closes the file once writing ends, and FixedDocumentToPDF relies on
            // that before the converter reads the file.
            using (XpsDocument doc = new XpsDocument(savePath, FileAccess.Write))
            {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(doc);
                writer.Write(paginator);
            }
        }

        public void FixedDocumentToXPS(System.IO.Stream output, Size? size = null)
        {
            var paginator = ((IDocumentPaginatorSource)FixedDocument).DocumentPaginator;

            // Without a size, this overload falls back to the same 798 x 1102 used by the file
            // overload.
            paginator.PageSize = size == null ? new Size(798, 1102) : size.Value;

            // FileMode.Create starts a new package inside the caller's stream, and parts are
            // stored uncompressed. Both usings end before the method returns, so the package is
            // written out by then.
            using (var package = System.IO.Packaging.Package.Open(output, FileMode.Create, FileAccess.ReadWrite))
            using (var doc = new XpsDocument(package, System.IO.Packaging.CompressionOption.NotCompressed))
            {
                var writer = XpsDocument.CreateXpsDocumentWriter(doc);
                writer.Write(paginator);
            }
        }

        public void FixedDocumentToPDF(String savePath, string customAppPath = null)
        {
            // Without customAppPath the temporary XPS gets a fixed name in the temp folder.
            // Otherwise it goes under customAppPath, named after savePath plus a suffix.
            var path = customAppPath == null ? Path.Combine(Path.GetTempPath(), "TempToPDF.xps") : Path.Combine(customAppPath, savePath + "TempTOPDF.xps");
            this.FixedDocumentToXPS(path);

            // The arguments select the pdfwrite device, set the output file to savePath and pass
            // the XPS as input. Both paths are quoted so that spaces survive, and -dNOPAUSE keeps
            // the converter from stopping between pages.
            var startInfo = new ProcessStartInfo("gxps.exe", " -sDEVICE=pdfwrite -sOutputFile=\"" + savePath + "\" -dNOPAUSE \"" + path + "\"");
            // The converter is started from the folder that holds the running assembly.
            startInfo.WorkingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            try
            {
                // Blocks until the converter exits, so the PDF is finished before the finally
                // deletes its input.
                using (Process process = Process.Start(startInfo))
                    process.WaitForExit();
            }
            catch (System.ComponentModel.Win32Exception)
            {                
                // Process.Start throws Win32Exception when the executable cannot be started, for
                // example when it is missing; the user gets an error message instead. Other
                // exceptions still propagate once the temporary file is deleted.
                Utils.ShowError("ERRO_FuncaoNaoSuportadaSisop","");
            }
            finally
            {
                // Runs on success and on failure alike, so the temporary XPS never outlives the
                // call.
                File.Delete(path);
            }
        }

        public void SavePDF(String fileName)
        {
            // Create a new PDF document
            PdfDocument document = new PdfDocument();
            document.Info.Title = "Created with PDFsharp";

            // Create an empty page
            PdfPage page = document.AddPage();

            // Get an XGraphics object for drawing
            XGraphics gfx = XGraphics.FromPdfPage(page);

            // Create a font
            XFont font = new XFont("Verdana", 20, XFontStyleEx.BoldItalic);
            

            // Draw the text
            gfx.DrawString("Hello, World!", font, XBrushes.Black,
              new XRect(0, 0, page.Width, page.Height),
              XStringFormats.Center);
            
            // Save the document...
            document.Save(fileName);
            // ...and start a viewer.
            Process.Start(fileName);
        }

        /// <summary>
        /// Builds the whole sheet in memory and writes it in one call. The sections come in this
        /// order: creation time, equipment identity, limit settings, four weekly blocks, the VTCD
        /// result and a table of week periods. Numbers use the invariant culture, so decimals
        /// always use a dot whatever separator is chosen.
        /// </summary>
        public static void ExportMonthDigestCsv(Data.SuperBlob blob, string csvPath, MonthDigestComments comments, string separator = ";", string clientNome = null, string clientInfo = null)
        {
            var logic = new MonthDigestReportLogic(blob);
            // A null comments object becomes one made of empty strings, so the comment cells come
            // out blank.
            if (comments == null)
                comments = new MonthDigestComments();
            var logic2 = new MonthDigestReportLogic(blob);

            string FormatValue(float value)
            {
                // NaN becomes an empty cell. Any other value gets two decimals with a dot, e.g.
                // 3.14159 gives "3.14" and 2 gives "2.00".
                if (float.IsNaN(value))
                    return "";

                return value.ToString("F2", CultureInfo.InvariantCulture);
            }

            string JoinCsv(string[] columns)
            {
                // Escapes each column, then joins the columns. With ";" as separator, {"a;b", "c"}
                // becomes "a;b" in quotes followed by ;c.
                return string.Join(separator, columns.Select(EscapeCsv));
            }

            string GetCreationTimestamp()
            {
                // Local time followed by its UTC offset in brackets; the pattern is fixed and does
                // not follow the user's culture.
                return DateTimeOffset.Now.ToString("dd/MM/yyyy HH:mm:ss '(UTC'zzz')'", CultureInfo.InvariantCulture);
            }

            string DescribeNominalVoltageRange()
            {
                // A setting of 0 or 1 picks one of the first two texts; any other value, including
                // ones above 2, gets the third.
                if (Aneel.Default.DisturbancesNominalVoltage == 0)
                    return "Tensão nominal igual ou inferior a 1kV";

                if (Aneel.Default.DisturbancesNominalVoltage == 1)
                    return "Tensão nominal maior que 1kV e inferior a 69kV";

                return "Tensão nominal igual ou maior que 69kV e inferior a 230kV";
            }

            var sb = new StringBuilder();

            sb.AppendLine(JoinCsv(new[] { "Planilha gerada em", GetCreationTimestamp() }));
            sb.AppendLine();
            sb.AppendLine(JoinCsv(new[] { "### IDENTIFICAÇÃO DO EQUIPAMENTO" }));

            // When both values are present they are joined with a dash. Otherwise clientNome is
            // used unless it is null, in which case clientInfo is used. A blank result writes no
            // Cliente row.
            var client = string.IsNullOrWhiteSpace(clientNome) || string.IsNullOrWhiteSpace(clientInfo)
                ? clientNome ?? clientInfo
                : clientNome + " — " + clientInfo;
            if (!string.IsNullOrWhiteSpace(client))
                sb.AppendLine(JoinCsv(new[] { "Cliente", client }));

            // Missing texts are printed as "---".
            sb.AppendLine(JoinCsv(new[] { "Área", logic.AreaName ?? "---" }));
            sb.AppendLine(JoinCsv(new[] { "Equipamento", logic.EquipName ?? "---" }));
            sb.AppendLine(JoinCsv(new[] { "Período", logic.Period ?? "---" }));
            sb.AppendLine(JoinCsv(new[] { "Intervalo de registros", logic.LogInterval.ToString(CultureInfo.InvariantCulture) }));
            sb.AppendLine(JoinCsv(new[] { "Registros válidos", logic.ValidRecords.ToString(CultureInfo.InvariantCulture) }));

            sb.AppendLine();
            sb.AppendLine(JoinCsv(new[] { "### CONFIGURAÇÕES DE LIMITES" }));
            sb.AppendLine(JoinCsv(new[] { "Tensão de referência [V]", Aneel.Default.NominalVoltage.ToString("F2", CultureInfo.InvariantCulture) }));
            sb.AppendLine(JoinCsv(new[] { "Faixa de tensão nominal", DescribeNominalVoltageRange() }));

            sb.AppendLine();
            sb.AppendLine(JoinCsv(new[] { "### RESUMO MENSAL (AGRUPADO POR SEMANA)" }));

            // Exactly four week blocks are written, whatever number of weeks the data covers.
            for (int week = 1; week <= 4; week++)
            {
                var index = week - 1;

                sb.AppendLine(JoinCsv(new[] { "## SEMANA " + week }));

                // Voltage steady state
                sb.AppendLine(JoinCsv(new[] { "Fenômeno", "Indicador", "Limite", "Valor", "Comentários" }));
                // For these scalar indicators slot 0 holds the limit and slots 1 to 4 hold the
                // weeks. Week 2, for example, reads Drp[0] as the limit and Drp[2] as the value.
                sb.AppendLine(JoinCsv(new[] { "Tensão em regime permanente", "DRP (%)", FormatValue(logic.Drp[0]), FormatValue(logic.Drp[week]), comments.VoltageSteady }));
                sb.AppendLine(JoinCsv(new[] { "Tensão em regime permanente", "DRC (%)", FormatValue(logic.Drc[0]), FormatValue(logic.Drc[week]), "" }));

                sb.AppendLine();

                // Unbalance
                sb.AppendLine(JoinCsv(new[] { "Fenômeno", "Indicador", "Limite", "Valor", "Comentários" }));
                sb.AppendLine(JoinCsv(new[] { "Desequilíbrio de tensão", "FD95 (%)", FormatValue(logic.Fd95[0]), FormatValue(logic.Fd95[week]), comments.Unbalance }));

                sb.AppendLine();

                // Flicker (Pst95) per phase
                sb.AppendLine(JoinCsv(new[] { "Fenômeno", "Indicador", "Fase", "Limite", "Valor", "Comentários" }));
                // Per-phase indicators are read at index = week - 1, and the limit comes from
                // entry 0's Limit, so week 2 reads Pst95[1].Va. Only the first row of each
                // phenomenon carries the comment text.
                sb.AppendLine(JoinCsv(new[] { "Flutuação de tensão", "Pst95", "Va", FormatValue(logic.Pst95[0].Limit), FormatValue(logic.Pst95[index].Va), comments.Flicker }));
                sb.AppendLine(JoinCsv(new[] { "Flutuação de tensão", "Pst95", "Vb", FormatValue(logic.Pst95[0].Limit), FormatValue(logic.Pst95[index].Vb), "" }));
                sb.AppendLine(JoinCsv(new[] { "Flutuação de tensão", "Pst95", "Vc", FormatValue(logic.Pst95[0].Limit), FormatValue(logic.Pst95[index].Vc), "" }));

                sb.AppendLine();

                // Harmonics (DTT95, DTTp95, DTTi95, DTT3_95) per phase
                sb.AppendLine(JoinCsv(new[] { "Fenômeno", "Indicador", "Fase", "Limite", "Valor", "Comentários" }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTT95", "Va", FormatValue(logic.Dtt95[0].Limit), FormatValue(logic.Dtt95[index].Va), comments.Harmonics }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTT95", "Vb", FormatValue(logic.Dtt95[0].Limit), FormatValue(logic.Dtt95[index].Vb), "" }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTT95", "Vc", FormatValue(logic.Dtt95[0].Limit), FormatValue(logic.Dtt95[index].Vc), "" }));

                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTTp95", "Va", FormatValue(logic.Dttp95[0].Limit), FormatValue(logic.Dttp95[index].Va), "" }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTTp95", "Vb", FormatValue(logic.Dttp95[0].Limit), FormatValue(logic.Dttp95[index].Vb), "" }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTTp95", "Vc", FormatValue(logic.Dttp95[0].Limit), FormatValue(logic.Dttp95[index].Vc), "" }));

                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTTi95", "Va", FormatValue(logic.Dtti95[0].Limit), FormatValue(logic.Dtti95[index].Va), "" }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTTi95", "Vb", FormatValue(logic.Dtti95[0].Limit), FormatValue(logic.Dtti95[index].Vb), "" }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTTi95", "Vc", FormatValue(logic.Dtti95[0].Limit), FormatValue(logic.Dtti95[index].Vc), "" }));

                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTT3_95", "Va", FormatValue(logic.Dtt395[0].Limit), FormatValue(logic.Dtt395[index].Va), "" }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTT3_95", "Vb", FormatValue(logic.Dtt395[0].Limit), FormatValue(logic.Dtt395[index].Vb), "" }));
                sb.AppendLine(JoinCsv(new[] { "Distorção harmônica de tensão", "DTT3_95", "Vc", FormatValue(logic.Dtt395[0].Limit), FormatValue(logic.Dtt395[index].Vc), "" }));

                sb.AppendLine();
                // A "---" line separates one week block from the next.
                sb.AppendLine(JoinCsv(new[] { "---" }));
                sb.AppendLine();
            }

            // VTCDs result
            sb.AppendLine(JoinCsv(new[] { "### RESULTADO DE VTCDs" }));
            sb.AppendLine(JoinCsv(new[] { "Indicador", "Base", "Resultado", "Comentários" }));
            // Fi[0] is written as the base and Fi[1] as the result.
            sb.AppendLine(JoinCsv(new[] { "FI", FormatValue(logic.Fi[0]), FormatValue(logic.Fi[1]), comments.Vtcds }));
            sb.AppendLine();

            // Weeks information
            sb.AppendLine(JoinCsv(new[] { "### SEMANAS (PERÍODOS E REGISTROS)" }));
            sb.AppendLine(JoinCsv(new[] { "Semana", "Período", "Registros válidos (Tensão)", "Registros válidos (QEE)" }));

            for (int index = 0; index < 4; index++)
            {
                var item = logic.WeekInfos[index];
                // Falls back to PqPeriod when Period is blank or the "---" placeholder; when both
                // are missing, the cell shows "---".
                var periodText = string.IsNullOrWhiteSpace(item.Period) || item.Period == "---" ? item.PqPeriod : item.Period;

                sb.AppendLine(JoinCsv(new[] {
                    (index + 1).ToString(CultureInfo.InvariantCulture),
                    periodText ?? "---",
                    item.ValidRecords.ToString(CultureInfo.InvariantCulture),
                    item.PqValidRecords.ToString(CultureInfo.InvariantCulture)
                }));
            }

            // Overwrites any existing file. Encoding.UTF8 writes a byte-order mark, which lets
            // readers that check for it detect UTF-8 in the accented labels.
            File.WriteAllText(csvPath, sb.ToString(), Encoding.UTF8);
        }


        private static string EscapeCsv(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            // Quoting is triggered by a semicolon or a comma whatever separator is in use, and
            // also by quotes and line breaks.
            var needsQuotes = text.IndexOfAny(new[] { ';', ',', '"', '\n', '\r' }) >= 0;
            // Quotes are doubled in every case. For example, say "hi" becomes say ""hi"", and
            // because it contains a quote it is also wrapped in quotes.
            var escaped = text.Replace("\"", "\"\"");

            if (!needsQuotes)
                return escaped;

            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Free-text comments for the digest, each placed in the first row of its phenomenon. Every
        /// property starts as an empty string, so the rows never receive a null from here unless a
        /// caller sets one.
        /// </summary>
        public class MonthDigestComments
        {
            public string VoltageSteady { get; set; } = "";
            public string Unbalance { get; set; } = "";
            public string Flicker { get; set; } = "";
            public string Harmonics { get; set; } = "";
            public string Vtcds { get; set; } = "";
        }

    }
}
