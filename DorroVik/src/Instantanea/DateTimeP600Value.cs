/*
 * A DateTimeValue variant that takes a ready DateTime instead of a hex code and carries five
 * string bindings, month through second, stored as XML attributes; display and hex encoding are
 * inherited from DateTimeValue.
 */
using PnPAL;
using System.Xml.Serialization;
using System;

namespace DorroVik.Instantanea
{
    public class DateTimeP600Value : DateTimeValue
    {
        [XmlAttribute("MonthBinding")]
        public string MonthBinding
        {
            get;
            set;
        }

        [XmlAttribute("DayBinding")]
        public string DayBinding
        {
            get;
            set;
        }

        [XmlAttribute("HourBinding")]
        public string HourBinding
        {
            get;
            set;
        }

        [XmlAttribute("MinuteBinding")]
        public string MinuteBinding
        {
            get;
            set;
        }

        [XmlAttribute("SecondBinding")]
        public string SecondBinding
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
