/*
 * Holds the partitions for the static analog view, loaded from an XML file, together with the
 * equipment serial number and the block collection that supplies live values. GetPointList
 * flattens every point's binding name, in partition, row and point order, with duplicates kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.Static
{
    [Obfuscation(Feature = "renaming")]
    public class StaticAnalogPointsLogic
    {
        public List<Partition> Partitions { get; internal set; }
        internal RealTimeHandler RealTimeHandler { get; set; }

        public StaticAnalogPointsLogic()
        {
        }

        public StaticAnalogPointsLogic(List<Partition> part)
        {
            this.Partitions = part;
        }
        public void LoadPartitions(string path)
        {
            try
            {
                // Any failure while reading yields an empty list; a result of another type makes
                // the as cast give null, which Refresh checks for.
                var o = Utils.GetDeserializedXML(path, typeof(List<Partition>)) as List<Partition>;
                Partitions = o;
            }
            catch
            {
                Partitions = new List<Partition>();
            }
        }
        public string EquipmentSerialNumber { get; set; }
        internal IEnumerable<Bloco> DataSource { get; set; }

        public List<string> GetPointList()
        {
            return
                (from partition in Partitions
                 from pointrow in partition.Rows
                 from point in pointrow.Points
                 select
                    point.BindingName).ToList();
        }
    }
}
