using System.IO;
using System.IO.Compression;

namespace VELLENO.Core
{
    /// <summary>Zips what is sent to the online services (the error report's log).</summary>
    public static class Compression
    {
        /// <summary>A zip archive of the whole stream, as its one entry.</summary>
        public static byte[] Zip(MemoryStream stream)
        {
            using (var output = new MemoryStream())
            {
                using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
                using (Stream entry = archive.CreateEntry("log.xml").Open())
                {
                    byte[] data = stream.ToArray();
                    entry.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
