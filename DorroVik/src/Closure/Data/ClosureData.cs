/*
 * Holds a meter's closure schedule as a list of per-month entries, an enabled flag and a format
 * version, and saves or loads it as XML with XmlSerializer. Each entry keeps its day, hour and
 * minute inside one TimeSpan, which is serialized as an XML duration. The Day, Hour, Minute,
 * DayTimeSpan and Time properties each change one part of that span by adding or subtracting the
 * difference, leaving the other parts as they were. SetDay replaces the first entry for the same
 * month before adding the new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;

namespace DorroVik.Closure.Data
{
    public class ClosureData
    {
        [XmlElement("DataDay")]
        public List<ClosureDataDay> Days { get; set; }

        [XmlAttribute("Version")]
        public float Version { get; set; }

        public bool IsEnabled { get; set; }

        public ClosureData()
        {
            Days = new List<ClosureDataDay>();
            // New instances carry the current application version. When a file is loaded,
            // deserialization overwrites it with the file's Version attribute.
            Version = Utils.Version;
        }

        public ClosureDataDay GetForMonth(ClosureDataMonths m)
        {
            // Returns the first entry for the month, or null when there is none.
            return (from o in this.Days where o.Month == m select o).FirstOrDefault();
        }

        public void SetDay(ClosureDataDay d)
        {
            // The old entry is removed and the new one appended, so the order of Days changes.
            // Only the first match is removed.
            ClosureDataDay existing = this.GetForMonth(d.Month);

            if (existing != null)
                this.Days.Remove(existing);

            this.Days.Add(d);
        }

        public void Save(string FilePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ClosureData));

            // Overwrites any existing file at the path.
            StreamWriter writer = new StreamWriter(FilePath);
            serializer.Serialize(writer, this);
            writer.Close();
        }
        public static ClosureData LoadFromFile(string FilePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ClosureData));

            StreamReader reader = new StreamReader(FilePath);
            ClosureData result = serializer.Deserialize(reader) as ClosureData;
            reader.Close();

            return result;
        }

        
        #region ClosureDataDay

        public class ClosureDataDay
        {
            public ClosureDataMonths Month { get; set; }
            public int Index { get; set; }
            public DateTime DateSelfRead { get; set; }
            public DateTime TimeSelfRead { get; set; }
            public bool IsEnabled { get; set; }

            [XmlIgnore]
            public TimeSpan Date { get; set; }

            /// <summary>
            /// Fixed base date for Time, so Time always falls on this date and only its time of day
            /// carries meaning.
            /// </summary>
            static readonly DateTime DefaultDateTime = new DateTime(2000, 1, 1);

            #region Conveniency Properties

            /// <summary>
            /// Serializes Date under the element name Date as an ISO 8601 duration; for example,
            /// day 15 at 13:30 becomes P15DT13H30M. An empty value reads back as zero.
            /// </summary>
            [XmlElement(DataType = "duration", ElementName = "Date")]
            public string DayString
            {
                get
                {
                    return XmlConvert.ToString(this.Date);
                }

                set
                {
                    this.Date = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
                }
            }

            [XmlIgnore]
            public int Day
            {
                get
                {
                    return this.Date.Days;
                }
                // Shifts Date by the difference in whole days, so the hour and minute stay. For
                // example, Date 1.13:30 set to Day 15 adds 14 days, giving 15.13:30.
                set
                {
                    // test if increaseing or decreasing
                    if (value > this.Day)
                        this.Date = this.Date.Add(new TimeSpan(value - this.Day, 0, 0, 0));
                    else
                        this.Date = this.Date.Subtract(new TimeSpan(this.Day - value, 0, 0, 0));
                }
            }

            [XmlIgnore]
            public DateTime Time
            {
                get
                {
                    // Hour and minute placed on the base date; days and seconds in Date are not
                    // included.
                    return DefaultDateTime.Add(this.DayTimeSpan);
                }
                set
                {
                    // Only the value's time of day is used. For example, Date 15.08:00 set to a
                    // value at 13:30 adds 5:30, giving 15.13:30 with the day unchanged.
                    DateTime dtAdd = DefaultDateTime.Add(value.TimeOfDay);

                    if (dtAdd > this.Time)
                        this.Date = this.Date.Add(dtAdd - this.Time);
                    else
                        this.Date = this.Date.Subtract(this.Time - dtAdd);
                }
            }

            [XmlIgnore]
            public TimeSpan DayTimeSpan
            {
                get
                {
                    // Keeps only hours and minutes, dropping days and seconds.
                    return new TimeSpan(this.Date.Hours, this.Date.Minutes, 0);
                }

                set
                {
                    // ClosureIMS sets this with a span of minutes after midnight. For example, 810
                    // minutes moves the time to 13:30 and keeps the current day.
                    if (value > this.DayTimeSpan)
                        this.Date = this.Date.Add(value - this.DayTimeSpan);
                    else
                        this.Date = this.Date.Subtract(this.DayTimeSpan - value);
                }
            }

            [XmlIgnore]
            public int Hour
            {
                get
                {
                    return this.Date.Hours;
                }
                // Shifts by whole hours, and TimeSpan carries any overflow into the days. For
                // example, setting Hour to 25 from 0 adds 25 hours, which raises the day by one
                // and sets the hour to 1.
                set
                {
                    // test if increaseing or decreasing
                    if (value > this.Hour)
                        this.Date = this.Date.Add(new TimeSpan(value - this.Hour, 0, 0));
                    else
                        this.Date = this.Date.Subtract(new TimeSpan(this.Hour - value, 0, 0));
                }
            }

            [XmlIgnore]
            public int Minute
            {
                get
                {
                    return this.Date.Minutes;
                }
                // Shifts by whole minutes; for example, setting 60 from 0 adds one hour.
                set
                {
                    // test if increaseing or decreasing
                    if (value > this.Minute)
                        this.Date = this.Date.Add(new TimeSpan(0, value - this.Minute, 0));
                    else
                        this.Date = this.Date.Subtract(new TimeSpan(0, this.Minute - value, 0));
                }
            }

            #endregion

            #region Constructors
            public ClosureDataDay()
            {
                // A new entry defaults to the General month, day 1, 00:00.
                this.Month = ClosureDataMonths.General;
                this.Date = new TimeSpan(1, 0, 0, 0);
            }
            #endregion
        }
        #endregion
    }
}
