using System;
using System.Collections.Generic;
using System.Linq;


namespace DorroVik.Log
{
    /// <summary>
    /// Defines how to concatenate a group of log records.
    /// </summary>
    public static class ConcatenatedRecord
    {
        #region Fields

        /// <summary>
        /// Dicionary with all ConcatenatedRecord functions
        /// </summary>
        private static Dictionary<tagvaluetype, Func<List<LogRecord>, Header, bool?, object>> Functions = new
            Dictionary<tagvaluetype, Func<List<LogRecord>, Header, bool?, object>>
            {
                {tagvaluetype.ID_SERIES_VALUE_TYPE_NONE, EvaluateNone},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_VAL, EvaluateNone},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_STATUS, EvaluateNone},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_TIME, EvaluateLastRecord},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_MIN, EvaluateMin},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_MAX, EvaluateMax},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_AVG, EvaluateAverage},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_BINHIGH, EvaluateBin},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_BINLOW, EvaluateBin},
                {tagvaluetype.ID_SERIES_VALUE_TYPE_COUNT, EvaluateLastRecord}
            };

        #endregion

        #region Functions

        /// <summary>
        /// Evalutes a list of records for a specific PA header and returns a single value for that PA header.
        /// </summary>
        /// <param name="records">List of records to evaluate</param>
        /// <param name="header">Header to evaluate</param>
        /// <param name="isLogBindedEnergy">Optional parameter that when supplied, and the value is true, indicates that the energy records for instance in M500 need to be concatenated (and added).</param>
        /// <returns></returns>
        public static object GetConcatenatedRecord(this List<LogRecord> records, Header header, bool? isLogBindedEnergy = null)
        {
            // Dispatches on the header's ValueType. A ValueType missing from Functions throws
            // KeyNotFoundException instead of falling back.
            return Functions[header.ValueType](records, header, isLogBindedEnergy);
        }

        #region Specific Functions
        /// <summary>
        /// The checks run in order, so the peak-demand rule wins over the energy and voltage rules.
        /// </summary>
        static object EvaluateNone(List<LogRecord> records, Header header,bool? isLogBindedEnergy = null)
        {
            //Especial simbolo de freqûencia Relative maximum demand
            if (header.QuantityCharacteristic == tagquantitycharacteristic.ID_QC_P_PEAK_DEMAND)
            {
                return Utils.Max(records, header.PositionInRawData);
            }
            //energias em M500
            if (header.QuantityMeasured == tagquantitymeasured.ID_QM_ENERGY && isLogBindedEnergy.HasValue)
            {
                // With isLogBindedEnergy null, energy headers skip this block and fall through to
                // the later rules.
                if (isLogBindedEnergy.Value == false)
                {
                    return Utils.Last(records, header.PositionInRawData);
                }
                return Utils.Sum(records, header.PositionInRawData);

            }

            if (header.QuantityMeasured == tagquantitymeasured.ID_QM_VOLTAGE)
            {
                return Utils.Average(records, header.PositionInRawData);
            }

            if (header.Name == "RecordValidation")
            {
                // Reads as (x.IsValid == anyInvalid) == false. If any record is invalid, this
                // takes the first invalid record; otherwise it takes the first record. The list
                // must not be empty, or Data is read from null.
                return records.FirstOrDefault(x => x.IsValid == records.Any(y => !y.IsValid) == false).Data[header.PositionInRawData];
            }
 
            return Utils.Last(records, header.PositionInRawData);

        }
        
        /// <summary>
        /// Time and count columns keep the value of the last record.
        /// </summary>
        static object EvaluateLastRecord(List<LogRecord> records, Header header, bool? isLogBindedEnergy = null)
        {
            return Utils.Last(records, header.PositionInRawData);
        }
        
        static object EvaluateMin(List<LogRecord> records, Header header,bool? isLogBindedEnergy = null)
        {
            //timeStap
            if (header.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP)
            {
                // The timestamp check comes first, so timestamps take the minimum even when stored
                // as INTEGER4.
                return Utils.Min(records, header.PositionInRawData);                
            }
            //DataQuality; Format Int32|UInt32 (Status Words) (unmasked): Static hint 
            if (header.PhysicalType == tagphysicaltype.ID_PHYS_TYPE_INTEGER4)
            {
                // Status words are flags, so the last record's word is kept instead of the
                // smallest.
                return Utils.Last(records, header.PositionInRawData);
            }
            return Utils.Min(records, header.PositionInRawData);
        }

        static object EvaluateMax(List<LogRecord> records, Header header,bool? isLogBindedEnergy = null)
        {
            //timeStap
            if (header.QuantityUnit== tagquantityunits.ID_QU_TIMESTAMP)
            {
                // The timestamp check comes first, so timestamps take the maximum even when stored
                // as INTEGER4.
                return Utils.Max(records, header.PositionInRawData);                
            }
			//DataQuality; Format Int32|UInt32 (Status Words) (unmasked)
			if (header.PhysicalType == tagphysicaltype.ID_PHYS_TYPE_INTEGER4)
			{
				return Utils.Last(records, header.PositionInRawData);
			}
            return Utils.Max(records, header.PositionInRawData);
        }

        static object EvaluateAverage(List<LogRecord> records, Header header,bool? isLogBindedEnergy = null)
        {
            // Unitless averages, such as power factor, keep the last value instead of a mean.
            if (header.QuantityUnit == tagquantityunits.ID_QU_NONE)
            { 
                //correção da concatenação de Factor Power's
                return Utils.Last(records, header.PositionInRawData);
            }
            return Utils.Average(records, header.PositionInRawData);
        }

        static object EvaluateBin(List<LogRecord> records, Header header,bool? isLogBindedEnergy = null)
        {
            // energias em M500
            if (header.QuantityMeasured == tagquantitymeasured.ID_QM_ENERGY && isLogBindedEnergy.GetValueOrDefault())
            {
                return Utils.Sum(records, header.PositionInRawData);
            }
            return Utils.Last(records, header.PositionInRawData);
        }        

        #endregion

        #endregion
    }
}
