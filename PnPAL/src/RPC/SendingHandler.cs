namespace PnPAL.RPC
{
    /// <summary>
    /// Allows the manager to send modbus frames directly, whether its for EXCM or PowerView connections.
    /// </summary>
    /// <param name="frame">The modbus frame to be sent back.</param>
    /// <param name="responseLength">The expected length of the response.</param>
    /// <returns>A valid modbus frame with the response of the device.</returns>
    public delegate byte[] ModbusFrameSendingHandler(byte[] frame, int responseLength);
}
