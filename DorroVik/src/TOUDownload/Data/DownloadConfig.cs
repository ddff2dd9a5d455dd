/*
 * Holds the selection a download is asked for, built in code or read as XML: info columns plus
 * measure columns, each pairing a rate name and a period with the measures to fetch.
 */
using DorroVik.TimeOfUse;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.TOUDownload.Data {
    public class DownloadColumns {
        public TimeOfUsePeriods Period { get; set; }

        public string Rate { get; set; }

        public List<TimeOfUseMeasures> Measures { get; set; }

        /// <summary>
        /// Measures starts empty so callers can Add to it at once.
        /// </summary>
        public DownloadColumns() {
            this.Measures = new List<TimeOfUseMeasures>();
        }
    }

    public class DownloadConfig {
        [XmlArrayItem("InfoColumn")]
        public List<TimeOfUseInformations> InfoColumns { get; set; }

        public List<DownloadColumns> MeasureColumns { get; set; }

        public DownloadConfig() {

            this.InfoColumns = new List<TimeOfUseInformations>();
            this.MeasureColumns = new List<DownloadColumns>();
        }

    }
}
