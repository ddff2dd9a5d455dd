/*
 * Builds the register path strings used to read one historical log. Fixed names for the retrieval
 * session and window are combined with per-log names formatted from the stored log number. Each
 * per-log property reformats LogNumber on every read, so changing LogNumber after construction
 * changes all later names. Some names end in a bracketed range or index, which stays part of the
 * string.
 */
namespace DorroVik.Log.Sockets
{
    public class SharkLogReferences
    {
        public const string LogNumberForRetrievalRegister = "LogNumber[15:8]";
        public const string EnableLogRetrievalRegister = "SessionEnabled[7:7]";
        public const string LogRetrievalScopeRegister = "DataType[6:0]";

        public const string LogRecordsPerWindow = "LogRetrievalWindow/RecordsPerWindow";
        public const string LogRepeatCount = "LogRetrievalWindow/RepeatCount";

        public const string LogRetrievalWindowStatus = "LogOffset/WindowStatus";
        public const string LogOffsetWindowMSB = "LogOffset/LogOffSet[0]";
        public const string LogOffsetWindowLSW = "LogOffset[1]";
        public const string LogRetrievalWindow = "LogRetrievalWindow[0]";
        /// <summary>
        /// Composite format string whose {0} callers fill through string.Format, so index 3 gives
        /// "LogRetrievalWindow[3]".
        /// </summary>
        public const string LogRetrievalWindowIndex = "LogRetrievalWindow[{0}]";

        public const string EnergyDigitsRegister = "NumberOfEnergyDigits[9:8]";
        public const string EnergyDigitsAfterDecimalPointRegister = "EnergyDigitsAfterDecimalPoint[2:0]";

        public const string EnergyScaleRegister = "EnergyScale[6:4]";

        public const int MAXIMUM_QUANTITIES = 116;

        /// <summary>
        /// Any int is accepted and used as given in every formatted name, so -1 yields
        /// "Log-1Interval".
        /// </summary>
        public SharkLogReferences(int logNumber)
        {
            LogNumber = logNumber;
        }

        public int LogNumber { get; set; }

        /// <summary>
        /// Returns LogNumber plus one, so log 0 gives 1, while the register names below embed
        /// LogNumber unchanged.
        /// </summary>
        public int LogNumberToRetrieval
        {
            get
            {
                return LogNumber + 1;
            }
        }

        internal string MaxNumberRecordsRegister
        {
            get
            {
                // For log 1 this is "u32Log1Size"; only this name and NumberRecordsRegister carry
                // the "u32" prefix.
                return string.Format("u32Log{0}Size", LogNumber);
            }

        }

        internal string NumberRecordsRegister
        {
            get
            {
                return string.Format("u32Log{0}NumberRecords", LogNumber);
            }
        }

        internal string RecordSizeRegister
        {
            get
            {
                return string.Format("Log{0}RecordSize", LogNumber);
            }
        }

        internal string LogAvailabilityRegister
        {
            get
            {
                return string.Format("Log{0}Availability", LogNumber);
            }

        }

        internal string TimeStampFirstRecordRegister
        {
            get
            {
                return string.Format("Log{0}FirstTimeStamp[0]", LogNumber);
            }

        }
        internal string TimeStampLastRecordRegister
        {
            get
            {
                return string.Format("Log{0}LastTimeStamp[0]", LogNumber);
            }

        }

        internal string LogIntervalRegister
        {
            get
            {
                return string.Format("Log{0}Interval", LogNumber);
            }
        }

        internal string LogRegistersPerRecordRegister
        {
            get
            {
                return string.Format("Log{0}/Registers", LogNumber);
            }
        }
        internal string LogQuantitiesRecorded
        {
            get
            {
                return string.Format("Log{0}Setup[0]", LogNumber);
            }
        }

        internal string LogQuantitiesDescriptors
        {
            get 
            {
                // The {0} placeholder appears twice and both take the same log number, so log 2
                // gives "Log2RegisterHeader[0]/Log2RegisterDescriptor[0]".
                return string.Format("Log{0}RegisterHeader[0]/Log{0}RegisterDescriptor[0]", LogNumber);
            }

        }

        internal string ResetHistoricalLog
        {
            get
            {
                return string.Format("ResetHistoricalLog{0}",LogNumber);
            }

        }

        internal string AreaName
        {
            get
            {
                // The number is appended after a fixed "AREA000" prefix with no padding, so log 5
                // gives "AREA0005" and log 12 gives "AREA00012".
                return string.Format("AREA000{0}",LogNumber);
            }
        }

    }

}
