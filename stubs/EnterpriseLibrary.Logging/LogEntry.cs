// Stand-in for the Enterprise Library Logging block's LogEntry.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>A message to log, with its categories, severity and extra named values.</summary>
    public class LogEntry
    {
        public LogEntry()
        {
            TimeStamp = DateTime.UtcNow;
            Categories = new List<string>();
            Severity = TraceEventType.Information;
            ExtendedProperties = new Dictionary<string, object>();
            Title = string.Empty;
            Message = string.Empty;
        }

        public DateTime TimeStamp { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public ICollection<string> Categories { get; set; }
        public TraceEventType Severity { get; set; }
        public IDictionary<string, object> ExtendedProperties { get; set; }
    }
}
