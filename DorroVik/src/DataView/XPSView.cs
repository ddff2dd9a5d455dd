using DorroVik.DataView.Reports;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

namespace DorroVik.DataView
{
    /// <summary>
    /// Class for view XPS documents created for reports
    /// </summary>
    public class XPSView : ReportView
    {
        /// <summary>
        /// XPS document referenc to view
        /// </summary>
        private XpsDocument document;
        private int _id;

        /// <summary>
        /// Create a new instance of the class to view a file
        /// </summary>
        /// <param name="path">Path to xps file</param>
        public XPSView(string path, int id)
        {
            // The package stays open until CreateDocument disposes it.
            document = new XpsDocument(path, FileAccess.Read);
            
            _id = id;
            PrepareDocumentViewer();
            PrepareDocumentContent();
            DocumentViewer.FitToMaxPagesAcross();
            DocumentViewer.Focus();

            // The report file is deleted when the view closes. Failures such as a locked or
            // missing file are ignored, so the file may remain.
            this.Closed += (sender, ev) =>
            {
                try
                {
                    File.Delete(path);
                }
                catch
                {
                }
            };
        }

        /// <summary>
        /// Sets the content element of this instance
        /// </summary>
        /// <returns>the element to use on content of this view</returns>
        protected override Grid PrepareContent()
        {
            mainContent = new Grid();
            return mainContent;
        }

        /// <summary>
        /// Create the fixed document from the XPS file
        /// </summary>
        /// <returns>FixedDocument for the report instance</returns>
        public override FixedDocument CreateDocument()
        {
            // Only the first document of the sequence is shown. It is read before the package is
            // disposed below, so this method must run at most once.
            var tempDocument = document.GetFixedDocumentSequence().References.First().GetDocument(false);
            ((IDisposable)document).Dispose();
            return tempDocument;
        }

        /// <summary>
        /// Customize view's document
        /// </summary>
        /// <param name="doc">Document to customize</param>
        protected override void CustomizeDocumentContent(AvalonDock.DocumentContent doc)
        {
            doc.Title = String.Format("{0} {1}", Utils.StringLocalizavel("DROPDOWNBUTTON_Relatorio"), _id);
        }
    }
}
