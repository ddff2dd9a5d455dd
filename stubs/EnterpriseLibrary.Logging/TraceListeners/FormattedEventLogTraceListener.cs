// Stand-in for the Enterprise Library Logging block's FormattedEventLogTraceListener.
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>Writes formatted entries to a Windows event log under an event source, made in that log when missing.</summary>
    public class FormattedEventLogTraceListener
    {
        public FormattedEventLogTraceListener(string source, string logName, TextFormatter formatter)
        {
            Source = source;
            LogName = logName;
            Formatter = formatter;
        }

        public string Source { get; private set; }
        public string LogName { get; private set; }
        public TextFormatter Formatter { get; private set; }

        public void Write(LogEntry entry)
        {
            if (!EventLog.SourceExists(Source))
            {
                EventLog.CreateEventSource(Source, LogName);
            }
            EventLog.WriteEntry(Source, Formatter.Format(entry), EntryType(entry.Severity));
        }

        private static EventLogEntryType EntryType(TraceEventType severity)
        {
            switch (severity)
            {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    return EventLogEntryType.Error;
                case TraceEventType.Warning:
                    return EventLogEntryType.Warning;
                default:
                    return EventLogEntryType.Information;
            }
        }
    }
}
