/*
 * Top-level container for the configured list of powers.
 */
using System.Collections.Generic;

namespace DorroVik.Instantanea.TrianglePower
{
    public class TrianglePowers
    {
        public List<Power> Powers { get; set; }
    }
}
