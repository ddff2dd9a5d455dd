/*
 * Downloads the logged records of a Bravazo meter on a BackgroundWorker and hands them to
 * observation objects for storage. StartDownload sizes each requested observation through
 * LoadObservationInfo, which reads the control block registers and the first word of the first and
 * last blocks as timestamps. The worker then builds column headers from the recorded quantity
 * codes and fetches one block per row with RunDownload. Block addresses come from FindSector and
 * FindBlockPosition, which walk a ring of eleven sectors from the starting sector. The state flags
 * raise DownloadStarted, DownloadCancelled and PropertyChanged from their setters, and
 * RunWorkerCompleted turns the worker result into DownloadFinished or DownloadCancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroVik.Log;
using PnPAL;
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.Data;
using System.ComponentModel;
using static DorroVik.Utils;
using PnPAL.Protocol.Modbus;
using System.IO;
using DorroVik.DefEquipamentos;

namespace DorroVik.Log.Sockets
{
    public class BravazoLogDownload : ILogDownload
    {
        /// <summary>
        /// Sectors form a ring: FindSector and FindBlockPosition wrap from sector 10 back to 0, and
        /// LoadSectorCapacity reads one capacity register per sector.
        /// </summary>
        private const int NUMERO_SETORES_BRAVAZO = 11;
        private DateTime _startDateTime;
        /// <summary>
        /// Cells downloaded so far across all observations; StartDownload resets it, and the
        /// progress handler reads it.
        /// </summary>
        private int _stepCounter = 0;
        private BackgroundWorker _downloadDataThread = null;
        private bool _isDownloading = false;
        private bool _isDownloadFinished = false;
        private bool _isDownloadCancelled = false;
        const string mbInterval = "IntervaloDeArmazenamento";
        const string mbQuantitiesCount = "u16SetoresGrandezas/Grandezas";
        const string mbBlockCount = "u32TotalBlocosGrandeza";
        const string mbStartingSector = "u16SetorInicial";
        /// <summary>
        /// The sector number is formatted with two digits, so sector 3 gives the register name
        /// ending in [03].
        /// </summary>
        const string mbSectorNCapacity = "u16CapacidadeSetor[{0:D2}]";
        const string mbQuantity1Record = "G1-2/G1";
        const string mbQuantity10Record = "G9-10/G10";        

        /// <summary>
        /// Number of timeouts RunDownload retries on one row before asking the resume handler; the
        /// budget is restored after each row that succeeds.
        /// </summary>
        private const int TIMEOUT_RETRY_COUNT = 3;

        public event ProgressChangedEventHandler ProgressChanged;
        public event EventHandler DownloadStarted;
        public event DownloadFinishedEventHandler DownloadFinished;
        public event EventHandler DownloadCancelled;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// RunDownload asks this about any exception that is not a timeout within the retry budget.
        /// Returning true repeats the same row with a full retry budget; false, or no handler,
        /// cancels the download.
        /// </summary>
        public CanResumeLogDownloadDelegate CanResumeLogDownloadHandler { get; set; }

        /// <summary>
        /// Used for register access and the header file path, while BravazoEquip supplies
        /// BlockRequest and LoadControlBlock, so both must be set before sizing or downloading.
        /// </summary>
        public Meter Equipment { get; set; }
        public List<ObservationBase> ObservationList
        {
            get
            {
                // A new list holding one MeasureObservation is built on every access.
                return new List<ObservationBase> { new MeasureObservation() };
            }
        }

        public int CurrentArea { get; set; }
        public string AreaName
        {
            get { return "KRONDATA";}
        }
        public int AreaCount
        {
            get { return 1; }
        }
        public int FreeMemory
        {
            get { return 1; }
        }
        public int MemorySize
        {
            get {return 1; }
        }
        public int AreaSize
        {
            // Each access calls LoadObservationInfo, which reads the control block and up to two
            // blocks from the device.
            get { return ObservationList.Sum(x => LoadObservationInfo(x.ObservationType).ObservationSize); }
        }
        public void OpenArea()
        {
            // Nothing to do here...
        }
        public void CloseArea()
        {
            // Nothing to do here...
        }
        public TimeZoneInfo TimeZoneValue
        {
            get 
            {
                // Records are stored with a zero offset and no daylight saving, and a new object
                // is built on each access.
                TimeZoneInfo info = new TimeZoneInfo();
                info.IsDaylightTime = false;
                info.TimeOffset = new TimeSpan();
                return info;
            }
        }
        public void StartDownload(int steps, IEnumerable<ObservationType> observations)
        {
            // This runs on the calling thread before the worker starts, so row and column counts
            // are read from the device here, and a device error reaches the caller of
            // StartDownload.
            List<ObservationBase> observationsInfo = observations.Select(x => LoadObservationInfo(x)).ToList();
            _stepCounter = 0;
            steps /= 2;

            _startDateTime = DateTime.Now;
            IsDownloadCancelled = false;
            // The setter raises DownloadStarted on this false-to-true change, plus
            // PropertyChanged, before the worker runs.
            IsDownloading = true;

            _downloadDataThread = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

            _downloadDataThread.DoWork += _downloadDataThread_DoWork;
            _downloadDataThread.RunWorkerCompleted += _downloadDataThread_RunWorkerCompleted;
            _downloadDataThread.ProgressChanged += (src, e) =>
            {
                // Scales the cell count by 1,000,000 over the halved steps: 2000 steps become
                // 1000, and after 250 cells the reported value is 250000.
                ProgressChanged(src, new ProgressChangedEventArgs((int)(_stepCounter * 1000000.0f / steps), null));
            };
            // The observation list is the worker argument; DoWork reads it back from e.Argument.
            _downloadDataThread.RunWorkerAsync(observationsInfo);
        }

        private void _downloadDataThread_DoWork(object sender, DoWorkEventArgs e)
        {
            List<ObservationBase> observations = e.Argument as List<ObservationBase>;

            foreach (var obs in observations)
            {
                ulong[] rawHeaders = CreateRawHeaders(obs.ColumnsCount);
                if (rawHeaders == null)
                {
                    e.Cancel = true;
                    return;
                }
                obs.AddHeaders(rawHeaders, Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders), 1, 2, 3);  // Prepara as informações de cabeçalho da observacao
                
                // RunDownload returns null when a cancel request is seen or an error cannot be
                // resumed.
                object[,] finalMatrix = Utils.ToObjectMatrix(RunDownload(obs) as uint[,], obs.ColumnsCount, obs.RowsCount); // transforma os dados obtidos numa matriz        

                // A null matrix ends the worker as cancelled. Observations from earlier iterations
                // have already been passed to AddRecords.
                if (finalMatrix == null)
                {
                    e.Cancel = true;
                    return;                    
                }
                obs.AddRecords(finalMatrix, TimeZoneValue);                                        // Adciona os valores recebidos ao banco de dados            
            }
            e.Result = observations;
            // Cleared here only on success; the cancel paths clear it through CancelDownload.
            IsDownloading = false;
        }

        private object RunDownload(ObservationBase obs)
        {
            IsDownloadFinished = false;

            int rowCount = obs.RowsCount;
            int colCount = obs.ColumnsCount;
            // RunDownload does not re-read the control block; it uses the starting sector already
            // held in the register set.
            int startingSector = (int)Equipment.Registers[mbStartingSector];

            int[] blocksPerSector = LoadSectorCapacity();
            uint[,] downloadData = new uint[rowCount, colCount];
            int retryCount = TIMEOUT_RETRY_COUNT;
            // Quantity codes per column, clock first, in the order InvertTwoByTwo leaves them;
            // indexed by column to choose THD scaling.
            int[] quantities = ReadRecordedQuantities();

            for (int i = 0; i < rowCount; i++)
            {
                try
                {   
                    // Each row is one device block, addressed by walking the sector ring from the
                    // starting sector by the row index.
                    int[] dataBlock = (int[])BravazoEquip.Protocol.RunFunction("BlockRequest",
                                                                BravazoEquip.Protocol.Address,
                                                                FindSector(startingSector, i, blocksPerSector),
                                                                FindBlockPosition(startingSector, i, blocksPerSector),
                                                                colCount);

                    for (int j = 0; j < colCount; j++)
                    {
                        // Checked per cell, so a cancel request stops within one row and returns
                        // null instead of a partial matrix.
                        if (_downloadDataThread.CancellationPending)
                        {
                            return null;
                        }
                        if (IsTHDColumn(quantities[j]))
                        {
                            // For THD codes the word is decoded to a float, divided by 10 and
                            // encoded back, so 52.0 is stored as 5.2.
                            downloadData[i, j] = (uint)DataConversionHub.FloatToHex(DataConversionHub.HexToFloat(dataBlock[j]) / 10); 
                        }
                        else
                        {
                            downloadData[i, j] = (uint)dataBlock[j];
                        }
                        // Counted once per cell, which is the count the progress scale divides.
                        _downloadDataThread.ReportProgress(++_stepCounter);  // Progresso do download da observacao atual
                    }
                    // Restoring the budget here means the retries apply to consecutive timeouts of
                    // a single row.
                    retryCount = TIMEOUT_RETRY_COUNT;
                }
                catch (Exception ex)
                {
                    if ((ex is TimeoutException) && (retryCount > 0))
                    {
                        // Stepping i back makes the loop's i++ request the same row again. With a
                        // budget of 3, three timeouts are retried and the fourth goes to the
                        // resume handler.
                        i--;
                        retryCount--;
                    }
                    else if ((CanResumeLogDownloadHandler != null) && (CanResumeLogDownloadHandler(ex)))
                    {
                        i--;
                        retryCount = TIMEOUT_RETRY_COUNT;
                    }
                    else
                    {
                        // Stopping here returns null, like a cancellation seen in the column loop,
                        // so no partial matrix is stored.
                        CancelDownload();

                        return null;
                    }
                }                
            }
            return downloadData;
        }

        private ulong[] CreateRawHeaders(int columnCount)
        {
            // One row per column, holding the low and high 32-bit halves of that column's header
            // value.
            uint[,] Headers = new uint[columnCount, 2];
            int[] Quantitys = ReadRecordedQuantities();

            // The DatalogHeaders file is read as comma-separated lines of a decimal quantity code
            // and a value parsed as base 16 after its first two characters are dropped. Lines
            // starting with INDEX are skipped.
            StreamReader stream = new StreamReader(Utils.LoadXMLFile.GetStream(Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders)), true);
            Dictionary<int, ulong> data = new Dictionary<int, ulong>();

            while (!stream.EndOfStream)
            {
                var row = stream.ReadLine();
                if (!row.StartsWith("INDEX"))
                {
                    var cells = row.Split(new char[] { ',' });
                    // If a code appears twice, Dictionary.Add throws.
                    if (cells.Length != 0)
                        data.Add(Int32.Parse(cells[0]), (ulong)Convert.ToInt64(cells[1].Substring(2), 16));
                }
            }
            stream.Close();
            for (int i = 0; i < Quantitys.Count(); i++)
            {
                // First throws when a recorded quantity code has no line in the file. The value is
                // split here and joined again below: 0x0000000100000002 gives low 2 and high 1,
                // which rebuild the same value.
                Headers[i, 0] = (uint)data.Where(x => x.Key == Quantitys[i]).First().Value;
                Headers[i, 1] = (uint)(data.Where(x => x.Key == Quantitys[i]).First().Value >> 32);                
            }

            // Headers.Length counts both halves, so halving it gives one entry per column. Columns
            // beyond the number of quantity codes stay zero.
            ulong[] rawHeaders = new ulong[Headers.Length / 2];
            for (int i = 0; i < rawHeaders.Length;i++)
                rawHeaders[i] = ((ulong)Headers[i, 1] << 32) + (ulong)(Headers[i, 0]);

            return rawHeaders;
        }

        private void _downloadDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker exception becomes a cancellation rather than a finished event.
            if (e.Error != null)
                CancelDownload();
            else if (DownloadFinished != null && !IsDownloadCancelled)
            {
                IsDownloadFinished = true;
                // The flag is set before the event, so handlers see it as true.
                DownloadFinished(this, new DownloadFinishedEventArgs(e.Result as List<ObservationBase>));                
            }
            else if (DownloadCancelled != null && IsDownloadCancelled)
                DownloadCancelled(this, new EventArgs());
        }

        public void CancelDownload()
        {
            // The setter raises DownloadCancelled at once, and RunWorkerCompleted also raises it
            // when the worker ends cancelled.
            IsDownloadCancelled = true;
            // Before StartDownload there is no worker, so only the flags change.
            if (_downloadDataThread != null)
                _downloadDataThread.CancelAsync();
            IsDownloading = false;
        }
        public EquipBravazo BravazoEquip { get; set; }

        private int[] ReadRecordedQuantities() 
        {
            List<int> Quantitys = new List<int>();
            // refresh
            foreach (var quantity in Equipment.Protocol.GetRegisters(mbQuantity1Record, 10))
                quantity.Invalidate();
            // add Relogio
            Quantitys.Add(0x00000000);

            // read G1-G10
            if (Equipment.Protocol.LoadRegisters(mbQuantity1Record, mbQuantity10Record))
                foreach (RegisterBase quantity in Equipment.Protocol.GetRegisters(mbQuantity1Record, 5)) // registers from G1 to G10
                {
                    // Codes equal to 0xFF are left out, so the result can hold fewer entries than
                    // the registers read plus the clock.
                    int value = (int)quantity;
                    if (value != 0xFF)
                        Quantitys.Add(value);
                }
            // crazy Bravazo registers inversion
            return InvertTwoByTwo(Quantitys.ToArray());
        }
        /// <summary>
        /// We have to convert the THD grandeza to float
        /// </summary>
        private bool IsTHDColumn(int grandeza)
        {
            return (grandeza >= 200) && (grandeza <= 205);   
        }
        /// <summary>
        /// The Bravazo device has inverted values, they have to be sorted
        /// </summary>
        private int[] InvertTwoByTwo(int[] r)
        {
            int sw;
            // Element 0, the clock, stays in place and the following elements are swapped in
            // pairs, changing the array in place. [0,a,b,c,d] becomes [0,b,a,d,c], and in
            // [0,a,b,c] the unpaired c stays last.
            for (int i = 0; i < (r.Count() - 1) / 2; i++)
            {
                sw = r[2 * i + 1];
                r[2 * i + 1] = r[2 * i + 2];
                r[2 * i + 2] = sw;
            }
            return r;
        }
        private void ReadBravazoControlBlock()
        {
            // Passes the quantity count, block count and starting sector registers to
            // LoadControlBlock; callers read those same registers right after this call.
            var controlRegs = Equipment.Protocol.GetRegisters(mbQuantitiesCount, 1)
                                        .Concat(new[] { Equipment.Registers[mbBlockCount],
                                                        Equipment.Registers[mbStartingSector] });
            BravazoEquip.RunFunction("LoadControlBlock", BravazoEquip.Protocol.Address, controlRegs);
        }
        private int[] LoadSectorCapacity()
        {
            int[] blocksPerSector = new int[NUMERO_SETORES_BRAVAZO];
            for (int i = 0; i < NUMERO_SETORES_BRAVAZO; i++)
            {
                Equipment.Registers[String.Format(mbSectorNCapacity, i)].Invalidate();
                blocksPerSector[i] = (int)Equipment.Registers[String.Format(mbSectorNCapacity, i)];
            }
            return blocksPerSector;
        }
        private int FindSector(int startingSector, int blockIndex, int[] blocksPerSector)
        {
            // A block inside the starting sector maps to it directly. Otherwise each passed
            // sector's capacity is subtracted while moving around the ring. With capacities of 10,
            // starting sector 10 and index 12, subtracting 10 leaves 2, the index wraps to 0, and
            // 2 fits there, so sector 0 is returned.
            if (blockIndex < blocksPerSector[startingSector])
                return startingSector;
            int index = startingSector;
            do
            {
                blockIndex -= blocksPerSector[index++];
                if (index == NUMERO_SETORES_BRAVAZO)
                    index = 0;
                if (blockIndex < blocksPerSector[index])
                    return index;
            } while (blockIndex > 0);
            // Reached when the remainder falls to zero at a sector whose capacity is zero.
            throw new ModbusException("Invalid sector (bravazo).");
        }
        private int FindBlockPosition(int startingSector, int blockIndex, int[] blocksPerSector)
        {
            // Follows the same walk as FindSector but returns the remaining offset; in the same
            // example it returns 2, the position inside sector 0.
            if (blockIndex < blocksPerSector[startingSector])
                return blockIndex;

            int index = startingSector;
            do
            {
                blockIndex -= blocksPerSector[index++];
                if (index == NUMERO_SETORES_BRAVAZO)
                    index = 0;
                if (blockIndex < blocksPerSector[index])
                    return blockIndex;
            } while (blockIndex > 0);
            throw new ModbusException("Invalid block (bravazo).");
        }
                
        private DateTime EvaluateFirstRegister(int columnCount)
        {
            ReadBravazoControlBlock();
            
            int startingSector = (int)Equipment.Registers[mbStartingSector];
            int[] blocksPerSector = LoadSectorCapacity();
            // Reads block 0 and decodes its first word, the clock column, as the first record
            // time.
            return DataConversionHub.HexToDateTime(((int[])BravazoEquip.RunFunction("BlockRequest",
                                                                BravazoEquip.Protocol.Address,
                                                                FindSector(startingSector, 0, blocksPerSector),
                                                                FindBlockPosition(startingSector, 0, blocksPerSector),
                                                                columnCount))[0]);
        }
        private DateTime EvaluateLastRegister(int rowCount, int columnCount)
        {
            ReadBravazoControlBlock();
            
            int startingSector = (int)Equipment.Registers[mbStartingSector];
            int[] blocksPerSector = LoadSectorCapacity();
            // The last row index, so with 100 blocks the block at index 99 is read.
            int bravazoLastBlockIndex = rowCount - 1;

            return DataConversionHub.HexToDateTime(((int[])BravazoEquip.RunFunction("BlockRequest",
                                                                BravazoEquip.Protocol.Address,
                                                                FindSector(startingSector, bravazoLastBlockIndex, blocksPerSector),
                                                                FindBlockPosition(startingSector, bravazoLastBlockIndex, blocksPerSector),
                                                                columnCount))[0]);
        }
        public ObservationBase LoadObservationInfo(ObservationType obsType, bool doReload = true)
        {
            ObservationBase obs = ObservationTools.AsObservationBase(obsType);  
            
            Equipment.Registers[mbInterval].Invalidate();
            ReadBravazoControlBlock();

            // Variaveis globais para as funcoes do bravazo loggerN
            obs.RowsCount = (int)Equipment.Registers[mbBlockCount];
            // With 8 quantities and 100 blocks this gives 9 columns, a RecordSize of 18 and an
            // ObservationSize of 1800.
            obs.ColumnsCount = (int)Equipment.Registers[mbQuantitiesCount] + 1;   // 1 Bravazo Relogio
            obs.RecordSize = obs.ColumnsCount * 2;
            obs.LogInterval = (int)Equipment.Registers[mbInterval] * 60; // Interval in minutes to seconds.

            // Slots de tempo
            obs.FirstRegister = ((obs.RowsCount <= 0) ? new DateTime() : EvaluateFirstRegister(obs.ColumnsCount));
            // With no blocks, both times stay at the default DateTime and no block is requested.
            obs.LastRegister = ((obs.RowsCount <= 0) ? new DateTime() : EvaluateLastRegister(obs.RowsCount, obs.ColumnsCount));
            obs.ObservationSize = 2 * obs.ColumnsCount * obs.RowsCount;   
            return obs;
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                // DownloadStarted fires only on a change from false to true with a subscriber.
                // PropertyChanged fires on every set, even when the value is unchanged.
                if (!_isDownloading && value && (DownloadStarted != null))
                {
                    _isDownloading = value;
                    DownloadStarted(this, new EventArgs());
                 }
                else
                    _isDownloading = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDownloading"));                
            }
        }
        public bool IsDownloadFinished
        {
            get { return _isDownloadFinished; }
            set 
            {
                _isDownloadFinished = value;

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDownloadFinished"));
            }
        }
        public bool IsDownloadCancelled 
        {
            get { return _isDownloadCancelled; }
            set 
            {
                _isDownloadCancelled = value;
                // Fires on every set to true, repeated ones included; setting false raises
                // nothing.
                if (value && DownloadCancelled != null)
                    DownloadCancelled(this, new EventArgs());
            }
        }
    }
}
