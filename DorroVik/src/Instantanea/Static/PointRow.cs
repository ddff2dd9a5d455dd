/*
 * One labelled row of points; Header becomes the row's bold first cell.
 */
using System.Collections.Generic;

namespace DorroVik.Instantanea.Static
{
    public class PointRow
    {
        public string Header { get; set; }
        public List<Point> Points { get; set; }
    }
}
