/*
 * Holds one quantity's digest report entry as text: minimum and maximum values with their times
 * for each slot, and one average.
 */
namespace DorroVik.DataView.Reports
{
    public class DigestReportQuantity
    {
        public bool IsInstantaneous { get; set; }
        public string QuantityTitle { get; set; }
        public string[] MinimumTime { get; set; }
        public string[] MinimumValue { get; set; }
        public string[] MaximumTime { get; set; }
        public string[] MaximumValue { get; set; }
        public string AverageValue { get; set; }

        /// <summary>
        /// Creates the four arrays with n null slots each.
        /// </summary>
        public DigestReportQuantity(int n)
        {
            this.MinimumTime = new string[n];
            this.MinimumValue = new string[n];
            this.MaximumTime = new string[n];
            this.MaximumValue = new string[n];
        }
    }
}
