using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace IMS.Crypto
{
    /// <summary>
    /// Reads and writes the program's XML files (equipment definitions, headers, descriptors) and
    /// short texts, AES-encrypted with the key it is given. A file that is plain XML is read as it is.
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

        /// <summary>The file's XML text, decrypted when it is not plain XML.</summary>
        public Stream GetStream(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            int i = 0;
            while (i < data.Length && (data[i] == 0xEF || data[i] == 0xBB || data[i] == 0xBF || char.IsWhiteSpace((char)data[i])))
                i++;
            return new MemoryStream(i < data.Length && data[i] == '<' ? data : Transform(data, false));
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
            using (var ms = new MemoryStream())
            {
                new XmlSerializer(type).Serialize(ms, data);
                File.WriteAllBytes(outputPath, Transform(ms.ToArray(), true));
            }
        }
    }
}
