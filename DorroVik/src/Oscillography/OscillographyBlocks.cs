/*
 * Root list of axis groups; IsVisible is the inverse of OnlyInternal.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace DorroVik.Oscillography
{
    public class OscillographyBlocks
    {
        [XmlAttribute("OnlyInternal")]
        public bool OnlyInternal { get; set; }

        [XmlElement("OscillographyAxis")]
        public List<OscillographyAxis> OscillographyAxis { get; set; }

        [XmlIgnore]
        public bool IsVisible
        {
            get
            {
                return !this.OnlyInternal;
            }
        }
    }
}
