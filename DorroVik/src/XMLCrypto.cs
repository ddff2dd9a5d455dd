using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace IMS.Crypto
{
    /// <summary>
    /// Reads the program's data files (equipment definitions, headers, descriptors) and writes its
    /// descriptors as plain text, and encrypts its own short texts (saved passwords) with the key it
    /// is given. A data file that is not plain text, as the product's hidden ones, is refused: no key
    /// to them is held here.
    /// </summary>
    public class XMLCrypto
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public XMLCrypto(byte[] key) : this(key, key.Length)
        {
        }

        /// <summary>Uses the first keyLength bytes of key.</summary>
        public XMLCrypto(byte[] key, int keyLength)
        {
            using (var sha = SHA256.Create())
            {
                _key = sha.ComputeHash(key, 0, Math.Min(keyLength, key.Length));
                _iv = new byte[16];
                Array.Copy(sha.ComputeHash(_key), _iv, 16);
            }
        }

        private byte[] Transform(byte[] data, bool encrypt)
        {
            using (var aes = Aes.Create())
            using (var transform = encrypt ? aes.CreateEncryptor(_key, _iv) : aes.CreateDecryptor(_key, _iv))
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public string EncData(string text)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(text ?? string.Empty), true));
        }

        public string DecData(string data)
        {
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(data), false));
        }

        /// <summary>
        /// The file as it is: XML, or the CSV header tables that the log downloads and the IMS
        /// conversion read. A file with control characters (not plain text) throws CryptographicException.
        /// </summary>
        public Stream GetStream(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            if (Array.Exists(data, b => b < 0x20 && b != '\t' && b != '\r' && b != '\n'))
                throw new CryptographicException(path + " is not a plain text file.");
            return new MemoryStream(data);
        }

        public object GetDeserializedXML(string path, Type type)
        {
            using (Stream stream = GetStream(path))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public void SerializeXML(string outputPath, Type type, object data)
        {
            using (Stream stream = File.Create(outputPath))
            {
                new XmlSerializer(type).Serialize(stream, data);
            }
        }
    }
}
