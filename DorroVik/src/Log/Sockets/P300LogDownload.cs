/*
 * Downloads the logged records of one device area over a register protocol and decodes them into
 * tables of columns for measure, harmonic and energy-outage observations. Each read of the area
 * info register yields a flag word, a scale factor and a wiring type. From these, GetColumnCount
 * rebuilds _quantityList, the ordered set of quantity groups that sets the record byte size on the
 * protocol, the column count, the header ids, the byte decoding and the averaged virtual columns.
 * StartDownload gathers each chosen observation's metadata on the calling thread; a
 * BackgroundWorker then builds headers, reads records in blocks of fifty plus a remainder, decodes
 * every record into _partialData and hands the finished table to the observation.
 * _currentObservation, _quantityList and _stepCounter are shared state: SetCurrentObservation must
 * run before any read so that the layout and response size match the observation, and every
 * decoding step adds to _stepCounter, which drives progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using PnPAL.Protocol.Modbus;
using DorroVik.DefEquipamentos;
using DorroVik.Core;
using DorroVik.Data;
using PnPAL;
using PnPAL.Register;
using DorroVik.Properties;
using RegIMSLegacy = PnPAL.Register.RegVELLENOLegacy;

namespace DorroVik.Log.Sockets {
    /// <summary>
    /// Each public property that reads the device issues a register read on every access. Reading
    /// AreaName, AreaCount, FreeMemory, MemorySize, AreaSize or ObservationList therefore costs at
    /// least one round trip. ObservationList and AreaSize also rebuild _quantityList, and AreaSize
    /// switches the current observation as well.
    /// </summary>
    public class P300LogDownload : ILogDownload {
        public P300LogDownload() {
        }

        #region Eventos

        /// <summary>
        /// StartDownload's progress handler calls this event directly with a value derived from
        /// _stepCounter, so a handler is expected to be attached before a download starts.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public event EventHandler DownloadStarted;

        public event DownloadFinishedEventHandler DownloadFinished;

        public event EventHandler DownloadCancelled;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Propriedades

        public const string Func30Address2 = "LOG_STATUS";
        /// <summary>
        /// Register key whose response holds the number of areas in byte 4; it is also read during
        /// the re-selection done before each block read.
        /// </summary>
        public const string Func30Address3 = "QuantAreas";

        /// <summary>
        /// Representa o Equipamento.
        /// </summary>
        public EquipP300 P300Equip { get; set; }

        /// <summary>
        /// Every StartDownload creates a new worker. Its ProgressChanged and RunWorkerCompleted
        /// handlers run on the synchronization context of the thread that called RunWorkerAsync,
        /// while DoWork runs on a pool thread.
        /// </summary>
        private BackgroundWorker _downloadDataThread;

        /// <summary>
        /// Backs IsDownloadCancelled; CancelDownload sets it, including when the worker itself
        /// calls CancelDownload because a read cannot be recovered.
        /// </summary>
        private bool _isDownloadCancelled;

        private bool _isDownloading;
        private DateTime _startDateTime;
        /// <summary>
        /// Dimensions of _partialData for the observation being downloaded, copied from its
        /// RowsCount and ColumnsCount at the start of RunDownload.
        /// </summary>
        private int _columnsCount;
        /// <summary>
        /// Holds the one-based area number, because the CurrentArea setter stores its zero-based
        /// argument plus one.
        /// </summary>
        private int _currentArea;
        /// <summary>
        /// Device observation index from GetP300ObservationIndex: 0 for measures, 1 for harmonics,
        /// 3 for outages. The groups of _quantityList whose ObservationType equals it, plus the -1
        /// date group, form the columns of every read, header and decode.
        /// </summary>
        private int _currentObservation;
        private int _rowsCount;
        /// <summary>
        /// Progress counter, reset only by StartDownload, so it accumulates across all observations
        /// of one download. Decoding adds one per column produced, and the outage path adds five
        /// per row.
        /// </summary>
        private int _stepCounter;
        /// <summary>
        /// Scale factor read as a big-endian float from bytes 11 to 14 of the area info response on
        /// each GetColumnCount; voltage decoding multiplies by its public copy TP.
        /// </summary>
        private float _TP;
        /// <summary>
        /// One cell per row and column of the current observation. EvaluateColumns or the outage
        /// path fills it, virtual columns complete it, and RunDownload returns it as the download
        /// result.
        /// </summary>
        private object[,] _partialData;
        /// <summary>
        /// Wiring type taken from byte 32 of the area info response; it chooses the U or V voltage
        /// groups in GetColumnCount and the range that ConvertVolt accepts.
        /// </summary>
        private P300WiringType _wiringType;

        public Boolean isBlockDownload { get; set; }

        /// <summary>
        /// Public copy of _TP, refreshed on every GetColumnCount. Voltages, max/min voltages and
        /// VoltageUP300 values are multiplied by it; THD and harmonics are not.
        /// </summary>
        public float TP { get; set; }

        public float TC { get; set; }

        public const string Func30Address150 = "Mem_Livre";
        public const string Func30Address200 = "InfoArea";
        public const string Func30Address400 = "Descarrega_Um_Registro";
        public const string Func30Address600 = "DescarregaBloco";
        public const string Func30Address800 = "FaltasDeEnergia";
        public const string mbEnableMemory = "HabAfericao";
        public const string mbInfoMemoria = "InfoMemoria[0]";
        /// <summary>
        /// Amount taken off _stepCounter before a record that failed its CRC inside a block is
        /// re-read on its own.
        /// </summary>
        public const int NumeroFaltasEnergiaP600 = 20;

        /// <summary>
        /// Consulted when a read fails with anything other than a timeout, or with a timeout after
        /// the retry budget is spent. True resets the budget and repeats the whole block; false or
        /// a null handler cancels the download.
        /// </summary>
        public CanResumeLogDownloadDelegate CanResumeLogDownloadHandler { get; set; }

        /// <summary>
        /// Lista de observações disponíveis na área.
        /// </summary>
        public List<ObservationBase> ObservationList {
            // Calls GetColumnCount to rebuild _quantityList from the device. Measures is offered
            // when any group has type 0, Harmonics when any group has type 1, and Disturbances is
            // always added. With only flag 0x100 set, the list is Measures and Disturbances.
            get {
                GetColumnCount();
                List<ObservationBase> observList = new List<ObservationBase>();
                if (_quantityList.Where(x => x.ObservationType == 0).Count() > 0) {
                    observList.Add(new MeasureObservation());
                }
                if (_quantityList.Where(x => x.ObservationType == 1).Count() > 0) {
                    observList.Add(new HarmonicsObservation());
                }
                observList.Add(new DisturbancesObservation());
                return observList;
            }
        }

        /// <summary>
        /// Supplies the capability path of the datalog header table, used by CreateRawHeaders and
        /// by DoWork.
        /// </summary>
        public Meter Equipment { get; set; }

        /// <summary>
        /// Timeout retry budget for each block; both the start of each pass and the timeout catch
        /// take one from it.
        /// </summary>
        const int TIMEOUT_RETRY_COUNT = 3;
        /// <summary>
        /// Number of records fetched per DescarregaBloco read; a row count that is not a multiple
        /// of it leaves a final, shorter read.
        /// </summary>
        private const int BLOCKSIZE = 50;
        /// <summary>
        /// Ordered quantity groups of the current area. Their order defines the column order of
        /// rows and headers, and every GetColumnCount clears and rebuilds the list.
        /// </summary>
        private List<P300QuantityGroup> _quantityList = new List<P300QuantityGroup>();

        #endregion

        /// <summary>
        /// Área atual selecionada no equipamento (numérico).
        /// </summary>
        public int CurrentArea {
            // Returns the stored one-based number, not the zero-based value that was passed to the
            // setter.
            get {
                return this._currentArea;
            }
            set {
                // Adds one before storing and sending the area. The retry code therefore passes
                // _currentArea - 1 to re-select the same area: with _currentArea 3, the setter
                // receives 2, stores 3 and sends area 3 again.
                this._currentArea = value + 1;
                (this.P300Equip.Protocol as ModbusP300).SetArea(value + 1);
            }
        }

        /// <summary>
        /// Descrição textual da área atual no equipamento.
        /// </summary>
        public string AreaName {
            // Reads the area info register and takes bytes 19 to 26 one by one as characters,
            // giving an eight-character name with no trimming.
            get {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address200]);
                var nome = (this.P300Equip.Registers[Func30Address200] as RegIMSLegacy).Response;
                String nomeArea = string.Empty;
                for (int i = 19; i <= 26; i++)
                    nomeArea += ((char)nome.ElementAt(i)).ToString();
                return nomeArea;
            }
        }

        /// <summary>
        /// Número de áreas existentes no equipamento.
        /// </summary>
        public int AreaCount {
            // Loads the area-count register and returns byte 4 of its response, so the count lies
            // between 0 and 255.
            get {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address3]);
                return (this.P300Equip.Registers[Func30Address3] as RegIMSLegacy).Response.ElementAt(4);
            }
        }

        /// <summary>
        /// Memória livre.
        /// </summary>
        public int FreeMemory {
            // Loads the free-memory register and joins bytes 3 to 6 as a big-endian 32-bit value:
            // bytes 0, 1, 0, 0 give 65536. When byte 3 is 0x80 or more, the shift reaches the sign
            // bit and the int is negative.
            get {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address150]);
                var TemValue = (this.P300Equip.Registers[Func30Address150] as RegIMSLegacy).Response;
                return (TemValue.ElementAt(3) << 24) + (TemValue.ElementAt(4) << 16) + (TemValue.ElementAt(5) << 8) + TemValue.ElementAt(6);
            }
        }

        /// <summary>
        /// Tamanho total da memória.
        /// </summary>
        public int MemorySize {
            // Sets the HabAfericao register to 1 before reading six registers from InfoMemoria[0],
            // and back to 0 afterwards. Registers 2 and 3 are joined as the high and low 16-bit
            // words: 0x0002 and 0x0000 give 131072. If a read throws, the reset to 0 is not
            // reached.
            get {
                this.P300Equip.Registers[mbEnableMemory].Value = 1;
                this.P300Equip.Protocol.LoadRegisters(mbInfoMemoria, null, 6);
                var temRegisters = this.P300Equip.Protocol.GetRegisters(mbInfoMemoria, 6);
                int size = ((int)temRegisters[2] << 16) + (int)temRegisters[3];
                this.P300Equip.Registers[mbEnableMemory].Value = 0;
                return size;
            }
        }

        public int AreaSize {
            // Sums ObservationSize over ObservationList. Each LoadObservationInfo switches the
            // current observation and reads the device, so afterwards the current observation is
            // Disturbances, the last entry in the list.
            get { return ObservationList.Sum(x => LoadObservationInfo(x.ObservationType).ObservationSize); }
        }

        public TimeZoneInfo TimeZoneValue {
            // Returns null, the default for this reference type; DoWork passes it to AddRecords.
            get { return default(TimeZoneInfo); }
        }

        public void OpenArea() {
            // Não aplicável.
        }

        public void CloseArea() {
            // Não aplicável.
        }

        /// <summary>
        /// Inicia a descarga de dados específicos de uma área.
        /// </summary>
        /// <param name="steps">Número de registros em cada observação.</param>
        /// <param name="observations">Observações selecionadas.</param>
        public void StartDownload(int steps, IEnumerable<ObservationType> observations) {
            // ToList forces every LoadObservationInfo to run here on the calling thread, reading
            // the device before the worker starts. Each call switches the current observation, and
            // the worker sets it again for each item.
            List<ObservationBase> obs = observations.Select(x => this.LoadObservationInfo(x)).ToList();
            _stepCounter = 0;
            // The progress reported is _stepCounter * 1,000,000 / (steps / 2): steps 400 becomes
            // 200, and 100 counted steps report 500000. Integer halving turns steps 0 or 1 into a
            // zero divisor, and the float division then yields infinity or NaN instead of
            // throwing.
            steps /= 2;
            _startDateTime = DateTime.Now;
            // Assigning false raises no event; only true triggers DownloadCancelled.
            this.IsDownloadCancelled = false;
            // Raises DownloadStarted when the value moves from false to true with a handler
            // attached, and raises PropertyChanged in every case.
            this.IsDownloading = true;
            // A fresh worker per call keeps the handlers of earlier downloads off this one.
            _downloadDataThread = new BackgroundWorker();
            _downloadDataThread.WorkerReportsProgress = true;
            _downloadDataThread.WorkerSupportsCancellation = true;
            this._downloadDataThread.DoWork += new DoWorkEventHandler(this._downloadDataThread_DoWork);
            this._downloadDataThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this._downloadDataThread_RunWorkerCompleted);
            // The handler ignores the worker's own percentage and reads _stepCounter when it runs,
            // so the value shown can be ahead of the step that triggered the report.
            this._downloadDataThread.ProgressChanged += delegate (object src, ProgressChangedEventArgs e) {
                this.ProgressChanged(src, new ProgressChangedEventArgs((int)((_stepCounter * 1000000.0f) / steps), null));
            };
            // The metadata list is the worker's argument; DoWork fills each item and returns the
            // same list as the result.
            _downloadDataThread.RunWorkerAsync(obs);
        }

        /// <summary>
        /// Cancelar download dos dados.
        /// </summary>
        public void CancelDownload() {
            // The setter raises DownloadCancelled at once, and RunWorkerCompleted raises it again
            // when the run ends with the flag still true. The worker only sees CancelAsync at the
            // start of a block or remainder pass, so a read already in progress finishes first.
            this.IsDownloadCancelled = true;
            if (_downloadDataThread != null) {
                this._downloadDataThread.CancelAsync();
            }

            this.IsDownloading = false;
        }

        /// <summary>
        /// Carrega o registro apontado por este objeto.
        /// </summary>
        /// <param name="doReload">Informa se o objeeto deve apenas ser montado com os dados
        /// da observação, ou se os registros devem ser lidos na memória.</param>
        public ObservationBase LoadObservationInfo(ObservationType obsType, bool doReload = true) {
            // Builds the observation's metadata from the device, and the order matters:
            // SetCurrentObservation rebuilds the layout first, then GetRecordCount checks the
            // count by reading the last record. For Star wiring with only flag 0x100, Measures has
            // date 1, voltage 3, frequency 1 and validation 1 columns plus one virtual average, 7
            // in all. RecordSize is then 14, and 100 rows give an ObservationSize of 1400.
            ObservationBase obs = ObservationTools.AsObservationBase(obsType);
            this.SetCurrentObservation(this.GetP300ObservationIndex(obsType));
            obs.RowsCount = this.GetRecordCount();
            obs.ColumnsCount = this.GetColumnCount();
            obs.RecordSize = obs.ColumnsCount * 2;
            obs.LogInterval = this.AreaInterval();
            // With no rows, both dates stay at default(DateTime) and no record read is made.
            obs.FirstRegister = obs.RowsCount > 0 ? GetFirstRegister() : default(DateTime);
            obs.LastRegister = obs.RowsCount > 0 ? GetLastRegister(obs.RowsCount) : default(DateTime);
            obs.ObservationSize = 2 * obs.ColumnsCount * obs.RowsCount;
            return obs;
        }

        public bool IsDownloading {
            get {
                return this._isDownloading;
            }
            set {
                // DownloadStarted is raised only on a false-to-true change with a handler
                // attached; without a handler, the else branch still stores the value.
                if (!this._isDownloading && value && DownloadStarted != null) {
                    this._isDownloading = value;
                    this.DownloadStarted(this, new EventArgs());
                }
                else {
                    this._isDownloading = value;
                }

                // Raised on every assignment, even when the value does not change; when DoWork
                // clears the flag, it is raised on the worker thread.
                if (this.PropertyChanged != null) {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsDownloading"));
                }
            }
        }

        /// <summary>
        /// Cleared at the start of each RunDownload, and set only when RunWorkerCompleted raises
        /// DownloadFinished.
        /// </summary>
        public bool IsDownloadFinished {
            get;
            set;
        }

        public bool IsDownloadCancelled {
            get {
                return this._isDownloadCancelled;
            }
            set {
                // Raises DownloadCancelled on every assignment of true, even when the flag is
                // already true.
                this._isDownloadCancelled = value;
                if (value && DownloadCancelled != null) {
                    this.DownloadCancelled(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Obtém a quantidade de colunas dos registros.
        /// </summary>
        /// <returns>Colunas dos registros.</returns>
        private int GetColumnCount() {
            (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400 = 0;
            // Re-reads the area info register and rebuilds _quantityList, after the protocol's
            // response size was zeroed just above. The flag word in bytes 17 and 18 chooses the
            // groups. The protocol's record size becomes the sum of TotalByteCount over every
            // group except outages, plus 2: for Star wiring with 0x100 and 0x200 that is 13 + 8 +
            // 2 + 0 + 14 + 2 = 39 bytes. The return value counts the real and virtual columns of
            // the current observation and of the date group.
            this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address200]);
            var resp = (this.P300Equip.Registers[Func30Address200] as RegIMSLegacy).Response;
            var InfoGravadas = (resp.ElementAt(17) << 8) + resp.ElementAt(18);
            // Bytes 11 to 14 are reversed before BitConverter, which reads in machine order, so
            // the float is taken as big-endian on a little-endian host.
            _TP = BitConverter.ToSingle(Utils.SubArray(resp.ToArray(), 11, 4).Reverse().ToArray(), 0);
            TP = _TP;
            // A wiring value other than Star or Delta adds no group for flags 0x100 or 0x200, but
            // flag 0x4000 still adds VoltageUP300 through its else branch.
            _wiringType = (P300WiringType)resp.ElementAt(32);
            (this.P300Equip.Protocol as ModbusP300).InfoGrandezasGravadas = InfoGravadas;
            this._quantityList.Clear();
            // The date group, of type -1, belongs to every observation's columns. EvaluateColumns
            // starts each record at byte 3 and steps 10 bytes over the date, 13 bytes in all.
            this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.DateTime, ObservationType = -1, TotalByteCount = 13, ColumnCount = 1, StartingIndex = 0 });
            // The outage group, of type 3, is left out of the record size; together with the date
            // group it gives the five outage columns.
            this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.EnergyOutage, ObservationType = 3, TotalByteCount = 5, ColumnCount = 4 });
            // Flag 0x100 adds three-phase voltage for the wiring, frequency and a validation
            // column. Frequency counts 2 bytes and RecordValidation 0 toward the size, while
            // EvaluateColumns decodes both from the same 16-bit word.
            if ((InfoGravadas & 0x100) != 0) {
                if (this._wiringType == P300WiringType.Delta) {
                    this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.VoltageU, ObservationType = 0, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 11, VirtualColumns = new List<int> { 14 } });
                }
                else if (this._wiringType == P300WiringType.Star) {
                    this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.VoltageV, ObservationType = 0, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 1, VirtualColumns = new List<int> { 4 } });
                }
                this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.Frequency, ObservationType = 0, TotalByteCount = 2, ColumnCount = 1, StartingIndex = 21 });
                this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.RecordValidation, ObservationType = 0, TotalByteCount = 0, ColumnCount = 1, StartingIndex = 311 });
            }
            // Flag 0x200 adds six max/min voltages followed by a 2-byte CRC, 14 bytes in all.
            if ((InfoGravadas & 0x200) != 0) {
                if (this._wiringType == P300WiringType.Delta) {
                    this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.MaxMinVoltageU, ObservationType = 0, TotalByteCount = 14, ColumnCount = 6, StartingIndex = 15 });
                }
                else if (this._wiringType == P300WiringType.Star) {
                    this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.MaxMinVoltageV, ObservationType = 0, TotalByteCount = 14, ColumnCount = 6, StartingIndex = 5 });
                }
            }
            // Flag 0x4000 (16384). With Delta wiring and VoltageU already present, no group is
            // added; only 8 bytes are preset into the record size, which the += below then builds
            // on. In every other case VoltageUP300 is added.
            if ((InfoGravadas & 16384) != 0) {
                if (this._wiringType == P300WiringType.Delta) {
                    if (this._quantityList.Where(x => x.Identifier == P300QuantityGroupType.VoltageU).Count() > 0) {
                        (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400 = 8;
                    }
                    else {
                        this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.VoltageUP300, ObservationType = 0, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 11, VirtualColumns = new List<int> { 14 } });
                    }
                }
                else {
                    this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.VoltageUP300, ObservationType = 0, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 11, VirtualColumns = new List<int> { 14 } });
                }
            }
            // Flag 0x1 adds three THD values plus a CRC, 8 bytes, in the harmonics observation.
            if ((InfoGravadas & 0x1) != 0) {
                this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.THDVoltage, ObservationType = 1, TotalByteCount = 8, ColumnCount = 3, StartingIndex = 61 });
            }
            // Flag 0x2 adds three phases of 14 four-byte words plus a CRC, 170 bytes, unpacked
            // into 120 columns.
            if ((InfoGravadas & 0x2) != 0) {
                this._quantityList.Add(new P300QuantityGroup() { Identifier = P300QuantityGroupType.HarmonicsVoltage, ObservationType = 1, TotalByteCount = 170, ColumnCount = 120, StartingIndex = 67 });
            }
            (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400 += this._quantityList.Where(x => x.ObservationType != 3).Sum(x => x.TotalByteCount) + 2;
            // Counts the real columns of the current observation's groups and the date group, plus
            // their virtual columns; the outage observation gets 1 + 4 = 5.
            return this._quantityList.Where(x => x.ObservationType == this._currentObservation || x.ObservationType == -1).Sum(x => x.ColumnCount) + this._quantityList.Where(x => x.ObservationType == this._currentObservation || x.ObservationType == -1).Select(x => x.VirtualColumns.Count()).Sum();
        }

        /// <summary>
        /// Obtém o intervalo de integração das observações, em minutos.
        /// </summary>
        private float AreaInterval() {
            // Bytes 7 and 8 of the area info response form a big-endian count that is divided by 4
            // to give minutes, so 60 gives 15.0. The outage observation always reports 1.
            if (_currentObservation != 3) {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address200]);
                var resp = (this.P300Equip.Registers[Func30Address200] as RegIMSLegacy).Response;
                return ((resp.ElementAt(7) << 8) + resp.ElementAt(8)) / 4.0f;
            } else if (_currentObservation == 3) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Quantidade de registros.
        /// </summary>
        /// <returns>Contagem de registros.</returns>
        private int GetRecordCount() {
            // Takes the reported count from bytes 5 and 6 of the area info response, or from the
            // outage list length, then proves it by reading the last record. Each failure lowers
            // the count by one, for up to three tries: a reported 500 with record 500 failing and
            // 499 readable returns 499. Three failures throw NullReferenceException, and a count
            // of 0 is returned untouched.
            int numericTries = 3;
            int numericRecords;
            bool jumpedRegister = false;
            if (this._currentObservation != 3) {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address200]);
                var temResp = (this.P300Equip.Registers[Func30Address200] as RegIMSLegacy).Response;
                numericRecords = (temResp.ElementAt(5) << 8) + temResp.ElementAt(6);
            }
            else {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address800]);
                var temResp = (this.P300Equip.Registers[Func30Address800] as RegIMSLegacy).Response;
                // ReadEnergyOutage switches to observations 0 and 1 to find a year and sets 3 back
                // before returning. Its inner GetRecordCount calls never reach this branch, so the
                // recursion stops there.
                numericRecords = this.ReadEnergyOutage(temResp).Count();
            }
            if (numericRecords != 0) {
                while (numericTries > 0 && !jumpedRegister) {
                    try {
                        // The date is discarded; only whether the read throws matters. An invalid
                        // date in the record makes the DateTime constructor raise
                        // ArgumentOutOfRangeException, which counts as a failure here.
                        this.GetLastRegister(numericRecords);
                        jumpedRegister = true;
                    }
                    catch (Exception) {
                        numericTries--;
                        numericRecords--;
                    }
                }
                if (jumpedRegister) {
                    return numericRecords;
                }
                else {
                    throw new NullReferenceException();
                }
            }
            return numericRecords;
        }

        /// <summary>
        /// Selects record 1 and reads it alone. Bytes 3 to 8 are hour, minute, second, day, month
        /// and the year past 2000, so bytes 14, 30, 0, 5, 3, 21 give 2021-03-05 14:30:00.
        /// </summary>
        private DateTime GetFirstRegister() {
            if (this._currentObservation != 3) {
                this.SetCurrentRecord(1);
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address400]);
                var temResp = (this.P300Equip.Registers[Func30Address400] as RegIMSLegacy).Response;
                return new DateTime(2000 + temResp.ElementAt(8), (int)temResp.ElementAt(7), (int)temResp.ElementAt(6), (int)temResp.ElementAt(3), (int)temResp.ElementAt(4), (int)temResp.ElementAt(5));
            }
            else {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address800]);
                var temResp = (this.P300Equip.Registers[Func30Address800] as RegIMSLegacy).Response;
                var temOutages = this.ReadEnergyOutage(temResp);
                if (temOutages.Count() > 0) {
                    // ReadEnergyOutage returns the frame's entries reversed, so element 0 is the
                    // last filled slot of the frame.
                    return temOutages.ElementAt(0).OutageStart;
                }
                return default(DateTime);
            }
        }

        /// <summary>
        /// Uses the same decode as GetFirstRegister, at record recordCount. For outages recordCount
        /// is not used, and the last element of the reversed list is returned.
        /// </summary>
        private DateTime GetLastRegister(int recordCount) {
            if (this._currentObservation != 3) {
                this.SetCurrentRecord(recordCount);
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address400]);
                var temResp = (this.P300Equip.Registers[Func30Address400] as RegIMSLegacy).Response;
                return new DateTime(2000 + temResp.ElementAt(8), (int)temResp.ElementAt(7), (int)temResp.ElementAt(6), (int)temResp.ElementAt(3), (int)temResp.ElementAt(4), (int)temResp.ElementAt(5));
            }
            else {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address800]);
                var temResp = (this.P300Equip.Registers[Func30Address800] as RegIMSLegacy).Response;
                var temOutages = this.ReadEnergyOutage(temResp);
                if (temOutages.Count() > 0) {
                    return temOutages.ElementAt(temOutages.Count() - 1).OutageStart;
                }
                return default(DateTime);
            }
        }

        /// <summary>
        /// Atualiza o atributo de observação atual.
        /// </summary>
        /// <param name="i">Índice da observação.</param>
        private void SetCurrentObservation(int i) {
            // Every switch re-reads the area info register through GetColumnCount, so the
            // protocol's record size and _quantityList follow the new observation before any read.
            this._currentObservation = i;
            GetColumnCount();
        }

        /// <summary>
        /// Sends the one-based record number from which the next single-record or block read
        /// starts.
        /// </summary>
        private void SetCurrentRecord(int record) {
            (this.P300Equip.Protocol as ModbusP300).SetRegister(record);
        }

        /// <summary>
        /// Maps the shared observation types to device indices. No type maps to 2, and any type
        /// other than the three listed throws.
        /// </summary>
        private int GetP300ObservationIndex(ObservationType obsType) {
            switch (obsType) {
                case ObservationType.Measures:
                    return 0;
                case ObservationType.Harmonics:
                    return 1;
                case ObservationType.Disturbances:
                    return 3;
                default:
                    throw new Exception("Unexpected observation type.");
            }
        }

        /// <summary>
        /// Sets how many records the next DescarregaBloco read returns. The block path sets it
        /// before every read, because a CRC re-read leaves it at 1.
        /// </summary>
        private void SetCurrentBlockSize(int blockSize) {
            (this.P300Equip.Protocol as ModbusP300).SetBlockSize(blockSize);
        }

        #region Worker Thread

        /// <summary>
        /// Faz download dos dados.
        /// </summary>
        /// <param name="sender">Objeto original que disparou o evento.</param>
        /// <param name="e">Argumentos do evento.</param>
        private void _downloadDataThread_DoWork(object sender, DoWorkEventArgs e) {
            // Handles each observation in turn: switch the layout, build headers, download the
            // table and add it as records. A null header set, or a null table when cancellation
            // was seen, sets e.Cancel and stops the remaining observations.
            var obs = e.Argument as List<ObservationBase>;
            foreach (var item in obs) {
                this.SetCurrentObservation(GetP300ObservationIndex(item.ObservationType));
                var headers = this.CreateRawHeaders();
                if (headers == null) {
                    e.Cancel = true;
                    return;
                }

                item.AddHeaders(headers, Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders), 1, 2, 3, false);
                var result = this.RunDownload(item) as object[,];
                if (result == null) {
                    e.Cancel = true;
                    return;
                }
                item.AddRecords(result, this.TimeZoneValue);
            }
            // One final report after all observations, so the last progress value includes every
            // step.
            this._downloadDataThread.ReportProgress(this._stepCounter);
            e.Result = obs;
            // Cleared here on the worker thread, so the PropertyChanged it raises runs on that
            // thread.
            this.IsDownloading = false;
        }

        /// <summary>
        /// Fills _partialData for the current observation and returns it with virtual columns
        /// added, or returns null when cancellation is seen before a read pass.
        /// </summary>
        private object RunDownload(ObservationBase obs) {
            this.IsDownloadFinished = false;
            this._rowsCount = 0;
            this._rowsCount = obs.RowsCount;
            this._columnsCount = 0;
            this._columnsCount = obs.ColumnsCount;
            bool retry = false;
            // Zero rows give an empty table: no block or remainder read runs, and the virtual
            // column pass has no rows to fill.
            this._partialData = new object[this._rowsCount, this._columnsCount];
            // Outages are not read as records. The outage frame is decoded, and each entry becomes
            // five cells. The duration cell is end minus start in seconds, so 10:00:00 to 10:02:30
            // stores 150 as float bits. Five steps are counted per row.
            if (this._currentObservation == 3) {
                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address800]);
                var temResp = (this.P300Equip.Registers[Func30Address800] as RegIMSLegacy).Response;
                List<P300EnergyOutage> temOut = this.ReadEnergyOutage(temResp);
                for (int i = 0; i < this._rowsCount; i++) {
                    P300EnergyOutage outage = temOut.ElementAt(i);
                    this._partialData[i, 0] = DataConversionHub.DateTimeToLongHex(outage.OutageStart);
                    this._partialData[i, 1] = (uint)DataConversionHub.DateTimeToHex(outage.OutageStart);
                    this._partialData[i, 2] = (uint)0;
                    this._partialData[i, 3] = (uint)DataConversionHub.FloatToHex((float)outage.OutageEnd.Subtract(outage.OutageStart).TotalSeconds);
                    this._partialData[i, 4] = (uint)4;
                    this._stepCounter += 5;
                }
                this._downloadDataThread.ReportProgress(this._stepCounter);
            }
            else {
                var totalTries = TIMEOUT_RETRY_COUNT;
                isBlockDownload = true;
                if (isBlockDownload == false)
                {
                    for (int j = 0; j < this._rowsCount; j++) {
                        try {
                            if (this._downloadDataThread.CancellationPending) {
                                return null;
                            }
                            if (retry) {
                                totalTries--;
                                var temp = this.AreaCount;
                                this.CurrentArea = this._currentArea - 1;
                                this.SetCurrentObservation(this._currentObservation);
                            }
                            else {
                                totalTries = TIMEOUT_RETRY_COUNT;
                            }
                            retry = false;
                            this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address400]);
                            this.SetCurrentRecord(j + 1);
                            this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address400]);
                            var response = (this.P300Equip.Registers[Func30Address400] as RegIMSLegacy).Response.ToArray();
                            this.EvaluateColumns(j, response);
                        }
                        catch (Exception e) {
                            if (e is TimeoutException && totalTries > 0) {
                                j--;
                                retry = true;
                                totalTries--;
                            }
                            else if (this.CanResumeLogDownloadHandler != null && this.CanResumeLogDownloadHandler(e)) {
                                j--;
                                retry = true;
                                totalTries = TIMEOUT_RETRY_COUNT;
                            }
                            else {
                                this.CancelDownload();
                                retry = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    //Cálcula quantidade de blocos com 50 registros.
                    int maxbloco = this._rowsCount / BLOCKSIZE;
                    //Cálcula número de registros restantes.
                    int resto = this._rowsCount % BLOCKSIZE;
                    //Pega em cada bloco de 50 registros.
                    for (int blocoAtual = 0; blocoAtual < maxbloco; blocoAtual++)
                    {
                        // Each block gets a fresh budget. retry starts true, so the first pass
                        // also runs the re-selection branch below. With 120 rows there are two
                        // blocks, records 1 to 50 and 51 to 100, plus a remainder of 20 starting
                        // at record 101.
                        totalTries = TIMEOUT_RETRY_COUNT;
                        retry = true;
                        while (retry)
                        {
                            try
                            {
                                // Cancellation is checked once per pass, before any read, not
                                // between the records of a block.
                                if (this._downloadDataThread.CancellationPending)
                                {
                                    return null;
                                }
                                if (retry)
                                {
                                    // Every pass reaches this point, the first one included, so
                                    // each takes one from totalTries. The count starts again at
                                    // each block and is also reset when
                                    // CanResumeLogDownloadHandler allows a resume.
                                    totalTries--;
                                    // Loading AreaCount issues the area-count read, and its value
                                    // is not kept. Re-selecting the same area and observation then
                                    // re-reads the area info register, so the record size is
                                    // current before the block read.
                                    var temp = this.AreaCount;
                                    this.CurrentArea = this._currentArea - 1;
                                    this.SetCurrentObservation(this._currentObservation);
                                }
                                else
                                {
                                    totalTries = TIMEOUT_RETRY_COUNT;
                                }
                                // Cleared so that a pass without an exception ends the while loop;
                                // the catch sets it again to repeat the block.
                                retry = false;
                                //Define o tamanho de blocos de 50 registros-
                                this.SetCurrentBlockSize(BLOCKSIZE);

                                //Define o tamanho da resposta de um registro definido após a chamada SetCurrentObservation(currentObservation).
                                int TamanhoRegistro = (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400;
                                
                                //Define o TamanhoRespostaEnd600 String Response:"ModRsp"
                                (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd600 = (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400 * BLOCKSIZE;
                                //Define o Start Index do Register para PDU.
                                this.SetCurrentRecord((BLOCKSIZE * blocoAtual) + 1);
                                //Chama a função para ler o Register de acordo com as configurações e o log response.
                                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address600]);
                                // The response holds the block's records back to back, each
                                // TamanhoRegistro bytes long: with a 39-byte record, entry k of
                                // the block starts at byte 39 * k.
                                byte[] resposta = (this.P300Equip.Registers[Func30Address600] as RegIMSLegacy).Response.ToArray();
                                int previousindex = 0;
                                for (int indicedolog = 0; indicedolog < BLOCKSIZE; indicedolog++)
                                {
                                    // Zero-based row in the table: block 1, entry 7 gives row 57,
                                    // which is re-read as record 58.
                                    int temp = (indicedolog + (BLOCKSIZE * blocoAtual));
                                    try
                                    {
                                        //Lê cada registro do bloco.
                                        this.EvaluateColumns(temp, Utils.SubArray(resposta, previousindex, TamanhoRegistro));
                                    }
                                    catch (PnPAL.Protocol.Modbus.CRCLegacyException)
                                    {
                                        // A CRC failure in one record, raised by checkFrameCRC in
                                        // compatibility mode, triggers up to three single-record
                                        // re-reads with block size 1 and a one-record response
                                        // size. The whole re-read response is decoded, since the
                                        // slices also start at their record's first byte. Steps
                                        // counted before the failure stay counted, and
                                        // NumeroFaltasEnergiaP600 is taken off.
                                        int totalTriesP600 = 3;
                                        this._stepCounter -= NumeroFaltasEnergiaP600;
                                        while (totalTriesP600 != 0)
                                        {
                                            try
                                            {
                                                //Define tamanho de bloco de logs como 1 registro.
                                                this.SetCurrentBlockSize(1);
                                                //Define o indice do registro.
                                                this.SetCurrentRecord(indicedolog + (BLOCKSIZE * blocoAtual) + 1);
                                                //Define o O TamanhoRespostaEnd600 String Response:"ModRsp"
                                                (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd600 = (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400;
                                                //Lê novamente o registro e verifica CRC.
                                                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address600]);
                                                //Obtém a resposta em bytes.
                                                byte[] resposta2 = (this.P300Equip.Registers[Func30Address600] as RegIMSLegacy).Response.ToArray();
                                                //Interpreta o registro relido.
                                                this.EvaluateColumns(temp, resposta2);
                                                totalTriesP600 = 0;
                                            }
                                            catch
                                            {
                                                totalTriesP600--;
                                                if (totalTriesP600 == 0)
                                                {
                                                    // The third failure rethrows to the block's catch.
                                                    // That catch retries the block on a timeout with
                                                    // budget left, otherwise asks
                                                    // CanResumeLogDownloadHandler, or cancels.
                                                    throw;
                                                }
                                            }
                                        }

                                    }
                                    // The offset moves on after a re-read too, because the slices
                                    // still come from the original block response.
                                    previousindex += TamanhoRegistro;
                                }
                            }
                            catch (Exception e)
                            {
                                // Together with the decrement at the start of the pass, each
                                // timeout costs two tries. The budget goes from 3 to 2 on the
                                // first pass, to 1 after a timeout and to 0 on the retry pass, so
                                // a second timeout goes to the resume handler or cancels.
                                if (e is TimeoutException && totalTries > 0)
                                {
                                    retry = true;
                                    totalTries--;
                                }
                                else if (this.CanResumeLogDownloadHandler != null && this.CanResumeLogDownloadHandler(e))
                                {
                                    // A resume resets the budget to 3, and the next pass takes it
                                    // to 2 again, so resumes are not limited here.
                                    retry = true;
                                    totalTries = TIMEOUT_RETRY_COUNT;
                                }
                                else
                                {
                                    // The break leaves this block's while loop; the next block or
                                    // remainder pass then sees CancellationPending and returns
                                    // null.
                                    this.CancelDownload();
                                    retry = false;
                                    break;
                                }
                            }
                        }
                    }
                    // The remaining records use the same pass structure with block size resto,
                    // starting at record BLOCKSIZE * maxbloco + 1. With 120 rows, records 101 to
                    // 120 are read here.
                    if (resto > 0)
                    {
                        totalTries = TIMEOUT_RETRY_COUNT;
                        retry = true;
                        while (retry)
                        {
                            try
                            {
                                if (this._downloadDataThread.CancellationPending)
                                {
                                    return null;
                                }
                                if (retry)
                                {
                                    totalTries--;
                                    var temp = this.AreaCount;
                                    this.CurrentArea = this._currentArea - 1;
                                    this.SetCurrentObservation(this._currentObservation);
                                }
                                else
                                {
                                    totalTries = TIMEOUT_RETRY_COUNT;
                                }
                                retry = false;
                                //Define o tamanho do bloco de logs para leitura como "resto" que são os registros restantes da operação modular.
                                this.SetCurrentBlockSize(resto);
                                //Define o tamanho da resposta para 1 registro e define na DLL de Comunicação para leitura dos bytes na response.
                                int TamanhoRegistro = (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400;
                                //Define o TamanhoRespostaEnd600 para os registros restantes.
                                (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd600 = (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400 * resto;
                                //Define o registro inicial.
                                this.SetCurrentRecord(BLOCKSIZE * maxbloco + 1);
                                
                                //Lê os registros e verifica CRC.
                                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address600]);
                                //Obtém a resposta em bytes.
                                byte[] resposta = (this.P300Equip.Registers[Func30Address600] as RegIMSLegacy).Response.ToArray();
                                int previousindex = 0;
                                for (int RegistroOrdinal = 0; RegistroOrdinal < resto; RegistroOrdinal++)
                                {
                                    //Faz itteração do final.
                                    int temp = RegistroOrdinal + (BLOCKSIZE * maxbloco);
                                    try
                                    {
                                        //Ler cada registro de acordo com seu indice e o tamanho do registro.
                                        this.EvaluateColumns(temp, Utils.SubArray(resposta, previousindex, TamanhoRegistro));
                                    }
                                    catch (PnPAL.Protocol.Modbus.CRCLegacyException e)
                                    {
                                        int totalTriesP600 = 3;
                                        this._stepCounter -= NumeroFaltasEnergiaP600;
                                        while (totalTriesP600 != 0)
                                        {
                                            try
                                            {
                                                //Tenta ler novamente o registro.
                                                this.SetCurrentBlockSize(1);
                                                // The single-record re-read starts at the
                                                // exception's FaultedRegister plus one;
                                                // checkFrameCRC builds the exception with the row it
                                                // was decoding.
                                                this.SetCurrentRecord(e.FaultedRegister + 1);
                                                (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd600 = (this.P300Equip.Protocol as ModbusP300).TamanhoRespostaEnd400;
                                                this.P300Equip.Protocol.LoadRegister(this.P300Equip.Registers[Func30Address600]);
                                                byte[] resposta2 = (this.P300Equip.Registers[Func30Address600] as RegIMSLegacy).Response.ToArray();
                                                this.EvaluateColumns(temp, resposta2);
                                                totalTriesP600 = 0;
                                            }
                                            catch
                                            {
                                                totalTriesP600--;
                                                if (totalTriesP600 == 0)
                                                {
                                                    throw;
                                                }
                                            }
                                        }

                                    }
                                    previousindex += TamanhoRegistro;
                                }
                            }
                            catch (Exception e)
                            {
                                if (e is TimeoutException && totalTries > 0)
                                {
                                    retry = true;
                                    totalTries--;
                                }
                                else if (this.CanResumeLogDownloadHandler != null && this.CanResumeLogDownloadHandler(e))
                                {
                                    retry = true;
                                    totalTries = TIMEOUT_RETRY_COUNT;
                                }
                                else
                                {
                                    // Unlike the block loop, there is no break here: clearing
                                    // retry ends this loop, and the method goes on to the virtual
                                    // columns.
                                    this.CancelDownload();
                                    retry = false;
                                }
                            }
                        }
                    }
                }
            }
            // Only the date group and the current observation's groups are passed, matching the
            // columns that EvaluateColumns wrote.
            return this.EvaluateVirtualColumns(this._partialData, this._quantityList.Where(x => x.ObservationType == -1 || x.ObservationType == this._currentObservation), _rowsCount);
        }

        /// <summary>
        /// Decodes one record into row, with respIndex as the byte cursor starting at 3 and index
        /// as the column cursor. Groups are decoded in list order, so columns follow _quantityList
        /// order, while some bytes are skipped or revisited. Progress is reported after each group.
        /// </summary>
        private void EvaluateColumns(int row, byte[] response) {
            int index = 0;
            int respIndex = 3;
            var relevants = this._quantityList.Where(x => x.ObservationType == -1 || x.ObservationType == this._currentObservation);
            int maxbytebyrecord;
            int temp;
            foreach (var quantity in relevants) {
                short temp16;
                long temp32;
                switch (quantity.Identifier) {
                    case P300QuantityGroupType.DateTime:
                        try {
                            // GenerateDateTime decodes seven bytes, but ten are skipped.
                            this._partialData[row, index++] = DataConversionHub.DateTimeToLongHex(this.GenerateDateTime(Utils.SubArray(response, respIndex, 7)));
                            respIndex += 10;
                            // A harmonics record also carries the measurement groups' bytes after
                            // the date, and SkipUnusedQuantities steps over them. For Star wiring
                            // with 0x100 and 0x200 that is 6 + 4 + 14 = 24 bytes.
                            if (this._currentObservation == 1) {
                                respIndex += this.SkipUnusedQuantities(this._quantityList);
                            }
                            this._stepCounter++;
                        }
                        catch (Exception e) {
                            // Only out-of-range dates are logged; any other exception is dropped.
                            // Either way the date cell stays null and no step is counted, and the
                            // read still moves past the date bytes.
                            if (e is ArgumentOutOfRangeException) {
                                Console.WriteLine(string.Format("[{0}] Erro na Interpretação da data [{1}][{2}][{3}][{4}][{5}][{6}]  ", System.DateTime.Now, Utils.SubArray(response, respIndex, 6)[0], Utils.SubArray(response, respIndex, 6)[1], Utils.SubArray(response, respIndex, 6)[2], Utils.SubArray(response, respIndex, 6)[3], Utils.SubArray(response, respIndex, 6)[4], Utils.SubArray(response, respIndex, 6)[5]));
                            }
                            respIndex += 10;
                            if (this._currentObservation == 1) {
                                respIndex += this.SkipUnusedQuantities(this._quantityList);
                            }
                        }
                        break;
                    case P300QuantityGroupType.VoltageV:
                    case P300QuantityGroupType.VoltageU:
                        // Three phases, each a signed big-endian 16-bit value in tenths multiplied
                        // by TP: raw 2200 stores 220.0 with TP 1 and 22000.0 with TP 100. Cells
                        // hold the float's bits as a uint.
                        for (int i = 0; i < 3; i++) {
                            short tempint16 = BitConverter.ToInt16(Utils.SubArray(response, respIndex, 2).Reverse().ToArray(), 0);
                            temp = DataConversionHub.FloatToHex(tempint16 / 10.0f * this.TP);
                            respIndex += 2;
                            this._partialData[row, index++] = (uint)temp;
                        }
                        this._stepCounter += 3;
                        break;
                    case P300QuantityGroupType.Frequency:
                        // Bit 15 is masked off and the rest is read as hundredths: raw 0x9770
                        // leaves 0x1770, which is 6000, stored as 60.00. respIndex does not move,
                        // so RecordValidation reads the same word next.
                        temp = DataConversionHub.FloatToHex((32767 & BitConverter.ToInt16(Utils.SubArray(response, respIndex, 2).Reverse().ToArray(), 0)) / 100.0f);
                        this._partialData[row, index++] = (uint)temp;
                        this._stepCounter += 1;
                        break;
                    case P300QuantityGroupType.RecordValidation:
                        temp = 0;
                        temp16 = BitConverter.ToInt16(Utils.SubArray(response, respIndex, 2).Reverse().ToArray(), 0);
                        //16º Bit = "Phantom Register" (1ValidRecord, 0InvalidRecord)
                        if ((temp16 & 0x8000) != 0) {
                            temp = 1;
                        }
                        else {
                            temp = 0;
                        }

                        this._partialData[row, index++] = (uint)temp;
                        // Moves over the word shared with Frequency and the two bytes after it.
                        respIndex += 4;
                        this._stepCounter += 1;
                        break;
                    case P300QuantityGroupType.MaxMinVoltageV:
                    case P300QuantityGroupType.MaxMinVoltageU:
                        // Six values in tenths multiplied by TP, followed by two CRC bytes. The
                        // 14-byte span goes to checkFrameCRC, so a mismatch throws after the six
                        // cells are already written.
                        maxbytebyrecord = respIndex;
                        for (int i = 0; i < 6; i++) {
                            temp = DataConversionHub.FloatToHex(BitConverter.ToInt16(Utils.SubArray(response, respIndex, 2).Reverse().ToArray(), 0) * this.TP / 10.0f);
                            respIndex += 2;
                            this._partialData[row, index++] = (uint)temp;
                        }
                        respIndex += 2;
                        checkFrameCRC(Utils.SubArray(response, maxbytebyrecord, respIndex - maxbytebyrecord), row);
                        this._stepCounter += 6;
                        break;
                    case P300QuantityGroupType.VoltageUP300:
                        // VoltageUP300 bytes follow the THD and harmonics data when those groups
                        // exist, so the cursor jumps 8 and 170 bytes. This happens even in the
                        // measures observation, where those groups are not decoded.
                        if (this._quantityList.Where(x => x.Identifier == P300QuantityGroupType.THDVoltage).Count() > 0) {
                            respIndex += 8;
                        }
                        if (this._quantityList.Where(x => x.Identifier == P300QuantityGroupType.HarmonicsVoltage).Count() > 0) {
                            respIndex += 170;
                        }
                        for (int i = 0; i < 3; i++) {
                            // Unlike VoltageV and VoltageU, a raw reading out of range is stored
                            // as 0.0 by ConvertVolt.
                            temp = DataConversionHub.FloatToHex(this.ConvertVolt(Utils.SubArray(response, respIndex, 2).Reverse().ToArray(), this.TP));
                            respIndex += 2;
                            this._partialData[row, index++] = (uint)temp;
                        }
                        // Two trailing bytes are skipped without a CRC check.
                        respIndex += 2;
                        this._stepCounter += 3;
                        break;
                    case P300QuantityGroupType.THDVoltage:
                        // In the harmonics observation, SkipUnusedQuantities counted
                        // VoltageUP300's 8 bytes as if they came before THD. Stepping back 8 puts
                        // the cursor on THD, because those bytes lie after the harmonics data.
                        if (this._quantityList.Where(x => x.Identifier == P300QuantityGroupType.VoltageUP300).Count() > 0) {
                            respIndex -= 8;
                        }
                        maxbytebyrecord = respIndex;
                        for (int i = 0; i < 3; i++) {
                            // THD values are tenths without TP, so raw 35 stores 3.5.
                            temp = DataConversionHub.FloatToHex(BitConverter.ToInt16(Utils.SubArray(response, respIndex, 2).Reverse().ToArray(), 0) / 10.0f);
                            respIndex += 2;
                            this._partialData[row, index++] = (uint)temp;
                        }
                        respIndex += 2;
                        checkFrameCRC(Utils.SubArray(response, maxbytebyrecord, respIndex - maxbytebyrecord), row);
                        this._stepCounter += 3;
                        break;
                    case P300QuantityGroupType.HarmonicsVoltage:
                        maxbytebyrecord = respIndex;
                        // For each phase, 13 four-byte words each pack three values as decimal
                        // groups of three digits, and a 14th word gives one more. That makes 3 ×
                        // (39 + 1) = 120 columns and 3 × 14 × 4 + 2 = 170 bytes. Raw 123456789
                        // gives 12.3, 45.6 and 78.9.
                        for (int i = 0; i < 3; i++) {
                            for (int k = 0; k < 13; k++) {
                                /* OBS: esse cálculo é negligente. */
                                temp32 = BitConverter.ToInt32(Utils.SubArray(response, respIndex, 4).Reverse().ToArray(), 0);
                                this._partialData[row, index++] = (uint)DataConversionHub.FloatToHex((temp32 / 1000000L) / 10.0f);
                                this._partialData[row, index++] = (uint)DataConversionHub.FloatToHex(((temp32 / 1000) % 1000) / 10.0f);
                                this._partialData[row, index++] = (uint)DataConversionHub.FloatToHex((temp32 % 1000) / 10.0f);
                                respIndex += 4;
                            }
                            // Only the top three-digit group of the 14th word is kept.
                            temp32 = BitConverter.ToInt32(Utils.SubArray(response, respIndex, 4).Reverse().ToArray(), 0);
                            this._partialData[row, index++] = (uint)DataConversionHub.FloatToHex((temp32 / 1000000L) / 10.0f);
                            respIndex += 4;
                        }
                        respIndex += 2;
                        checkFrameCRC(Utils.SubArray(response, maxbytebyrecord, respIndex - maxbytebyrecord), row);
                        this._stepCounter += 120;
                        break;
                }
                // Reported after every group, so progress moves several times per record.
                this._downloadDataThread.ReportProgress(this._stepCounter);
            }
        }

        /// <summary>
        /// Runs only when the DownloadCompatibilityMode setting is on; otherwise no group frame is
        /// checked. The frame ends with its two CRC bytes, which are compared with the two bytes
        /// CRC.VerifyCRC writes into calculatedCrc.
        /// </summary>
        private void checkFrameCRC(byte[] frame, int row) {
            if (Settings.Default.DownloadCompatibilityMode) {
                byte[] calculatedCrc;
                calculatedCrc = new byte[2];
                CRC.VerifyCRC(frame, ref calculatedCrc);
                if (calculatedCrc[0] != frame[frame.Count() - 2] || calculatedCrc[1] != frame[frame.Count() - 1]) {
                    // The row travels with the exception, so the block loop can re-read that
                    // record on its own.
                    throw new PnPAL.Protocol.Modbus.CRCLegacyException("Invalid CRC Code.", row);
                }
            }
        }
        /// <summary>
        /// Converte tensão, retornando zero quando fora da faixa válida para o tipo de ligação.
        /// </summary>
        private float ConvertVolt(byte[] buffer, float tp) {
            // The caller has already reversed the two bytes, so BitConverter reads the big-endian
            // value on a little-endian host.
            var decValue = BitConverter.ToInt16(buffer, 0);

            // The range test uses the raw reading, while the result multiplies it by tp. With tp 1, raw 2200
            // passes and gives 220.0, and raw 500 gives 0. Wiring other than Star or Delta skips
            // both tests.
            if ((decValue < 600 || decValue > 3000) && this._wiringType == P300WiringType.Star) {
                return 0;
            }

            // Delta accepts raw values up to 5200, Star only up to 3000: with tp 1, raw 3800 gives
            // 380.0 for Delta and 0 for Star.
            if ((decValue < 600 || decValue > 5200) && this._wiringType == P300WiringType.Delta) {
                return 0;
            }

            return decValue / 10.0f * tp;
        }
        /// <summary>
        /// Calcula os dados das colunas virtuais.
        /// </summary>
        /// <param name="data">Dados de onde o cálculo será gerado.</param>
        /// <param name="quantities">Quantitativo de colunas virtuais.</param>
        /// <param name="recordCount">Número de registros no log.</param>
        /// <returns>Retorna o array com as colunas virtuais.</returns>
        private object[,] EvaluateVirtualColumns(object[,] data, IEnumerable<P300QuantityGroup> quantities, int recordCount) {
            // Virtual columns are written after every real column, starting at the real column
            // total. With Star wiring and only 0x100, the real columns are the date, three
            // VoltageV, Frequency and validation, so the average goes into column 6.
            var virtualsList = quantities.Where(x => x.VirtualColumns.Count > 0);
            int index = quantities.Sum(x => x.ColumnCount);
            foreach (var item in virtualsList) {
                // For VoltageV and VoltageU, the first phase column equals the count of columns in
                // groups with a lower StartingIndex. In the Star case above that is only the date
                // group, giving column 1, so columns 1 to 3 are averaged: 219, 221 and 220 give
                // 220.
                var tempIndex = quantities.Where(x => x.StartingIndex < item.StartingIndex).Sum(x => x.ColumnCount);
                switch (item.Identifier) {
                    case P300QuantityGroupType.VoltageU:
                    case P300QuantityGroupType.VoltageV:
                        for (int i = 0; i < recordCount; i++) {
                            data[i, index] = (uint)DataConversionHub.FloatToHex((DataConversionHub.HexToFloat(data[i, tempIndex]) + DataConversionHub.HexToFloat(data[i, tempIndex + 1]) + DataConversionHub.HexToFloat(data[i, tempIndex + 2])) / 3.0f);
                            this._stepCounter += 1;
                        }
                        index++;
                        break;
                    case P300QuantityGroupType.VoltageUP300:
                        // Columns are written in list order, so the group starts after every
                        // column of the groups before it. With Star wiring and bits 0x100, 0x200
                        // and 0x4000 set, 1 + 3 + 1 + 1 + 6 = 12 columns come first.
                        tempIndex = quantities.TakeWhile(x => x.Identifier != item.Identifier).Sum(x => x.ColumnCount);
                        for (int i = 0; i < recordCount; i++) {
                            data[i, index] = (uint)DataConversionHub.FloatToHex((DataConversionHub.HexToFloat(data[i, tempIndex]) + DataConversionHub.HexToFloat(data[i, tempIndex + 1]) + DataConversionHub.HexToFloat(data[i, tempIndex + 2])) / 3.0f);
                            this._stepCounter += 1;
                        }
                        index++;
                        break;
                    default:
                        // Only groups that GetColumnCount gives virtual columns reach this switch;
                        // any other identifier throws.
                        throw new Exception("Invalid quantity type (P300).");
                }
                this._downloadDataThread.ReportProgress(this._stepCounter);
            }
            return data;
        }

        /// <summary>
        /// The outage frame holds no year, so the year is taken from the first measures record, or
        /// from the first harmonics record when measures is empty; with both empty, an empty list
        /// is returned. Both checks switch the observation and read the device, and observation 3
        /// is set back before decoding. The frame passed in is not re-read.
        /// </summary>
        private List<P300EnergyOutage> ReadEnergyOutage(byte[] response) {
            var records = new List<P300EnergyOutage>();
            this.SetCurrentObservation(0);
            //faltas de energia não tem informação de ano no retorno, 
            //então precisa pegar o ano da primeira leitura disponível
            int year;
            // GetRecordCount can throw NullReferenceException here when the last measure record
            // cannot be read, which ends the outage read as well.
            if (GetRecordCount() > 0)
                year = GetFirstRegister().Year;
            else {
                this.SetCurrentObservation(1);
                if (GetRecordCount() > 0)
                    year = GetFirstRegister().Year;
                else {
                    this.SetCurrentObservation(3);
                    return records;
                }
            }

            this.SetCurrentObservation(3);
            var frameOutages = response.ToList();
            // Up to 20 ten-byte slots starting at byte 3: day, month, hour, minute and second of
            // the start, then the same fields for the end. Bytes 12, 5, 8, 15, 0 give 12 May
            // 08:15:00 of the borrowed year.
            for (int i = 3; i < 203; i += 10) {
                // A slot whose first byte is 0 ends the list.
                if (frameOutages[i] == 0) {
                    return records.Reverse<P300EnergyOutage>().ToList();
                }
                var outage = new DateTime(year, frameOutages[i + 1], frameOutages[i], frameOutages[i + 2], frameOutages[i + 3], frameOutages[i + 4]);
                var endOutage = new DateTime(year, frameOutages[i + 6], frameOutages[i + 5], frameOutages[i + 7], frameOutages[i + 8], frameOutages[i + 9]);
                records.Add(new P300EnergyOutage() { OutageStart = outage, OutageEnd = endOutage });
            }
            // The list is reversed, so the last slot in the frame comes first.
            return records.Reverse<P300EnergyOutage>().ToList();
        }

        /// <summary>
        /// A worker exception cancels the download. DownloadFinished is raised only when a handler
        /// exists and the run was not cancelled; otherwise DownloadCancelled is raised if the flag
        /// is set. A run that ends normally with no DownloadFinished handler raises nothing and
        /// leaves IsDownloadFinished false.
        /// </summary>
        private void _downloadDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                this.CancelDownload();
            }
            if (this.DownloadFinished != null && !this.IsDownloadCancelled) {
                this.IsDownloadFinished = true;
                this.DownloadFinished(this, new DownloadFinishedEventArgs(e.Result as List<ObservationBase>, null));
            }
            else {
                if (this.DownloadCancelled != null && this.IsDownloadCancelled) {
                    this.DownloadCancelled(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns one 64-bit column id per column of the current observation, real columns first
        /// and virtual ones after, in the same order that RunDownload fills them.
        /// </summary>
        private ulong[] CreateRawHeaders() {
            uint[,] headers;
            ulong[] rawHeaders;
            if (this._currentObservation != 3) {
                var relevants = this._quantityList.Where(x => x.ObservationType == -1 || x.ObservationType == this._currentObservation);
                headers = new uint[relevants.Sum(x => x.ColumnCount) + relevants.Select(x => x.VirtualColumns.Count()).Sum(), 2];
                // The header table is read as text with one id per line: an integer key, a comma,
                // and a hex value whose first two characters are dropped before it is parsed in
                // base 16. Lines starting with INDEX are skipped, and a repeated key makes
                // Dictionary.Add throw.
                var csvReader = new StreamReader(Utils.LoadXMLFile.GetStream(this.Equipment.GetCapabilityFullPath(EquipmentCapability.DatalogHeaders)), true);
                var columnList = new Dictionary<int, ulong>();
                while (!csvReader.EndOfStream) {
                    var line = csvReader.ReadLine();
                    if (!line.StartsWith("INDEX")) {
                        var values = line.Split(",".ToCharArray());
                        if (values.Length > 0) {
                            columnList.Add(Int32.Parse(values[0]), (ulong)Convert.ToInt64(values[1].Substring(2), 16));
                        }
                    }
                }
                csvReader.Close();
                int current = 0;
                for (int i = 0; i < relevants.Count(); i++) {
                    P300QuantityGroup quantity = relevants.ElementAt(i);
                    for (int j = 0; j < quantity.ColumnCount; j++) {
                        // Keys are StartingIndex + j: VoltageV, starting at 1, takes ids 1, 2 and
                        // 3, and HarmonicsVoltage, starting at 67, takes 67 to 186. A key absent
                        // from the table throws KeyNotFoundException.
                        headers[current, 0] = (uint)columnList[quantity.StartingIndex + j];
                        headers[current, 1] = (uint)(columnList[quantity.StartingIndex + j] >> 32);
                        current++;
                    }
                }
                for (int i = 0; i < relevants.Count(); i++) {
                    P300QuantityGroup quantity = relevants.ElementAt(i);
                    if (quantity.VirtualColumns != null) {
                        for (int j = 0; j < quantity.VirtualColumns.Count(); j++) {
                            // Virtual columns use the ids listed in VirtualColumns, such as 4 for
                            // VoltageV and 14 for VoltageU.
                            headers[current, 0] = (uint)columnList[quantity.VirtualColumns[j]];
                            headers[current, 1] = (uint)(columnList[quantity.VirtualColumns[j]] >> 32);
                            current++;
                        }
                    }
                }
            }
            else {
                // Valores hardcoded devido a não inclusão da área de faltas de energia na tabela .CSV padrão.
                headers = new uint[5, 2];
                // Five ids, one for each cell that RunDownload writes per outage row.
                ulong[] hardHeaders = new ulong[5] { 138010119265, 30635936882, 30636461152, 142305578088, 570643286 };
                for (int i = 0; i < 5; i++) {
                    // Each id is split into its low and high 32-bit halves and joined again below,
                    // which gives back the same value.
                    headers[i, 0] = (uint)hardHeaders[i];
                    headers[i, 1] = (uint)(hardHeaders[i] >> 32);
                }
            }
            // headers.Length counts both halves, so halving it gives the row count.
            rawHeaders = new ulong[headers.Length / 2];
            for (int i = 0; i < rawHeaders.Length; i++)
                rawHeaders[i] = ((ulong)headers[i, 1] << 32) + headers[i, 0];
            return rawHeaders;
        }

        /// <summary>
        /// The bytes are second, minute, hour, day, month, year modulo 100 past 2000, and a count
        /// of quarter seconds: 30, 15, 9, 4, 7, 22, 2 give 2022-07-04 09:15:30.500. Invalid fields,
        /// including a last byte over 3, throw ArgumentOutOfRangeException, which EvaluateColumns
        /// catches.
        /// </summary>
        private DateTime GenerateDateTime(byte[] dateTimeValues) {
            int second = dateTimeValues.ElementAt(0);
            int minute = dateTimeValues.ElementAt(1);
            int hour = dateTimeValues.ElementAt(2);
            int day = dateTimeValues.ElementAt(3);
            int month = dateTimeValues.ElementAt(4);
            int year = dateTimeValues.ElementAt(5) % 100 + 2000;
            int msec = dateTimeValues.ElementAt(6) * 250;
            return new DateTime(year, month, day, hour, minute, second, msec);
        }

        /// <summary>
        /// Adds up the byte widths that the measure groups occupy inside a harmonics record:
        /// voltage 6, frequency 4 (covering the word shared with validation), max/min 14 and
        /// VoltageUP300 8. DateTime and RecordValidation have no case, so they add nothing.
        /// </summary>
        private int SkipUnusedQuantities(List<P300QuantityGroup> list) {
            var temp = list.Where(x => x.ObservationType == -1 || x.ObservationType == 0);
            int bytes = 0;
            foreach (var quantity in temp) {
                switch (quantity.Identifier) {
                    case P300QuantityGroupType.VoltageV:
                    case P300QuantityGroupType.VoltageU:
                        bytes += 3 * 2;
                        break;
                    case P300QuantityGroupType.Frequency:
                        bytes += 2 * 2;
                        break;
                    case P300QuantityGroupType.MaxMinVoltageV:
                    case P300QuantityGroupType.MaxMinVoltageU:
                        bytes += 6 * 2 + 2;
                        break;
                    case P300QuantityGroupType.VoltageUP300:
                        bytes += 4 * 2;
                        break;
                }
            }
            return bytes;
        }

        #endregion

    }
}
