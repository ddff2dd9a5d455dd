using System;

using System.Reflection;

namespace DorroVik.Log
{
    /// <summary>
    /// Class to keep one record on a log. Contains one array of objects,each one representing a Product Area.
    /// </summary>
    [Serializable]
    [Obfuscation(Feature = "renaming")]
    public class LogRecord
    {
        /// <summary>
        /// TimeStamp of this record.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Index of this record on its ImportedLog
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Property to flag records as visible or not. Used to exclude invalid records or filter by time ranges.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Flags the record as invalid.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Holder of the actual Log Record.
        /// </summary>
        public object[] Data { get; set; }

        /// <summary>
        /// Class Constructor that initializes the properties for LogRecord.
        /// </summary>
        public LogRecord()
        {
            // Records start visible and valid; filtering and validation clear these flags later.
            // Data is indexed by Header.PositionInRawData when records are merged.
            IsVisible = true;
            IsValid = true;
        }
    }
}
