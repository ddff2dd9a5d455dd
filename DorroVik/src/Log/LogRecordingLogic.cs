using System;
using System.Windows;
using System.Windows.Data;
using DorroVik.Core;
using DorroVik.StatusServices;

namespace DorroVik.Log
{
    /// <summary>
    /// The recording commands of the mass-memory recording tab (start, pause, stop, format), run on
    /// the log recording (ILogRecording) of the meter chosen last, and the bindings that enable the
    /// tab's buttons from its status.
    /// </summary>
    public class LogRecordingLogic
    {
        public static LogRecordingLogic Default { get; } = new LogRecordingLogic();

        /// <summary>
        /// The meter whose socketLogRecording the commands go to.
        /// </summary>
        public static Meter Equipment { get; set; }

        private static ILogRecording Recording
        {
            get { return Equipment == null ? null : Equipment.socketLogRecording as ILogRecording; }
        }

        /// <summary>
        /// Starts recording; with reportErrors a communication failure is shown as an error status
        /// instead of thrown.
        /// </summary>
        public void StartDownload(bool reportErrors)
        {
            Run(recording => recording.Start(string.Empty), reportErrors);
        }

        public void PauseDownload()
        {
            Run(recording => recording.Pause(), true);
        }

        public void StopDownload()
        {
            Run(recording => recording.Stop(), true);
        }

        /// <summary>
        /// Formats the log memory where the meter can, and checks that it emptied.
        /// </summary>
        public void FormatMemory(bool reportErrors)
        {
            Run(recording =>
            {
                if (!recording.CanFormat)
                    return;
                recording.Format();
                if (!recording.FormatSuccessful())
                    throw new PnPAL.PnPALException("ERROR_FormatarMemoria");
            }, reportErrors);
        }

        private static void Run(Action<ILogRecording> command, bool reportErrors)
        {
            ILogRecording recording = Recording;
            if (recording == null)
                return;
            try
            {
                command(recording);
            }
            catch (Exception ex) when (reportErrors && (ex is PnPAL.PnPALException || ex is TimeoutException))
            {
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "ERROR_InvalidOperation",
                    Description = ex.Message,
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Log, ErrorCodes.Operations.WriteToEquip,
                        ex is TimeoutException ? ErrorCodes.Error.CommunicationTimeout : ErrorCodes.Error.CommunicationFail,
                        ErrorStatus.ErrorSeverity.Expected)
                };
            }
        }

        /// <summary>
        /// Enables the button from the recording's status and the log download's IsDownloading, by
        /// the recording's converter; the button's Tag ("Start", "Pause", "Stop" or "Format") tells
        /// the converter which command it is.
        /// </summary>
        internal static void SetMultiBinding(Fluent.Button button, string downloadingPath, string statusPath, IMultiValueConverter converter, LogLogic logic)
        {
            button.SetBinding(UIElement.IsEnabledProperty, new MultiBinding()
            {
                Converter = converter,
                ConverterParameter = button.Tag,
                Bindings =
                {
                    new Binding(statusPath) { Source = Recording, Mode = BindingMode.OneWay },
                    new Binding(downloadingPath) { Source = logic, Mode = BindingMode.OneWay }
                }
            });
        }

        /// <summary>
        /// Shows the start button's text (start or continue) from the recording's status.
        /// </summary>
        internal static void SetNameBinding(Fluent.Button button, string statusPath, IValueConverter converter)
        {
            button.SetBinding(Fluent.Button.HeaderProperty, new Binding(statusPath)
            {
                Source = Recording,
                Mode = BindingMode.OneWay,
                Converter = converter
            });
        }
    }
}
