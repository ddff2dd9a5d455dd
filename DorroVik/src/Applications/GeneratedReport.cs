using DorroVik.DataView.Reports;

namespace DorroVik.Applications
{
    /// <summary>
    /// Generated report status
    /// </summary>
    public class GeneratedReport
    {
        /// <summary>
        /// File name
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Has voltage conformity report
        /// </summary>
        public bool HasVoltageConformity { get; set; }

        /// <summary>
        /// Has flicker conformity
        /// </summary>
        public bool HasFlickerConformity { get; set; }

        /// <summary>
        /// Has harmonics conformity
        /// </summary>
        public bool HasHarmonicsConformity { get; set; }

        /// <summary>
        /// Has unbalance conformity
        /// </summary>
        public bool HasUnbalanceConformity { get; set; }

        /// <summary>
        /// Has disturbance conformity
        /// </summary>
        public bool HasDisturbanceConformity { get; set; }

        /// <summary>
        /// Set the success of a report
        /// </summary>
        /// <param name="type"></param>
        /// <param name="result"></param>
        public void SetExportResult(ReportType type, bool result)
        {
            // Flags stay false for report types never attempted. Types outside these five are
            // ignored.
            switch (type)
            {
                case ReportType.ANEELConformity:
                    HasVoltageConformity = result;
                    break;
                case ReportType.ANEELDisturbances:
                    HasDisturbanceConformity = result;
                    break;
                case ReportType.ANEELFlicker:
                    HasFlickerConformity = result;
                    break;
                case ReportType.ANEELHarmonics:
                    HasHarmonicsConformity = result;
                    break;
                case ReportType.ANEELUnbalance:
                    HasUnbalanceConformity = result;
                    break;
            }
        }

        /// <summary>
        /// Suffix based on report type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetSuffix(ReportType type)
        {
            // Each suffix is distinct, so separate reports for one log do not overwrite each
            // other. An unknown type gets an empty suffix, which gives the same ".pdf" name as the
            // combined report.
            switch (type)
            {
                case ReportType.ANEELConformity:
                    return "_tensao";
                case ReportType.ANEELDisturbances:
                    return "_vtcd";
                case ReportType.ANEELFlicker:
                    return "_flutuacao";
                case ReportType.ANEELHarmonics:
                    return "_harmonicos";
                case ReportType.ANEELUnbalance:
                    return "_desequilibrio";
                default:
                    return string.Empty;
            }
        }
    }
}
