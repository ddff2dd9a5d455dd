using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace DorroVik.StatusServices
{
    /// <summary>
    /// Public setters and parameterless constructors keep these types usable with XmlSerializer.
    /// </summary>
    public class LogReport
    {
        public DateTime GenerationDate { get; set; }


        /// <summary>
        /// Motivo das informações de diagnóstico estarem incluídas no relatório.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<LogMessage> EventEntries { get; set; }

        public LogReport()
        {
            EventEntries = new List<LogMessage>();
        }
    }
    /// <summary>
    /// Element names mirror the LogMessage template in DynamicConfigLogger, so an event-log entry's
    /// text can be read back into this type.
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// Data e Hora em que a mensagem
        /// de evento foi emitida
        /// </summary>
        public string Timestamp { get; set; }

        /// <summary>
        /// Categoria do evento (Activity, Error, Warning, Success, Info, Progress...)
        /// </summary>
        public StatusInfo.StatusType Category { get; set; }


        /// <summary>
        /// Título do evento registrado
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Mensagem descritiva do evento registrado
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Property names match the keys written by StatusInfo.AsLogEntry and
        /// ErrorStatus.AsLogEntry. The "Distribution" key has no property here.
        /// </summary>
        public LogMessageExtendedProperties ExtendedProperties { get; set; }

        public LogMessage()
        {
        }

        public class LogMessageExtendedProperties
        {
            /// <summary>
            /// Versão do PowerMANAGER no qual o evento foi emitido
            /// </summary>
            public string AssemblyVersion { get; set; }


            /// <summary>
            /// Se houver, é o código do Erro
            /// </summary>
            public string ErrorCode { get; set; }


            /// <summary>
            /// Serialização da exceção
            /// </summary>
            public string InnerException { get; set; }

            public LogMessageExtendedProperties()
            {

            }
        }
    }
}
