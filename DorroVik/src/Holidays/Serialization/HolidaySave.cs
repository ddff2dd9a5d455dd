/*
 * Saves a holiday list to an XML file and loads it back with XmlSerializer, stamping saved files
 * with Utils.Version. Save and LoadFromFile report failures through StatusHandler rather than
 * throwing, returning false or null respectively.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using DorroVik.TimeOfUse;
using System.Collections.ObjectModel;
using DorroVik.StatusServices;

namespace DorroVik.Holidays.Serialization
{
    public class HolidaySave
    {
        public float Version { get; set; }

        public ObservableCollection<Holiday> Holidays { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object while
        /// loading.
        /// </summary>
        public HolidaySave()
        {
        }

        public HolidaySave(ObservableCollection<Holiday> holiday)
            : this()
        {
            this.Holidays = holiday;
            this.Version = Utils.Version;
        }

        /// <summary>
        /// Returns true once the whole object, Version and Holidays, is written to path; an
        /// unwritable path or a serialization error sets a ParseError status and returns false.
        /// </summary>
        public bool Save(string path)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(HolidaySave));
                StreamWriter tw = new StreamWriter(path);
                xs.Serialize(tw, this);
                tw.Close();
                return true;
            }
            catch (Exception ex)
            {
                StatusHandler.Default.Status =
                    new ErrorStatus()
                    {
                        Title = "ERROR_Save",
                        Description = "ERROR_SaveDesc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Holidays, ErrorCodes.Operations.Serialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected)
                    };
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null both when the file does not exist and when reading fails, but sets an error
        /// status only in the failure case, so a caller cannot tell a missing file from a bad one
        /// by the result alone.
        /// </summary>
        public static HolidaySave LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return null;

            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(HolidaySave));
                StreamReader tr = new StreamReader(path);
                HolidaySave holiday = xs.Deserialize(tr) as HolidaySave;
                tr.Close();
                return holiday;
            }
            catch (Exception ex)
            {
                StatusHandler.Default.Status =
                    new ErrorStatus()
                    {
                        Title = "MENSAGEM_ErrorLoad",
                        Description = "ERROR_Load",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Holidays, ErrorCodes.Operations.Deserialize, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected)
                    };
                return null;
            }

        }
    }
}
