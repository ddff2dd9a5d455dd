namespace PnPAL
{
    /// <summary>
    /// An IPv4 address in dotted form ("192.168.0.10") as the meter's SetIPAddress function takes
    /// it: four numbers from 0 to 255.
    /// </summary>
    public class IPAddress
    {
        private readonly byte[] _bytes;

        /// <summary>Throws FormatException for text that is not a dotted IPv4 address.</summary>
        public IPAddress(string address)
        {
            if (!IsValidAddress(address))
                throw new System.FormatException(address);
            _bytes = System.Array.ConvertAll(address.Split('.'), byte.Parse);
        }

        public static bool IsValidAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
                return false;
            string[] parts = address.Split('.');
            byte b;
            return parts.Length == 4 && System.Array.TrueForAll(parts, x => x.Length > 0 && x.Length <= 3 && System.Linq.Enumerable.All(x, char.IsDigit) && byte.TryParse(x, out b));
        }

        public override string ToString()
        {
            return string.Join(".", _bytes);
        }
    }
}
