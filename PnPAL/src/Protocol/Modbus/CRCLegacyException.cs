/*
 * Exception for a Modbus CRC fault that also records the register involved.
 */
namespace PnPAL.Protocol.Modbus
{
    public class CRCLegacyException : ModbusException
    {
        public int FaultedRegister
        {
            get;
            private set;
        }
        public CRCLegacyException(string msg, int register) : base(msg)
        {
            this.FaultedRegister = register;
        }
    }
}
