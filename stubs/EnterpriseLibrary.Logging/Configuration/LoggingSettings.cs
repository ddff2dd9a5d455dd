// Stand-in for the Enterprise Library Logging block's configuration section.
using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ContainerModel;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>The logging section: categories with the names of their listeners, the default category and the listeners. It makes the LogWriter.</summary>
    public class LoggingSettings : ITypeRegistrationsProvider
    {
        public const string SectionName = "loggingConfiguration";

        public LoggingSettings()
        {
            Categories = new Dictionary<string, List<string>>();
            Listeners = new Dictionary<string, FormattedEventLogTraceListener>();
            RevertImpersonation = true;
        }

        public Dictionary<string, List<string>> Categories { get; private set; }
        public Dictionary<string, FormattedEventLogTraceListener> Listeners { get; private set; }
        public string DefaultCategory { get; set; }
        public bool RevertImpersonation { get; set; }

        public bool CanCreate(Type serviceType)
        {
            return serviceType == typeof(LogWriter);
        }

        public object Create(Type serviceType)
        {
            return new LogWriter(this);
        }
    }
}
