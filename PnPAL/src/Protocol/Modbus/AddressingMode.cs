namespace PnPAL.Protocol.Modbus {
    /// <summary>
    /// Determines which addressing format is used in Modbus.
    /// </summary>
    public enum AddressingMode
    {
        /// <summary>
        /// Short addressing mode. 16-bit.
        /// </summary>
        Short,
        /// <summary>
        /// Long addressing mode. 32-bit.
        /// </summary>
        Long
    }
}
