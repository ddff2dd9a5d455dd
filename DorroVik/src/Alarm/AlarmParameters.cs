/*
 * Plain XML-mapped records describing the selectable measured quantities with their allowed range,
 * the alarm actions and the tolerance bounds. ToString returns Name, so lists bound to these
 * objects show the name.
 */
using System.Xml.Serialization;
using DorroVik.Controls;

namespace DorroVik.Alarm
{
    public class Grandeza
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("ID")]
        public int ID { get; set; }

        [XmlAttribute("MinValue")]
        public float MinValue { get; set; }

        [XmlAttribute("MaxValue")]
        public float MaxValue { get; set; }

        /// <summary>
        /// It has no XmlAttribute, so XmlSerializer maps it as a child element. Left null, it
        /// counts as not power factor in Alarm.IsValid.
        /// </summary>
        public bool? IsPF { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Acao
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("ID")]
        public int ID { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Tolerancia
    {
        [XmlAttribute("Min")]
        public int Min { get; set; }

        [XmlAttribute("Max")]
        public int Max { get; set; }
        
    }
}
