/*
 * Report row view built from a list of EventField entries: positions 0 to 2 are read as the three
 * minimum readings and positions 3 to 5 as the three maximum readings, each shown with its value
 * and timestamp. The label comes from the first entry. Every getter reads the list when called, so
 * it must hold at least six entries or ElementAt throws.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Interação lógica para DigestReportItem.xaml
    /// </summary>
    public partial class DigestReportItem
    {
        private List<EventField> _info;

        public string Label
        {
            get { return _info.ElementAt(0).Label; }
        }
        public string MinValue1
        {
            get { return  FormatDouble(_info.ElementAt(0).Value); }
        }
        public string MinValue2
        {
            get { return FormatDouble(_info.ElementAt(1).Value); }
        }
        public string MinValue3
        {
            get { return FormatDouble(_info.ElementAt(2).Value); }
        }

        public string MinDate1
        {
            // Uses the DateTime's default ToString, so the shown format follows the current
            // culture.
            get { return _info.ElementAt(0).DateTime.ToString(); }
        }
        public string MinDate2
        {
            get { return _info.ElementAt(1).DateTime.ToString(); }
        }
        public string MinDate3
        {
            get { return _info.ElementAt(2).DateTime.ToString(); }
        }


        public string MaxValue1
        {
            get { return FormatDouble(_info.ElementAt(3).Value); }
        }
        public string MaxValue2
        {
            get { return FormatDouble(_info.ElementAt(4).Value); }
        }
        public string MaxValue3
        {
            get { return FormatDouble(_info.ElementAt(5).Value); }
        }

        public string MaxDate1
        {
            get { return _info.ElementAt(3).DateTime.ToString(); }
        }
        public string MaxDate2
        {
            get { return _info.ElementAt(4).DateTime.ToString(); }
        }
        public string MaxDate3
        {
            get { return _info.ElementAt(5).DateTime.ToString(); }
        }


        public DigestReportItem(List<EventField> info)
        {
            _info = info;
            InitializeComponent();
        }

        /// <summary>
        /// Casts to float only for the NaN test; a NaN double stays NaN as a float, so missing
        /// readings show "-". Other values use N02, two decimals with group separators per the
        /// current culture, e.g. 1234.5 gives "1,234.50" under en-US.
        /// </summary>
        private string FormatDouble(double value)
        {
            string returnValue = "";

            if (float.IsNaN(((float)value)))
                returnValue = "-";
            else
                returnValue = value.ToString("N02");

            return returnValue;
        }
    }
}
