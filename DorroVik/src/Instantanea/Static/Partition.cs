/*
 * One block of points laid out as rows, with flags for a header row and date-style display.
 */
using System.Collections.Generic;

namespace DorroVik.Instantanea.Static
{
    public class Partition
    {
        public bool? DateTimePartition { get; set; }
        public bool ShowColumnHeaders { get; set; }
        public List<PointRow> Rows { get; set; }
    }
}
