/*
 * Maps one register to a power type and phase. The XML attributes carry the configuration, while
 * Value is ignored by the serializer and stays null until UpdateTargets sets it.
 */
using System.Xml.Serialization;

namespace DorroVik.Instantanea.TrianglePower
{
    public class PowerValue
    {
        [XmlAttribute("RegisterName")]
        public string RegisterName { get; set; }

        [XmlAttribute("PowerType")]
        public PowerType PowerType { get; set; }

        [XmlAttribute("PowerPhase")]
        public PowerPhase PowerPhase { get; set; }

        [XmlAttribute("LocalizedName")]
        public string LocalizedName { get; set; }

        [XmlIgnore]
        public int? Value { get; set; }
    }
}
