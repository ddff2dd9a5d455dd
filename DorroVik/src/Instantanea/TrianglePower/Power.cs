/*
 * Describes one power quantity with its register values. UpdateTargets is a no-op here, and
 * XmlInclude lets serialized lists hold PowerIMS items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Instantanea.TrianglePower
{
    [XmlInclude(typeof(PowerIMS))]
    public class Power
    {
        public string IconPath { get; set; }

        public string QuantityName { get; set; }

        public List<PowerValue> Values { get; set; }

        public virtual void UpdateTargets(Core.Meter equip) { }
    }
}
