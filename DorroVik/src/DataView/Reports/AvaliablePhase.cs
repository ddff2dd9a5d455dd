using System;

namespace DorroVik.DataView.Reports
{
    /// <summary>
    /// Class to consolidate phase availability interface to apply on ANEEL Filters
    /// </summary>
    public class AvaliablePhase
    {
        public bool isAvaliable { get; set; }
        public string Name { get; set; }
        public String Field { get; set; }
        public int Index { get; set; }
        public bool Exists { get; set; }

        /// <summary>
        /// Starts unavailable, with empty Name and Field at Index 0. Exists keeps its default of
        /// false.
        /// </summary>
        public AvaliablePhase()
        {
            isAvaliable = false;
            Name = "";
            Field = "";
            Index = 0;
        }
    }
}
