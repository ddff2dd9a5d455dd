/*
 * Value struct of table details; sizes and totals are kept as strings and the serial number as an
 * int.
 */
using System;

namespace DorroVik.DataView.Tables
{
    public struct TableInfo
    {
        public string FileName, AreaName, AreaDescription,
        EquipmentDescriptor, ObservationSize, RecordTotal,
        Interval, Description, ObservationName;
        public int SerialNumber;
        public DateTime FirstRegister, LastRegister;
    }
}
