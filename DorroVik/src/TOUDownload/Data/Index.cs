/*
 * Describes one index entry whose fields are all written as XML attributes rather than child
 * elements, with Rate read as an integer.
 */
using System;
using System.Xml.Serialization;

namespace DorroVik.TOUDownload.Data {
    public class Index {
        [XmlAttribute]
        public string UniqueID { get; set; }
        
        [XmlAttribute]
        public string LocalizedName { get; set; }

        [XmlAttribute]
        public string Icon { get; set; }

        [XmlAttribute]
        public int Rate { get; set; }

        [XmlAttribute]
        public string SelfReadTime { get; set; }
    }
}
