/*
 * Holds one scheduled relay event (day, action, relay, time and enabled flag) in a form
 * XmlSerializer can write and read. Time is the stored value. TimeString exposes it as an
 * xs:duration element named Time, and TimeDateTime exposes it as a DateTime anchored on a fixed
 * date.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

namespace DorroVik.Eventos
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class Event
    {
        public static readonly TimeSpan DefaultTime = new TimeSpan(0, 0, 0);

        public string Name { get; set; }
        public DiasDaSemana Dia { get; set; }

        public TypeAction Acao { get; set; }

        public ReleType Rele { get; set; }

        public int Index { get; set; }

        public bool isEnabled { get; set; }

        public List<ReleType> RelayDefinitions { get; set; }

        [XmlIgnore]
        public TimeSpan Time { get; set; }

        [XmlElement(DataType = "duration", ElementName = "Time")]
        public string TimeString
        {
            get
            {
                return XmlConvert.ToString(Time);
            }
            set
            {

                // A missing or empty element yields a zero time rather than an exception from
                // XmlConvert.
                if(string.IsNullOrEmpty(value))
                {
                    Time = TimeSpan.Zero;
                    return;
                } 
                Time = XmlConvert.ToTimeSpan(value);
            }
        }

        private static readonly DateTime OffsetDate = new DateTime(2000, 1, 1, 0, 0, 0);

        [XmlIgnore]
        public DateTime TimeDateTime
        {
            get
            {
                return OffsetDate.Add(Time);
            }

            set
            {
                // A later value adds the difference to Time, so Time can pass one day. For
                // example, Time 01:00 set to the second day at 03:00 becomes 27:00. Otherwise only
                // the time of day is kept and the date is dropped.
                if (value > TimeDateTime)
                    Time = Time.Add(value - (TimeDateTime));
                else
                    Time = value.TimeOfDay;
            }
        }


        public Event()
        {
            // Starts empty so that relays can be appended right after construction.
            RelayDefinitions = new List<ReleType>();
        }

    }
}
