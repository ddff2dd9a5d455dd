using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DorroVik.StatusServices;
using Xunit;
using static DorroVik.StatusServices.ErrorCodes;

namespace DorroVik.Tests.Base
{
    public class StatusReportTests
    {
        /// <summary>
        /// The statuses that the program sets go through the handler to the event log; the error report window
        /// reads the last five minutes of it back into its report. Mono keeps the event log in files of the
        /// folder that MONO_EVENTLOG_TYPE names.
        /// </summary>
        [Fact]
        public void An_error_status_reaches_the_error_report_with_its_code_and_a_busy_one_only_the_status_bar()
        {
            string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
            var announced = new System.Collections.Concurrent.ConcurrentQueue<StatusInfo>();
            System.ComponentModel.PropertyChangedEventHandler announce = (s, e) => announced.Enqueue(((StatusHandler)s).Status);
            StatusHandler.Default.PropertyChanged += announce;
            try
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_BlobInvalido",
                    Description = "ERROR_Load",
                    InnerException = new InvalidDataException("<bad> & broken"),
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.Utils, Operations.OpenBlob, Error.VersionError, ErrorStatus.ErrorSeverity.Alarming),
                };
                var busy = new BusyStatus("BLOB_AbrindoBlob", "BLOB_AbrindoBlob");
                StatusHandler.Default.Status = busy;

                var report = (LogReport)new XmlSerializer(typeof(LogReport)).Deserialize(new StringReader(new ErrorReportWindow().ErrorDetail));

                Assert.Contains(busy, announced);
                Assert.Equal("Crash", report.Reason);
                Assert.DoesNotContain(report.EventEntries, x => x.Category == StatusInfo.StatusType.Busy);
                LogMessage error = Assert.Single(report.EventEntries, x => x.Title == "ERROR_BlobInvalido");
                Assert.Equal(StatusInfo.StatusType.Error, error.Category);
                Assert.Equal("ERROR_Load", error.Message);
                Assert.Equal("001201000C00003C", error.ExtendedProperties.ErrorCode);
                Assert.Contains("<bad> & broken", error.ExtendedProperties.InnerException);
            }
            finally
            {
                StatusHandler.Default.PropertyChanged -= announce;
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(store))
                    Directory.Delete(store, true);
            }
        }
    }
}
