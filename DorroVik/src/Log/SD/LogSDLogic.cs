/*
 * Reads power-quality logs from a removable SD card and packs them into a SuperBlob that can be
 * saved to a file. The chosen drive gives the area list. The chosen area gives the observation
 * list, and the last read of ObservationList fills _obsList, which StartDownload then works
 * through. For each selected observation, StartDownload reads an .INF summary, a .HDR file of
 * 64-bit column descriptors and a .DAT file of 32-bit values. It builds an ObservationBase from
 * them and identifies the equipment from the card's product files. Shared state runs from drive to
 * area path, then to the observation list, then to the area time zone, and ends in _superBlob,
 * which SaveFile writes out. The whole flow runs only after a completed download.
 */
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using DorroVik.Log;
using DorroVik.Log.Quantities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using Meter = DorroVik.Core.Meter;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Text;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace DorroVik.Log.SD
{
    // SD simplified logic
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class LogSDLogic : INotifyPropertyChanged
    {
        #region V6+ SD Card File definitions

        /// <summary>
        /// Sent as the property name in PropertyChanged when CurrentDrive changes, so views bound
        /// to AreaList read it again.
        /// </summary>
        public static readonly string AreaListPropertyPath = "AreaList";

        /// <summary>
        /// Sent as the property name in PropertyChanged when CurrentAreaPath changes, so views
        /// bound to ObservationList read it again.
        /// </summary>
        public static readonly string ObservationListPropertyPath = "ObservationList";

        /// <summary>
        /// Full path to the product ID file of V6 SD card
        /// </summary>
        public const string EquipmentInfoFile = @"GERAL\PRODUCT.DAT";

        /// <summary>
        /// Full path to the product ID header file of V6 SD card
        /// </summary>
        public const string EquipmentInfoHdrFile = @"GERAL\PRODUCT.HDR";

        /// <summary>
        /// Full path of the area information file for V6 SD card
        /// </summary>
        protected string AreaInfoDataFile
        {
            get
            {
                // Built from the current area path each time it is read, for example "E:\AREA01"
                // gives "E:\AREA01\AREA.DAT"; with no area chosen the result is just "\AREA.DAT".
                return string.Format("{0}{1}", this._currentAreaPath, @"\AREA.DAT");
            }
        }

        /// <summary>
        /// Full path of the area information header for V6 SD card
        /// </summary>
        protected string AreaInfoHdrFile
        {
            get
            {
                // Same rule as AreaInfoDataFile, with the .HDR name.
                return string.Format("{0}{1}", this._currentAreaPath, @"\AREA.HDR");
            }
        }

        #endregion

        /// <summary>
        /// Time zoneinfo value of the loaded productarea
        /// </summary>
        protected TimeZoneInfo? _productAreaTimeZoneValue;

        /// <summary>
        /// Downloader singleton property
        /// </summary>
        private static LogSDLogic _defaultLogSDlogic = null;

        /// <summary>
        /// Default logic settings depending on the used SD Card
        /// </summary>
        public static LogSDLogic Default
        {
            get
            {
                // Returns the instance installed by ChangeSDLogic. Until one is installed, each
                // read builds a new LogSDLogic that is not stored, so state set through one read
                // is not seen by the next.
                return _defaultLogSDlogic ?? (new LogSDLogic());
            }
        }

        /// <summary>
        /// Data download is finished event
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual event EventHandler DownloadFinished;

        /// <summary>
        /// Chosen SD Card drive path
        /// </summary>
        protected string _currentDrive;

        /// <summary>
        /// Chosen product area path
        /// </summary>
        protected string _currentAreaPath;

        /// <summary>
        /// Protected so that instances come only from Default or from derived classes passed to
        /// ChangeSDLogic.
        /// </summary>
        protected LogSDLogic()
        {
        }

        /// <summary>
        /// Changes DataDownloader singleton with object of derived class
        /// </summary>
        /// <param name="logic">Derived class object</param>
        [Obfuscation(Feature = "renaming")]
        public static void ChangeSDLogic(LogSDLogic logic)
        {
            // Every later read of Default returns this object, including the read inside
            // StartDownload that looks up the area name.
            _defaultLogSDlogic = logic;
        }

        /// <summary>
        /// Shows if logic is downloading from device
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public bool IsDownloading
        {
            get;
            set;
        }

        /// <summary>
        /// Shows if data downloader can download a log from a device
        /// </summary>
        public bool IsDownloadEnabled
        {
            get
            {
                // Rescans all drives on every read, since DriveList builds a new list each time.
                return DriveList.Count > 0;
            }
        }

        /// <summary>
        /// The current SD drive path
        /// </summary>
        public string CurrentDrive
        {
            get
            {
                return this._currentDrive;
            }
            set
            {
                // Raises the change for AreaList and not for CurrentDrive, because the area list
                // is derived from the drive path.
                this._currentDrive = value;
                // Raised after the field is set, so a handler that reads AreaList already sees the
                // new drive.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(AreaListPropertyPath));
            }
        }

        /// <summary>
        /// Chosen product area information structure
        /// </summary>
        public SDAreaInformation CurrentAreaInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Chosen product area path
        /// </summary>
        public string CurrentAreaPath
        {
            get
            {
                return this._currentAreaPath;
            }
            set
            {
                this._currentAreaPath = value;
                // Raised after the field is set, so a handler that reads ObservationList scans the
                // new area folder.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ObservationListPropertyPath));
            }
        }

        /// <summary>
        /// File mapping structure of the device
        /// </summary>
        protected SuperBlob _superBlob;

        #region General SD Card Properties

        /// <summary>
        /// List of available SD cards
        /// </summary>
        public virtual ObservableCollection<DriveInformation> DriveList
        {
            get
            {
                // A new collection is built on each read, so items held from an earlier read are
                // separate objects.
                var driveList = new ObservableCollection<DriveInformation>();
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Removable)
                    {
                        // Only removable drives that hold the product file in the card's GERAL
                        // folder are listed; RootDirectory already ends with a separator, so plain
                        // concatenation gives a valid path.
                        if (File.Exists(drive.RootDirectory + EquipmentInfoFile))
                        {
                            try
                            {
                                // If building the entry throws, for example because the volume
                                // label can't be read, the empty catch skips that drive.
                                driveList.Add(new DriveInformation()
                                {
                                    FriendlyName = string.Format("{0} ({1})", drive.RootDirectory, drive.VolumeLabel),
                                    Root = drive.RootDirectory.ToString()
                                });
                            }
                            catch
                            {
                                // ignore
                            }
                        }
                    }
                }
                return driveList;
            }
        }

        /// <summary>
        /// List of set product areas inside a chosen SD card
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual ObservableCollection<SDAreaInformation> AreaList
        {
            get
            {
                var areaList = new ObservableCollection<SDAreaInformation>();
                // With no drive chosen the list is empty rather than null.
                if (_currentDrive != null)
                {
                    // Returns full paths such as "E:\AREA01", so the first three characters are
                    // the drive root.
                    var directories = Directory.GetDirectories(_currentDrive, "*");
                    foreach (var d in directories)
                    {
                        // A subfolder counts as an area only when it holds an AREA.INF file.
                        if (File.Exists(d + "/AREA.INF"))
                        {
                            // AreaName drops the first three characters of the path, so
                            // "E:\AREA01" gives "AREA01".
                            areaList.Add(new SDAreaInformation()
                            {
                                AreaName = d.Substring(3),
                                AreaPath = d
                            });
                        }
                    }
                }
                return areaList;
            }
        }

        /// <summary>
        /// List of found observations inside a chosen product area
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual ObservableCollection<EquipmentSDObservation> ObservationList
        {
            get
            {
                // Replaces _obsList on every read, so download selections made on an earlier list
                // are lost, and StartDownload uses whatever this read produced.
                _obsList = new ObservableCollection<EquipmentSDObservation>();

                if (this._currentAreaPath != null && Directory.Exists(this._currentAreaPath))
                {
                    // Each match must end in a nine-character file name such as "OBS03.INF" for
                    // the slicing below to give the observation name.
                    var directories = Directory.GetFiles(this._currentAreaPath, "OBS*.INF");

                    for (int i = 0; i < directories.Length; i++)
                    {
                        // Keeps the last nine characters of the full path, for example
                        // "...\OBS03.INF" gives "OBS03.INF", and the first five of those give
                        // "OBS03".
                        directories[i] = directories[i].Substring(directories[i].Length - 9);
                        var obsName = directories[i].Substring(0, 5);
                        var obsInfo = this._currentAreaPath + "\\" + obsName + ".INF";
                        var obsHdrFile = this._currentAreaPath + "\\" + obsName + ".HDR";
                        // The data file name is the observation name in lower case plus
                        // "0000.dat", for example "obs030000.dat".
                        var ObsDataFile = this._currentAreaPath + "\\" + obsName.ToLower() + "0000.dat";
                        // Observations missing either the header or the data file are left out of
                        // the list.
                        if (File.Exists(obsHdrFile) && File.Exists(ObsDataFile))
                        {
                            using (var fsInfo = new FileStream(obsInfo, FileMode.Open, FileAccess.Read))
                            {
                                // Fields read from the .INF file come first; type, file paths and
                                // selection are then set on top, and every listed observation
                                // starts selected.
                                var obs = this.LoadObservationInfo(fsInfo);
                                obs.LocalizedName = string.Format("{0}", GetSDObservationFromName(obsName));
                                obs.ObservationType = GetSDObservationFromName(obsName);
                                obs.InfFile = obsInfo;
                                obs.DataFile = ObsDataFile;
                                obs.HeaderFile = obsHdrFile;
                                obs.IsSelectedForDownload = true;
                                _obsList.Add(obs);
                            }
                        }
                    }
                }
                return _obsList;
            }
        }

        /// <summary>
        /// Gets the observation type based of its name
        /// </summary>
        /// <param name="obsName">Name of the observation</param>
        /// <returns>Observation type</returns>
        protected virtual ObservationType GetSDObservationFromName(string obsName)
        {
            // Only the final character of the name picks the type, so "OBS03" maps to
            // Disturbances.
            switch (obsName.Last())
            {
                case '0':
                    return ObservationType.Measures;
                case '1':
                    return ObservationType.Harmonics;
                case '2':
                    return ObservationType.Flicker;
                case '3':
                    return ObservationType.Disturbances;
                case '4':
                    return ObservationType.Inrush;
                case '5':
                    return ObservationType.Cycle;
                case '6':
                    return ObservationType.Interharmonics;
                case '7':
                    return ObservationType.Waveform;
                case '8':
                    return ObservationType.Unbalance;
                default:
                    // A name ending in anything other than 0 to 8 throws, which also aborts the
                    // ObservationList read that called this.
                    throw new Exception("Unexpected observation type.");
            }
        }

        /// <summary>
        /// List of observation types chosen for download
        /// </summary>
        protected ObservableCollection<EquipmentSDObservation> _obsList;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Save downloader generated information to a file
        /// </summary>
        /// <param name="fileName">The full file path</param>
        public void SaveFile(string fileName)
        {
            // _superBlob is created only at the end of a StartDownload that succeeds, so calling
            // this before one throws a NullReferenceException.
            _superBlob.ProtoSave(fileName, false);
        }

        /// <summary>
        /// Format the header pair into an unlong value
        /// </summary>
        /// <param name="data">Header 2 uint 32s</param>
        /// <returns>Formatted header pair</returns>
        protected ulong[] FormatHeaders(uint[,] data)
        {
            // data.Length counts every element of the two-column array, so halving it gives the
            // row count.
            var output = new ulong[data.Length / 2];

            for (int i = 0; i < output.Length; i++)
            {
                // Column 1 becomes the high 32 bits and column 0 the low 32 bits. For example,
                // [i,0] = 0x10 and [i,1] = 0x2 give 0x0000000200000010.
                output[i] = ((ulong)data[i, 1] << 32) + data[i, 0];
            }

            return output;
        }

        #region Downloader routine inside a background worker

        /// <summary>
        /// Start of data download from the device in background worker
        /// </summary>
        protected internal virtual void StartDownload()
        {
            // Keeps a wait cursor for the whole download, including the error message box.
            using (WaitCursor.InThisRegion)
            {
                try
                {
                    // Set before any file is opened and reset in the finally block, so it is true
                    // only while this method runs.
                    IsDownloading = true;

                    // Deferred query over _obsList; it is evaluated by the foreach below, after
                    // the equipment and area files are read.
                    IEnumerable<EquipmentSDObservation> observations = _obsList.Where(x => x.IsSelectedForDownload);

                    var obsToAdd = new List<ObservationBase>();

                    // ORs the type of every listed observation, selected or not, and hands the
                    // combined value to the SuperBlob constructor.
                    ObservationType availableTypes = 0;
                    foreach (EquipmentSDObservation obs in _obsList)
                    {
                        availableTypes |= obs.ObservationType;
                    }

                    //FileStream needed to identify the Equipment model and Firmware version
                    var streamHDR = new FileStream(_currentDrive + EquipmentInfoHdrFile, FileMode.Open, FileAccess.Read);
                    var streamDT = new FileStream(_currentDrive + EquipmentInfoFile, FileMode.Open, FileAccess.Read);
                    // A null result throws into the outer catch, so no observations are read for
                    // unknown equipment.
                    EquipInfo eq = LoadEquipmentIdentification(streamHDR, streamDT);
                    if (eq == null)
                    {
                        throw new NotSupportedException("Equipment not supported");
                    }

                    // Base directory of the running application; the header definition path under
                    // its "equip" folder is built from it.
                    string resourcePath = AppDomain.CurrentDomain.BaseDirectory;

                    //PQA file download
                    List<ProductHeaderData> infoArea;
                    {
                        // Declared outside the try so the finally block can close whichever
                        // streams were opened before a failure.
                        FileStream streamInf = null;
                        FileStream streamProdData = null;
                        FileStream streamAreaInf = null;
                        FileStream streamAreaData = null;
                        try
                        {
                            streamInf = new FileStream(_currentDrive + EquipmentInfoHdrFile, FileMode.Open, FileAccess.Read);
                            streamProdData = new FileStream(_currentDrive + EquipmentInfoFile, FileMode.Open, FileAccess.Read);
                            streamAreaInf = new FileStream(AreaInfoHdrFile, FileMode.Open, FileAccess.Read);
                            streamAreaData = new FileStream(AreaInfoDataFile, FileMode.Open, FileAccess.Read);
                            // The product header and product data files are read a second time
                            // here, with the area files, to build the header list stored in the
                            // SuperBlob.
                            infoArea = LoadAreaInfo(streamInf, streamProdData, streamAreaInf, streamAreaData);
                        }
                        catch
                        {
                            // Any failure to open or parse the four files leaves an empty list, so
                            // the download goes on without area headers.
                            infoArea = new List<ProductHeaderData>();
                            //ignore
                        }
                        finally
                        {
                            // Each stream is closed on its own, because the open may have failed
                            // at any of the four steps.
                            if (streamInf != null)
                            {
                                streamInf.Close();
                            }

                            if (streamProdData != null)
                            {
                                streamProdData.Close();
                            }

                            if (streamAreaInf != null)
                            {
                                streamAreaInf.Close();
                            }

                            if (streamAreaData != null)
                            {
                                streamAreaData.Close();
                            }
                        }
                    }

                    foreach (EquipmentSDObservation e in observations)
                    {
                        // Starts a new observation object of the matching kind for each selected
                        // entry.
                        ObservationBase t = e.ObservationType.AsObservationBase();

                        //Carrega informações de observação (nr de registros, tempo de log, headers...)
                        streamHDR = new FileStream(e.InfFile, FileMode.Open, FileAccess.Read);
                        // The .INF file is read again, so TotalRecords and LogTime come from the
                        // file at download time rather than from the list entry.
                        EquipmentSDObservation infobs = LoadObservationInfo(streamHDR);
                        streamHDR.Close();

                        //Download de headers
                        streamHDR = new FileStream(e.HeaderFile, FileMode.Open, FileAccess.Read);
                        // Disposing the reader inside DownloadHeadersFromFile already closes the
                        // stream; the explicit Close after it does nothing more.
                        uint[,] headers = DownloadHeadersFromFile(streamHDR);
                        streamHDR.Close();

                        //Download dos dados
                        streamHDR = new FileStream(e.DataFile, FileMode.Open, FileAccess.Read);
                        // headers.Length / 2 is the number of header rows, which is the number of
                        // 32-bit columns per data row.
                        uint[,] valores = DownloadDataFromFile(streamHDR, headers.Length / 2);
                        streamHDR.Close();

                        //Parseamento de dados para o formato PQE
                        t.AddHeaders(FormatHeaders(headers), Path.Combine(resourcePath, "equip", Meter.GetCapabilityAddress(EquipmentCapability.DatalogHeaders), eq.GetCapability(EquipmentCapability.DatalogHeaders)), 0, 1, 2, false);
                        // Column count follows the decoded headers, which may differ from the raw
                        // header count.
                        t.ColumnsCount = t.Headers.Count;
                        // Row count comes from the .INF summary, not from the data file's size.
                        t.RowsCount = (int)infobs.TotalRecords;
                        // Added even with zero rows, so an empty observation still appears in the
                        // output.
                        obsToAdd.Add(t);
                        if (t.RowsCount != 0)
                        {
                            // Records are stamped in the area's time zone when LoadAreaInfo found
                            // one, otherwise in the local time zone.
                            t.AddRecords(valores.ToObjectMatrix(t.ColumnsCount, t.RowsCount), _productAreaTimeZoneValue.HasValue ? _productAreaTimeZoneValue.Value : ObservationTools.LocalTimeZoneInfo);
                            // Runs after AddRecords because it rewrites record timestamps and data
                            // arrays.
                            UpdateObservation(t);
                            // Four bytes per value, using the header count left after
                            // UpdateObservation may have removed a column.
                            t.RecordSize = t.Headers.Count * 4;
                            // A LogTime of zero is stored as 86400.
                            t.LogInterval = (infobs.LogTime == 0 ? 86400 : infobs.LogTime);
                            t.FirstRegister = t.Records.First().TimeStamp;
                            t.LastRegister = t.Records.Last().TimeStamp;
                            // Counts two extra rows on top of the data rows. For example, 10
                            // columns and 100 rows give 4 × 10 × 102 = 4080.
                            t.ObservationSize = 4 * t.ColumnsCount * (2 + t.RowsCount);
                        }
                    }

                    //Identificação do equipamento
                    streamDT = new FileStream(_currentDrive + EquipmentInfoFile, FileMode.Open, FileAccess.Read);

                    // Zero here means the serial number couldn't be read from the fixed offset,
                    // and the area headers are used instead.
                    int serialNumer = LoadSerialNumberFromEquipmentIdentification(streamDT);
                    streamDT.Close();
                    
                    //Geração da saída
                    _superBlob = new SuperBlob(availableTypes)
                    {
                        AreaName = Default.AreaList.First(x => x.AreaPath == Default.CurrentAreaPath).AreaName,
                        EquipmentDescription = eq,
                        ExtendedSerialNumber = (serialNumer != 0 ? serialNumer : this.LoadSNFromProductInfo(infoArea)).ToString(),
                        Observations = obsToAdd,
                        SoftwareVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion,
                        Description = string.Empty,
                        TimeZoneValue = _productAreaTimeZoneValue.HasValue ? _productAreaTimeZoneValue.Value : ObservationTools.LocalTimeZoneInfo,
                        ProductAreaHeaders = infoArea
                    };

                    // Raised only when every step above succeeded.
                    DownloadFinished?.Invoke(this, new EventArgs());
                }
                catch (Exception e) // Catches any NotImplementedException for a equipment type not supported
                {
                    // Every exception, not only unsupported equipment, ends here with its message
                    // shown to the user.
                    MessageBox.Show(Utils.StringLocalizavel("ERRO_IdentificacaoEquipamentoNaoSuportado") + "\n" + "\n" + "Error code: " + e.Message, Utils.StringLocalizavel("EXCECAO_Erro"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Reset whether the download succeeded or failed.
                    IsDownloading = false;
                }
            }
        }

        /// <summary>
        /// Extra observation content processing
        /// </summary>
        /// <param name="obs">Observation base</param>
        protected virtual void UpdateObservation(ObservationBase obs)
        {
            // A millisecond offset column is preferred; the microsecond one is used only if none
            // is found.
            Header timestampHeader = obs.Headers.Where(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MILLI).FirstOrDefault();

            if (timestampHeader == null)
            {
                timestampHeader = obs.Headers.Where(o => o.QuantityUnit == tagquantityunits.ID_QU_TIMESTAMP && o.GreekPrefix == taghintgreekprefix.ID_GREEK_MICRO).FirstOrDefault();
            }

            if (timestampHeader != null)
            {
                //Calculates the new timestamp for the observation records
                Header headerTime = obs.GetHeaderByName("tsNow");
                // Without a "tsNow" column the offset column is kept and no record changes.
                if (headerTime != null)
                {
                    // The column count drops with the header so it stays equal to the length of
                    // each trimmed data array.
                    obs.Headers.Remove(timestampHeader);
                    obs.ColumnsCount--;

                    //Gets the column positions
                    int tsNowPosition = headerTime.PositionInRawData;
                    // Both positions are read before the shift below, so they index the untrimmed
                    // record arrays.
                    int tsPosition = timestampHeader.PositionInRawData;

                    //Updates all headers greater than tsPosition by -1
                    foreach (Header header in obs.Headers)
                    {
                        // Columns after the removed one move down by one. For example, with the
                        // offset at 3, a header at 5 becomes 4, and a header at 2 stays.
                        if (header.PositionInRawData > tsPosition)
                        {
                            header.PositionInRawData -= 1;
                            header.Position = header.PositionInRawData;
                        }
                    }

                    //Updates all records by making the proper tsNow + ts operation
                    foreach (LogRecord record in obs.Records)
                    {
                        DateTime time = record.TimeStamp;
                        int ts = (int)(record.Data[tsPosition]);
                        // One microsecond is 10 ticks, so 1500 µs adds 15000 ticks (1.5 ms); in
                        // milliseconds, 250 turns 12:00:00 into 12:00:00.250.
                        time = timestampHeader.GreekPrefix == taghintgreekprefix.ID_GREEK_MICRO ? time.AddTicks(ts * 10L) : time.AddMilliseconds(ts);

                        //Updates both the data and timestamp of the record
                        record.TimeStamp = time;
                        // Written before the offset column is removed, so tsNowPosition still
                        // points at the right element even when it comes after tsPosition.
                        record.Data[tsNowPosition] = time;

                        var listData = record.Data.ToList();
                        // Removing the offset value keeps each record aligned with the shifted
                        // header positions.
                        listData.RemoveAt(tsPosition);
                        record.Data = listData.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Load the serial number of the device from the area information
        /// </summary>
        /// <param name="infoArea">Area information</param>
        /// <returns></returns>
        protected int LoadSNFromProductInfo(List<ProductHeaderData> infoArea)
        {
            // First throws if no handler type is SerialNo; otherwise this is the descriptor code
            // to look for.
            ulong hexVal = ProductAreaHeaderHandlers.Types.Where(y => y.Value == ProductHeaderType.SerialNo).First().Key;

            // A null infoArea makes this throw; an empty list returns 0.
            var data = infoArea.FirstOrDefault(x => x.Header.HexValue == hexVal);
            if (data == null)
            {
                return 0;
            }

            // The decoded value is unboxed as int, so the handler for this header has to produce
            // an int.
            return (int)data.Data;
        }

        /// <summary>
        /// Load the information contained inside the area folder
        /// </summary>
        /// <param name="prodInfoStream">Product information stream</param>
        /// <param name="equipInfoHdr">Equipment information stream</param>
        /// <param name="areaInfoStream">Area information stream</param>
        /// <param name="areaDataStream">Area data stream</param>
        /// <returns></returns>
        protected List<ProductHeaderData> LoadAreaInfo(Stream prodInfoStream, Stream equipInfoHdr, Stream areaInfoStream, Stream areaDataStream)
        {
            // Headers that fail to decode are skipped, so this list can be shorter than the
            // descriptor files.
            var output = new List<ProductHeaderData>();

            try
            {
                // The first stream's bytes are the descriptor list and the second's are the values
                // it indexes. StartDownload passes the product .HDR file and then the .DAT file.
                byte[] prodInfoFile = LoadStream(prodInfoStream);

                byte[] modelHdrFile = LoadStream(equipInfoHdr);

                byte[] areaInfoFile = LoadStream(areaInfoStream);

                byte[] areaDataFile = LoadStream(areaDataStream);

                //EquipInfoHdr is used to separate the Áreas (one per file)
                List<ProductHeader> productHeader = this.LoadProductHeaderFile(prodInfoFile);

                foreach (var item in productHeader)
                {
                    try
                    {
                        // Each descriptor carries its own offset and length into the value file,
                        // computed by LoadProductHeaderFile.
                        output.Add(new ProductHeaderData(item, GetHeaderInfo(modelHdrFile, item)));
                    }
                    catch
                    {
                        //ignore
                    }
                }

                // Area descriptors and values are read the same way and appended after the product
                // entries.
                List<ProductHeader> areaHdrInfo = this.LoadProductHeaderFile(areaInfoFile);

                foreach (var item in areaHdrInfo)
                {
                    try
                    {
                        output.Add(new ProductHeaderData(item, GetHeaderInfo(areaDataFile, item)));
                    }
                    catch
                    {
                        //ignore
                    }
                }

                // Both time zone and daylight-saving descriptors must be among the area headers
                // for the area time zone to be set; otherwise the field keeps the value it already
                // had.
                ulong DSTHexValue = ProductAreaHeaderHandlers.Types.Where(x => x.Value == ProductHeaderType.DaylightSavingTime).First().Key;
                ProductHeader DSTheader = areaHdrInfo.FirstOrDefault(x => x.HexValue == DSTHexValue);
                ulong GMTHexValue = ProductAreaHeaderHandlers.Types.Where(x => x.Value == ProductHeaderType.TimeZone).First().Key;
                ProductHeader GMTheader = areaHdrInfo.FirstOrDefault(x => x.HexValue == GMTHexValue);

                // The decoded time zone value is cast to the supported-zones enum and then to int
                // to index TimeZoneIndexToMinutes; the DST flag is true when the decoded string
                // equals the localized word for yes.
                if (DSTheader != null && GMTheader != null)
                {
                    _productAreaTimeZoneValue = new TimeZoneInfo()
                    {
                        TimeOffset = new TimeSpan(0, this.TimeZoneIndexToMinutes[(int)(Quantities.Quantities.SupportedTimeZones)output.First(x => x.Header == GMTheader).Data], 0),
                        IsDaylightTime = (string)output.First(x => x.Header == DSTheader).Data == Utils.StringLocalizavel("STRING_Sim")
                    };
                }

                // Returned only when every step, including the time zone lookup, succeeded.
                return output;
            }
            catch
            {
                // Any failure, such as an index outside the table, returns null instead of the
                // partial list; StartDownload's call of LoadSNFromProductInfo then can't use it.
                return null;
            }
        }
        /// <summary>
        /// Maps time zone indices 0 through 38 to UTC offsets in minutes. For example, index 19
        /// gives 210, which LoadAreaInfo turns into a TimeSpan of 3 h 30 min.
        /// </summary>
        private Dictionary<int, int> TimeZoneIndexToMinutes = new Dictionary<int, int>()
            {
                {0, -720},
                {1, -660},
                {2, -600},
                {3, -570},
                {4, -540},
                {5, -480},
                {6, -420},
                {7, -360},
                {8, -300},
                {9, -270},
                {10, -240},
                {11, -210},
                {12, -180},
                {13, -120},
                {14, -60},
                {15, 0},
                {16, 60},
                {17, 120},
                {18, 180},
                {19, 210},
                {20, 240},
                {21, 270},
                {22, 300},
                {23, 330},
                {24, 345},
                {25, 360},
                {26, 390},
                {27, 420},
                {28, 480},
                {29, 540},
                {30, 570},
                {31, 600},
                {32, 630},
                {33, 660},
                {34, 690},
                {35, 720},
                {36, 765},
                {37, 780},
                {38, 840}
            };

        /// <summary>
        /// Load equipment identification
        /// </summary>
        /// <param name="hdrStream">Equipment header stream</param>
        /// <param name="dtStream">Equipment data stream</param>
        /// <returns>EquipInfo definitions for equipment</returns>
        protected EquipInfo LoadEquipmentIdentification(Stream hdrStream, Stream dtStream)
        {
            /// for V6 SD Cards download the Model identifier as follows:
            /// EQ-xx: [Product.dat: 0xD0]
            /// Firmware: [Product.dat: 0xF0]

            byte[] fileHDR = LoadStream(hdrStream);
            // Both files are read whole, so the fallback below can parse the header file without
            // reopening anything.
            byte[] fileDT = LoadStream(dtStream);
            int model;
            string firmwareVer;
            string equipmentName = null;
            try
            {
                //see comment above
                byte[] modelNoBuffer = Utils.SubArray(fileDT, 208, 2);
                // Two bytes at offset 208 are read low byte first, so bytes 0x34 and 0x12 give
                // model 0x1234.
                model = (modelNoBuffer[1] << 8) + modelNoBuffer[0];

                byte[] firmwareVersionBuffer = Utils.SubArray(fileDT, 240, 4);
                // Four ASCII digits are parsed as a decimal number and written back in hex. For
                // example, "1234" gives "4D2".
                firmwareVer = int.Parse(Encoding.ASCII.GetString(firmwareVersionBuffer)).ToString("X");
                // Pads to six hex digits on the left, so "4D2" becomes "0004D2".
                for (; firmwareVer.Length < 6; firmwareVer = "0" + firmwareVer)
                {
                    // add leading 0
                }
                // Each pair of hex digits becomes a decimal part, so "0004D2" gives "0.4.210i".
                firmwareVer = int.Parse(firmwareVer.Substring(0, 2), NumberStyles.HexNumber).ToString() + "."
                              + int.Parse(firmwareVer.Substring(2, 2), NumberStyles.HexNumber).ToString() + "."
                              + int.Parse(firmwareVer.Substring(4, 2), NumberStyles.HexNumber).ToString() + "i";
            }
            catch
            {
                // fallback on catch
                List<ProductHeader> headers = this.LoadProductHeaderFile(fileHDR);

                // The fallback reads model, firmware, table and name through the header
                // descriptors; a missing ModelID makes the int cast throw out of this method.
                model = (int)this.GetHeaderInfo(fileDT, headers, ProductHeaderType.ModelID);
                firmwareVer = string.Format("{0}{1}", (string)this.GetHeaderInfo(fileDT, headers, ProductHeaderType.Firmware), (string)this.GetHeaderInfo(fileDT, headers, ProductHeaderType.TableID));
                equipmentName = (string)this.GetHeaderInfo(fileDT, headers, ProductHeaderType.EquipName);
            }
            // equipmentName is set only on the fallback path, so after a good fixed-offset read
            // the variant argument is always 1; the name string picks 2 only in the fallback.
            return Utils.GetAllEquipmentDefinitions().GetBestMatch("IMS", model, equipmentName != null && equipmentName.Contains("PQ-600S") ? 2 : 1, firmwareVer, false, null);
        }

        /// <summary>
        /// Load a from a stream
        /// </summary>
        /// <param name="file">Target stream path</param>
        /// <returns>Stream information in a byte array</returns>
        protected byte[] LoadStream(Stream file)
        {
            // The reader is never disposed, so the caller's stream stays open; it is used only to
            // rewind the stream.
            var br = new BinaryReader(file);
            // Rewinds so that a stream already read elsewhere is copied from the start; this needs
            // a seekable stream.
            br.BaseStream.Position = 0;

            byte[] buf = new byte[16384];

            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // Copies in 16 KB chunks until Read returns 0, whatever the stream length.
                while ((read = file.Read(buf, 0, buf.Length)) > 0)
                {
                    ms.Write(buf, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Get the header information from the header .NET Enumeration
        /// </summary>
        /// <param name="stream">Product or Area Hdr Stream</param>
        /// <param name="headers">Target Headers</param>
        /// <param name="type">Target Header Type</param>
        /// <returns>Stream information in .NET type</returns>
        protected Object GetHeaderInfo(byte[] stream, List<ProductHeader> headers, ProductHeaderType type)
        {
            // Looks up the descriptor code for the wanted type; First throws when no handler maps
            // to that type.
            var metaType = ProductAreaHeaderHandlers.Types.Where(x => x.Value == type).First().Key;
            // Returns null rather than throwing when the file has no descriptor of that type.
            var header = headers.FirstOrDefault(x => x.HexValue == metaType);
            //Get the raw header information
            if (header == null)
            {
                return null;
            }
            // Unlike the static overload, this one doesn't clamp the slice to the end of the data.
            var byteData = Utils.SubArray(stream, header.StartPosition, header.Length);

            //Transform the header into a .NET type
            return ProductAreaHeaderHandlers.Functions[ProductAreaHeaderHandlers.Types[metaType]](byteData);
        }

        /// <summary>
        /// Get the header information from the header .NET Enumeration
        /// </summary>
        /// <param name="stream">Product or Area Hdr Stream</param>
        /// <param name="header">Target Header</param>
        /// <returns>Stream information in .NET type</returns>
        internal static Object GetHeaderInfo(byte[] stream, ProductHeader header)
        {
            if (header == null)
            {
                return null;
            }
            // Clamps the slice when the header reaches the end of the data. For example, 100
            // bytes, start 96 and length 8 give a size of 4.
            int size = header.StartPosition + header.Length < stream.Length ? header.Length : stream.Length - header.StartPosition;
            var byteData = Utils.SubArray(stream, header.StartPosition, size);

            //Transform the header into a .NET type
            return ProductAreaHeaderHandlers.Functions[ProductAreaHeaderHandlers.Types[header.HexValue]](byteData);
        }

        /// <summary>
        /// Loads the prodarea structure file
        /// </summary>
        /// <param name="streamInf">Prodarea structure stream</param>
        /// <returns>List of product headers</returns>
        protected List<ProductHeader> LoadProductHeaderFile(byte[] streamInf)
        {
            // Offsets run in descriptor order, so each header's data starts where the previous
            // one's ends.
            List<ProductHeader> headers = new List<ProductHeader>();
            int lPosition = 0;
            for (int i = 0; i < streamInf.Length; i += 8)
            {
                // Every 8 bytes hold one descriptor code; a file length that is not a multiple of
                // 8 makes the last ToUInt64 throw.
                ProductHeader header = new ProductHeader() { HexValue = BitConverter.ToUInt64(streamInf, i) };
                header.StartPosition = lPosition;
                // Scalars take one element's length; arrays take Size elements. For example, an
                // array of 3 two-byte elements after a 4-byte scalar starts at 4 and takes 6.
                header.Length = header.tagElementType == tagelementtype.ID_ELEMENT_TYPE_SCALAR ? PhysicalTypeLength.Length(header.tagPhysicalType) : header.Size * PhysicalTypeLength.Length(header.tagPhysicalType);
                // Running offset into the value file for the next descriptor.
                lPosition = lPosition + header.Length;
                headers.Add(header);
            }

            return headers;
        }

        /// <summary>
        /// Loads the equipment serial number from its identification
        /// </summary>
        /// <param name="fs">Equipment identification file</param>
        /// <returns>Serial number</returns>
        protected int LoadSerialNumberFromEquipmentIdentification(Stream fs)
        {
            // Same whole-stream copy as LoadStream; the reader is not disposed, so the caller
            // closes the stream.
            var br = new BinaryReader(fs);
            br.BaseStream.Position = 0;

            byte[] buf = new byte[16384];
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = fs.Read(buf, 0, buf.Length)) > 0)
                {
                    ms.Write(buf, 0, read);
                }
                data = ms.ToArray();
            }

            byte[] serialNumberPattern;
            try
            {
                // Seven bytes at offset 232; if taking them throws, the method returns 0 and
                // StartDownload falls back to the area headers.
                serialNumberPattern = Utils.SubArray(data, 232, 7);
            }
            catch
            {
                return 0;
            }

            // The seven characters must be decimal digits, or Int32.Parse throws into
            // StartDownload's catch.
            return Int32.Parse(Encoding.ASCII.GetString(serialNumberPattern));
        }

        /// <summary>
        /// Loads the observation information and metrics
        /// </summary>
        /// <param name="fs">.INF file containing the information</param>
        /// <returns>Observation inforamtion formatted in a structure</returns>
        protected EquipmentSDObservation LoadObservationInfo(Stream fs)
        {
            // Same whole-stream copy as LoadStream; the caller closes the stream.
            var br = new BinaryReader(fs);
            br.BaseStream.Position = 0;

            byte[] data;
            byte[] buf = new byte[16384];

            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = fs.Read(buf, 0, buf.Length)) > 0)
                {
                    ms.Write(buf, 0, read);
                }
                data = ms.ToArray();
            }

            // Fixed little-endian layout with fields at offsets 0, 4, 8, 12, 16, 18, 20 and 22, so
            // the file needs at least 24 bytes or BitConverter throws; TotalRecords is also passed
            // to the constructor.
            return new EquipmentSDObservation(BitConverter.ToInt32(data, 12))
            {
                FileType = (ushort)BitConverter.ToInt16(data, 0),
                LastRecord = BitConverter.ToInt32(data, 4),
                LastFile = (ushort)BitConverter.ToInt16(data, 8),
                TotalRecords = (uint)BitConverter.ToInt32(data, 12),
                TotalLines = (ushort)BitConverter.ToInt16(data, 16),
                RecordSize = (ushort)BitConverter.ToInt16(data, 18),
                LogTime = (ushort)BitConverter.ToInt16(data, 20),
                FieldCount = (ushort)BitConverter.ToInt16(data, 22),
            };
        }

        /// <summary>
        /// Downloads observation data from the device
        /// </summary>
        /// <param name="fs">Observation data file</param>
        /// <param name="headersCount">Number of columns</param>
        /// <returns>Observation data</returns>
        protected uint[,] DownloadDataFromFile(Stream fs, int headersCount)
        {
            // Disposing the reader at the end also closes the stream passed in.
            using (var br = new BinaryReader(fs))
            {
                br.BaseStream.Position = 0;

                byte[] data;
                byte[] buf = new byte[16384];
                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    while ((read = fs.Read(buf, 0, buf.Length)) > 0)
                    {
                        ms.Write(buf, 0, read);
                    }

                    data = ms.ToArray();
                }

                // Whole rows only; for example, 50 bytes with 3 columns give 12 words and 4 rows,
                // and the last 2 bytes are ignored. A column count of zero throws
                // DivideByZeroException.
                int rowsCount = (data.Length / 4) / headersCount;
                uint[,] tempoLista = new uint[rowsCount, headersCount];

                byte[] rawData = data.ToArray();

                for (int i = 0; i < rowsCount; i++)
                {
                    for (int j = 0; j < headersCount; j++)
                    {
                        // Row i, column j starts at byte 4 × (i × columns + j), and the signed
                        // read cast to uint keeps the same bits.
                        tempoLista[i, j] = (uint)BitConverter.ToInt32(rawData, (j * 4) + (i * 4 * headersCount));
                    }
                }

                return tempoLista;
            }
        }

        /// <summary>
        /// Downloads header information from the device
        /// </summary>
        /// <param name="fs">Observation header file</param>
        /// <returns>Observation header information</returns>
        protected uint[,] DownloadHeadersFromFile(Stream fs)
        {
            // Disposing the reader at the end also closes the stream passed in.
            using (var br = new BinaryReader(fs))
            {
                br.BaseStream.Position = 0;

                byte[] data;
                byte[] buf = new byte[16384];

                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    while ((read = fs.Read(buf, 0, buf.Length)) > 0)
                    {
                        ms.Write(buf, 0, read);
                    }
                    data = ms.ToArray();
                }

                // Each header is 8 bytes, so trailing bytes short of a full header are ignored.
                int columnsCount = data.Length / 8;
                uint[,] headers = new uint[columnsCount, 2];

                for (int i = 0; i < columnsCount; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        // Word 0 of each 8-byte header is its low half and word 1 its high half,
                        // which FormatHeaders joins back into one ulong.
                        headers[i, j] = (uint)BitConverter.ToInt32(data, (j * 4) + (i * 4 * 2));
                    }
                }

                return headers;
            }
        }

        #endregion
    }
}
