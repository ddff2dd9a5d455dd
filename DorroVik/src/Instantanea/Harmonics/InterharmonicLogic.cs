/*
 * Polls a meter for interharmonic readings on a timer and keeps the set of harmonic orders the
 * views should show. On each DispatcherTimer tick, unless a download is still in progress, a
 * worker thread starts. That thread reads every active phase, either in one combined register load
 * or phase by phase, and reports read failures to the status bar instead of throwing. MinHarmonic
 * and MaxHarmonic bound which orders are accepted, and they map each order to its register offset
 * inside a phase block. Validated orders are kept in _orders, and SetVisibleHarmonics hands an
 * order list to every phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Threading;

using DorroVik.Core;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using static DorroVik.StatusServices.ErrorStatus;

using PnPAL.Protocol.Modbus;
using PnPAL.Register;

namespace DorroVik.Instantanea.Harmonics
{
    public class InterharmonicLogic
    {
        private DispatcherTimer _timer;
        private Meter _equipment;
        private bool _errorHandled;
        private const string PORT_CLOSED = "THE PORT IS CLOSED.";

        #region Harmonic logic

        private List<int> _orders = new List<int>();
        private bool _showTID = true;
        public bool ShowTID
        {
            get { return _showTID; }
            set
            {
                _showTID = value;
                SetOrders(_orders);
            }
        }

        public bool ReadInOneBlock { get; private set; }
        public bool IsRunning { get; set; }
        public bool IsDownloading { get; private set; }
        public List<InterharmonicsPlot> InterharmonicBlocks { get; private set; }
        public List<InterharmonicsPhase> ActiveBlocks { get; set; }
        public int MaxHarmonic { get; set; }
        public int MinHarmonic { get; set; }
        public int ActualMaxValue { get; set; }
        public int ActualMinValue { get; set; }

        public List<int> _originalOrders = new List<int>();

        public InterharmonicLogic(List<InterharmonicsPlot> harms, Meter equip, bool readInOneBlock)
        {
            this._equipment = equip;
            this.InterharmonicBlocks = harms;
            // The phase lists of all plots are flattened into one list, so every phase of every
            // plot is polled. Aggregate without a seed throws InvalidOperationException when harms
            // is empty.
            this.ActiveBlocks = harms.Select(x => x.InterharmonicsPhaseList).
                Aggregate((a, b) => a.ToList().Concat(b.ToList()).ToList());
            this.ReadInOneBlock = readInOneBlock;
        }

        public event EventHandler TimerTick;

        /// <summary>
        /// Read failures are shown in the status bar and swallowed, so the next tick still polls.
        /// </summary>
        private void UpdateAllGroups()
        {
            try
            {
                if (ReadInOneBlock)
                    UpdateGroupsAtOnce(ActiveBlocks);
                else
                {
                    ActiveBlocks.ForEach(o => UpdateGroup(o));
                }
                // Once any read has failed, every later successful poll clears the status bar.
                if (_errorHandled)
                    Utils.ClearStatus();
            }
            catch (Exception e)
            {
                _errorHandled = true;
                if (e is PnPAL.PnPALException || e is TimeoutException)
                {
                    // ModbusException is tested inside the PnPAL branch, so Modbus failures get
                    // their own error code and other PnPAL or timeout failures get the default
                    // one.
                    Error error = e is ModbusException ? Error.ModbusAppRelatedException : Error.PnPALDefaultError;
                    ErrorStatus errorstatus = new ErrorStatus();
                    errorstatus.ErrorCode = ErrorStatus.GetErrorCode(Modules.Online, Operations.ReadFromEquip, error, ErrorStatus.ErrorSeverity.Expected);
                    Utils.ShowErrorModbus(e, errorstatus);
                }
                else if(e is NullReferenceException || e is System.IO.IOException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_NullReference",
                        Description = "MENSAGEM_NullReference",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = e,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.Online, Operations.ReadFromEquip, Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                else if (e is InvalidOperationException && e.Message.ToUpper() == PORT_CLOSED)
                {
                    // This branch is chosen only by the message text, compared in upper case
                    // against PORT_CLOSED. It reuses the NullReference error code.
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_PortClosed",
                        Description = "MENSAGEM_PortClosed",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = e,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.Online, Operations.ReadFromEquip, Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                else
                {
                    // Any other exception is reported as a status, since nothing handles it on the worker thread.
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = e.GetType().Name,
                        Description = e.Message,
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = e
                    };
                }
            }
        }

        private void UpdateGroupsAtOnce(List<InterharmonicsPhase> ActiveBlocks)
        {
            // One list gathers each phase's TID register, when the phase has a TID address, and
            // its block of Length registers from StartingAddress, so all of them go out in a
            // single load.
            var Regs = new List<RegisterBase>();
            foreach (InterharmonicsPhase p in ActiveBlocks)
            {
                if (!string.IsNullOrEmpty(p.TIDAddress))
                    Regs.Add(_equipment.Registers[p.TIDAddress]);
                Regs.AddRange(_equipment.Protocol.GetRegisters(p.StartingAddress, p.Length));
            }
            Regs.ForEach(x => x.Invalidate());

            // Phases are updated only when the combined load reports success. On false, the
            // previous values stay in place and no error is raised here.
            if (_equipment.Protocol.LoadRegisters(Regs))
                ActiveBlocks.ForEach(b => b.UpdateTargets(_equipment, MinHarmonic));
        }

        internal void UpdateGroup(InterharmonicsPhase o)
        {
            o.UpdateTargets(_equipment, MinHarmonic);
        }

        internal void ThreadedUpdate(object input)
        {
            // IsDownloading stays true for the whole read, which makes timer ticks skip starting
            // another thread. The lock on ActiveBlocks and the shared monitoring lock keep reads
            // from overlapping with other holders of those locks.
            lock (ActiveBlocks)
            {
                IsDownloading = true;

                lock (RealTimeHandler.MonitoringLock)
                    UpdateAllGroups();
                IsDownloading = false;
            }
        }

        internal void StartTimer(int msInterval)
        {
            IsDownloading = false;

            // Ticks are queued at the lowest dispatcher priority, so they wait behind pending UI
            // work. The interval is given in milliseconds.
            _timer = new DispatcherTimer(DispatcherPriority.SystemIdle);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, msInterval);
            _timer.Tick += (src, ev) =>
            {
                if (!IsDownloading)
                {
                    Thread _thread = new Thread(ThreadedUpdate);
                    _thread.Name = "Online Timer Thread";
                    _thread.Start();
                }

                // TimerTick is raised on every tick, even when no new read was started, so
                // listeners see the values of the last completed read.
                if (TimerTick != null)
                    TimerTick(this, ev);
            };
            _timer.Start();

            IsRunning = true;
        }

        internal void StopTimer()
        {
            // StartTimer must have run first, because _timer is only created there.
            _timer.Stop();

            IsRunning = false;
        }

        internal void SetVisibleHarmonics(List<int> _orders)
        {
            // Every phase is given the same list instance, so a later change to that list shows in
            // all of them.
            ActiveBlocks.ForEach(phase => phase.AvailableOrders = _orders);
        }

        internal List<int> GetVisibleHarmonics()
        {
            if (ActiveBlocks == null || ActiveBlocks.Count == 0)
                return new List<int>();
            // The first phase stands for all of them, since SetVisibleHarmonics gives every phase
            // the same list.
            return ActiveBlocks[0].AvailableOrders;
        }

        internal void SetMaxMinimum(string StandardText)
        {
            // Only the first and last numbers count: "2-50" gives 2 and 50, and "2,3,5-50" also
            // gives 2 and 50. A non-numeric part makes Int32.Parse throw FormatException.
            List<string> NumberRange = StandardText.Split(new char[]{'-',','}).ToList();
            MinHarmonic = Int32.Parse(NumberRange.First());
            MaxHarmonic = Int32.Parse(NumberRange.Last());
        }

        internal List<int> ValidateHarmonicsRange(string harmonics)
        {
            // Parsed orders outside the bounds are dropped. For example, with bounds 2 to 50, a
            // parsed range of 1 to 5 keeps 2 to 5, making ActualMinValue 2 and ActualMaxValue 5. A
            // null result means no valid order was left.
            List<int> range = Utils.SelectRange(harmonics);
            if (range != null)
            {
                range = range.Where(x => ValidateOrder(x)).ToList();
                if (range.Count > 0)
                {
                    ActualMaxValue = range.Max();
                    ActualMinValue = range.Min();
                    SetOrders(range);
                    return range;
                }
            }
            return null;
        }

        internal bool ValidateOrder(int _order)
        {
            // An order must lie within MinHarmonic to MaxHarmonic inclusive. It must also appear
            // in _originalOrders, unless that list is empty.
            return _order >= MinHarmonic && _order <= MaxHarmonic && (_originalOrders.Contains(_order) || _originalOrders.Count == 0);
        }

        internal List<int> GetEvenHarmonics()
        {
            return _orders.Where(x => x.IsEven()).OrderBy(x => x).ToList();
        }

        internal List<int> GetOddHarmonics()
        {
            return _orders.Where(x => !x.IsEven()).OrderBy(x => x).ToList();
        }

        internal List<int> GetAllHarmonics()
        {
            return _orders.OrderBy(x => x).ToList();
        }

        internal void SetOrders(List<int> values)
        {
            _orders = values;
        }

        internal string NormalizedTextOrders()
        {
            // Gives the min-max text, for example "2-50", in the form that SetMaxMinimum parses
            // back.
            return MinHarmonic.ToString() + "-" + MaxHarmonic.ToString();
        }

        internal bool ExistParity()
        {
            // Returns true only when the current orders mix even and odd values, for example 2 and
            // 3, but not 2 and 4.
            return GetEvenHarmonics().Count > 0 && GetOddHarmonics().Count > 0;

        }

        #endregion

        internal string GetEquipmentString()
        {
            return _equipment.EquipmentData.PrettyName;
        }
    }
}
