/*
 * Routes application status messages to the Windows Event Log through the Enterprise Library
 * logging block. StatusInfo and its subclasses carry one StatusType flag plus a localized title
 * and description. Assigning one to StatusHandler.Status stores it, logs it through
 * DynamicConfigLogger when its type is in LogLevels, and then raises PropertyChanged.
 * DynamicConfigLogger builds its logging configuration in code with one category per StatusType
 * name, so the category AsLogEntry sets (the type name) selects the Event Log listener.
 * ErrorStatus adds a packed 64-bit error code and an escaped exception text to the entry's
 * extended properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ContainerModel;
using System.Reflection;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Fluent;
using DorroVik.Properties;
using System.Windows;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Windows.Controls;
using PnPAL;
using System.Net.Mime;
using System.ServiceModel;
using System.Reflection.Emit;
using DorroVik.Projects;

namespace DorroVik.StatusServices
{
    /// <summary>
    /// Owns one LogWriter built from an in-memory configuration. Each StatusHandler constructs its
    /// own instance, so the configuration is built once per handler.
    /// </summary>
    class DynamicConfigLogger
    {
        private LogWriter writer;

        public DynamicConfigLogger()
        {
            writer = CreateLogWriter();
        }

        public void Log(StatusInfo info)
        {
            writer.Write(info.AsLogEntry());
        }

        private static LogWriter CreateLogWriter()
        {
            return CreateConfigContainer().GetInstance<LogWriter>();
        }

        static readonly string EventLogTraceName = "Formatted EventLog TraceListener";
        internal static readonly string EventLogSource = "PowerMANAGER";

        /// <summary>
        /// Builds the logging configuration without any config file. It has a text formatter whose
        /// template renders each entry as an XML-like LogMessage element, and an Event Log listener
        /// writing to the Application log. One category per StatusType value is routed to that same
        /// shared listener.
        /// </summary>
        private static IServiceLocator CreateConfigContainer()
        {
            string[] template = new string[]
            {
                "<LogMessage>",
                "   <Timestamp>{timestamp}</Timestamp>",
                "   <Category>{category}</Category>",
                "   <Title>{title}</Title>",
                "   <Message>{message}</Message>",
                "   <ExtendedProperties>{newline}   {dictionary(    <{key}>{value}</{key}>{newline})}{newline}  </ExtendedProperties>",
                "</LogMessage>"
            };

            // Joining with the {newline} token lets the formatter emit the line breaks. The
            // dictionary(...) token repeats its inner text for every extended property, giving one
            // <key>value</key> line per entry.
            string templateStr = string.Join("{newline}", template);

            var cb = new ConfigurationSourceBuilder();

            var formatter = new FormatterBuilder().TextFormatterNamed("Text Formatter").UsingTemplate(templateStr);

            var l = cb.ConfigureLogging();
            // The Event Log listener is declared once, under the None category, and given a name
            // so the categories after it can share it by that name.
            l.WithOptions.DoNotRevertImpersonation()
                //Setting where messages with no category will go
                .LogToCategoryNamed("None")
                .WithOptions.SetAsDefaultCategory().SendTo.EventLog(EventLogTraceName).UsingEventLogSource(EventLogSource).FormatWith(formatter).ToLog("Application")
                .LogToCategoryNamed("lala")
                .SendTo.SharedListenerNamed(EventLogTraceName);

            //Setting what categories are being sent to which listeners
            foreach (StatusInfo.StatusType stype in Enum.GetValues(typeof(StatusInfo.StatusType)))
            {
                // Category names are the enum member names, which is what AsLogEntry puts in
                // Categories, so every single-flag status type reaches the Event Log listener.
                l.LogToCategoryNamed(stype.ToString())
                 .SendTo.SharedListenerNamed(EventLogTraceName);
            }

            var configSrc = new DictionaryConfigurationSource();

            // Copies the built configuration into the dictionary source, replacing sections
            // already there. The container created below reads the LogWriter settings from it.
            cb.UpdateConfigurationWithReplace(configSrc);

            return EnterpriseLibraryContainer.CreateDefaultContainer(configSrc);
        }
    }

    /// <summary>
    /// Holds the latest status for data binding and logs it. Default is the shared instance and
    /// enables every type except Busy and Progress. A handler made with the public constructor
    /// starts with LogLevels 0 and logs nothing until levels are set.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class StatusHandler : INotifyPropertyChanged
    {
        /// <summary>
        /// Bit mask of StatusType flags; a status is logged only when its Type bit is set here.
        /// </summary>
        public StatusInfo.StatusType LogLevels { get; set; }
        private DynamicConfigLogger Logger;

        private static StatusHandler _default = null;

        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Creates the shared instance lazily under a lock, so concurrent first reads still get a
        /// single handler with its levels already set.
        /// </summary>
        public static StatusHandler Default
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_default is null)
                    {
                        _default = new StatusHandler();
                        // Message|Info|Success|Error|Warning|Activity = 1+2+4+32+64+128 = 231.
                        // Busy (8) and Progress (16) are left out, so those statuses are not
                        // written to the log.
                        _default.LogLevels = StatusInfo.StatusType.Message
                                           | StatusInfo.StatusType.Info
                                           | StatusInfo.StatusType.Success
                                           | StatusInfo.StatusType.Error
                                           | StatusInfo.StatusType.Warning
                                           | StatusInfo.StatusType.Activity;
                    }
                    return _default;
                }
            }
        }

        /// <summary>
        /// Armazena a última mensagem exibida
        /// </summary>
        private StatusInfo _status;
        public StatusInfo Status
        {
            get { return _status; }
            // Every assignment logs and notifies, even when the same object is assigned again.
            set
            {
                _status = value;
                OnPropertyChanged("Status");
            }
        }

        public StatusHandler()
        {
            LogLevels = 0;

            Logger = new DynamicConfigLogger();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Logging runs before subscribers are notified, so an exception thrown by the logger
        /// prevents the PropertyChanged event from being raised.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            LogMessage();

            // Copying the delegate to a local keeps the null check and the call on the same value,
            // even if a subscriber detaches in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

        }

        private void LogMessage()
        {
            // HasFlag tests whether Type's bit is in the mask. With the Default mask 231, a
            // Progress (16) status fails the test and is skipped, while an Error (32) status is
            // written.
            if (Status != null && LogLevels.HasFlag(Status.Type))
            {
                Logger.Log(Status);
            }
        }
    }

    /// <summary>
    /// Base class for status messages.
    /// Derived classes should statically expose string constants
    /// and contain constructor with parameters which can set up
    /// CodeParam, DescriptionParams and InnerException properties
    /// in a sigle call.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public abstract class StatusInfo
    {
        /// <summary>
        /// Members are distinct powers of two so they can be combined in LogLevels. A single status
        /// should hold exactly one, because DictTraceType has keys only for single members.
        /// </summary>
        [Flags]
        public enum StatusType : uint
        {
            Message = 1,
            Info = 2,
            Success = 4,
            Busy = 8,
            Progress = 16,
            Error = 32,
            Warning = 64,
            Activity = 128
        };

        public LocalizedString Title { get; set; }
        public LocalizedString Description { get; set; }

        public string LocalizedDescription { get; set; }
        public string LocalizedTitle { get; set; }

        public StatusType Type { get; private set; }

        /// <summary>
        /// A null description falls back to the title, so ActivityStatus(message) shows the message
        /// as both title and description.
        /// </summary>
        public StatusInfo(StatusType type, string locTitle, string locDesc)
        {
            Type = type;
            Title = Utils.StringLocalizavel(locTitle);
            Description = Utils.StringLocalizavel(locDesc ?? locTitle);

        }

        public StatusInfo(StatusType type) : this(type, String.Empty, String.Empty)
        {
        }

        /// <summary>
        /// Produces a line like [current time] Error "title" : description, using the localized
        /// texts.
        /// </summary>
        public virtual string ConsoleString()
        {
            return $"[{DateTime.Now}] " + Type.ToString() + " \"" + Title.Localized + "\" : " + Description.Localized;
        }

        /// <summary>
        /// Maps each single StatusType to an Event Log severity: Busy, Progress and Success count
        /// as Information, and Activity counts as Verbose.
        /// </summary>
        protected static readonly Dictionary<StatusType, TraceEventType> DictTraceType = new Dictionary<StatusType, TraceEventType>()
        {
            { StatusType.Message, TraceEventType.Information },
            { StatusType.Info,    TraceEventType.Information },
            { StatusType.Busy,    TraceEventType.Information },
            { StatusType.Progress,TraceEventType.Information },
            { StatusType.Success, TraceEventType.Information },
            { StatusType.Error,   TraceEventType.Error       },
            { StatusType.Warning, TraceEventType.Warning     },
            { StatusType.Activity,TraceEventType.Verbose     },
        };

        /// <summary>
        /// Builds the entry the logger writes. The category is the type name, and the severity
        /// comes from DictTraceType; a combined flag value has no key there and throws
        /// KeyNotFoundException. Extended properties start with the executing assembly's version
        /// and a fixed Distribution value, which the formatter template prints as elements.
        /// </summary>
        public virtual LogEntry AsLogEntry()
        {
            return new LogEntry()
            {
                Title = Title.Localized,
                Categories = new string[] { Type.ToString() },
                Severity = DictTraceType[Type],
                Message = Description.Localized,
                ExtendedProperties = new Dictionary<string, object>()
                {
                    ["AssemblyVersion"] = Assembly.GetExecutingAssembly().GetName().Version,
                    ["Distribution"] = "PRO"
                },
            };
        }

    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class GenericStatus : StatusInfo
    {
        public GenericStatus(StatusType type) : base(type)
        {
        }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class InfoStatus : StatusInfo
    {
        public InfoStatus(string locTitle, string locDesc) : base(StatusType.Info, locTitle, locDesc) { }

        public InfoStatus() : this(String.Empty, String.Empty) { }

    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class MessageStatus : StatusInfo
    {
        public MessageStatus(string locTitle, string locDesc) : base(StatusType.Message, locTitle, locDesc) { }

        public MessageStatus() : this(String.Empty, String.Empty) { }

    }

    /// <summary>
    /// Error status with an exception, a severity and a 64-bit code packed from module, severity,
    /// operation and error fields. New instances start with no exception and Expected severity, and
    /// ErrorCode stays 0 until it is set.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ErrorStatus : StatusInfo
    {
        public System.Exception InnerException { get; set; }
        public ulong ErrorCode { get; set; }
        [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
        public enum ErrorSeverity
        {
            Expected,
            Alarming,
            Fatal,
        };
        public ErrorSeverity Severity { get; set; }

        public ErrorStatus(string locTitle, string locDesc) : base(StatusType.Error, locTitle, locDesc)
        {
            InnerException = null;

            Severity = ErrorSeverity.Expected;
        }

        public ErrorStatus() : this(String.Empty, String.Empty) { }

        /// <summary>
        /// X08 pads to at least eight hex digits, so codes with bits above 32 print with more
        /// digits. The exception is appended through its ToString, and nothing is appended when it
        /// is null.
        /// </summary>
        public override string ConsoleString()
        {
            return String.Format("(0x{0:X08}) \"", ErrorCode) + Title.Localized + "\" : " + Description.Localized + ". \n " + InnerException;
        }

        /// <summary>
        /// Field masks for the packed code. The shifts in GetErrorCode equal these byte offsets
        /// times eight: 6→48, 5→40, 3→24 and 0→0.
        /// </summary>
        const uint moduleIDMask = 0x00_FFFF;
        const uint moduleIDBytesOffset = 6;

        const uint severityMask = 0x00_00FF;
        const uint severityBytesOffset = 5;

        const uint operationIDMask = 0x00_FFFF;
        const uint operationIDBytesOffset = 3;

        const uint errorIDMask = 0xFF_FFFF;
        const uint errorIDBytesOffset = 0;

        public static ulong GetErrorCode(ErrorCodes.Modules module, ErrorCodes.Operations operation, ErrorCodes.Error error, ErrorSeverity severity)
        {
            return GetErrorCode((uint)module, (uint)operation, (uint)error, severity);
        }

        /// <summary>
        /// Uses Expected severity, which is 0 and so leaves the severity byte zero.
        /// </summary>
        public static ulong GetErrorCode(ErrorCodes.Modules module, ErrorCodes.Operations operation, ErrorCodes.Error error)
        {
            return GetErrorCode(module, operation, error, ErrorSeverity.Expected);
        }

        /// <summary>
        /// Packs the module into bits 63-48, severity into 47-40, operation into 39-24 and error
        /// into 23-0, dropping bits beyond each mask. For example, module 0x12, Alarming (1),
        /// operation 0x34 and error 0x56 give 0x0012010034000056.
        /// </summary>
        public static ulong GetErrorCode(uint module, uint operation, uint error, ErrorSeverity severity)
        {
            return (((ulong)module & moduleIDMask) << 48) | (((ulong)severity & severityMask) << 40) | (((ulong)operation & operationIDMask) << 24) | (((uint)error & errorIDMask) << 0);
        }

        public override LogEntry AsLogEntry()
        {
            LogEntry entry = base.AsLogEntry();

            // Sixteen hex digits show every field of the packed code.
            entry.ExtendedProperties["ErrorCode"] = string.Format("{0:X16}", ErrorCode);

            // The ampersand is replaced first so that the & inside the &lt; and &gt; entities
            // added afterwards is not escaped again. Escaping keeps the exception text from
            // breaking the XML-like formatter output.
            if (InnerException != null)
                entry.ExtendedProperties["InnerException"] = InnerException.ToString().Replace("&", "&amp;")
                                                                                      .Replace("<", "&lt;")
                                                                                      .Replace(">", "&gt;");

            return entry;
        }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SuccessStatus : StatusInfo
    {
        public System.Exception InnerException { get; set; }

        public SuccessStatus(string locTitle, string locDesc) : base(StatusType.Success, locTitle, locDesc) { }

        public SuccessStatus() : this(String.Empty, String.Empty) { }

    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class WarningStatus : StatusInfo
    {
        public System.Exception InnerException { get; set; }

        public WarningStatus(string locTitle, string locDesc) : base(StatusType.Warning, locTitle, locDesc) { }

        public WarningStatus() : this(String.Empty, String.Empty) { }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class BusyStatus : StatusInfo
    {
        public BusyStatus(string locTitle, string locDesc) : base(StatusType.Busy, locTitle, locDesc) { }

        public BusyStatus() : this(String.Empty, String.Empty) { }

    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ProgressStatus : StatusInfo
    {
        /// <summary>
        /// Progress value carried by this status; it does not appear in the log entry or in the
        /// console string.
        /// </summary>
        public int Progress { get; set; }

        public ProgressStatus() : base(StatusType.Progress) { }

    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ActivityStatus : StatusInfo
    {
        public ActivityStatus(string message) : base(StatusType.Activity, message, null) { }

        public ActivityStatus() : base(StatusType.Activity) { }
    }
}
