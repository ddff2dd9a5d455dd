/*
 * Declares two plain data holders. P300QuantityGroup describes a column group by identifier,
 * column count, byte count, observation type, starting index and virtual column indices.
 * P300EnergyOutage holds the start and end of one outage.
 */
using System;
using System.Collections.Generic;
using DorroVik.Log;
using DorroVik.Core;
using PnPAL;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using static DorroVik.Utils;
using DorroVik.Data;
using DorroVik.Properties;
using DorroVik.DefEquipamentos;

namespace DorroVik.Log.Sockets
{
    public class P300QuantityGroup
    {
        public P300QuantityGroupType Identifier { get; set; }
        public int ColumnCount { get; set; }
        public int TotalByteCount { get; set; }
        public int ObservationType { get; set; }
        public int StartingIndex { get; set; }
        private List<int> _virtualColumns;

        public List<int> VirtualColumns
        {
            // With no list set, each get returns a new empty list, so items added to it are not
            // kept.
            get { return (_virtualColumns == null) ? new List<int>() : _virtualColumns; }
            set { _virtualColumns = value; }
        }  
    }

    public class P300EnergyOutage
    {
        public DateTime OutageStart { get; set; }
        public DateTime OutageEnd { get; set; }
    }
}
