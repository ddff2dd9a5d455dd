namespace PnPAL.Protocol.Modbus
{
    /// <summary>
    /// Determines if the register should be swapped.
    /// </summary>
    public enum SwapMode
    {
        None,
        Byte,
        Word,
        /// <summary>
        /// Applies both the Byte and the Word swap.
        /// </summary>
        Both,
    }
}
