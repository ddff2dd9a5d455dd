/*
 * Wraps a list of partitions as a single object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.Static
{
    public class PartitionList
    {
        public List<Partition> Partitions { get; set; }
    }
}
