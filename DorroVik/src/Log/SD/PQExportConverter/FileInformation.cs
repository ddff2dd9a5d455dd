using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using DorroVik.DefEquipamentos;
using DorroVik.Log.Quantities;

namespace DorroVik.Log.SD.PQExportConverter
{
    /// <summary>
    /// Reads the layout of a pqexport file: a 12- or 28-byte header, a table of 132-byte entries,
    /// and then the nested files' contents in table order.
    /// </summary>
    public class FileInformation
    {
        private const string EquipmentInfoFile = "GERAL\\PRODUCT.DAT";
        private const string EquipmentInfoHdrFile = "GERAL\\PRODUCT.HDR";
        private const string AreaInfoHdrFile = "AREA.HDR";
        private const string AreaInfoDataFile = "AREA.DAT";

        /// <summary> 
        /// Gets or sets the path of the file.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the Equipment Id.
        /// </summary>
        public int EquipId { get; set; }

        /// <summary>
        /// Gets or sets the Equipment Model.
        /// </summary>
        public int EquipModel { get; set; }

        /// <summary>
        /// Gets or sets the Equipment Firmware Version.
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets of sets the header size of this file
        /// </summary>
        internal int HeaderSize { get; set; }

        /// <summary>
        /// Gets or sets the generators serial no.
        /// </summary>
        internal string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the generator name.
        /// </summary>
        public string EquipName { get; set; }

        /// <summary>
        /// Defines the information of the generator in this pqexport file
        /// </summary>
        public EquipInfo EquipInfo { get; set; }

        /// <summary>
        /// All the areas defined in the file
        /// </summary>
        internal List<string> AreaNames { get; set; }

        /// <summary>
        /// Collection of tuples that maps the name of the file and it's size in bytes. Should have all the files inside pqexport file
        /// </summary>
        public List<(string FileName, uint FileSize)> InternalFiles { get; set; }

        /// <summary>
        /// Collection of tuples that maps each areas name to it's observations headers
        /// </summary>
        public List<(string AreaName, ObservationInfoBundle ObsInfo)> ObservationsInfo { get; set; }

        /// <summary>
        /// Collection of tuples that maps each areas name to it's product headers
        /// </summary>
        internal List<(string AreaName, List<ProductHeaderData> ProductHeaders)> ProductHeaders { get; set; }

        /// <summary> 
        /// Gets or sets the time zone of the equipment used to realize records
        /// </summary>
        internal TimeZoneInfo? ProductAreaTimeZone { get; set; }

        /// <summary> 
        /// Mapping between file version and header sizes
        /// </summary>
        private Dictionary<int, int> FileHeaderByVersion = new Dictionary<int, int>() { { 1, 12 }, { 2, 28 } };

        internal FileInformation(string path)
        {
            FilePath = path;

            InternalFiles = new List<(string, uint)>();
            ObservationsInfo = new List<(string, ObservationInfoBundle)>();
            ProductHeaders = new List<(string, List<ProductHeaderData>)>();
            AreaNames = new List<string>();
        }
        /// <summary>
        /// FilePath stays null here and must be set before LoadInformation is called.
        /// </summary>
        internal FileInformation()
        {
            InternalFiles = new List<(string, uint)>();
            ObservationsInfo = new List<(string, ObservationInfoBundle)>();
            ProductHeaders = new List<(string, List<ProductHeaderData>)>();
            AreaNames = new List<string>();
        }

        /// <summary> 
        /// Loads the information of the pqexport file, it's file structure and the equipments information.
        /// </summary>
        internal void LoadInformation()
        {
            //Creates a buffer with the version 1 header size.
            this.HeaderSize = FileHeaderByVersion[1];
            // The version 1 header is read first because its 12 bytes are enough to check the
            // signature and version. Any version other than 1 is read again with the 28-byte
            // layout.
            byte[] headerBuffer = new byte[this.HeaderSize];

            using (FileStream stream = File.OpenRead(FilePath))
            {
                stream.Position = 0;

                stream.Read(headerBuffer, 0, this.HeaderSize);
            }

            // Makes sure the file we are trying to read is of the expected Format.
            if (Encoding.ASCII.GetString(headerBuffer, 0, 4) != "IMSF")
            {
                throw new ArgumentException("Input File isn't a pqexport type");
            }

            // If it is Big Endian, all numbers are reversed and need to be put back into the Little Endian format.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(headerBuffer, 4, 4); //File Spec version
                Array.Reverse(headerBuffer, 8, 4); //Number of Files
            }

            if (BitConverter.ToUInt32(headerBuffer, 4) == 1)
            {
                //If the file version is 1 we can go straight to parsing the file table.
                LoadFileTable(headerBuffer, numberOfFilesIndex: 8, FileHeaderByVersion[1]);
            }
            else
            {
                this.HeaderSize = FileHeaderByVersion[2];

                headerBuffer = new byte[this.HeaderSize];

                using (FileStream stream = File.OpenRead(FilePath))
                {
                    stream.Position = 0;

                    stream.Read(headerBuffer, 0, this.HeaderSize);
                }

                //since the file is fitted differently from the version 1 file we can't reuse the code in LoadFileTable
                //for that reason we need to setup the variables before parsing the file table
                EquipId = (int)BitConverter.ToUInt32(headerBuffer, 8);
                EquipModel = (int)BitConverter.ToUInt32(headerBuffer, 12);
                // Each of bytes 17 to 19 contributes only the first decimal digit of its value,
                // and bytes 20 and 21 add one char. Bytes 1, 2, 3 give "1.23" followed by that
                // char.
                FirmwareVersion = string.Format("{0}.", headerBuffer[17].ToString().First()) +
                                  string.Format("{0}.", headerBuffer[18].ToString().First()) +
                                  string.Format("{0}", headerBuffer[19].ToString().First()) +
                                  string.Format("{0}", BitConverter.ToChar(headerBuffer, 20));
                // Version 2 keeps the file count at offset 24, and the table starts after 28
                // bytes.
                LoadFileTable(headerBuffer, numberOfFilesIndex: 24, this.HeaderSize);
            }

            // Load equipment information from the pqexport file (i.e. name, firmware, equipment ID)
            LoadEquipmentAndAreaInformation();

            LoadObservationsInfos();
        }

        /// <summary>
        /// Preload all the equipment information.
        /// </summary>
        private void LoadEquipmentAndAreaInformation()
        {
            //1. get the header in the file
            int productHeaderSize = (int)InternalFiles.FirstOrDefault(x => x.FileName == EquipmentInfoHdrFile).FileSize;
            int productDataSize = (int)InternalFiles.FirstOrDefault(x => x.FileName == EquipmentInfoFile).FileSize;

            byte[] productHeader = new byte[productHeaderSize];
            byte[] productData = new byte[productDataSize];

            using (FileStream stream = File.OpenRead(FilePath))
            {
                stream.Position = FindNestedFilePosition(EquipmentInfoHdrFile);

                stream.Read(productHeader, 0, productHeaderSize);

                stream.Position = FindNestedFilePosition(EquipmentInfoFile);

                stream.Read(productData, 0, productDataSize);
            }

            string EquipInfoFirmwareVersion = string.Empty;
            int productModelID = 0;

            var productHeaderStatic = new List<ProductHeaderData>();

            // If reading the fixed offsets throws, the layout described by PRODUCT.HDR is used
            // instead. Only that path fills EquipName, SerialNumber and the GERAL header list.
            try
            {
                // Static equipment information parameters are written in the other part of the file. However, it's possible that probes firmware writes those at the header.
                byte[] productModelBytes = ExportUtils.SubArray(productData, 208, 2);
                byte[] firmwareVersionBytes = ExportUtils.SubArray(productData, 240, 4);

                // Little-endian 16-bit model ID: bytes [0x2C, 0x01] give 0x012C = 300.
                productModelID = (productModelBytes[1] << 8) + productModelBytes[0];
                EquipInfoFirmwareVersion = ExportUtils.GetFirmwareFromBytes(firmwareVersionBytes);
            }
            catch //Not all devices have static equipment information on the second part of the file.
            {
                //2. get the header data
                var productHeaders = ExportUtils.LoadProductHeaderFile(productHeader);

                productModelID = (int)ExportUtils.GetHeaderInfo(productData, productHeaders, ProductHeaderType.ModelID);
                EquipInfoFirmwareVersion = (string)ExportUtils.GetHeaderInfo(productData, productHeaders, ProductHeaderType.Firmware) +//the first four bytes are the firmware version
                                           (string)ExportUtils.GetHeaderInfo(productData, productHeaders, ProductHeaderType.TableID); //the next four bytes are the table ID
                EquipName = (string)ExportUtils.GetHeaderInfo(productData, productHeaders, ProductHeaderType.EquipName);

                SerialNumber = Convert.ToString(ExportUtils.GetHeaderInfo(productData, productHeaders, ProductHeaderType.SerialNo));

                //retrieve all the parseable data from the file.
                foreach(var header in productHeaders)
                {
                    try
                    {
                        productHeaderStatic.Add(new ProductHeaderData(header,ExportUtils.GetHeaderInfo(productData, header)));
                    }
                    catch {/*unknown header, say stay silent */}
                }
            }

            //3. find the equipment
            EquipInfo = Utils.GetAllEquipmentDefinitions().GetBestMatch("IMS", productModelID, EquipName != null && EquipName.Contains("PQ-600S") ? 2 : 1, EquipInfoFirmwareVersion);

            // Copied because productHeaderStatic is cleared and reused for every area.
            ProductHeaders.Add(("GERAL", new List<ProductHeaderData>(productHeaderStatic)));

            //Every probe must have at least one area, so setup and parse them.
            productHeaderStatic.Clear();

            // Areas are the distinct first path segments of the nested files, other than GERAL.
            foreach (string areaName in InternalFiles.Select(x => x.FileName.Split(new[]{ '\\' })[0]).Distinct().Where(y => y != "GERAL"))
            {
                if(areaName == "" || areaName == null)
                    continue;

                var areaInfoHdrFile = areaName + "\\" + AreaInfoHdrFile;
                var areaInfoDataFile = areaName + "\\" + AreaInfoDataFile;

                int areaHeaderSize = (int)InternalFiles.FirstOrDefault(x => x.FileName == areaInfoHdrFile).FileSize;
                int areaInfoDataSize = (int)InternalFiles.FirstOrDefault(x => x.FileName == areaInfoDataFile).FileSize;

                var areaHeader = new byte[areaHeaderSize];
                var areaInfoData = new byte[areaInfoDataSize];

                using (FileStream stream = File.OpenRead(FilePath))
                {
                    stream.Position = FindNestedFilePosition(areaInfoHdrFile);

                    stream.Read(areaHeader, 0, areaHeaderSize);

                    stream.Position = FindNestedFilePosition(areaInfoDataFile);

                    stream.Read(areaInfoData, 0, areaInfoDataSize);
                }

                var headers = ExportUtils.LoadProductHeaderFile(areaHeader);

                //retrieve all the parseable data from the file.
                foreach(var header in headers)
                {
                    try
                    {
                        productHeaderStatic.Add(new ProductHeaderData(header,ExportUtils.GetHeaderInfo(areaInfoData, header)));
                    }
                    catch
                    {
                    }
                }


                //Find the daylight saving time header in this area.
                var DSTHexValue = DorroVik.Log.Quantities.ProductAreaHeaderHandlers.Types.Where(x => x.Value == ProductHeaderType.DaylightSavingTime).First().Key;
                var DSTheader = headers.FirstOrDefault(x => x.HexValue == DSTHexValue);

                //Find the time zone in this area
                var GMTHexValue = DorroVik.Log.Quantities.ProductAreaHeaderHandlers.Types.Where(x => x.Value == ProductHeaderType.TimeZone).First().Key;
                var GMTheader = headers.FirstOrDefault(x => x.HexValue == GMTHexValue);

                //Setup the Timezone object
                if(DSTheader != null && GMTheader != null)
                    ProductAreaTimeZone = new TimeZoneInfo()
                    {
                        TimeOffset = new TimeSpan(0, ExportUtils.TimeZoneIndexToMinutes[(int)(Quantities.Quantities.SupportedTimeZones)(productHeaderStatic.First(x => x.Header == GMTheader).Data)], 0),
                        IsDaylightTime = (string)(productHeaderStatic.First(x => x.Header == DSTheader).Data) == 
                                         Utils.StringLocalizavel("STRING_Sim")
                    };


                // A copy is stored so that the following Clear does not empty it.
                ProductHeaders.Add((areaName, new List<ProductHeaderData>(productHeaderStatic)));
                productHeaderStatic.Clear();
            }

        }

        private void LoadObservationsInfos()
        {
            List<string> dataFiles = new List<string>();
            if(InternalFiles.Any())
            {
                //Now load the observations
                foreach (string area in InternalFiles.Select(x => x.FileName.Split(new[]{ '\\' })[0]).Distinct().Where(y => y!= "GERAL"))
                {
                    if(area == "" || area == null)
                        continue;

                    //Look for the observations on the current area
                    foreach (var entry in InternalFiles.Where(x => x.FileName.Contains("OBS") && x.FileName.Contains(".INF") && x.FileName.Contains(area)))
                    {
                        string key = entry.FileName;
                        uint value = entry.FileSize;

                        ObservationInfoBundle obsInfo = new ObservationInfoBundle();

                        //Find the data files for this observation file
                        string reducedKey = key.Substring(0, key.IndexOf("\\"));
                        // The name is the five characters that start nine from the end, e.g.
                        // "OBS01" from "...\\OBS01.INF". A key shorter than nine characters
                        // throws.
                        obsInfo.Name = key.Substring(key.Length - 9).Substring(0, 5);
                        obsInfo.InfFile = reducedKey + "\\" + obsInfo.Name + ".INF";
                        obsInfo.HeaderFile = reducedKey + "\\" + obsInfo.Name + ".HDR";

                        // Contains is case-sensitive, so only data files named in lower case, with
                        // a lower-case ".dat", are picked up.
                        foreach (var df in InternalFiles.Where(x => x.FileName.Contains(".dat") && x.FileName.Contains(area) && x.FileName.Contains(obsInfo.Name.ToLower())).Select(x => x.FileName))
                        {
                            dataFiles.Add(df);
                        }

                        // Data files are ordered by the first run of digits in their file name,
                        // compared as numbers, so "x10" follows "x2". A name without digits makes
                        // int.Parse throw.
                        obsInfo.DataFiles = dataFiles.OrderBy(x => int.Parse(Regex.Match(x.Split(new[]{ '\\' }).Last(), @"\d+").Value)).ToList();
                        // dataFiles is shared across observations; ToList above copied it, so
                        // clearing here leaves obsInfo.DataFiles intact.
                        dataFiles.Clear();

                        //Load it's info
                        if (InternalFiles.Any(x => x.FileName == obsInfo.HeaderFile) && InternalFiles.Any(x => x.FileName == obsInfo.InfFile))
                        {
                            // The buffer is sized from the INF entry. The fields below read up to
                            // byte 24, so a shorter INF file makes BitConverter throw.
                            byte[] headersBuffer = new byte[value];
                            using (FileStream stream = File.OpenRead(FilePath))
                            {
                                stream.Position = FindNestedFilePosition(obsInfo.InfFile);

                                stream.Read(headersBuffer, 0, (int)value);
                            }

                            obsInfo.FileType = (ushort)BitConverter.ToInt16(headersBuffer, 0);
                            obsInfo.LastRecord = BitConverter.ToInt32(headersBuffer, 4);
                            obsInfo.LastFile = (ushort)BitConverter.ToInt16(headersBuffer, 8);
                            obsInfo.TotalRecords = (uint)BitConverter.ToInt32(headersBuffer, 12);
                            obsInfo.TotalLines = (ushort)BitConverter.ToInt16(headersBuffer, 16);
                            obsInfo.RecordSize = (ushort)BitConverter.ToInt16(headersBuffer, 18);
                            obsInfo.LogTime = (ushort)BitConverter.ToInt16(headersBuffer, 20);
                            obsInfo.FieldCount = (ushort)BitConverter.ToInt16(headersBuffer, 22);

                            // Relies on EquipInfo, which is why LoadInformation loads the
                            // equipment before the observations.
                            obsInfo.ObservationType = ExportUtils.GetObservationTypeFromName(EquipInfo.ID, obsInfo.Name);

                            ObservationsInfo.Add((area, obsInfo));
                        }
                    }

                    //add the area name to the area names here
                    AreaNames.Add(area);

                    //clean the observation list of empty objects
                    if (ObservationsInfo.Where(x => x.AreaName == area).Select(y => y.ObsInfo).All(z => z.TotalRecords == 0))
                    {
                        ObservationsInfo.RemoveAll(x => x.AreaName == area);
                        AreaNames.Remove(area);
                    }
                }
            }
        }

        /// <summary>
        /// Find how many bytes to read before finding the file named fileName
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal long FindNestedFilePosition(string fileName)
        {
            //The nested files start after the file header and the file table.
            //Sizes are then added from the start of the file.
            long bytesRead = this.HeaderSize + 132 * InternalFiles.Count;
            // Nested files are stored back to back in file table order, right after the file
            // header and the table. The offset is the header size plus 132 bytes per entry plus
            // the sizes of all earlier entries. With a 28-byte header and 3 entries, the first
            // file starts at 28 + 396 = 424, and the second at 424 plus the first file's size. The
            // result is -1 when the name is absent, and FileStream rejects that as a Position.
            for (int i = 0; i < InternalFiles.Count; i++)
            {
                if (InternalFiles[i].FileName.Equals(fileName))
                {
                    return bytesRead;
                }
                else
                {
                    bytesRead += InternalFiles[i].FileSize;
                }
            }
            return -1;
        }

        /// <summary>
        /// Loads File metadata according to the specific fileHeader version
        /// </summary>
        /// <param name="buffer">Where the file header is stored</param>
        /// <param name="numberOfFilesIndex">Index where to start reading the number of files in the pqexport file</param>
        /// <param name="headerSize">size of the file header</param>
        private void LoadFileTable(byte[] buffer, int numberOfFilesIndex, int headerSize)
        {
            // Each table entry is 132 bytes: a 128-byte NUL-terminated ASCII name followed by a
            // 4-byte size.
            uint fileCount = BitConverter.ToUInt32(buffer, numberOfFilesIndex);
            int numberOfFiles;
            long maxEntrySize;

            //Start writing the numberOfFiles * 132 bytes
            using (FileStream stream = File.OpenRead(FilePath))
            {
                long fileLength = stream.Length;
                // Sizes are later cast to int for buffers and reads, so no entry may exceed the
                // file length or int.MaxValue.
                maxEntrySize = Math.Min(fileLength, int.MaxValue);

                //The file table must fit inside the file, right after the file header.
                if (fileLength < headerSize || fileCount > Math.Min(fileLength - headerSize, int.MaxValue) / 132)
                {
                    throw new ArgumentException("Input File isn't a pqexport type");
                }

                numberOfFiles = (int)fileCount;
                buffer = new byte[132 * numberOfFiles];

                stream.Position = headerSize;

                stream.Read(buffer, 0, 132 * numberOfFiles);
            }

            for (int i = 0; i < numberOfFiles; i++)
            {
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buffer, i * 132 + 128, 4);
                }

                uint fileSize = BitConverter.ToUInt32(buffer, i * 132 + 128);

                //A nested file can never be larger than the pqexport file that contains it.
                if (fileSize > maxEntrySize)
                {
                    throw new ArgumentException("Input File isn't a pqexport type");
                }

                string fileName = Encoding.ASCII.GetString(buffer, i * 132, 128);
                // A name with no NUL within its 128 bytes makes IndexOf return -1, and Substring
                // throws.
                this.InternalFiles.Add((fileName.Substring(0, fileName.IndexOf((char)0)), fileSize));
            }
        }
    }
}
