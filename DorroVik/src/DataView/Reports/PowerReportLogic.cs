using System.Collections.Generic;
using System.Data;
using System.Linq;
using DorroVik.Data;
using DorroVik.Log;
using PowerReport.Data;
using DorroVik.StatusServices;
using OxyPlot;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Base class for a report's data logic, which reads its data from the SuperBlob it is given.
    /// </summary>
    public abstract class PowerReportLogic
    {
        #region "Fields"
        internal SuperBlob blob;
        #endregion

        #region Properties
        /// <summary>
        /// Throws if blob is null.
        /// </summary>
        public bool IsXMLImportation { get { return blob.DataOrigin == SuperBlob.DATA_ORIGIN.XML_IMPORT; } }
        #endregion
        
        #region Constructor (sort of)
        /// <summary>
        /// Configures the basic properties of the logic model.
        /// 
        /// Defines the SuperBlob from where the data will be retrieved
        /// </summary>
        /// <param name="blob">SuperBlob encapsulating data to be used in the Report</param>
        public PowerReportLogic(SuperBlob blob)
        {
            // blob is assigned before InitializeLogic runs, so overrides can rely on it. They run
            // before the derived constructor body, though, so they must not depend on anything
            // that body sets.
            this.blob = blob;

            InitializeLogic();
        }
        #endregion
        
        #region Initial Setup
        
        /// <summary>
        /// Initializes all references and basic properties required by the report engine
        /// </summary>
        protected abstract void InitializeLogic();

        #endregion

        #region Refresh operations
        /// <summary>
        /// Make sure that the variables related to aggregate processing (such as averages
        /// and minimum/maximum charts, are reset and recalculated.
        /// </summary>
        internal abstract void Refresh();

        #endregion
    }

}
