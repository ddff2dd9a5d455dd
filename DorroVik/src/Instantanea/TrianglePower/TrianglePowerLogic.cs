/*
 * Polls a meter for the power values of the selected Powers and keeps their PowerValue objects
 * current. StartTimer runs a DispatcherTimer whose ticks start a worker thread for ThreadedUpdate,
 * which takes two locks before UpdateAllGroups reads the registers in one batch, copies them back
 * and derives missing apparent power. SelectMode chooses which Powers are polled and raises
 * SelectedModeChanged, and read errors become status messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorroVik.Core;
using System.Windows.Threading;
using DorroVik.StatusServices;
using PnPAL.Protocol;
using PnPAL;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using Error = DorroVik.StatusServices.ErrorCodes.Error;
using Modules = DorroVik.StatusServices.ErrorCodes.Modules;
using Operations = DorroVik.StatusServices.ErrorCodes.Operations;

namespace DorroVik.Instantanea.TrianglePower
{
    [Obfuscation(Feature = "renaming")]
    public class TrianglePowerLogic
    {
        private DispatcherTimer _timer;
        /// <summary>
        /// Set by the first failed read and not reset here, so from then on each successful read
        /// clears the status.
        /// </summary>
        private bool _errorHandled;

        internal DorroVik.Core.Meter Equipment { get; private set; }

        public event EventHandler TimerTick;

        /// <summary>
        /// Null until SelectMode runs, and ThreadedUpdate locks on it, so a mode must be selected
        /// before the timer's first update.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public List<Power> SelectedPowers { get; set; }
        public List<Power> AllPowers { get; set; }
        public MODE_TRIANGLE_POWER SelectedMode { get; set; }

        public TrianglePowerLogic(List<Power> list, DorroVik.Core.Meter currentEquipment)
        {
            this.AllPowers = list;
            this.Equipment = currentEquipment;
            this.HasInitialized = false;
        }

        [Obfuscation(Feature = "renaming")]
        public event EventHandler SelectedModeChanged;
        public bool IsRunning { get; set; }
        public Boolean IsDownloading { get; private set; }
        /// <summary>
        /// Becomes true after the first read that completes without throwing.
        /// </summary>
        public bool HasInitialized;

        /// <summary>
        /// Ladder selects all powers. PerPhase, or any other mode, leaves SelectedPowers empty here.
        /// SelectedModeChanged is raised in every case.
        /// </summary>
        public void SelectMode(MODE_TRIANGLE_POWER mode)
        {
            // A new list is built on every call, so Ladder holds the same Power objects as
            // AllPowers but not the same list.
            this.SelectedPowers = new List<Power>();

            if (mode == MODE_TRIANGLE_POWER.Ladder)
            {
                foreach (Power _pw in this.AllPowers)
                {
                    lock (this.SelectedPowers)
                    {
                        this.SelectedPowers.Add(_pw);
                    }
                }
            }
            else if (mode == MODE_TRIANGLE_POWER.PerPhase)
            {
                lock (this.SelectedPowers)
                {
                    this.SelectedPowers.Clear();
                }
            } 

            this.SelectedMode = mode;
            this.SelectMode();
        }

        public void SelectMode()
        {
            this.SelectedModeChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Only values whose RegisterName exists in the meter are invalidated and read, all in one
        /// LoadRegisters call; values are copied back only after that call returns.
        /// </summary>
        private void UpdateAllGroups()
        {
            try
            {
                List<RegisterBase> registersList = new List<RegisterBase>();

                foreach (Power _pw in this.SelectedPowers)
                {
                    foreach (PowerValue _pwValue in _pw.Values)
                    {
                        if (this.Equipment.Registers.ContainsKey(_pwValue.RegisterName))
                        {
                            this.Equipment.Registers[_pwValue.RegisterName].Invalidate();
                            registersList.Add(this.Equipment.Registers[_pwValue.RegisterName]);
                        }
                    }
                }

                this.Equipment.Protocol.LoadRegisters(registersList);

                foreach (Power _pw in this.SelectedPowers)
                {
                    foreach (PowerValue _pwValue in _pw.Values)
                    {
                        if (this.Equipment.Registers.ContainsKey(_pwValue.RegisterName))
                        {
                            _pwValue.Value = this.Equipment.Registers[_pwValue.RegisterName].Value;
                        }
                    }
                }

                #region Instantaneo Aparente

                // Aggregate throws on an empty sequence, hence the Count check; it joins every
                // Power's Values into one list so same-phase entries can be found.
                if (this.SelectedPowers.Count > 0)
                {
                    // Made all values in list of lists in order to concat enumerables
                    List<PowerValue> allPv = this.SelectedPowers
                        .Select(x => x.Values)                          //Gets all PowerValues for each Power
                        .Aggregate((a, b) => a.Concat(b).ToList());     //Concats all the enumerables into one

                    foreach (PowerValue _pwValue in allPv)
                    {
                        // Apparent power without its own register is computed as sqrt(P² + Q²)
                        // from the same phase and stored back as hex, e.g. P=3, Q=4 gives 5. If
                        // the phase lacks either value, First throws and the pass ends in the
                        // catch.
                        if (this.Equipment.Registers.ContainsKey(_pwValue.RegisterName) == false && _pwValue.PowerType == PowerType.Apparent)
                        {
                            var phase = _pwValue.PowerPhase;
                            PowerValue pa = allPv.First(x => x.PowerPhase == phase && x.PowerType == PowerType.Active);
                            PowerValue pr = allPv.First(x => x.PowerPhase == phase && x.PowerType == PowerType.Reactive);

                            float a = DataConversionHub.HexToFloat(pa.Value);
                            float r = DataConversionHub.HexToFloat(pr.Value);
                            _pwValue.Value = DataConversionHub.FloatToHex((float)Math.Sqrt((a * a) + (r * r)));
                        }
                    }
                }

                #endregion

                this.HasInitialized = true;

                if (_errorHandled)
                    Utils.ClearStatus();
            }
            catch (Exception ex)
            {
                _errorHandled = true;

                if (ex is PnPALException || ex is TimeoutException)
                {
                    // ModbusException maps to a Modbus protocol error; any other PnPAL or timeout
                    // failure maps to a generic protocol failure.
                    Error error = (ex is ModbusException) ? Error.ModbusProtocolError : Error.ProtocolFailure;

                    ErrorStatus status = new ErrorStatus()
                    {
                        ErrorCode = ErrorStatus.GetErrorCode(
                            Modules.Online,
                            Operations.ReadFromEquip,
                            error,
                            ErrorStatus.ErrorSeverity.Expected)
                    };

                    Utils.ShowErrorModbus(ex, status);
                }
                else if (ex is NullReferenceException || ex is System.IO.IOException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = (LocalizedString)"ERROR_NullReference",
                        Description = (LocalizedString)"MENSAGEM_NullReference",

                        // Explicit information
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                            Modules.Online,
                            Operations.ReadFromEquip,
                            Error.NullReference,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                else if(ex is InvalidOperationException && ex.Message.ToUpper() == PORT_CLOSED)
                {
                    // Matched by upper-casing the exception message and comparing it with
                    // PORT_CLOSED.
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = (LocalizedString)"ERROR_PortClosed",
                        Description = (LocalizedString)"MENSAGEM_PortClosed",

                        // Explicit information
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                            Modules.Online,
                            Operations.ReadFromEquip,
                            Error.NullReference,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                else
                {
                    // Any other exception reuses the null-reference title and description.
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = (LocalizedString)"ERROR_NullReference",
                        Description = (LocalizedString)"MENSAGEM_NullReference",

                        // Explicit information
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                            Modules.Online,
                            Operations.ReadFromEquip,
                            Error.NullReference,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }
            }
        }

        internal void UpdateGroup(Power o)
        {
            o.UpdateTargets(this.Equipment);
        }

        internal void ThreadedUpdate(object input)
        {
            // IsDownloading is true while both locks are held; since UpdateAllGroups handles its
            // own exceptions, it is set back to false after a failed read too.
            lock (this.SelectedPowers)
            {
                this.IsDownloading = true;

                lock (RealTimeHandler.MonitoringLock)
                {
                    this.UpdateAllGroups();
                }

                this.IsDownloading = false;
            }
        }

        internal void StartTimer(int msInterval)
        {
            this.IsDownloading = false;
            // SystemIdle priority lets ticks run only when the dispatcher has nothing more urgent.
            this._timer = new DispatcherTimer(DispatcherPriority.SystemIdle);
            this._timer.Interval = new TimeSpan(0, 0, 0, 0, msInterval);
            this._timer.Tick += (src, ev) =>
            {
                // A worker starts only if the previous one is not still marked as downloading,
                // while TimerTick is raised on every tick either way.
                if (!this.IsDownloading)
                {
                    Thread v = new Thread(new ParameterizedThreadStart(this.ThreadedUpdate));
                    v.Name = "Online Timer Thread";
                    v.Start();
                }

                this.TimerTick?.Invoke(this, ev);
            };

            this._timer.Start();
            this.IsRunning = true;
        }
        internal void StopTimer()
        {
            this._timer.Stop();
            this.IsRunning = false;
        }
        /// <summary>
        /// The chart calls this for each value group; Cos and any other type throw.
        /// </summary>
        internal static string GetUnit(PowerType powerType)
        {
            switch (powerType)
            {
                case PowerType.Apparent:
                    return "VA";
                case PowerType.Active:
                    return "W";
                case PowerType.Reactive:
                    return "VAr";
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Upper case because it is compared with the upper-cased exception message.
        /// </summary>
        private const string PORT_CLOSED = "THE PORT IS CLOSED.";
    }
}
