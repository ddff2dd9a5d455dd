using PnPAL.Register;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PnPAL.Serialization.Modbus
{
    /// <summary>
    /// A register map file: blocks of registers that share a register type and size, e.g.
    /// &lt;Modbus&gt;&lt;Table Name="Online" Type="Holding" ByteSize="Short"&gt;&lt;Value Name="Voltage"&gt;
    /// &lt;Address&gt;&lt;Short&gt;0&lt;/Short&gt;&lt;Long&gt;0&lt;/Long&gt;&lt;/Address&gt;&lt;/Value&gt;&lt;/Table&gt;&lt;/Modbus&gt;.
    /// </summary>
    [XmlRoot("Modbus")]
    public class Modbus
    {
        [XmlElement("Table")]
        public List<Block> Table { get; set; }
    }

    public class Block
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public ModbusRegisterType Type { get; set; }

        [XmlAttribute]
        public BlockUnitSize ByteSize { get; set; }

        /// <summary>
        /// Null when the block holds no register.
        /// </summary>
        [XmlElement("Value")]
        public List<Value> Value { get; set; }
    }

    public class Value
    {
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The register is read only together with its whole block.
        /// </summary>
        [XmlAttribute]
        public bool BlockOnly { get; set; }

        public Address Address { get; set; }
    }

    /// <summary>
    /// Register address for short (16-bit) and long (32-bit) addressing, with an optional byte,
    /// bit ("3") or bit range ("7:4") of the word.
    /// </summary>
    public class Address
    {
        public int Short { get; set; }

        public int Long { get; set; }

        public ModbusRegBytePosition? Byte { get; set; }

        public string BitIndex { get; set; }

        public string BitRange { get; set; }
    }
}
