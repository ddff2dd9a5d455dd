/*
 * Describes what a meter's download supports and picks the handler class that carries it out.
 * GetHandler turns HandlerType into a new handler object, then wires this definition and the
 * caller's time-of-use handler into it before returning it.
 */
using DorroVik.TimeOfUse;
using DorroVik.TOUDownload.IMS;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.TOUDownload.Data {
    public class DownloadDefinition {

        public TOUDownloadHandlers HandlerType { get; set; }
        
        /// <summary>
        /// Each list item is written as a Measure element in XML.
        /// </summary>
        [XmlArrayItem("Measure")]
        public List<TimeOfUseMeasures> AvailableMeasures { get; set; }

        public List<Index> Indexes { get; set; }

        [XmlArrayItem("Info")]
        public List<TimeOfUseInformations> AvailableInfos { get; set; }

        public DownloadDefinition() {
            this.AvailableMeasures = new List<TimeOfUseMeasures>();
            this.AvailableInfos = new List<TimeOfUseInformations>();
        }

        public ITOUDownloadHandler GetHandler(ITimeOfuseHandler TimeOfUseHandler) {
            ITOUDownloadHandler retval;

            switch (this.HandlerType) {
                case TOUDownloadHandlers.IMS:
                    retval = new TOUDownloadIMS();
                    break;

                case TOUDownloadHandlers.BRAVAZO:
                    retval = new BRAVAZO.TOUDownloadBRAVAZO();
                    break;

                case TOUDownloadHandlers.IMST500:
                    retval = new IMST500.TOUDownloadIMST500();
                    break;

                // Any HandlerType other than IMS, BRAVAZO or IMST500 throws
                // NotImplementedException.
                default:
                    throw new NotImplementedException();
            }

            // Both back-references are set on every handler before it is returned.
            retval.Definition = this;
            retval.TimeOfUseHandler = TimeOfUseHandler;
            return retval;
        }
    }
}
