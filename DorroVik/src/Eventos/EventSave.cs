/*
 * Wraps an event collection and a version number as the root of an XML document, and writes it to
 * or reads it from a file with XmlSerializer. Save and Load each catch every exception and publish
 * an ErrorStatus through StatusHandler.Default. They report failure by return value (false or
 * null) instead of throwing. Load is an instance method but returns a separate deserialized
 * object, so callers must use its return value.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using DorroVik.StatusServices;

namespace DorroVik.Eventos
{
    public class EventSave
    {
        //relacionado com a versao da aplicaçao PM que foi utilizada pra criar o arquivo, pacote tambem
        public float Version { get; set; }
        public ObservableCollection<Event> Eventos {get; set;}

        /// <summary>
        /// Public parameterless constructor, which XmlSerializer requires; Import also uses it to
        /// get an instance for Load.
        /// </summary>
        public EventSave()
        {

        }

        public EventSave(ObservableCollection<Event> EventsDefinitions)
            :this()
        {
            Eventos = EventsDefinitions;
            // Only this constructor stamps the current application version. A loaded object takes
            // its Version from the file.
            Version = Utils.Version;

        }

        public bool Save(string path)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(EventSave));
                StreamWriter sw = new StreamWriter(path);
                xs.Serialize(sw, this);
                sw.Close();
                return true;
            }

            catch (Exception ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_Save",
                    Description = "ERROR_SaveDesc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events,
                                                         ErrorCodes.Operations.Serialize,
                                                         ErrorCodes.Error.ParseError,
                                                         ErrorStatus.ErrorSeverity.Expected)
                };
                // On failure Save only logs to the console in addition to the status, whereas Load
                // also shows a dialog.
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        public EventSave Load(string path)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(EventSave));
                StreamReader sr = new StreamReader(path);
                EventSave events = xs.Deserialize(sr) as EventSave;
                sr.Close();
                return events;
            }

            catch (Exception ex)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "MENSAGEM_ErrorLoad",
                    Description = "ERROR_Load",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Events,
                                                         ErrorCodes.Operations.Deserialize,
                                                         ErrorCodes.Error.ParseError,
                                                         ErrorStatus.ErrorSeverity.Expected)
                };
                // After the error dialog, null is returned; Import checks for it to report
                // failure.
                Utils.ShowError("ERRO_Xml", "");
                return null;
            }
        }

    }
}
