/*
 * Extension helpers that pack a DateTime into seven bytes, unpack them again, and XOR a byte array
 * in place with one or more equal-length arrays.
 */
using System;

namespace DorroVik
{
	internal static class VTools
	{
        [System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization")]
		public static byte[] ToByteArray(this DateTime dt)
		{
			// Year is stored big-endian in two bytes, then month, day, hour, minute and second one
			// byte each; milliseconds and Kind are dropped. Year 1000 gives 3 and 232.
			return new byte[]{
				(byte)(dt.Year >> 8),
				(byte)dt.Year,
				(byte)dt.Month,
				(byte)dt.Day,
				(byte)dt.Hour, 
				(byte)dt.Minute,
				(byte)dt.Second
			};
		}

        [System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization")]
        public static DateTime ToDateTime(this byte[] dt)
        {
            // Needs at least seven bytes holding values DateTime accepts; the result's Kind is
            // Unspecified.
            return new DateTime((dt[0] << 8) + dt[1], dt[2], dt[3], dt[4], dt[5], dt[6]);
        }

        [System.Reflection.Obfuscation(Exclude = false, Feature = "virtualization")]
        public static byte[] XORByte(this byte[] m, params byte[][] k)
        {
            // m itself is modified and returned. An array of the wrong length throws before its
            // own loop, but any earlier arrays have already been XORed in.
            foreach (byte[] b in k)
            {
                if (b.Length != m.Length)
                {
                    throw new IndexOutOfRangeException("Array sizes must be equivalent.");
                }

                for (int i = 0; i < m.Length; i++)
                {
                    m[i] ^= b[i];
                }
            }
            return m;
        }
	}
}
