/*
 * Holds the metadata for one observation of one area: which nested header file and data files
 * inside the export hold it, its record count, log interval and observation type. The converter
 * reads it per area to rebuild that observation.
 */
using DorroVik.Data;
using System.Collections.Generic;

namespace DorroVik.Log.SD.PQExportConverter
{
    public class ObservationInfoBundle
    {
        public string Name { get; set; }
        public int FileSize { get; set; }
        public string InfFile { get; set; }
        public string HeaderFile { get; set; }
        public List<string> DataFiles { get; set; }
        public ushort FileType { get; set; }
        public int LastRecord { get; set; }
        public ushort LastFile { get; set; }
        public uint TotalRecords { get; set; }
        public ushort TotalLines { get; set; }
        public ushort RecordSize { get; set; }
        public ushort LogTime { get; set; }
        public ushort FieldCount { get; set; }
        public string AreaName { get; set; }
        public int NominalFrequency { get; set; }
        public ObservationType ObservationType { get; set; }

        public ObservationInfoBundle()
        {
            // DataFiles is the only property set here, so callers can add data file names straight
            // away. Every other property keeps its default until something assigns it.
            this.DataFiles = new List<string>();
        }
    }
}
