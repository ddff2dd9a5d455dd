namespace PnPAL.Serialization.Modbus
{
    /// <summary>
    /// Types of Modbus blocks.
    /// </summary>
    public enum BlockType
    {
        /// <summary>
        /// These numbers match Coil, Holding, Input and Discrete in ModbusRegisterType.
        /// </summary>
        Coil = 0,
        Holding = 1,
        Input = 2,
        Discrete = 3,
    }

    /// <summary>
    /// Size in bits of a block unit.
    /// </summary>
    public enum BlockUnitSize
    {
        /// <summary>
        /// Values are bit widths: one Long unit spans two Short units.
        /// </summary>
        Short = 16,
        Long = 32,
    }
}
