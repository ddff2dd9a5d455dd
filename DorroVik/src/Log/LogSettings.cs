/*
 * Holds logging options that XmlSerializer reads from or writes to XML under the root element
 * MemoriaMassa, with an optional area description nested as a child element. The partial download
 * start and end stay in memory only.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace DorroVik.Log
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [XmlRoot(ElementName="MemoriaMassa")]
    public class LogSettings
    {
        /// <summary>
        /// These flags are nullable, so an element missing from the XML leaves the flag null rather
        /// than false.
        /// </summary>
        public bool? ColumnAutoIncrement { get; set; }
        public bool? BitMaskHeaders { get; set; }
        public bool? MultipleHeaders { get; set; }

        public bool? DownloadProductAreaHeaders { get; set; }

        public bool? DisableMassMemory { get; set; }        
        public bool? PartialDataDownload { get; set; }
        public bool? IsLogProgressIndeterminate { get; set; }
        public bool? HasTurboLog { get; set; }
        public string CheckDatalog { get; set; }
        
        public AreaDescription AreaDescription { get; set; }

        [XmlIgnore]
        public DateTime? PartialDataDownloadStart { get; set; }
        [XmlIgnore]
        public DateTime? PartialDataDownloadEnd { get; set; }
    }

    public class AreaDescription
    {
        public string RegisterBase { get; set; }
        public int Length { get; set; }
        
    }
}
