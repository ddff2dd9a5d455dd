/*
 * Gathers the last five minutes of this application's event log messages into a LogReport as soon
 * as the window is created, and serializes the report as XML into a memory stream. The decoded
 * text is exposed through ErrorDetail, and the save button writes it to a file. The send button
 * zips the same stream and uploads it to the error reporting service, which answers with a ticket
 * number.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows;
using DorroVik.ErrorReportingSvc;
using System.Linq;
using DorroVik.StatusServices;
using System.Diagnostics;
using System.Windows.Input;
using VELLENO.Core;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

namespace DorroVik
{
    public partial class ErrorReportWindow : Window
    {
        private string _errorDetail;
        /// <summary>
        /// Holds the serialized report bytes for the window's whole life, so the send button can
        /// zip them without serializing again.
        /// </summary>
        private MemoryStream _ms;

        public string ErrorDetail 
        {
            get { return _errorDetail; }
        }

        #region ctor

        public ErrorReportWindow()
        {
            _ms = new MemoryStream();
            LogReport report = GetLogReport(new TimeSpan(0, 5, 0), "Crash");
            
            XmlSerializer _serializer = new XmlSerializer(typeof(LogReport));
            _serializer.Serialize(_ms, report);

            // GetBuffer returns the stream's whole internal buffer, which is usually larger than
            // the data, so decoding is limited to Length bytes.
            _errorDetail = System.Text.Encoding.Default.GetString(_ms.GetBuffer(), 0, (int)_ms.Length);
            InitializeComponent();
        }

        #endregion

        #region Window eventhandlers

        private void btnCancelReporting_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The button stays disabled during the attempt so it cannot be pressed twice. A failed
        /// connection, a zero ticket and any exception all end in the catch, which re-enables the
        /// button and shows an error text. On success the window shows the ticket and closes.
        /// </summary>
        private void btnSendReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSendReport.IsEnabled = false;
                txtStatusMsg.Text = string.Empty;

                if (Services.Connect())
                {
                    ErrorReportingSvcClient client = new ErrorReportingSvcClient(Services.CreateBasicBinding(), new EndpointAddress(Services.URLBuilder(Services.ErrorReportingSvcAddress, false, "svc")));
                    int ticket = client.CreateOccurence(string.Empty, Compression.Zip(_ms));
                    // A zero ticket is treated as a rejected upload; throwing sends it to the same
                    // catch as any network error.
                    if (ticket == 0)
                    {
                        throw new Exception();
                    }
                    MessageBox.Show(String.Format("{0}\n\n{1}: {2}\n\n{3}", Utils.StringLocalizavel("ERRORREPORT_InformacoesEnviadas"), Utils.StringLocalizavel("ERRORREPORT_SuaSolicitacaoServico"), ticket, Utils.StringLocalizavel("STRING_Obrigado")), Utils.StringLocalizavel("CRASH_LogOK"), MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
                else
                {
                    throw new Exception();
                }
            }
            catch
            {
                btnSendReport.IsEnabled = true;
                txtStatusMsg.Text = Utils.StringLocalizavel("ERRORREPORT_ErroAoEnviarReport");
            }
        }

        /// <summary>
        /// Writes the text to a file in the personal folder, named by a localized string, and
        /// overwrites any earlier file. On any exception the button is re-enabled and an error text
        /// is shown instead of closing the window.
        /// </summary>
        private void btnSaveReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSaveReport.IsEnabled = false;
                txtStatusMsg.Text = string.Empty;
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Utils.StringLocalizavel("THEME_LogFile"));

                StreamWriter sw = new StreamWriter(filePath);
                sw.Write(_errorDetail);
                sw.Close();
                LocalizedString caption = "CRASH_LogOK";
                LocalizedString text = "CRASH_LogOkDesc";
                MessageBox.Show(String.Format("{0} \r\n {1}", text.Localized, filePath), caption.Localized, MessageBoxButton.OK, MessageBoxImage.Information);
                this.Close();
            }
            catch
            {
                btnSaveReport.IsEnabled = true;
                txtStatusMsg.Text = Utils.StringLocalizavel("ERRORREPORT_ErroAoSalvarReport");
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Reads the whole Application event log and keeps entries whose source is
        /// DynamicConfigLogger.EventLogSource and that are newer than timeBack. Each message is
        /// parsed as LogMessage XML, and a message that fails to parse is skipped, so the report
        /// can end up with no entries.
        /// </summary>
        private LogReport GetLogReport(TimeSpan timeBack, String reason)
        {
            IEnumerable<EventLogEntry> entries = new EventLog { Log = "Application" }.Entries.Cast<EventLogEntry>();
            LogReport report = new LogReport()
            {
                GenerationDate = DateTime.Now,
                Reason = reason
            };

            XmlSerializer _deserializer = new XmlSerializer(typeof(LogMessage));
            // DateTime.Now is read again for each entry, and the comparison is strict. With a
            // five-minute span, an entry written six minutes ago is dropped and one written four
            // minutes ago is kept.
            foreach (EventLogEntry entry in entries.Where(o => {return o.Source == DynamicConfigLogger.EventLogSource && o.TimeGenerated > DateTime.Now.Subtract(timeBack);}))
            {
                using (StringReader reader = new StringReader(entry.Message))
                {
                    try
                    {
                        LogMessage msg = _deserializer.Deserialize(reader) as LogMessage;
                        report.EventEntries.Add(msg);
                    }
                    catch { }
                }
            }
            return report;
        }  

        #endregion

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            new Preferencias { Owner = this }.ShowDialog();
        }
        private void Window_KeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
