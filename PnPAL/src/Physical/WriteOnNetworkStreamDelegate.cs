using PnPAL.Physical.Layers;
using PnPAL.Protocol.Modbus;
using System;

namespace PnPAL.Physical
{
    /// <summary>
    /// Delegate to write on a network stream.
    /// </summary>
    /// <param name="data">Data to write to server.</param>
    public delegate void WriteOnNetworkStreamDelegate(byte[] data);
}
