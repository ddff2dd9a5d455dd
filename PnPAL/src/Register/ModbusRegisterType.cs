namespace PnPAL.Register
{
    /// <summary>
    /// Register types.
    /// </summary>
    public enum ModbusRegisterType
    {
        /// <summary> Represents a Modbus coil. </summary>
        Coil = 0,
        /// <summary> Represents a Modbus discrete. </summary>
        Discrete = 3,
        /// <summary> Represents a Modbus Holding. </summary>
        Holding = 1,
        /// <summary> Represents a Modbus Input. </summary>
        Input = 2,

        /// <summary>
        /// The values are explicit and not in declaration order, so numbers stored or cast
        /// elsewhere depend on them.
        /// </summary>
        UNKNOWN = 4
    }

    /// <summary>
    /// Values 0 to 3 match ModbusRegisterType, so casting keeps those kinds. Value 4 is Func30 here
    /// but UNKNOWN there.
    /// </summary>
    public enum RegisterLegacyType
    {
        /// <summary> Represents a Modbus coil. </summary>
        Coil = 0,
        /// <summary> Represents a Modbus discrete. </summary>
        Discrete = 3,
        /// <summary> Represents a Modbus Holding. </summary>
        Holding = 1,
        /// <summary> Represents a Modbus Input. </summary>
        Input = 2,
        /// <summary>Represents a Modbus Function Code No.30 - Long Read Holding. </summary>
        Func30 = 4,
        /// <summary>Represents a Modbus Function Code No.31 - Long Write Holding. </summary>
        Func31 = 5,
    }

    public interface IOptisenseRegister
    {
        string ReadCommand { get; set; }
        string WriteCommand { get; set; }
    }

    public enum ModbusRegBytePosition
    {
        MSB,
        LSB,
        RevertBytes,
        BIT,
        BitRange,
        None,
    }
}
