using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DorroVik.Tests.BlobRecovery
{
    /// <summary>
    /// Writes a PQ export file as LogPQExport reads it: the 28-byte version-2 header ("IMSF", the
    /// version, the equipment ID and model, the firmware, the file count), a table of 132-byte
    /// entries (a 128-byte path padded with NULs and the size), then the files back to back.
    /// </summary>
    internal static class PQExportFile
    {
        public static string Write(int equipId, params (string Path, byte[] Data)[] files)
        {
            var header = new byte[28];
            Encoding.ASCII.GetBytes("IMSF").CopyTo(header, 0);
            BitConverter.GetBytes(2u).CopyTo(header, 4);
            BitConverter.GetBytes((uint)equipId).CopyTo(header, 8);
            BitConverter.GetBytes(1u).CopyTo(header, 12);
            BitConverter.GetBytes((uint)files.Length).CopyTo(header, 24);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pqexport");
            using (var file = File.Create(path))
            {
                file.Write(header, 0, header.Length);
                foreach (var entry in files)
                {
                    var name = new byte[132];
                    Encoding.ASCII.GetBytes(entry.Path).CopyTo(name, 0);
                    BitConverter.GetBytes((uint)entry.Data.Length).CopyTo(name, 128);
                    file.Write(name, 0, name.Length);
                }
                foreach (var entry in files)
                    file.Write(entry.Data, 0, entry.Data.Length);
            }
            return path;
        }

        /// <summary>
        /// An observation's .INF: file type (at 0), last record (4), last file (8), total records (12),
        /// total lines (16), record size (18), log time (20) and field count (22).
        /// </summary>
        public static byte[] Inf(int totalRecords, short logTime, short fieldCount)
        {
            var inf = new byte[24];
            BitConverter.GetBytes(totalRecords - 1).CopyTo(inf, 4);
            BitConverter.GetBytes(totalRecords).CopyTo(inf, 12);
            BitConverter.GetBytes((short)totalRecords).CopyTo(inf, 16);
            BitConverter.GetBytes((short)(4 * fieldCount)).CopyTo(inf, 18);
            BitConverter.GetBytes(logTime).CopyTo(inf, 20);
            BitConverter.GetBytes(fieldCount).CopyTo(inf, 22);
            return inf;
        }

        /// <summary>
        /// Records of a time stamp (seconds since 1970) and one value each.
        /// </summary>
        public static byte[] Records(params DateTime[] times)
        {
            return times.SelectMany((t, i) => BitConverter.GetBytes((uint)(t - new DateTime(1970, 1, 1)).TotalSeconds)
                .Concat(BitConverter.GetBytes((uint)i))).ToArray();
        }
    }
}
