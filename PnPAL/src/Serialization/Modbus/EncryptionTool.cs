using System;
using System.IO;
using System.Xml.Serialization;

namespace Crypto.XmlUtils
{
    /// <summary>
    /// Loads the XML data files of the equipment definitions (register maps). No decryption key is
    /// held here: a file that is not plain XML fails to load with InvalidOperationException.
    /// </summary>
    public static class EncryptionTool
    {
        public static object GetDeserializedXML(string path, Type type)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
