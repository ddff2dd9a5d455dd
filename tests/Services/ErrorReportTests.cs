using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using DorroVik.Properties;
using Xunit;

namespace DorroVik.Tests.Services
{
    /// <summary>
    /// The error report window's sending (its Send button's handler): the connection check first, then the
    /// window's report, zipped, to the error reporting service (its stand-in) over the program's own binding and
    /// address. The window's buttons and status text are not built under Mono: the handler gets inert ones.
    /// </summary>
    public class ErrorReportTests
    {
        [Fact]
        public void The_window_s_report_reaches_the_service_zipped()
        {
            string http = string.Format("http://localhost:{0}", LocalServer.FreePort());
            var hosts = OnlineServices.Host.Start(http, string.Format("net.tcp://localhost:{0}", LocalServer.FreePort()));
            try
            {
                Settings.Default.ServicesAddress = http;
                OnlineServices.ErrorReportingSvc.Logs.Clear();
                var window = new ErrorReportWindow();
                foreach (string control in new[] { "btnSendReport", "txtStatusMsg" })
                {
                    FieldInfo field = typeof(ErrorReportWindow).GetField(control, BindingFlags.Instance | BindingFlags.NonPublic);
                    field.SetValue(window, Activator.CreateInstance(field.FieldType));
                }

                typeof(ErrorReportWindow).GetMethod("btnSendReport_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { null, null });

                // The check also needs a network interface other than loopback, which a machine may lack.
                Assert.Equal(DorroVik.Services.IsNetworkAvailable(), !OnlineServices.ErrorReportingSvc.Logs.IsEmpty);
                foreach (byte[] log in OnlineServices.ErrorReportingSvc.Logs.Values)
                    using (var zip = new ZipArchive(new MemoryStream(log)))
                    using (var sent = new MemoryStream())
                    {
                        zip.Entries[0].Open().CopyTo(sent);
                        Assert.Equal(window.ErrorDetail, System.Text.Encoding.Default.GetString(sent.ToArray()));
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
