using System;

namespace PnPAL
{
    /// <summary>
    /// Converts between register words and values: IEEE floats, BCD, dates, booleans and text.
    /// A 32-bit date is the number of seconds since 1970-01-01; a 64-bit date holds those seconds
    /// in its low word and the milliseconds in its high word.
    /// </summary>
    public static class DataConversionHub
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0);

        private static int? ToHex(object value)
        {
            return value == null ? (int?)null : unchecked((int)Convert.ToInt64(value));
        }

        public static float HexToFloat(this int? value)
        {
            return value.HasValue ? BitConverter.ToSingle(BitConverter.GetBytes(value.Value), 0) : float.NaN;
        }

        public static float HexToFloat(object value)
        {
            return HexToFloat(ToHex(value));
        }

        public static int FloatToHex(this float value)
        {
            return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
        }

        public static int HexToInt(this int? value)
        {
            return value.GetValueOrDefault();
        }

        public static int HexToInt(object value)
        {
            return HexToInt(ToHex(value));
        }

        public static bool HexToBool(this int? value)
        {
            return value.GetValueOrDefault() != 0;
        }

        public static int BoolToHex(bool value)
        {
            return value ? 1 : 0;
        }

        /// <summary>
        /// 1234 gives 0x1234.
        /// </summary>
        public static int ConvertToBCD(int value)
        {
            int result = 0;
            for (int shift = 0; value > 0; shift += 4, value /= 10)
                result |= (value % 10) << shift;
            return result;
        }

        /// <summary>
        /// 0x1234 gives 1234.
        /// </summary>
        public static int ConvertFromBCD(int value)
        {
            int result = 0;
            for (int scale = 1; value > 0; scale *= 10, value >>= 4)
                result += (value & 0xF) * scale;
            return result;
        }

        /// <summary>
        /// Bytes are taken most significant first: 12 34 56 78 gives 12345678.
        /// </summary>
        public static int ConvertFromBCD(byte[] value)
        {
            int result = 0;
            foreach (byte b in value)
                result = result * 100 + ConvertFromBCD((int)b);
            return result;
        }

        public static DateTime HexToDateTime(this int? value)
        {
            return value.HasValue ? Epoch.AddSeconds(unchecked((uint)value.Value)) : DateTime.MinValue;
        }

        public static DateTime HexToDateTime(object value)
        {
            return HexToDateTime(ToHex(value));
        }

        /// <summary>
        /// Dates before 1970 give 0.
        /// </summary>
        public static int DateTimeToHex(this DateTime value)
        {
            return value <= Epoch ? 0 : unchecked((int)(long)(value - Epoch).TotalSeconds);
        }

        public static DateTime LongHexToDateTime(long value)
        {
            return HexToDateTime((int?)unchecked((int)value)).AddMilliseconds((int)(value >> 32));
        }

        public static long DateTimeToLongHex(this DateTime value)
        {
            return ((long)value.Millisecond << 32) | unchecked((uint)DateTimeToHex(value));
        }

        /// <summary>
        /// Exchanges the two bytes of a word: 0x1234 gives 0x3412.
        /// </summary>
        public static int? SwapBytes(int? value)
        {
            return ((value & 0xFF) << 8) | ((value >> 8) & 0xFF);
        }

        /// <summary>
        /// Each register holds charsPerRegister characters, the first in the most significant byte;
        /// a string that does not fill the last register is padded with zeros. Characters are single bytes.
        /// </summary>
        public static int[] StringToHex(string value, int charsPerRegister)
        {
            int[] result = new int[(value.Length + charsPerRegister - 1) / charsPerRegister];
            for (int i = 0; i < result.Length * charsPerRegister; i++)
                result[i / charsPerRegister] = (result[i / charsPerRegister] << 8) | (i < value.Length ? (byte)value[i] : 0);
            return result;
        }

        /// <summary>
        /// Reverse of StringToHex for one register; zero bytes are dropped.
        /// </summary>
        public static string HexToString(int? value, int charsPerRegister)
        {
            return HexToStringWithNullCharacter(value, charsPerRegister).Replace("\0", string.Empty);
        }

        public static string HexToStringWithNullCharacter(int? value, int charsPerRegister)
        {
            if (!value.HasValue)
                return string.Empty;
            char[] chars = new char[charsPerRegister];
            for (int i = 0; i < charsPerRegister; i++)
                chars[i] = (char)(byte)(value.Value >> (8 * (charsPerRegister - 1 - i)));
            return new string(chars);
        }
    }
}
