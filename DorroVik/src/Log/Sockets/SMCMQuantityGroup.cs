/*
 * Plain data holders for the log socket code. One describes a group of quantities by identifier,
 * column and byte counts, observation type and starting index; the other holds the start and end
 * time of an energy outage.
 */
using System;

namespace DorroVik.Log.Sockets
{
    public class SMCMQuantityGroup
    {
        #region Fields

        private System.Collections.Generic.List<int> _virtualColumns;

        #endregion
        #region Properties

        public SMCMQuantityGroupType Identifier { get; set; }
        public int ColumnCount { get; set; }
        public int TotalByteCount { get; set; }
        public int ObservationType { get; set; }
        public int StartingIndex { get; set; }

        public System.Collections.Generic.List<int> VirtualColumns
        {
            get
            {
                // A null backing list yields a fresh empty list on each get, which is not stored,
                // so items added to it are lost until a list is assigned.
                if (_virtualColumns == null) return new System.Collections.Generic.List<int>();
                return _virtualColumns;
            }
            set
            {
                _virtualColumns = value;
            }
        }

        #endregion
    }

    public class SMCMEnergyOutage
    {
        #region Properties

        public DateTime OutageStart { get; set; }
        public DateTime OutageEnd { get; set; }

        #endregion
    }
}
