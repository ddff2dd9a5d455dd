// Stand-in for the Enterprise Library Logging block's fluent configuration (ConfigureLogging, FormatterBuilder).
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Fluent;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public static class LoggingConfigurationSourceBuilderExtensions
    {
        /// <summary>Starts the logging section of the builder.</summary>
        public static LoggingConfigurationBuilder ConfigureLogging(this ConfigurationSourceBuilder builder)
        {
            return new LoggingConfigurationBuilder(builder.GetSection(LoggingSettings.SectionName, () => new LoggingSettings()));
        }
    }

    /// <summary>Names a text formatter and its template.</summary>
    public class FormatterBuilder
    {
        public string Name { get; private set; }
        public string Template { get; private set; }

        public FormatterBuilder TextFormatterNamed(string name)
        {
            Name = name;
            return this;
        }

        public FormatterBuilder UsingTemplate(string template)
        {
            Template = template;
            return this;
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Fluent
{
    /// <summary>
    /// Fills a logging section in steps: a category (LogToCategoryNamed), its options, and the
    /// listeners it sends to (SendTo), either a new event-log listener or one already named.
    /// </summary>
    public class LoggingConfigurationBuilder
    {
        private readonly LoggingSettings _settings;
        private string _category;
        private string _listener;
        private string _eventLogSource;
        private TextFormatter _formatter;

        internal LoggingConfigurationBuilder(LoggingSettings settings)
        {
            _settings = settings;
        }

        public LoggingConfigurationBuilder WithOptions
        {
            get { return this; }
        }

        public LoggingConfigurationBuilder SendTo
        {
            get { return this; }
        }

        public LoggingConfigurationBuilder DoNotRevertImpersonation()
        {
            _settings.RevertImpersonation = false;
            return this;
        }

        public LoggingConfigurationBuilder LogToCategoryNamed(string categoryName)
        {
            _category = categoryName;
            if (!_settings.Categories.ContainsKey(categoryName))
            {
                _settings.Categories[categoryName] = new List<string>();
            }
            return this;
        }

        public LoggingConfigurationBuilder SetAsDefaultCategory()
        {
            _settings.DefaultCategory = _category;
            return this;
        }

        /// <summary>Sends the category to a new event-log listener of this name; its source, formatter and log follow.</summary>
        public LoggingConfigurationBuilder EventLog(string listenerName)
        {
            _listener = listenerName;
            _eventLogSource = null;
            _formatter = new TextFormatter("{message}");
            AddListenerToCategory(listenerName);
            return this;
        }

        public LoggingConfigurationBuilder UsingEventLogSource(string source)
        {
            _eventLogSource = source;
            return this;
        }

        public LoggingConfigurationBuilder FormatWith(FormatterBuilder formatter)
        {
            _formatter = new TextFormatter(formatter.Template);
            return this;
        }

        /// <summary>Ends the event-log listener: it writes to this log.</summary>
        public LoggingConfigurationBuilder ToLog(string logName)
        {
            _settings.Listeners[_listener] = new FormattedEventLogTraceListener(_eventLogSource, logName, _formatter);
            return this;
        }

        public LoggingConfigurationBuilder SharedListenerNamed(string listenerName)
        {
            AddListenerToCategory(listenerName);
            return this;
        }

        private void AddListenerToCategory(string listenerName)
        {
            List<string> listeners = _settings.Categories[_category];
            if (!listeners.Contains(listenerName))
            {
                listeners.Add(listenerName);
            }
        }
    }
}
