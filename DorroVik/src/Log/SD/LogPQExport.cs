/*
 * Reads a single packed container file that bundles many embedded files, each named by a path and
 * a size, and turns the entries of one area into observation objects. The fixed header and the
 * file table are parsed first, by the area list getter, into FileTable. Every later read then
 * finds an embedded file by adding the table's end offset to the sizes of the entries before it,
 * and copies those bytes from the shared stream into a memory stream. Callers open the file, read
 * AreaList, set the current area, read ObservationList and then start the download, which closes
 * the stream when it finishes.
 */
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using EquipmentCore;
using PnPAL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Runtime.CompilerServices;

namespace DorroVik.Log.SD
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class LogPQExport : LogSDLogic, IDisposable
    {
        /// <summary>
        /// Single read-only stream over the container, shared by all readers here; each copy sets
        /// Position itself, so the order of reads does not matter while the stream is open.
        /// </summary>
        private FileStream fs;

        /// <summary>
        /// In-memory copy of the container's file table: the entries in file order plus the header
        /// length that comes before the table.
        /// </summary>
        public class FileTableStr
        {
            /// <summary>
            /// Entries in the order they appear on disk; GetFilePosition depends on this order to
            /// sum the sizes of earlier files.
            /// </summary>
            internal List<FileStr> Files;
            private int _headerSize;

            /// <summary>
            /// Substring match, not equality: "A1\AREA.INF" also matches "X\A1\AREA.INF" or any
            /// longer path that contains it.
            /// </summary>
            public bool Contains(string filePath)
            {
                for (int i = 0; i < Files.Count; i++)
                {
                    if (Files[i].Path.Contains(filePath))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Supports one '*' wildcard split at its first occurrence; without '*' the pattern
            /// must equal the full path.
            /// </summary>
            internal FileStr[] GetFiles(string directory, string searchPattern)
            {
                List<FileStr> result = new List<FileStr>();

                // Backslash separator is added so that the directory and the file name join into a
                // path in the same form the table stores.
                if (!directory.EndsWith(@"\"))
                {
                    directory += @"\";
                }

                int indexOf = searchPattern.IndexOf('*');

                if (indexOf != -1)
                {
                    // Example: directory "A1" and pattern "OBS*.INF" give start "A1\OBS" and end
                    // ".INF", so "A1\OBS03.INF" matches but "A1\OBS03.HDR" does not.
                    string start = directory + searchPattern.Substring(0, indexOf);
                    // A trailing '*' leaves end empty, which accepts any suffix after the prefix.
                    string end = ((indexOf != searchPattern.Length - 1) ? searchPattern.Substring(indexOf + 1, searchPattern.Length - 1 - indexOf) : string.Empty);
                    foreach (FileStr fileStr in Files)
                    {
                        if (fileStr.Path.StartsWith(start) && (end == string.Empty || fileStr.Path.EndsWith(end)))
                        {
                            result.Add(fileStr);
                        }
                    }
                }
                else
                {
                    var path = directory + searchPattern;

                    foreach (FileStr fileStr in Files)
                    {
                        if (fileStr.Path.Equals(path))
                        {
                            result.Add(fileStr);
                        }
                    }
                }

                return result.ToArray();
            }

            /**
             *@brief	Get the position for a data file into this pqexport.
             *@param		headerFile  Path of the file (accepts the relative or complete path in the path field of Files)
              *@return Corresponding position in the FileStream.
              */
            [Obfuscation(Feature = "renaming")]
            public long GetFilePosition(string headerFile)
            {
                // Data starts right after the fixed header and the table of 132-byte entries
                // (128-byte path plus 4-byte size). Example: a 28-byte header and sizes 100, 200,
                // 50 put the third file at 28 + 396 + 300 = 724.
                long posOfHeaderFile = 0;
                posOfHeaderFile += _headerSize;
                posOfHeaderFile += 132 * Files.Count;
                for (int i = 0; i < Files.Count; i++)
                {
                    if (Files[i].Path.Equals(headerFile))
                    {
                        return posOfHeaderFile;
                    }
                    posOfHeaderFile += Files[i].Size;
                }
                // -1 signals an unknown path; CopyStream treats it as "copy nothing".
                return -1;
            }

            /**
             *@brief  Get the size for a File.
             *@param  file  Path of the file (accepts the relative or complete path in the path field of Files)
              *@return Size. 
  */
            [Obfuscation(Feature = "renaming")]
            public uint GetFileSize(string file)
            {
                for (int i = 0; i < Files.Count; i++)
                {
                    if (Files[i].Path.Equals(file))
                    {
                        return Files[i].Size;
                    }
                }
                // An unknown path gives size 0, so a copy driven by it writes no bytes.
                return 0;
            }

            internal class FileStr
            {
                internal string Path;
                internal uint Size;
            }

            public FileTableStr()
            {
                // 12 is the header length of a version 1 container, as listed in
                // _fileHeaderByVersion.
                _headerSize = 12;
            }

            public FileTableStr(int headerSize)
            {
                _headerSize = headerSize;
            }
        }

        [global::System.Reflection.Obfuscation(Feature = "renaming")]
        public class ExtSDAreaInformation : SDAreaInformation, INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public string SourceFilePath { get; set; }

            public string VisibleAreaName { get; set; }

            public string AreaInformation { get; set; }

            private bool _isSelectedForDownload;
            [global::System.Reflection.Obfuscation(Feature = "renaming")]
            public bool IsSelectedForDownload
            {
                get
                {
                    return _isSelectedForDownload;
                }
                set
                {
                    _isSelectedForDownload = value;
                    // Event is raised only when a handler is attached, and it fires on every set,
                    // even if the value does not change.
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsSelectedForDownload"));
                }
            }
        }

        /// <summary>
        /// Raised once StartDownload has built _superBlob and closed the stream; it is not raised
        /// when the download throws.
        /// </summary>
        public event EventHandler DownloadFinished;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Header length in bytes keyed by container version: version 1 has 12, version 2 has 28.
        /// </summary>
        private Dictionary<int, int> _fileHeaderByVersion = new Dictionary<int, int>
        {
            { 1, 12 },
            { 2, 28 }
        };
        private string _path;
        private int _equipID;
        private int _equipModel;
        private string _firmwareVersion;
        /// <summary>
        /// Rebuilt on every AreaList read; all position and size lookups depend on it, so AreaList
        /// must be read before any other reader.
        /// </summary>
        protected FileTableStr FileTable;
        /// <summary>
        /// Cached after the first read by EquipmentDefinition and not cleared when the file table
        /// is rebuilt.
        /// </summary>
        private EquipInfo _equipmentDefinition;

        /**
         *@brief  Initializes a new PqExport File.
         *@param  path	Path of the file to open.
          */
        public LogPQExport(string path)
        {
            _path = path;
        }

        /**
         *@brief  Open the pqexport file as a FileStream.
          */
        public void OpenFile()
        {
            // Opened read-only; OpenFile must run before AreaList or any other reader, because
            // they all use fs.
            fs = new FileStream(_path, FileMode.Open, FileAccess.Read);
            fs.Position = 0;
        }

        /**
         *@brief  Close the FileStream of the pqexport file.
          */
        public void CloseFile()
        {
            // StartDownload also calls this, so the stream must be reopened before the object is
            // used again.
            fs.Close();
        }

        private void UpdateFileTable()
        {
            // Always reads the larger version 2 header; for version 1 the first 12 bytes are the
            // same fields and the rest is ignored.
            int fileHeaderSize = _fileHeaderByVersion[2];
            byte[] buffer = new byte[fileHeaderSize];
            fs.Position = 0;
            fs.Read(buffer, 0, fileHeaderSize);
            // First four bytes must spell the "IMSF" tag, otherwise the file is rejected before
            // any table parsing.
            if (Encoding.ASCII.GetString(buffer, 0, 4) != "IMSF")
            {
                throw new FileFormatException("Input File isn't a pqexport type");
            }
            // Fields are stored little-endian; on big-endian hosts the version and the following
            // word are byte-swapped before BitConverter reads them.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer, 4, 4);
                Array.Reverse(buffer, 8, 4);
            }
            uint version = BitConverter.ToUInt32(buffer, 4);
            // Version 1 stores the file count at offset 8 and carries no equipment id, model or
            // firmware, so those fields keep their defaults.
            if (version == 1)
            {
                UpdateFileTable(buffer, 8, _fileHeaderByVersion[1]);
                return;
            }

            _equipID = (int)BitConverter.ToUInt32(buffer, 8);
            _equipModel = (int)BitConverter.ToUInt32(buffer, 12);
            // Each of bytes 17 to 19 gives the first decimal digit of its value as text, e.g. byte
            // 23 gives '2'; byte 20 and byte 21 together form one UTF-16 char for the suffix.
            char c1 = buffer[17].ToString().First<char>();
            char c2 = buffer[18].ToString().First<char>();
            char c3 = buffer[19].ToString().First<char>();
            char c4 = BitConverter.ToChar(buffer, 20);
            _firmwareVersion = string.Format("{0}.{1}.{2}{3}", c1, c2, c3, c4);

            // Version 2 keeps the file count at offset 24 and the table starts after all 28 header
            // bytes.
            UpdateFileTable(buffer, 24, fileHeaderSize);
        }

        private void UpdateFileTable(byte[] buffer, int numberOfFilesIndex, int headerSize)
        {
            uint declaredFilesCount = BitConverter.ToUInt32(buffer, numberOfFilesIndex);
            // The declared count cannot exceed the number of whole 132-byte entries left after the
            // header. Example: a 292-byte file with a 28-byte header allows at most (292 - 28) /
            // 132 = 2 entries.
            if (declaredFilesCount > Math.Max(0L, fs.Length - headerSize) / 132)
            {
                throw new FileFormatException("Input File has an invalid file table");
            }
            int filesCount = (int)declaredFilesCount;
            FileTable = new FileTableStr(headerSize);
            FileTable.Files = new List<FileTableStr.FileStr>(filesCount);
            // The whole table is read in one call into a new buffer sized for filesCount entries.
            buffer = new byte[132 * filesCount];
            fs.Position = headerSize;
            fs.Read(buffer, 0, 132 * filesCount);
            for (int j = 0; j < filesCount; j++)
            {
                if (!BitConverter.IsLittleEndian)
                {
                    // Only the 4-byte size at offset 128 of each entry is swapped; the ASCII path
                    // needs no swap.
                    Array.Reverse(buffer, j * 132 + 128, 4);
                }
                FileTable.Files.Add(new FileTableStr.FileStr());
                FileTable.Files[j].Path = Encoding.ASCII.GetString(buffer, j * 132, 128);
                // The 128-byte path field is padded with NULs; the text is cut at the first one.
                FileTable.Files[j].Path = FileTable.Files[j].Path.Substring(0, FileTable.Files[j].Path.IndexOf('\0'));
                FileTable.Files[j].Size = BitConverter.ToUInt32(buffer, j * 132 + 128);
            }
        }

        /// <summary>
        /// Distinct parent directories, in first-seen order, taken as the text before the last
        /// backslash of each entry.
        /// </summary>
        private string[] GetDirectories(FileTableStr fTable)
        {
            List<string> list = new List<string>();
            foreach (FileTableStr.FileStr fileStr in fTable.Files)
            {
                string file = fileStr.Path.Substring(0, fileStr.Path.LastIndexOf('\\'));
                if (!list.Contains(file))
                {
                    list.Add(file);
                }
            }
            return list.ToArray();
        }

        /**
         *@brief  Get the Area Information of the opened pqexport file.
         *@return ObservableCollection containing the Area Information (Obligatory!).
          */
        public override ObservableCollection<SDAreaInformation> AreaList
        {
            // Each read re-parses the header and table from fs, so it also refreshes FileTable,
            // _equipID and the firmware fields.
            get
            {
                ObservableCollection<SDAreaInformation> list = new ObservableCollection<SDAreaInformation>();
                try
                {
                    UpdateFileTable();
                    foreach (string dir in GetDirectories(FileTable))
                    {
                        // A directory counts as an area only if it holds an AREA.INF entry; name
                        // and path are both the directory text.
                        if (FileTable.Contains(dir + "\\AREA.INF"))
                        {
                            list.Add(new SDAreaInformation { AreaName = dir, AreaPath = dir });
                        }
                    }
                }
                catch
                {
                }
                // Any parse or read failure is swallowed, and the list holds only the areas found
                // before it.
                return list;
            }
        }

        /**
         *@brief  Get the Observation List of the opened pqexport file.
         *@return ObservableCollection containing the Observation List (Obligatory!).
          */
        public override ObservableCollection<EquipmentSDObservation> ObservationList
        {
            get
            {
                try
                {
                    // Replaces the inherited _obsList that StartDownload later filters, so reading
                    // this property resets all selections to true.
                    _obsList = new ObservableCollection<EquipmentSDObservation>();
                    if (CurrentAreaPath != null)
                    {
                        FileTableStr.FileStr[] obsFiles = FileTable.GetFiles(CurrentAreaPath, "OBS*.INF");
                        for (int i = 0; i < obsFiles.Length; i++)
                        {
                            // Takes the 5 characters before the 4-character extension. Example:
                            // "A1\OBS02.INF" ends with "OBS02.INF", giving "OBS02".
                            string obsName = obsFiles[i].Path.Substring(obsFiles[i].Path.Length - 9).Substring(0, 5);

                            string infFile = CurrentAreaPath + "\\" + obsName + ".INF";
                            string hdrFile = CurrentAreaPath + "\\" + obsName + ".HDR";
                            // Data file name is the lower-case observation name plus "0000.dat",
                            // e.g. "obs020000.dat".
                            string datFile = CurrentAreaPath + "\\" + obsName.ToLower() + "0000.dat";

                            // Observations missing a header or data file are skipped silently.
                            if (FileTable.Contains(hdrFile) && FileTable.Contains(datFile))
                            {
                                EquipmentSDObservation obs = null;

                                using (Stream mem = new MemoryStream())
                                {
                                    // Reads the INF bytes at the position of the rebuilt INF path,
                                    // using the size from the matched table entry.
                                    CopyStream(fs, FileTable.GetFilePosition(infFile), obsFiles[i].Size, mem);
                                    obs = LoadObservationInfo(mem);
                                }

                                // Observation type is decoded from the digits in the name using
                                // _equipID, so an unknown id or index throws and ends the loop
                                // through the catch below.
                                obs.LocalizedName = string.Format("{0}", GetSDObservationFromName(obsName));
                                obs.ObservationType = GetSDObservationFromName(obsName);
                                obs.InfFile = infFile;
                                obs.DataFile = datFile;
                                obs.HeaderFile = hdrFile;
                                obs.IsSelectedForDownload = true;
                                _obsList.Add(obs);
                            }
                        }
                    }
                }
                catch
                {

                }

                // On any exception the observations added before the failure are still returned.
                return _obsList;
            }
        }

        /**
         *@brief  Get the Observation Type from a string used as Index in INF and HDR files in this Class.
         *@param  obsName  index as string 
          *@return ObservationType enum element (objective of development of this method). 
          */
        protected override ObservationType GetSDObservationFromName(string obsName)
        {
            // The digits in the name index a list that differs per equipment id. Example: "OBS04"
            // gives Interharmonics for PQ300 but Inrush for PQ600, PQ700 and PQA700.
            if (_equipID == EquipmentUtils.PQ300)
            {
                switch (int.Parse(Regex.Match(obsName, @"\d+").Value))
                {
                    case 0:
                        return ObservationType.Measures;
                    case 1:
                        return ObservationType.Harmonics;
                    case 2:
                        return ObservationType.Flicker;
                    case 3:
                        return ObservationType.Disturbances;
                    case 4:
                        return ObservationType.Interharmonics;
                    case 5:
                        return ObservationType.Unbalance;
                    default:
                        throw new Exception("Unexpected observation type.");
                }
            }
            else if (_equipID == EquipmentUtils.PQ600)
            {
                switch (int.Parse(Regex.Match(obsName, @"\d+").Value))
                {
                    case 0:
                        return ObservationType.Measures;
                    case 1:
                        return ObservationType.Harmonics;
                    case 2:
                        return ObservationType.Flicker;
                    case 3:
                        return ObservationType.Disturbances;
                    case 4:
                        return ObservationType.Inrush;
                    case 5:
                        return ObservationType.Interharmonics;
                    case 6:
                        return ObservationType.Unbalance;
                    default:
                        throw new Exception("Unexpected observation type.");
                }
            }

            else if (_equipID == EquipmentUtils.PQ700)
            {
                switch (int.Parse(Regex.Match(obsName, @"\d+").Value))
                {
                    case 0:
                        return ObservationType.Measures;
                    case 1:
                        return ObservationType.Harmonics;
                    case 2:
                        return ObservationType.Flicker;
                    case 3:
                        return ObservationType.Disturbances;
                    case 4:
                        return ObservationType.Inrush;
                    case 5:
                        return ObservationType.Cycle;
                    case 6:
                        return ObservationType.Interharmonics;
                    case 7:
                        return ObservationType.Waveform;
                    case 8:
                        return ObservationType.Unbalance;
                    case 9:
                        return ObservationType.Frequency;

                    default:
                        throw new Exception("Unexpected observation type.");
                }
            }
            else if (_equipID == EquipmentUtils.PQA700)
            {
                switch (int.Parse(Regex.Match(obsName, @"\d+").Value))
                {
                    case 0:
                        return ObservationType.Measures;
                    case 1:
                        return ObservationType.Harmonics;
                    case 2:
                        return ObservationType.Flicker;
                    case 3:
                        return ObservationType.Disturbances;
                    case 4:
                        return ObservationType.Inrush;
                    case 5:
                        return ObservationType.Cycle;
                    case 6:
                        return ObservationType.Interharmonics;
                    case 7:
                        return ObservationType.Waveform;
                    case 8:
                        return ObservationType.Unbalance;
                    case 9:
                        return ObservationType.MainsSignalling3s;
                    case 10:
                        return ObservationType.MainsSignalling200ms;
                    case 11:
                        return ObservationType.Rvc;
                    case 12:
                        return ObservationType.Frequency;
                    default:
                        throw new Exception("Unexpected observation type.");
                }
            }

            // Reached for any other id, including 0, which a version 1 container leaves in
            // _equipID.
            throw new Exception("Unexpected equipment id.");
        }

        public static void CopyStream(Stream src, long position, uint offset, uint length, Stream dest)
        {
            // Offset is added to the entry's start position, to read a slice inside an embedded
            // file.
            CopyStream(src, position + offset, length, dest);
        }

        public static void CopyStream(Stream src, long position, uint length, Stream dest)
        {
            // UInt32.MaxValue as a length and -1 as a position are both treated as nothing to
            // copy.
            if (position == -1 || length == UInt32.MaxValue)
                return;
            // The length is clamped to the bytes left in the source and to int.MaxValue. Example:
            // source length 1000, position 900, length 200 gives count 100.
            long available = Math.Max(0L, src.Length - position);
            int count = (int)Math.Min(Math.Min((long)length, available), int.MaxValue);
            byte[] buffer = new byte[count];
            int bytesRead = 0;
            src.Position = position;
            // A single Read call is made; only the bytes it returns are written to dest.
            bytesRead = src.Read(buffer, 0, count);
            dest.Write(buffer, 0, bytesRead);
        }

        protected DateTime GetRegisterDateTime(EquipmentSDObservation obs, int register, bool hasMillis)
        {
            using (MemoryStream mem = new MemoryStream())
            {
                // Register n starts at n * 4 * FieldCount bytes into the data file; 4 bytes are
                // read for the timestamp, or 8 when a millisecond word follows.
                CopyStream(fs, FileTable.GetFilePosition(obs.DataFile), (uint)(register * 4 * obs.FieldCount), (uint)(4 * (hasMillis ? 2 : 1)), mem);

                // First 32-bit word is converted by HexToDateTime; the optional second word adds
                // milliseconds.
                DateTime date = DataConversionHub.HexToDateTime(BitConverter.ToUInt32(mem.ToArray(), 0));
                if (hasMillis)
                {
                    date = date.AddMilliseconds(BitConverter.ToInt32(mem.ToArray(), 4));
                }
                return date;
            }
        }

        /// <summary>
        /// Copies the equipment and area info header and data files into four memory streams and
        /// parses them together; missing entries yield empty streams.
        /// </summary>
        protected List<ProductHeaderData> LoadProductAreaHeaders()
        {
            using (Stream infohdr = new MemoryStream())
            {
                using (Stream infodat = new MemoryStream())
                {
                    using (Stream areahdr = new MemoryStream())
                    {
                        using (Stream areadat = new MemoryStream())
                        {
                            CopyStream(fs, FileTable.GetFilePosition(EquipmentInfoHdrFile), FileTable.GetFileSize(EquipmentInfoHdrFile), infohdr);
                            CopyStream(fs, FileTable.GetFilePosition(EquipmentInfoFile), FileTable.GetFileSize(EquipmentInfoFile), infodat);
                            CopyStream(fs, FileTable.GetFilePosition(AreaInfoHdrFile), FileTable.GetFileSize(AreaInfoHdrFile), areahdr);
                            CopyStream(fs, FileTable.GetFilePosition(AreaInfoDataFile), FileTable.GetFileSize(AreaInfoDataFile), areadat);

                            return LoadAreaInfo(infohdr, infodat, areahdr, areadat);
                        }
                    }
                }
            }
        }

        protected List<Header> LoadHeadersFromAnObservation(EquipmentSDObservation obs)
        {
            uint[,] rawData = null;

            using (Stream mem = new MemoryStream())
            {
                // Raw header matrix of the observation is read from its HDR file, then formatted
                // and resolved against the definition files found under the application's "equip"
                // folder.
                CopyStream(fs, FileTable.GetFilePosition(obs.HeaderFile), FileTable.GetFileSize(obs.HeaderFile), mem);
                rawData = DownloadHeadersFromFile(mem);
            }

            ObservationBase observation = obs.ObservationType.AsObservationBase();
            observation.AddHeaders(
                FormatHeaders(rawData),
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "equip",
                    Meter.GetCapabilityAddress(EquipmentCapability.DatalogHeaders),
                    EquipmentDefinition.GetCapability(EquipmentCapability.DatalogHeaders)));

            return observation.Headers;
        }

        protected EquipInfo EquipmentDefinition
        {
            get
            {
                // Built only once from the equipment info header and data; later calls return the
                // cached object even after the table is re-read.
                if (_equipmentDefinition == null)
                {
                    using (Stream infohdr = new MemoryStream())
                    {
                        using (Stream infodat = new MemoryStream())
                        {
                            CopyStream(fs, FileTable.GetFilePosition(EquipmentInfoHdrFile), FileTable.GetFileSize(EquipmentInfoHdrFile), infohdr);
                            CopyStream(fs, FileTable.GetFilePosition(EquipmentInfoFile), FileTable.GetFileSize(EquipmentInfoFile), infodat);

                            _equipmentDefinition = LoadEquipmentIdentification(infohdr, infodat);
                        }
                    }
                }

                return _equipmentDefinition;
            }
        }

        protected uint[,] DownloadRecordInterval(EquipmentSDObservation obs, int min, int max, int[] headers, int headerCount)
        {
            // One row per record in [min, max] inclusive and one column per requested header
            // index.
            uint[,] rawData = new uint[max - min + 1, headers.Length];

            for (int record = min; record <= max; record++)
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    // Each record is headerCount 4-byte words. Example: headerCount 10 and record
                    // 3 read 40 bytes from offset 120; headers[k] = 2 then reads bytes 8 to 11 of
                    // that slice.
                    CopyStream(fs, FileTable.GetFilePosition(obs.DataFile), (uint)(headerCount * 4 * record), (uint)(headerCount * 4), mem);
                    var array = mem.ToArray();
                    for (int header = 0; header < headers.Length; header++)
                    {
                        rawData[record - min, header] = (uint)BitConverter.ToInt32(array, headers[header] * 4);
                    }
                }
            }

            return rawData;
        }

        protected internal override void StartDownload()
        {
            try
            {
                IsDownloading = true;

                // Only selected observations are downloaded, but obsType below combines the types
                // of every listed observation.
                var obsList = _obsList.Where(x => x.IsSelectedForDownload);
                var observationList = new List<ObservationBase>();

                var obsType = (ObservationType)0;
                foreach (var obsItem in _obsList)
                {
                    obsType |= obsItem.ObservationType;
                }

                var appPath = AppDomain.CurrentDomain.BaseDirectory;

                // These two copies fill streams that are disposed without being read.
                using (Stream tmpInfoHdr = new MemoryStream())
                {
                    CopyStream(fs, FileTable.GetFilePosition(EquipmentInfoHdrFile), FileTable.GetFileSize(EquipmentInfoHdrFile), tmpInfoHdr);
                }

                using (Stream lInfoBlob = new MemoryStream())
                {
                    CopyStream(fs, FileTable.GetFilePosition(EquipmentInfoFile), FileTable.GetFileSize(EquipmentInfoFile), lInfoBlob);
                }

                // Reading EquipmentDefinition here also fills the cache used by the header
                // resolution in the loop.
                if (EquipmentDefinition == null)
                {
                    throw new NotSupportedException("Equipment not supported");
                }

                var productAreaHeaders = LoadProductAreaHeaders();

                foreach (var srcObs in obsList)
                {
                    var obs = srcObs.ObservationType.AsObservationBase();

                    EquipmentSDObservation observation = null;
                    uint[,] obsHeaders = null;
                    uint[,] rawData = null;

                    using (MemoryStream mem = new MemoryStream())
                    {
                        CopyStream(fs, FileTable.GetFilePosition(srcObs.InfFile), FileTable.GetFileSize(srcObs.InfFile), mem);
                        observation = LoadObservationInfo(mem);
                    }

                    using (MemoryStream mem = new MemoryStream())
                    {
                        CopyStream(fs, FileTable.GetFilePosition(srcObs.HeaderFile), FileTable.GetFileSize(srcObs.HeaderFile), mem);
                        obsHeaders = DownloadHeadersFromFile(mem);
                    }

                    using (MemoryStream mem = new MemoryStream())
                    {
                        CopyStream(fs, FileTable.GetFilePosition(srcObs.DataFile), FileTable.GetFileSize(srcObs.DataFile), mem);
                        // Half of the header matrix's element count is passed as the field count
                        // of each data record.
                        rawData = DownloadDataFromFile(mem, obsHeaders.Length / 2);
                    }

                    obs.AddHeaders(FormatHeaders(obsHeaders),
                        Path.Combine(appPath, "equip",
                        Meter.GetCapabilityAddress(EquipmentCapability.DatalogHeaders),
                        EquipmentDefinition.GetCapability(EquipmentCapability.DatalogHeaders)));

                    obs.ColumnsCount = obs.Headers.Count;
                    obs.RowsCount = (int)observation.TotalRecords;
                    obs.RecordSize = obs.Headers.Count * 4;
                    // LogTime 0 means one day (86400 s) and 200 becomes 0.2 s; any other value is
                    // used as it is, e.g. 600 stays 600.
                    obs.LogInterval = observation.LogTime != 0 ? (observation.LogTime == 200) ? 0.2f : observation.LogTime : 24.0f * 60 * 60;
                    obs.FirstLogInterval = obs.LogInterval;

                    observationList.Add(obs);

                    // Observations with no records are still added, but without records, first and
                    // last timestamps or a size.
                    if (obs.RowsCount != 0)
                    {
                        var data = Utils.ToObjectMatrix(rawData, obs.ColumnsCount, obs.RowsCount);
                        // Raw buffers are released before AddRecords so the converted matrix is
                        // not held alongside them.
                        obsHeaders = null;
                        rawData = null;
                        obs.AddRecords(data, _productAreaTimeZoneValue.HasValue ? _productAreaTimeZoneValue.Value : ObservationTools.LocalTimeZoneInfo);
                        // Merges the separate sub-second columns into their timestamp columns; the
                        // first and last timestamps below are read after this, so they include the
                        // sub-second part.
                        UpdateObservation(obs);

                        obs.FirstRegister = obs.Records.First().TimeStamp;
                        obs.LastRegister = obs.Records.Last().TimeStamp;

                        // Size counts two extra rows of 4-byte words on top of the records.
                        // Example: 5 columns and 100 rows give 4 * 5 * 102 = 2040 bytes.
                        obs.ObservationSize = 4 * obs.ColumnsCount * (2 + obs.RowsCount);
                    }
                }

                using (MemoryStream mem = new MemoryStream())
                {
                    CopyStream(fs, FileTable.GetFilePosition(EquipmentInfoFile), FileTable.GetFileSize(EquipmentInfoFile), mem);

                    // AreaList is read again here while fs is still open, and First throws if
                    // CurrentAreaPath is not one of its areas.
                    _superBlob = new SuperBlob(obsType)
                    {
                        AreaName = AreaList.First(x => x.AreaPath == CurrentAreaPath).AreaName,
                        EquipmentDescription = EquipmentDefinition,
                        ExtendedSerialNumber = (productAreaHeaders != null ? LoadSNFromProductInfo(productAreaHeaders) : LoadSerialNumberFromEquipmentIdentification(mem)).ToString(),
                        Observations = observationList,
                        SoftwareVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion,
                        Description = string.Empty,
                        TimeZoneValue = _productAreaTimeZoneValue.HasValue ? _productAreaTimeZoneValue.Value : ObservationTools.LocalTimeZoneInfo,
                        ProductAreaHeaders = productAreaHeaders
                    };
                }

                // The stream is closed only on success; on an exception it stays open and the
                // exception reaches the caller.
                CloseFile();

                GC.Collect();
                DownloadFinished?.Invoke(this, new EventArgs());
            }
            catch
            {
                throw;
            }
            finally
            {
                // IsDownloading is cleared on both success and failure.
                IsDownloading = false;
            }
        }

        /**
         *@brief 	This method concatenate the TS header with the MilliSecond header.
         *@param	obs The observation which the header must be updated.
         */
        protected virtual void UpdateObservation(ObservationBase obs)
        {
            // The record timestamp column is paired with a milliseconds column if one exists,
            // otherwise with a microseconds column.
            Header tsHeader = obs.GetHeaderByName("tsNow");
            Header msHeader = obs.Headers.FirstOrDefault(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MILLI);
            bool hasMsHeader = true;
            if (msHeader == null)
            {
                msHeader = obs.Headers.FirstOrDefault(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MICRO);
                hasMsHeader = false;
            }
            ConcatenateTimeHeaders(obs, tsHeader, msHeader, hasMsHeader);

            // These types carry a second pair of start-time columns that is merged the same way,
            // always as milliseconds; the name lookups try two spellings in order.
            if (obs is DisturbancesObservation)
            {
                tsHeader = obs.GetHeaderByName("TsDistStart") ?? obs.GetHeaderByName("DistStartTime");
                msHeader = obs.GetHeaderByName("TsDistStartMilli") ?? obs.GetHeaderByName("DistStartTimeMs");
                ConcatenateTimeHeaders(obs, tsHeader, msHeader, true);
            }
            else if (obs is InrushObservation)
            {
                tsHeader = obs.GetHeaderByName("TsInrushStart");
                msHeader = obs.GetHeaderByName("TsInrushStartMilli");
                ConcatenateTimeHeaders(obs, tsHeader, msHeader, true);
            }
            else if (obs is RVCObservation)
            {
                tsHeader = obs.GetHeaderByName("TsRVCStart");
                msHeader = obs.GetHeaderByName("TsRVCStartMilli");
                ConcatenateTimeHeaders(obs, tsHeader, msHeader, true);
            }
        }

        private void ConcatenateTimeHeaders(ObservationBase obs, Header tsHeader, Header msHeader, bool hasMsHeader)
        {
            // Without both columns nothing changes, so the observation keeps its separate columns.
            if (tsHeader == null || msHeader == null)
                return;

            // Timestamp header takes over the sub-second header's HexValue before that header is
            // removed.
            tsHeader.HexValue = msHeader.HexValue;
            obs.Headers.Remove(msHeader);
            obs.ColumnsCount--;
            // Indices are captured before positions shift, because each record's Data array still
            // has the old layout until RemoveAt below.
            int tsHeaderIndex = tsHeader.PositionInRawData;
            int msHeaderIndex = msHeader.PositionInRawData;
            foreach (var item in obs.Headers)
            {
                // Every header after the removed column moves one place left, so its position
                // matches the shortened record arrays.
                if (item.PositionInRawData > msHeaderIndex)
                {
                    item.PositionInRawData--;
                    item.Position = item.PositionInRawData;
                }
            }
            foreach (var item in obs.Records)
            {
                var dt = (DateTime)item.Data[tsHeaderIndex];
                int ms = (int)item.Data[msHeaderIndex];

                // Microseconds are added as ticks of 100 ns, so 250 µs becomes 2500 ticks.
                dt = hasMsHeader ? dt.AddMilliseconds(ms) : dt.AddTicks(ms * 10L);

                item.Data[tsHeaderIndex] = dt;
                // Only the main "tsNow" column also updates the record's TimeStamp; start-time
                // columns change only their data cell.
                if (tsHeader.Name == "tsNow")
                    item.TimeStamp = dt;

                var tmp = item.Data.ToList();
                tmp.RemoveAt(msHeaderIndex);
                item.Data = tmp.ToArray();
            }
        }

        #region SN
        protected int LoadSerialNumber(List<ProductHeaderData> infoArea)
        {
            // Uses the product header entry with this HexValue when it exists; otherwise the
            // number is read from the equipment info file.
            ProductHeaderData tmp = infoArea.FirstOrDefault(x => x.Header.HexValue == 0x80000000A02000A0UL);
            if (tmp == null)
            {
                byte[] SN;
                try
                {
                    MemoryStream mem = new MemoryStream();
                    CopyStream(fs, FileTable.GetFilePosition(EquipmentInfoFile), FileTable.GetFileSize(EquipmentInfoFile), mem);
                    BinaryReader r = new BinaryReader(mem);
                    r.BaseStream.Position = 0;
                    // Copies the whole memory stream from its start into a new buffer 16 KB at a
                    // time.
                    byte[] bytes = new byte[16 * 1024];
                    byte[] data = null;
                    using (var ms = new MemoryStream())
                    {
                        int read;
                        while ((read = mem.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            ms.Write(bytes, 0, read);
                        }

                        data = ms.ToArray();
                    }
                    // Offset 232 counts from the start of the copied equipment info, which was
                    // read from position 0.
                    SN = Utils.SubArray(data, 232, 7);
                }
                catch
                {
                    return 0;
                }
                // Seven ASCII digits are parsed as a decimal, e.g. "0012345" gives 12345; this
                // parse runs outside the try, so bad text throws instead of giving 0.
                return int.Parse(Encoding.ASCII.GetString(SN));
            }
            else
            {
                return (int)tmp.Data;
            }
        }

        protected string LoadExtendedSerialNumber(List<ProductHeaderData> infoArea)
        {
            // Decimal text of LoadSerialNumber, with no padding, so leading zeros are dropped.
            return LoadSerialNumber(infoArea).ToString();
        }
        #endregion

        public void Dispose()
        {
            // Dispose only closes the stream; it works after OpenFile has been called.
            CloseFile();
        }
    }
}
