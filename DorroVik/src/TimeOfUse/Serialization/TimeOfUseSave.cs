/*
 * Stores a time-of-use setup, its rates and day definitions, as XML and reads it back. In the
 * file, ranges refer to rates only by integer ID, so PrepareForSave numbers the rates and copies
 * the IDs into every range before serializing, and RestoreFromSave relinks each range to its Rate
 * object after deserializing. Save, Clone and LoadFromFile each keep that order.
 */
using DorroVik.StatusServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace DorroVik.TimeOfUse.Serialization
{
    public class TimeOfUseSave
    {
        [XmlAttribute]
        public string Name { get; set; }
        public float Version { get; set; }

        public ObservableCollection<Rate> Rates { get; set; }
        public ObservableCollection<DayDefinition> DayDefinitions { get; set; }

        public TimeOfUseSave()
        {
            this.Rates = new ObservableCollection<Rate>();
            this.DayDefinitions = new ObservableCollection<DayDefinition>();

            this.Version = Utils.Version;
        }

        /// <summary>
        /// The given collections are stored as they are, not copied, so later edits to them show up
        /// here.
        /// </summary>
        public TimeOfUseSave(ObservableCollection<Rate> rates, ObservableCollection<DayDefinition> daydefs) :
            this()
        {
            this.Rates = rates;
            this.DayDefinitions = daydefs;

            this.Version = Utils.Version;
        }

        /// <summary>
        /// Assigns IDs to rates and stores each range's rate ID
        /// </summary>
        private void PrepareForSave()
        {
            // Renumbers the live Rate objects 0, 1, 2 in collection order, so each range must
            // point to a rate in Rates for its copied ID to resolve on load.
            int i = 0;
            foreach (Rate r in Rates)
                r.ID = i++;

            foreach (DayDefinition d in DayDefinitions)
                foreach (DayRange r in d.Ranges)
                    r.RefreshRateID();
        }

        private void RestoreFromSave()
        {
            foreach (DayDefinition d in DayDefinitions)
            {
                foreach (DayRange r in d.Ranges)
                {
                    IEnumerable<Rate> toCheck = Rates.Where(o => o.ID == r.RateID);
                    // Exactly one rate must carry the range's ID; none or several throws
                    // InvalidDataException.
                    if (toCheck.Count() != 1)
                        throw new InvalidDataException("Could not link back range to valid rate");

                    r.Rate = toCheck.First();
                }
            }
        }

        /// <summary>
        /// Returns false instead of throwing: any failure, including a range without a rate, is
        /// reported through StatusHandler.Default and the console.
        /// </summary>
        public bool Save(string path)
        {
            try
            {
                PrepareForSave();

                XmlSerializer x = new XmlSerializer(typeof(TimeOfUseSave));
                StreamWriter w = new StreamWriter(path);
                x.Serialize(w, this);
                w.Close();
                return true;
            }
            catch (System.Exception e)
            {
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = (LocalizedString)"ERROR_Save",
                    Description = (LocalizedString)"ERROR_SaveDesc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = e,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse, ErrorCodes.Operations.Serialize,
                    ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected),
                };
                System.Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes a deep copy by serializing to memory and back, so the copy's rates and ranges are
        /// new objects linked among themselves; it renumbers this instance's rate IDs first, and
        /// errors are not caught.
        /// </summary>
        public TimeOfUseSave Clone()
        {
            PrepareForSave();
            TimeOfUseSave p = null;

            using (MemoryStream m = new MemoryStream())
            {
                XmlSerializer x = new XmlSerializer(typeof(TimeOfUseSave));
                x.Serialize(m, this);
                m.Seek(0, SeekOrigin.Begin);
                p = x.Deserialize(m) as TimeOfUseSave;
            }

            if (p != null)
            {
                p.RestoreFromSave();
            }

            return p;
        }

        /// <summary>
        /// Returns null when the file does not exist; read or format errors and ranges that cannot
        /// be linked throw.
        /// </summary>
        public static TimeOfUseSave LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return null;

            XmlSerializer x = new XmlSerializer(typeof(TimeOfUseSave));
            StreamReader w = new StreamReader(path);
            TimeOfUseSave res = x.Deserialize(w) as TimeOfUseSave;
            res.RestoreFromSave();
            w.Close();
            return res;
        }
    }
}
