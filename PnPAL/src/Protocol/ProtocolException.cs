/*
 * Exception raised for protocol-level failures such as malformed or FCS-invalid frames.
 */
namespace PnPAL.Protocol
{
    public class ProtocolException : PnPALException
    {
        public ProtocolException(string msg) : base(msg)
        {
        }
    }
}
