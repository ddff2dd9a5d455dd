using System;
using System.Security.Cryptography;
using System.Text;

namespace VELLENO.Crypto
{
    /// <summary>Random keys for the licence tokens and the demonstration keys.</summary>
    public static class KeyGeneration
    {
        /// <summary>A random key of size bytes, or of size bits when sizeInBits.</summary>
        public static byte[] GenerateNewKey(int size, bool sizeInBits)
        {
            byte[] key = new byte[sizeInBits ? (size + 7) / 8 : size];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(key);
            return key;
        }
    }

    /// <summary>Base32 (RFC 4648 alphabet, no padding), the form in which the licence values are stored.</summary>
    public static class Base32
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string ToBase32String(byte[] data)
        {
            var sb = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            return sb.ToString();
        }

        /// <summary>Throws FormatException on a character outside the alphabet.</summary>
        public static byte[] FromBase32String(string text)
        {
            text = text.TrimEnd('=');
            var result = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in text)
            {
                int value = Alphabet.IndexOf(c);
                if (value < 0)
                    throw new FormatException("Invalid Base32 character: " + c);
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    result[index++] = (byte)(buffer >> (bits - 8));
                    bits -= 8;
                }
            }
            return result;
        }
    }

    /// <summary>The salt that masks the fields of a licence message.</summary>
    public static class StringEncryption
    {
        private const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Each character of the text was moved forward in the alphabet of digits and letters by the salt's character at
        /// the same place (the salt repeats): this moves it back. Other characters stay as they are.
        /// </summary>
        public static string RemoveSalt(string text, string salt)
        {
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                int c = Alphabet.IndexOf(char.ToUpperInvariant(text[i]));
                int s = Alphabet.IndexOf(char.ToUpperInvariant(salt[i % salt.Length]));
                sb.Append(c < 0 || s < 0 ? text[i] : Alphabet[(c - s + Alphabet.Length) % Alphabet.Length]);
            }
            return sb.ToString();
        }
    }
}
