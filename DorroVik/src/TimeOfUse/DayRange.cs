/*
 * A timed slice of a day linked to a rate, with start and stop kept as offsets from midnight and
 * written to XML as xs:duration strings. The Rate object itself is not serialized; RateID carries
 * the link, so it must be refreshed with RefreshRateID before saving and the Rate relinked after
 * loading.
 */
using System;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace DorroVik.TimeOfUse
{
    public class DayRange
    {
        public static readonly TimeSpan StartOfDay = new TimeSpan(0);
        public static readonly TimeSpan EndOfDay = new TimeSpan(24, 0, 0);

        [XmlIgnore]
        public TimeSpan Start { get; set; }
        [XmlElement(ElementName = "Start", DataType = "duration")]
        public string StartString { get { return XmlConvert.ToString(Start); } set { Start = (String.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value)); } }
        [XmlIgnore]
        public TimeSpan Stop { get; set; }
        [XmlElement(ElementName = "End", DataType = "duration")]
        public string StopString { get { return XmlConvert.ToString(Stop); } set { Stop = (String.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value)); } }

        [XmlIgnore]
        public Rate Rate { get; set; }
        public int RateID { get; set; }
        public int? SeasonMask { get; set; }
        
        public int? DOWMask { get; set; }

        public DayDefinitionType DayDefinitionType { get; set; }

        public int DaylightOption { get; set; }

        /// <summary>
        /// Throws when no Rate is linked, so every range must have a rate before its owner is
        /// saved.
        /// </summary>
        public void RefreshRateID()
        {
            if (this.Rate == null)
                throw new NullReferenceException("No rate defined");

            RateID = this.Rate.ID;
        }

        /// <summary>
        /// Start must be strictly before Stop, so empty ranges and ranges that wrap past midnight
        /// are invalid.
        /// </summary>
        public bool IsValid()
        {
            if (Start >= Stop)
                return false;
            return true;
        }
    }
}
