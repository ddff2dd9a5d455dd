using System;
using System.Collections.Generic;
using DorroVik.Data;


namespace DorroVik.Log
{
    /// <summary>
    /// Event args for when a download is finished.
    /// </summary>
    public class DownloadFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Get the list of product headers to be used on load.
        /// </summary>
        public List<ProductHeaderData> ProductAreaHeaders { get; private set; }

        /// <summary>
        /// List with resulting observations
        /// </summary>
        public List<ObservationBase> DownloadedObservations { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DownloadFinishedEventArgs(List<ObservationBase> downloadedObservations, List<ProductHeaderData>  productAreaHeaders = null)
        {
            // Stores both lists as given, without copying, so later changes to them are visible to
            // handlers. Either may be null.
            this.DownloadedObservations = downloadedObservations;
            this.ProductAreaHeaders = productAreaHeaders;
        }

    }
}
