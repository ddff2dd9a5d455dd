using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PowerReport.Pages;

using DorroVik.Data;
using System.Windows.Documents;
using PowerReport.Data;
using OxyPlot;
using DorroVik.StatusServices;

namespace DorroVik.DataView.Reports
{
    public class PowerReportView : ReportView, IDisposable
    {
        #region Properties
        /// <summary>
        /// Grid containing all preference options for the current report
        /// </summary>
        public Grid PreferencesGrid { get; internal set; } 
        internal PowerReport.Report Report;
        #endregion

        #region Constructor
        public PowerReportView(SuperBlob blob, ReportType type, bool viewToExport = false, bool addFooter = true) :
            base(blob, type, viewToExport, addFooter)
        {

        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Only these three types are supported; any other type throws NotImplementedException.
        /// Only the time-of-use report receives a callback, through which it asks this view to
        /// rebuild itself.
        /// </summary>
        protected override void CreateContentGrid(ReportType type)
        {
            switch (type)
            {
                case ReportType.TimeOfUse:
                    Report = new TimeOfUseReport(new TimeOfUseReportLogic(base.GetDataSource()),
                        delegate
                        {
                            RefreshPowerReportView();
                        },
                        ViewToExport, this._addFooter);
                    this.HasPreferences = true;
                    break;
                case ReportType.Digest:
                    this.Report = new DigestReport(new DigestReportLogic(base.GetDataSource()), ViewToExport, this._addFooter);
                    this.HasPreferences = true;
                    break;
                case ReportType.ANEELConformity:
                    this.Report = new ConformityReport(new ConformityReportLogic(base.GetDataSource()), ViewToExport, this._addFooter);
                    this.HasPreferences = true;
                    break;
                default:
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Paired with RestaureEvents. The time-of-use report detaches its events before a refresh
        /// and attaches them again afterwards.
        /// </summary>
        internal override void PrepareForRefresh(ReportType type)
        {
            if (type == ReportType.TimeOfUse)
            {
                (Report as TimeOfUseReport).DeattachEvents();
            }
        }

        protected override void PrepareDocumentViewer()
        {
            this.DocumentViewer = new DocumentViewer
            {
                Document = Report.FixedDocument
            };
            ReportView.CustomizeDocumentViewer(this.DocumentViewer);
        }

        #region user comments
        /// <summary>
        /// Determine whether the currently loaded report has the capability of bearing 
        /// user comments and editing
        /// </summary>
        /// <returns>true if the current report has these capability, false otherwise</returns>
        internal override bool IsReportWithComments
        {
            get
            {
                return this.Report as IReportWithComments != null;
            }
        }
        /// <summary>
        /// Check whether the currently held report has tools extention it can fetch
        /// </summary>
        /// <returns>true if the current report can fetch tools content, false otherwise</returns>
        internal override bool IsReportWithTools
        {
            get
            {
                return this.Report as IReportWithTools != null;
            }
        }
        /// <summary>
        /// The casts in this region throw InvalidCastException unless the report implements the
        /// interface, so callers check IsReportWithTools or IsReportWithComments first.
        /// </summary>
        internal override object InsertContent()
        {
            return ((IReportWithTools)this.Report).InsertContent();
        }
        internal override string InsertGroupName()
        {
            return ((IReportWithTools)this.Report).InsertGroupName();
        }
        /// <summary>
        /// Get comments written/included in the report
        /// </summary>
        /// <returns>Comment string</returns>
        internal override string GetReportComments()
        {
            return ((IReportWithComments)Report).GetCurrentComments();
        }
        /// <summary>
        /// Hide comments block element from the report
        /// </summary>
        internal override void HideComments()
        {
            // The layout is cleared before the report is rebuilt, and the viewer is then pointed
            // at FixedDocument again so it shows the rebuilt document.
            this.Report.ClearLayout();
            ((IReportWithComments)this.Report).HideComments();
            this.DocumentViewer.Document = Report.FixedDocument;
        }
        /// <summary>
        /// Reload report document with the given user comments
        /// </summary>
        /// <param name="comments">Comments to use in report composition</param>
        internal override void ReloadWithComments(string comments)
        {
            this.Report.ClearLayout();

            ((IReportWithComments)this.Report).ReloadWithComments(comments);
            this.DocumentViewer.Document = Report.FixedDocument;
        }

        internal override void RefreshPowerReportView()
        {
            try
            {
                this.Report.ClearLayout();
                this.Report.Refresh();
                
                DocumentViewer.Document = Report.FixedDocument;
            }
            catch (InvalidOperationException)
            {
                StatusHandler.Default.Status = new ErrorStatus("ERROR_ReportPrefInvalida", "ERROR_ReportPrefInvalida");
            }
        }

        /// <summary>
        /// Check whether comments area is activated in the current report
        /// </summary>
        /// <returns>True if the comments area is activated, false otherwise</returns>
        internal override bool IsCommentEnabled()
        {
            return ((IReportWithComments)Report).IsCommentEnabled;    
        }
        #endregion


        internal override void RestaureEvents(ReportType type)
        {
            if (type == ReportType.TimeOfUse)
            {
                    (Report as TimeOfUseReport).InitializeEvents(); 
            }
        }

        #region Report saving/output handling
        /// <summary>
        /// Returns one PageContent per report page, in PageList order.
        /// </summary>
        internal List<System.Windows.Documents.PageContent> GetPages()
        {
            return Report.PageList.Select((x) => x.GetPageContent()).ToList();
        }
        #endregion
        #endregion
    }
}
