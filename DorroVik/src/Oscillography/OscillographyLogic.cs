/*
 * Drives periodic oscillography downloads from a meter. The constructor turns the configured axes
 * into the list of enabled quantities. A dispatcher timer then starts a worker thread on each tick
 * unless a download is still running. The worker holds ActiveBlocks and the shared monitoring
 * lock, reads every active block in order, and marks only the first one as leading. Communication,
 * I/O and port errors are shown as a status instead of escaping the thread, and the status is
 * cleared after the next successful pass.
 */
using PnPAL;
using PnPAL.Protocol.Modbus;
using DorroVik.Core;
using DorroVik.Instantanea;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace DorroVik.Oscillography
{
    [Obfuscation(Feature = "renaming")]
    public class OscillographyLogic : INotifyPropertyChanged
    {
        /// <summary>
        /// Created only in StartTimer, so StopTimer must not be called before StartTimer.
        /// </summary>
        private DispatcherTimer _timer;
        private Meter _equipment;

        /// <summary>
        /// Set by any caught exception so that a later successful pass clears the shown status.
        /// </summary>
        private bool _errorHandled = false;
        /// <summary>
        /// Compared with the exception message after upper-casing, so the match ignores case.
        /// </summary>
        private const string PORT_CLOSED = "THE PORT IS CLOSED.";

        public bool IsRunning { get; set; }
        /// <summary>
        /// Stays true while a worker thread is reading; ticks that arrive then start no new thread.
        /// </summary>
        public bool IsDownloading { get; private set; }

        [Obfuscation(Feature = "renaming")]
        public List<Oscillography> OscillographyBlocks { get; private set; }
        /// <summary>
        /// Holds the quantities read on each tick, in order. It is also the lock object that keeps
        /// the worker from running twice at once.
        /// </summary>
        public List<Oscillography> ActiveBlocks { get; set; }
        public List<OscillographyAxis> AxisList { get; private set; }

        public OscillographyLogic(List<OscillographyAxis> osc, Meter equip)
        {
            // Must be assigned before rule evaluation, which hands it to each EnablingRule.
            _equipment = equip;
            AxisList = osc;
            OscillographyBlocks = EvaluateOscillographyRules(osc);

            ActiveBlocks = new List<Oscillography>();
        }
        
        public event EventHandler TimerTick;
        public event PropertyChangedEventHandler PropertyChanged;

        private List<Oscillography> EvaluateOscillographyRules(List<OscillographyAxis> osc)
        {
            // No handler can be attached yet when this runs from the constructor, so the
            // notification has no effect there.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OscillographyBlocks"));

            List<Oscillography> ret = new List<Oscillography>();            

            try
            {
                // An axis with no rule always contributes its blocks. A ruled axis contributes
                // them only while its rule is enabled. Included blocks are told which axis they
                // belong to.
                foreach (var o in osc)
                {
                    if (o.EnablingRule == null)
                    {
                        o.OscillographyBlocks.ForEach(x => x.ShowOnAxis = o.AxisPosition);
                        ret = ret.Concat(o.OscillographyBlocks).ToList();

                    }
                    else
                    {
                        o.EnablingRule.Equipment = _equipment;
                        if (o.EnablingRule.IsEnabled)
                        {
                            o.OscillographyBlocks.ForEach(x => x.ShowOnAxis = o.AxisPosition);
                            ret = ret.Concat(o.OscillographyBlocks).ToList();
                        }
                        else
                        {
                            // Empties the configured axis itself, so the filter at 343 drops it
                            // and later evaluations of the same objects keep it empty.
                            o.OscillographyBlocks.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Communication and timeout errors return whatever was gathered so far and skip
                // the AxisList filter. Null-reference and I/O errors set a status and fall through
                // to the filter. Any other exception is rethrown to the caller.
                _errorHandled = true;

                if (e is PnPALException || e is TimeoutException)
                {
                    // A Modbus exception gets the Modbus error code; any other PnPAL or timeout
                    // error gets the generic communication code.
                    var err = e is ModbusException ? StatusServices.ErrorCodes.Error.ModbusError : StatusServices.ErrorCodes.Error.CommunicationError;
                    var module = StatusServices.ErrorCodes.Modules.Online;
                    var operation = StatusServices.ErrorCodes.Operations.ReadFromEquip;
                    var severity = StatusServices.ErrorStatus.ErrorSeverity.Expected;

                    var status = new StatusServices.ErrorStatus
                    {
                        ErrorCode = StatusServices.ErrorStatus.GetErrorCode(module, operation, err, severity)
                    };

                    Utils.ShowErrorModbus(e, status);
                    return ret;
                }
                else if (e is NullReferenceException || e is System.IO.IOException)
                {
                    StatusServices.StatusHandler.Default.Status =
                        new StatusServices.ErrorStatus
                        {
                            Title = "ERROR_NullReference",
                            Description = "MENSAGEM_NullReference",
                            Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
                            InnerException = e,
                            ErrorCode = StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.Online,
                            StatusServices.ErrorCodes.Operations.ReadFromEquip,
                            StatusServices.ErrorCodes.Error.NullReference,
                            StatusServices.ErrorStatus.ErrorSeverity.Expected)
                        };
                }
                else
                {
                    throw;
                }
            }

            // Keeps only axes that still have blocks, which also removes a rule-free axis that was
            // configured empty.
            AxisList = osc.Where(x => x.OscillographyBlocks.Count > 0).ToList();

            return ret;
        }
        
        private void UpdateAllGroups()
        {
            try
            {
                bool leading = true;
                
                // A P600 first block that reports it is not ready skips the entire pass. No block
                // is read, and a pending status is not cleared.
                Oscillography firstBlock = ActiveBlocks.FirstOrDefault();
                if (firstBlock != null)
                {
                    if (firstBlock is OscillographyP600)
                    {
                        if (!(firstBlock as OscillographyP600).isReady(_equipment))
                        {
                            return;
                        }
                    }
                }

                foreach (var ob in ActiveBlocks)
                {
                    // Only the first block gets Leading. For IMS meters this means the snapshot is
                    // triggered once per pass, before any block is read.
                    ob.Leading = leading;
                    leading = false;

                    UpdateGroup(ob);
                }
                // Reached only when every block read without an exception.
                if (_errorHandled)
                {
                    Utils.ClearStatus();
                }
            }
            catch (Exception e)
            {
                // Returns on communication errors. Every other caught exception sets a status or
                // is ignored, so nothing leaves the worker thread from here.
                _errorHandled = true;
                
                if (e is PnPALException || e is TimeoutException)
                {
                    var err = e is ModbusException ? StatusServices.ErrorCodes.Error.ModbusError : StatusServices.ErrorCodes.Error.CommunicationError;
                    var module = StatusServices.ErrorCodes.Modules.Online;
                    var operation = StatusServices.ErrorCodes.Operations.ReadFromEquip;
                    var severity = StatusServices.ErrorStatus.ErrorSeverity.Expected;

                    var status = new StatusServices.ErrorStatus
                    {
                        ErrorCode = StatusServices.ErrorStatus.GetErrorCode(module, operation, err, severity)
                    };

                    Utils.ShowErrorModbus(e, status);
                    return;
                }
                else if (e is NullReferenceException || e is System.IO.IOException)
                {
                    StatusServices.StatusHandler.Default.Status =
                        new StatusServices.ErrorStatus
                        {
                            Title = "ERROR_NullReference",
                            Description = "MENSAGEM_NullReference",
                            Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
                            InnerException = e,
                            ErrorCode = StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.Online,
                            StatusServices.ErrorCodes.Operations.ReadFromEquip,
                            StatusServices.ErrorCodes.Error.NullReference,
                            StatusServices.ErrorStatus.ErrorSeverity.Expected)
                        };
                }
                else if (e is InvalidOperationException && e.Message.ToUpper() == PORT_CLOSED)
                {
                    StatusServices.StatusHandler.Default.Status =
                    new StatusServices.ErrorStatus
                    {
                        Title = "ERROR_PortClosed",
                        Description = "MENSAGEM_PortClosed",
                        Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
                        InnerException = e,
                        ErrorCode = StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.Online,
                        StatusServices.ErrorCodes.Operations.ReadFromEquip,
                        StatusServices.ErrorCodes.Error.NullReference,
                        StatusServices.ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                else if (e is System.Threading.SynchronizationLockException ||
                    e is System.UnauthorizedAccessException ||
                    e is System.ObjectDisposedException)
                {
                    //caso aconteça a thread vai ser atualizada no estado seguinte dos threadedupdate
                }
                else
                {
                    // Any other exception is reported as a status, since nothing handles it on the worker thread.
                    StatusServices.StatusHandler.Default.Status =
                        new StatusServices.ErrorStatus
                        {
                            Title = e.GetType().Name,
                            Description = e.Message,
                            Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
                            InnerException = e
                        };
                }
            }
        }

        internal void UpdateGroup(Oscillography o)
        {
            o.UpdateTargets(_equipment);
        }

        /// <summary>
        /// Runs on its own thread. It takes ActiveBlocks first and then the monitoring lock, and
        /// code that takes both must use the same order. The input argument is not used.
        /// </summary>
        internal void ThreadedUpdate(object input)
        {
            lock (ActiveBlocks) //Lock access to the ActiveBlocks variable.
            {
                IsDownloading = true;
                lock (RealTimeHandler.MonitoringLock)
                {
                    UpdateAllGroups();
                }
                IsDownloading = false;
            }
        }

        public void StartTimer(int msInterval)
        {
            IsDownloading = false;
            // SystemIdle priority runs ticks on the UI thread only when it has no other work, so
            // ticks can arrive later than msInterval.
            _timer = new DispatcherTimer(DispatcherPriority.SystemIdle);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, msInterval);
            // TimerTick is raised on every tick, even when a download is still running and no
            // thread is started.
            _timer.Tick += (src, ev) =>
            {
                if (!IsDownloading)
                {
                    // IsDownloading is set inside the worker and not here, so a tick that comes
                    // before the new thread sets it can start a second thread. That thread then
                    // waits on the ActiveBlocks lock.
                    new Thread(new ParameterizedThreadStart(ThreadedUpdate))
                    {
                        Name = "Online Timer Thread"
                    }.Start();
                }
                TimerTick?.Invoke(this, ev);
            };
            _timer.Start();

            IsRunning = true;
        }

        public void StopTimer()
        {
            _timer.Stop();
            IsRunning = false;
        }

        internal string GetEquipmentString()
        {
            return _equipment.EquipmentData.PrettyName;
        }
    }
}
