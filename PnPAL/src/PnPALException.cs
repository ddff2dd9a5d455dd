namespace PnPAL
{
    /// <summary>
    /// Base type of the errors raised by PnPAL's protocols and physical layers.
    /// </summary>
    public class PnPALException : System.Exception
    {
        public PnPALException()
        {
        }

        public PnPALException(string msg) : base(msg)
        {
        }
    }
}
