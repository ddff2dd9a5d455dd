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
        static PQExportFile()
        {
            // Utils.appPath ends in a Windows separator, which Mono on Linux keeps in the path.
            Utils.PathXMLEquipmentDefinitions = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip", "defs");
        }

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
        /// Records of a time stamp (seconds since 1970) and the given number of real values each:
        /// value k (from 1) of record i is 100 k + i.
        /// </summary>
        public static byte[] Records(int values, params DateTime[] times)
        {
            return times.SelectMany((t, i) => BitConverter.GetBytes((uint)(t - new DateTime(1970, 1, 1)).TotalSeconds)
                .Concat(Enumerable.Range(1, values).SelectMany(k => BitConverter.GetBytes(100f * k + i)))).ToArray();
        }

        /// <summary>
        /// An observation's .HDR: each header code as its low and its high four bytes.
        /// </summary>
        public static byte[] Hdr(params ulong[] codes)
        {
            return codes.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public const ulong TimeHeader = 0x80020, VoltageHeader = 0x300028, CurrentHeader = 0x380028;

        /// <summary>
        /// GERAL\PRODUCT.HDR and .DAT of a meter that states its identity in product headers: the
        /// family as model ID, firmware 0.1.2 with table "i", a name and the serial number. They
        /// match the equipment definition equip/defs/pq.xml (family 440).
        /// </summary>
        public static (string Path, byte[] Data)[] Product(int serial)
        {
            byte[] data = BitConverter.GetBytes(440).Concat(new byte[] { 2, 1, 0, 0, (byte)'i' })
                .Concat(Encoding.ASCII.GetBytes("PQ TEST".PadRight(30, '\0'))).Concat(BitConverter.GetBytes(serial)).ToArray();
            return new[]
            {
                ("GERAL\\PRODUCT.HDR", Hdr(9223372040614969504UL, 9223372039071465632UL, 9223372040145207882UL, 9223372038534610122UL, 9223372039541227680UL)),
                ("GERAL\\PRODUCT.DAT", data)
            };
        }
    }
}
