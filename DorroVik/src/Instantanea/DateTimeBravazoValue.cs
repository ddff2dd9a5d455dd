/*
 * A DateTimeValue variant that takes a ready DateTime instead of a hex code and carries three
 * string bindings stored as XML attributes; display and hex encoding are inherited from
 * DateTimeValue.
 */
using PnPAL;
using System.Xml.Serialization;
using System;

namespace DorroVik.Instantanea
{
    public class DateTimeBravazoValue : DateTimeValue
    {
        [XmlAttribute("MinuteHourBinding")]
        public string MinuteHourBinding
        {
            get;
            set;
        }

        [XmlAttribute("DowDayBinding")]
        public string DowDayBinding
        {
            get;
            set;
        }

        [XmlAttribute("MounthYearBinding")]
        public string MounthYearBinding
        {
            get;
            set;
        }



        public override void UpdateValue(object value)
        {
            // Unboxing throws if value is null or is not a DateTime.
            _value = (DateTime)value;

            OnPropertyChanged("ValueAsString");
        }
    }
}
