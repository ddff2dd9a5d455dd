/*
 * Plain data classes for XML serialization of header definitions. One set is a user header list
 * with codes, labels, keys and register names; the other is a fuller list of value and element
 * headers. Each Code is written as an XML attribute rather than an element.
 */
using DorroVik.Log;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DorroVik.Data
{
    public class EquipDef
    {
        public HeadersUser Headers { get; set; }
    }

    /// <summary>
    /// Serialized under a root element named Headers, the same name as the Headers class below.
    /// </summary>
    [XmlRoot("Headers")]
    public class HeadersUser
    {
        public List<ValueHeaderUser> Values { get; set; }
    }

    public class ValueHeaderUser
    {
        [XmlAttribute]
        public string Code { get; set; }
        public string Label { get; set; }
        public int Key { get; set; }
        public ModbusRegister ModbusRegister { get; set; }
    }

    public class ModbusRegister
    {
        /// <summary>
        /// Written as an element named string inside the ModbusRegister element.
        /// </summary>
        [XmlElement("string")]
        public string RegisterName { get; set; }
    }

    public class Headers
    {
        public List<ValueHeader> Values { get; set; }
        public List<ElementHeader> Elements { get; set; }
    }

    public class ValueHeader
    {
        [XmlAttribute]
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a value header can carry no group prefix.
        /// </summary>
        public GroupPrefix? Prefix { get; set; }
        public string Description { get; set; }
        public string Label { get; set; }
        public int Key { get; set; }
    }

    public class ElementHeader
    {
        [XmlAttribute]
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
