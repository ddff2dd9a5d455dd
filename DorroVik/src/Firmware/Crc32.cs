namespace DorroVik.Firmware
{
    /// <summary>
    /// The CRC-32 of IEEE 802.3 (reflected polynomial 0xEDB88320) that firmware files carry.
    /// </summary>
    public static class Crc32
    {
        public static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
