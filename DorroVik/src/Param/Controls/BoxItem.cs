/*
 * Plain entries read from XML attributes. BoxItem and TimeSelectorItem pair a label key with an
 * integer MapsTo value, and MapItem pairs two strings. For the label types, Label passes the
 * stored key through Utils.StringLocalizavel on each read, and only LocalizedLabel is serialized.
 */
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class BoxItem
    {
        [XmlIgnore]
        public string Label
        {
            get
            {
                return Utils.StringLocalizavel(this.LocalizedLabel);
            }
        }
        [XmlAttribute("Label")]
        public string LocalizedLabel { get; set; }
        [XmlAttribute("MapsTo")]
        public int MapsTo { get; set; }

    }
    public class MapItem
    {
        [XmlAttribute("SourceValue")]
        public string SourceValue { get; set; }
        [XmlAttribute("MapsTo")]
        public string MapsTo { get; set; }

    }

    public class TimeSelectorItem
    {
        [XmlIgnore]
        public string Label
        {
            get
            {
                return Utils.StringLocalizavel(this.LocalizedLabel);
            }
        }
        [XmlAttribute("Label")]
        public string LocalizedLabel { get; set; }
        [XmlAttribute("MapsTo")]
        public int MapsTo { get; set; }
        /// <summary>
        /// With no name given, the attribute takes the property name, Multiplier.
        /// </summary>
        [XmlAttribute]
        public double Multiplier { get; set; }

    }
}
