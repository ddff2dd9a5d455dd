/*
 * Takes an already assembled boxed DateTime as the reading and raises a ValueAsString change
 * notification. Any other boxed type throws InvalidCastException on unboxing.
 */
using System;
using System.Xml.Serialization;

namespace DorroVik.Instantanea
{
    public class DateTimeSharkValue : DateTimeValue
    {
        [XmlAttribute("DayHourBinding")]
        public string DayHourBinding { get; set; }

        [XmlAttribute("MinuteSecondBinding")]
        public string MinuteSecondBinding { get; set; }

        public override void UpdateValue( object value )
        {
            _value = (DateTime)value;
            OnPropertyChanged("ValueAsString");
        }
    }
}
