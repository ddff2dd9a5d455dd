namespace PnPAL.RPC
{
    /// <summary>
    /// Handles the arrival of a broadcast message.
    /// </summary>
    /// <param name="frame">The received frame.</param>
    public delegate void ModbusBroadcastMessageHandler(byte[] frame);
}
