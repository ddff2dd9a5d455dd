/*
 * Polls a Meter for its visible groups and publishes the results. StartTimer creates a
 * DispatcherTimer whose ticks call UpdateOnce unless a read is in progress. UpdateOnce runs
 * ThreadedUpdate on a new thread, which holds the Grupos lock and the static MonitoringLock while
 * UpdateAllGroups reads every group; it then raises RealDataAvailable with data built by
 * ComposeData. ComposeData maps each Grandeza to a header code through the Modbus header list
 * loaded once in the constructor. StopTimer takes the Grupos lock, so it waits for a running read
 * to finish.
 */
namespace DorroVik.Instantanea
{
    using Core;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using PnPAL;
    using DorroVik.Data;
    using DorroVik.StatusServices;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// CurrentTime is when the read began, and Data maps each header code to its block's
    /// StartBinding and the quantity's hex value.
    /// </summary>
    public class RealTimeDataReadEventArgs : EventArgs
    {
        public DateTime CurrentTime { get; private set; }
        public Dictionary<string, Tuple<string, object>> Data { get; private set; }

        public RealTimeDataReadEventArgs(DateTime currentTime, Dictionary<string, Tuple<string, object>> dic)
        {
            this.CurrentTime = currentTime;
            this.Data = dic;
        }
    }


    [Obfuscation(Feature = "renaming")]
    public class RealTimeHandler
    {
        /// <summary>
        /// Because this lock is static, device reads from every RealTimeHandler instance are
        /// serialized against one another, not only the reads of a single handler.
        /// </summary>
        internal static object MonitoringLock = new object();
        private const string PORT_CLOSED = "THE PORT IS CLOSED.";
        #region Properties


        /// <summary>
        /// Device currently associated with this handler
        /// </summary>
        public Meter Equipamento { get; set; }

        /// <summary>
        /// Visible Grupos inside RealTime window
        /// </summary>
        public ObservableCollection<Grupo> Grupos { get; set; }

        /// <summary>
        /// All groups that are available to the user to select
        /// </summary>
        public List<Grupo> AvailableGroups { get; set; }

        /// <summary>
        /// Timer Thread
        /// </summary>
        private DispatcherTimer Timer;

        /// <summary>
        /// Timer Interval in ms
        /// </summary>
        public List<Intervalo> Intervalos { get; set; }

        public bool IsRunning { get; set; }
        /// <summary>
        /// The worker thread sets this around each read, and a timer tick that finds it true starts
        /// no new read.
        /// </summary>
        public bool IsDownloading { get; private set; }
        public int CurrentInterval { get; private set; }

        /// <summary>
        /// List of all RealTimeIds registers
        /// each time data is received in RealTimeUpdate, iterates over the groups and update its value
        /// Note : RealTime only supports measures addresses.
        /// </summary>

        private List<ValueHeaderUser> ModbusHeaders = new List<ValueHeaderUser>();

        #endregion

        public event RealTimeDataReadEventHandler RealDataAvailable;
        public event EventHandler TimerTick;

        #region Basic Functions
        public RealTimeHandler(Meter e) : this(e, new List<Grupo>())
        {
        }

        /// <summary>
        /// The header list is built only when the meter declares the ModbusHeaders capability.
        /// Otherwise it stays empty, GetHeaderCode finds nothing, and every RealDataAvailable
        /// payload is empty.
        /// </summary>
        public RealTimeHandler(Meter e, List<Grupo> available)
        {
            Equipamento = e;
            Grupos = new ObservableCollection<Grupo>();
            AvailableGroups = available;

            // Pre-calculate the modbus addresses
            if (e.HasCapability(DefEquipamentos.EquipmentCapability.ModbusHeaders))
            {
                var eq = Utils.LoadXMLFile.GetDeserializedXML(e.GetCapabilityFullPath(DefEquipamentos.EquipmentCapability.ModbusHeaders), typeof(EquipDef)) as EquipDef;
                // Only headers that have a register are kept, so GetHeaderCode can dereference
                // ModbusRegister without a null check. Offsets in GetHeaderCode count positions in
                // this filtered list, so its order matters.
                ModbusHeaders = eq.Headers.Values.Where(x => x.ModbusRegister != null).ToList();
            }
        }

        /// <summary>
        /// Updates values on all visible groups
        /// </summary>
        /// <returns>
        /// True for success, false for failure.
        /// </returns>
        public bool UpdateAllGroups()
        {
            foreach (Grupo g in Grupos)
                try
                {
                    // A group with UseInfoFromGroup reuses data. It finds the visible group with
                    // that _name, takes the StartBinding of that group's first block, and passes
                    // the meter's register Stream under that key to UpdateGroup. If no visible
                    // group has that name, First throws and the exception falls into the catch
                    // below.
                    if (g.UseInfoFromGroup != null)
                        g.UpdateGroup(Equipamento, Equipamento.Registers[Grupos.First(x => x._name == g.UseInfoFromGroup).Bloco.First().StartBinding].Stream);
                    else
                        g.UpdateGroup(Equipamento);

                    Utils.ClearStatus();
                }
                catch (Exception e)
                {
                    // For device and timeout failures, a ModbusException is coded as a Modbus
                    // error and any other exception as a read timeout, then shown through
                    // Utils.ShowErrorModbus.
                    if (e is PnPALException || e is TimeoutException)
                    {
                        ErrorCodes.Error error = (e is PnPAL.Protocol.Modbus.ModbusException ? ErrorCodes.Error.Modbus : ErrorCodes.Error.ReadTimeout);
                        ErrorCodes.Modules module = ErrorCodes.Modules.Online;
                        ErrorCodes.Operations operation = ErrorCodes.Operations.ReadFromEquip;
                        ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;

                        ErrorStatus errorStatus = new ErrorStatus();
                        errorStatus.ErrorCode = ErrorStatus.GetErrorCode(module, operation, error, severity);
                        Utils.ShowErrorModbus(e, errorStatus);
                    }
                    else if (e is NullReferenceException || e is IOException)
                    {
                        StatusHandler.Default.Status = new ErrorStatus()
                        {
                            Title = "ERROR_NullReference",
                            Description = "MENSAGEM_NullReference",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            InnerException = e,
                            ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                    // Excpetion de port is cClosed is by Design
                    else if (e is System.InvalidOperationException && e.Message.ToUpper() == PORT_CLOSED)
                    {
                        // A port-closed InvalidOperationException gets its own status, while
                        // exceptions that match none of these branches are caught and dropped with
                        // no status.
                        StatusHandler.Default.Status = new ErrorStatus()
                        {
                            Title = "ERROR_PortClosed",
                            Description = "MENSAGEM_PortClosed",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            InnerException = e,
                            ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Online, ErrorCodes.Operations.ReadFromEquip, ErrorCodes.Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                }

            return true;
        }
        #endregion

        #region Timer Update and Start

        /// <summary>
        /// Runs on the thread started by UpdateOnce. The input is the caller's UI culture, copied
        /// so that localized text built here matches the UI thread.
        /// </summary>
        internal void ThreadedUpdate(object input)
        {
            // Set threads to use the same culture info as that of the parent thread
            Thread.CurrentThread.CurrentUICulture = input as CultureInfo;

            // The Grupos lock serializes overlapping ThreadedUpdate calls on this handler and
            // makes StopTimer wait for a read that is in progress.
            lock (Grupos)
            {
                DateTime now = DateTime.Now;
                IsDownloading = true;

                lock (MonitoringLock)
                {
                    try
                    {
                        // An exception from ComposeData, such as Add on a duplicate header code,
                        // or from a subscriber is absorbed by the empty catch, and no event
                        // completes for that pass.
                        bool success = UpdateAllGroups();
                        if (RealDataAvailable != null)
                            RealDataAvailable(this, new RealTimeDataReadEventArgs(now, ComposeData(Grupos, success)));
                    }
                    catch { }
                }

                IsDownloading = false;
            }
        }
        
        /// <summary>
        /// Walks every block of every visible group. The counter i restarts at 0 for each block, so
        /// the n-th Grandeza of a block is looked up n positions after the header of the block's
        /// StartBinding. Quantities with no matching header are left out, and when update is false
        /// each quantity's default hex is sent.
        /// </summary>
        private Dictionary<string, Tuple<string, object>> ComposeData(ObservableCollection<Grupo> gps, bool update)
        {
            Dictionary<string, Tuple<string, object>> result = new Dictionary<string, Tuple<string, object>>();
            foreach (var g in gps)
            {
                foreach (Bloco bloco in g.Bloco)
                {
                    int i = 0;

                    foreach (Grandeza gran in bloco.Grandeza)
                    {
                        string headerCode = GetHeaderCode(bloco.StartBinding, i++);
                        if (!string.IsNullOrEmpty(headerCode))
                        {
                            result.Add(headerCode, new Tuple<string, object>(bloco.StartBinding, update ? gran.ValueAsHex : gran.DefaultValueAsHex));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the first header whose register is named startbinding and steps offset positions
        /// forward. It returns null if that name is absent or the position is past the end. For
        /// example, a start at index 4 with offset 2 lands on index 6; the method then returns the
        /// Code of the first header with that register name, so when register names repeat, the
        /// earliest header wins.
        /// </summary>
        private string GetHeaderCode(string startbinding, int offset)
        {
            var start = ModbusHeaders.FirstOrDefault(x => x.ModbusRegister.RegisterName == startbinding);
            if (start != null)
            {
                var atOffset = ModbusHeaders.ElementAtOrDefault(ModbusHeaders.IndexOf(start) + offset);
                if (atOffset != null)
                {
                    var theHeader = ModbusHeaders.FirstOrDefault(y => y.ModbusRegister.RegisterName == atOffset.ModbusRegister.RegisterName);
                    if (theHeader != null)
                        return theHeader.Code;
                }
            }
            return null;
        }

        internal void UpdateOnce()
        {
            Thread updateThread = new Thread(new ParameterizedThreadStart(ThreadedUpdate)) { Name = "Online Timer Thread" };
            updateThread.Start(CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Ticks run at SystemIdle priority on the calling thread's dispatcher. A tick starts a
        /// read only when none is flagged as running, but TimerTick fires on every tick. For
        /// example, msInterval 500 gives a TimeSpan of 0.5 s.
        /// </summary>
        public void StartTimer(int msInterval)
        {
            IsDownloading = false;
            Timer = new DispatcherTimer(DispatcherPriority.SystemIdle);
            Timer.Interval = new TimeSpan(0, 0, 0, 0, msInterval);
            Timer.Tick += (src, ev) =>
            {
                if (!IsDownloading)
                    UpdateOnce();

                TimerTick?.Invoke(this, ev);
            };

            CurrentInterval = msInterval;
            Timer.Start();
            IsRunning = true;
        }

        /// <summary>
        /// StartTimer must have run first, because it creates Timer. Taking the Grupos lock makes
        /// this method wait until an in-progress read finishes.
        /// </summary>
        public void StopTimer()
        {
            lock (Grupos)
            {
                Timer.Stop();
                IsRunning = false;
            }
        }

        /// <summary>
        /// Get all intervals that are known to be usefull in the realtime monitoring
        /// </summary>
        public List<Intervalo> LoadPossibleIntervals()
        {
            return Intervalos;
        }
        #endregion
    }
}
