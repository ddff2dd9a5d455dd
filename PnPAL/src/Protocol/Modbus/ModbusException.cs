/*
 * Base exception for Modbus protocol errors, carrying only a message.
 */
namespace PnPAL.Protocol.Modbus
{
    public class ModbusException : ProtocolException
    {
        public ModbusException(string msg) : base(msg)
        {
        }
    }
}
