/*
 * Pairs a log phase with a measured quantity and gives these views a sort order, phase first and
 * then quantity, so a sorted list keeps views of one phase together. A static table maps the six
 * voltage phases to display labels.
 */
using System;
using System.Collections.Generic;

namespace DorroVik.DataView.Charts
{
    public class TagView : IComparable
    {
        public DorroVik.Log.tagphase Phase { get; set; }
        public DorroVik.Log.tagquantitymeasured Quantity { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// Name is not set here and stays null until a caller assigns it.
        /// </summary>
        public TagView(DorroVik.Log.tagphase phase, DorroVik.Log.tagquantitymeasured quantityMeasured)
        {
            Phase = phase;
            Quantity = quantityMeasured;
        }

        /// <summary>
        /// Channels are ordered by phase; views with the same phase are ordered by quantity.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Any argument that is not a TagView, null included, throws ArgumentException.
            if (!(obj is TagView)) throw new ArgumentException();

            TagView compare = (TagView)obj;
            // Enum values compare by their underlying numbers, so the order follows the values of
            // the enum members, not their names.
            if (Phase != compare.Phase) return (Phase < compare.Phase) ? -1 : 1;
            if (Quantity == compare.Quantity) return 0;
            return (Quantity < compare.Quantity) ? -1 : 1;
        }

        /// <summary>
        /// The labels are computed once, during type initialization, and then stored. Indexing with
        /// a phase not listed here throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<DorroVik.Log.tagphase, string> DicWaveVoltageName = 
            new Dictionary<Log.tagphase, string>()
            {
                { Log.tagphase.ID_PHASE_AB, Utils.StringLocalizavel("CHART_Uab") }, 
                { Log.tagphase.ID_PHASE_BC, Utils.StringLocalizavel("CHART_Ubc") }, 
                { Log.tagphase.ID_PHASE_CA, Utils.StringLocalizavel("CHART_Uca") }, 
                { Log.tagphase.ID_PHASE_AN, Utils.StringLocalizavel("REPORT_Van") }, 
                { Log.tagphase.ID_PHASE_BN, Utils.StringLocalizavel("REPORT_Vbn") }, 
                { Log.tagphase.ID_PHASE_CN, Utils.StringLocalizavel("REPORT_Vcn") },
            };
    }
}
