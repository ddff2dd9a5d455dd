using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.Xml.Serialization;
using DorroVik.ErrorReportingSvc;
using DorroVik.Properties;
using DorroVik.StatusServices;
using VELLENO.Core;
using Xunit;

namespace DorroVik.Tests.Services
{
    /// <summary>
    /// The error report window's sending: the connection check first, then the log report serialized as the window
    /// does, zipped, and sent to the error reporting service (its stand-in) over the program's own binding and address.
    /// </summary>
    public class ErrorReportTests
    {
        [Fact]
        public void The_zipped_log_report_reaches_the_service_and_a_ticket_comes_back()
        {
            string http = string.Format("http://localhost:{0}", LocalServer.FreePort());
            var hosts = OnlineServices.Host.Start(http, string.Format("net.tcp://localhost:{0}", LocalServer.FreePort()));
            try
            {
                Settings.Default.ServicesAddress = http;
                var report = new LogReport { GenerationDate = DateTime.Now, Reason = "Crash" };
                report.EventEntries.Add(new LogMessage { Title = "ERROR_CryptographicError", Message = "falha ao decifrar" });
                var ms = new MemoryStream();
                new XmlSerializer(typeof(LogReport)).Serialize(ms, report);

                // The check also needs a network interface other than loopback, which a machine may lack.
                Assert.Equal(DorroVik.Services.IsNetworkAvailable(), DorroVik.Services.Connect());
                var client = new ErrorReportingSvcClient(DorroVik.Services.CreateBasicBinding(), new EndpointAddress(DorroVik.Services.URLBuilder(DorroVik.Services.ErrorReportingSvcAddress, false, "svc")));
                int ticket = client.CreateOccurence(string.Empty, Compression.Zip(ms));

                Assert.True(ticket > 0);
                using (var zip = new ZipArchive(new MemoryStream(OnlineServices.ErrorReportingSvc.Logs[ticket])))
                using (Stream entry = zip.Entries[0].Open())
                {
                    var sent = (LogReport)new XmlSerializer(typeof(LogReport)).Deserialize(entry);
                    Assert.Equal("Crash", sent.Reason);
                    Assert.Equal("falha ao decifrar", sent.EventEntries[0].Message);
                }
            }
            finally
            {
                hosts.ForEach(h => h.Abort());
            }
        }

        [Fact]
        public void Without_a_server_the_connection_check_fails_and_the_report_is_not_sent()
        {
            Settings.Default.ServicesAddress = string.Format("http://localhost:{0}", LocalServer.FreePort());

            Assert.False(DorroVik.Services.Connect());
        }
    }
}
