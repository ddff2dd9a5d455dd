
namespace PnPAL.Protocol
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum Protocols
    {
        /// <summary> Represents the Modbus RTU protocol. </summary>
        [Serial]
        [SerialOverEthernet]
        [Ethernet]

        ModbusRTU,
        /// <summary> Represents the Modbus TCP protocol. </summary>
        [Serial]
        [SerialOverEthernet]
        [Ethernet]
        ModbusTCP,

        /// <summary> Represents the PowerView Modbus protocol. </summary>
        [Serial]
        [SerialOverEthernet]
        [Ethernet]
        [Disabled]
        ModbusPV,

        /// <summary> Represents the Optisense CLI protocol. </summary>
        [Serial]
        [Ethernet]
        [OptiView]
        OptisenseCLI,

        /// <summary> Represents the Modbus RTU over TCP protocol. </summary>
        [Serial]
        [SerialOverEthernet]
        [Ethernet]
        ModbusRTUOverTCP,

        /// <summary> No protocol chosen. </summary>
        [Disabled]
        None,
    }
}
