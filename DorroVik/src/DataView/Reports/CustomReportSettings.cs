/*
 * Options for a custom report: whether to prepend a titled cover sheet, and which report types to
 * include, in page order.
 */
namespace DorroVik.DataView.Reports
{
    using System.Collections.Generic;

    public class CustomReportSettings
    {
        public bool HasCoverSheet { get; set; }
        public string CoverSheetTitle { get; set; }

        public List<ReportType> SelectedReportTypes { get; set; }

        public CustomReportSettings()
        {
            SelectedReportTypes = new List<ReportType>();
        }
    }
}
