// Stand-in for the Enterprise Library Logging block's LogWriter.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// Sends each entry to the listeners of its categories, or of the default category when none of
    /// them is configured, each listener once. A listener that fails does not stop the others: the
    /// failure and the entry go to System.Diagnostics.Trace.
    /// </summary>
    public class LogWriter
    {
        private readonly LoggingSettings _settings;

        public LogWriter(LoggingSettings settings)
        {
            _settings = settings;
        }

        public void Write(LogEntry entry)
        {
            List<string> categories = entry.Categories.Where(x => _settings.Categories.ContainsKey(x)).ToList();
            if (categories.Count == 0 && _settings.DefaultCategory != null)
            {
                categories.Add(_settings.DefaultCategory);
            }
            IEnumerable<string> listenerNames = categories.SelectMany(x => _settings.Categories[x]).Distinct();
            foreach (string name in listenerNames)
            {
                FormattedEventLogTraceListener listener;
                if (!_settings.Listeners.TryGetValue(name, out listener))
                {
                    continue;
                }
                try
                {
                    listener.Write(entry);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Logging listener '{0}' failed: {1}{2}{3}", name, ex.Message, Environment.NewLine, listener.Formatter.Format(entry));
                }
            }
        }
    }
}
