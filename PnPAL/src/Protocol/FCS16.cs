namespace PnPAL.Protocol
{
    /// <summary>
    /// HDLC frame check sequence (CRC-16/CCITT, reflected polynomial 0x8408), as in RFC 1662.
    /// </summary>
    public static class FCS16
    {
        /// <summary>
        /// Runs the first length bytes of data through the FCS, starting from fcs.
        /// </summary>
        public static ushort EvaluateFCS(byte[] data, int length, ushort fcs)
        {
            for (int i = 0; i < length; i++)
            {
                fcs ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    fcs = (ushort)((fcs & 1) != 0 ? (fcs >> 1) ^ 0x8408 : fcs >> 1);
            }
            return fcs;
        }
    }
}
