/*
 * Holds a named, indexed time of day that XmlSerializer stores as an XML duration string, and
 * offers it to date-based controls as a DateTime on the fixed base date OffsetDate.
 */
using System;
using System.Xml.Serialization;

namespace DorroVik.RenletoTOUDownload
{
    public class RenletoTOUDownload
    {

        public string Name { get; set; }

        public int Index { get; set; }

        [XmlIgnore]
        public TimeSpan Time { get; set; }

        [XmlElement(DataType = "duration", ElementName = "Time")]
        public string TimeString
        {
            get { return global::System.Xml.XmlConvert.ToString(Time); }
            set { Time = string.IsNullOrEmpty(value) ? TimeSpan.Zero : global::System.Xml.XmlConvert.ToTimeSpan(value); }
        }

        [XmlIgnore]
        public DateTime TimeDateTime
        {
            get { return OffsetDate.Add(Time); }
            set
            {
                // Shifting Time by the difference from the current value amounts to value minus
                // OffsetDate: OffsetDate plus 6 h 30 m gives 06:30, and one day later gives
                // 1.06:30.
                Time = value > TimeDateTime ? Time.Add(value - TimeDateTime) : Time.Subtract(TimeDateTime - value);
            }
        }

        public static readonly TimeSpan DefaultTime = new TimeSpan(0, 0, 0);

        private static readonly DateTime OffsetDate = new DateTime(2000, 1, 1);
    }
}
