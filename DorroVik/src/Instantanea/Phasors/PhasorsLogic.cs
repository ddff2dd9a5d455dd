/*
 * Polls the meter on a timer, refreshes the phasor data and reports read failures as status
 * messages. StartTimer creates a dispatcher timer, and on each tick, unless an update is already
 * running, a new thread runs ThreadedUpdate. ThreadedUpdate takes the lock on Phasors, then
 * RealTimeHandler.MonitoringLock, then syncLock, and calls UpdateTargets on Phasors with the
 * meter. UpdateAllGroups catches read exceptions and turns each into an ErrorStatus chosen by its
 * type. TimerTick is raised on every tick, whether or not an update started.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using DorroVik.Core;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using PnPAL;
using PnPAL.Protocol.Modbus;

namespace DorroVik.Instantanea.Phasors
{
	public class PhasorsLogic
	{
		/// <summary>
		/// Null until StartTimer runs, so StopTimer must not be called before it.
		/// </summary>
		private DispatcherTimer _timer;

		public event EventHandler TimerTick;

		internal Meter Equipment { get; private set; }
		public Phasors Phasors { get; set; }

		public bool IsRunning { get; set; }

		public bool IsDownloading { get; private set; }
		/// <summary>
		/// Set by the first failure and never reset, so after any reported error each successful
		/// update clears the status.
		/// </summary>
		private bool _errorHandled;

		/// <summary>
		/// Also taken by PhasorsChart.RedrawPhasors, so the chart's drawing section and the meter
		/// read never run at the same time.
		/// </summary>
		public static Object syncLock = new Object();
		private const string PORT_CLOSED = "THE PORT IS CLOSED.";

		public PhasorsLogic(Phasors phasors, Meter CurrentEquipment)
		{
			this.Equipment = CurrentEquipment;
			this.Phasors = phasors;
		}

		private void UpdateAllGroups()
		{
			try
			{
				lock (syncLock)
				{
					UpdateGroup(this.Phasors);
				}
				if (_errorHandled)
					Utils.ClearStatus();
			}
			catch (Exception exception)
			{
				_errorHandled = true;
				if (exception is PnPALException || exception is TimeoutException)
				{
					// Modbus errors map to ConnectionLost; other PnPAL errors and timeouts map to
					// Timeout.
					Error ErrorCode = exception is ModbusException ? Error.ConnectionLost : Error.Timeout;
					Modules Module = Modules.Online;
					Operations Operation = Operations.ReadFromEquip;
					ErrorStatus.ErrorSeverity Severity = ErrorStatus.ErrorSeverity.Expected;
					var ErrStatus = new ErrorStatus
					{
						ErrorCode = ErrorStatus.GetErrorCode(Module, Operation, ErrorCode, Severity)
					};
					Utils.ShowErrorModbus(exception, ErrStatus);
				}
				else if (exception is NullReferenceException || exception is IOException)
				{
					StatusHandler.Default.Status = new ErrorStatus
					{
						Title = (LocalizedString)"ERROR_NullReference",
						Description = (LocalizedString)"MENSAGEM_NullReference",
						Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
						InnerException = exception,
						ErrorCode = DorroVik.StatusServices.ErrorStatus.GetErrorCode(Modules.Online, Operations.ReadFromEquip, Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
					};
				}
				else if (exception is InvalidOperationException && exception.Message.ToUpper() == PORT_CLOSED)
				{
					// The message is compared upper-cased, so only an InvalidOperationException
					// with the closed-port text gets this status; other ones fall through to the
					// general case.
					StatusHandler.Default.Status = new ErrorStatus
					{
						Title = (LocalizedString)"ERROR_PortClosed",
						Description = (LocalizedString)"MENSAGEM_PortClosed",
						Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
						InnerException = exception,
						ErrorCode = DorroVik.StatusServices.ErrorStatus.GetErrorCode(Modules.Online, Operations.ReadFromEquip, Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
					};
				}
				else
				{
					// Any other exception is reported as a status, since nothing handles it on the worker thread.
					StatusHandler.Default.Status = new ErrorStatus
					{
						Title = exception.GetType().Name,
						Description = exception.Message,
						Severity = DorroVik.StatusServices.ErrorStatus.ErrorSeverity.Expected,
						InnerException = exception
					};
				}
			}
		}

		internal void UpdateGroup(Phasors o)
		{
			o.UpdateTargets(Equipment);
		}

		internal void ThreadedUpdate(object input)
		{
			// Avoid concurrency: Both the timer and the update call (timer restart) ThreadedUpdate.
			lock (Phasors)
			{
				// While this is set, timer ticks skip starting another thread; any thread that
				// still starts waits on the Phasors lock.
				IsDownloading = true;
				lock (RealTimeHandler.MonitoringLock)
				{
					UpdateAllGroups();
				}
				IsDownloading = false;
			}
		}

		internal void StartTimer(Int32 msInterval)
		{
			IsDownloading = false;
			// At SystemIdle priority, ticks run only when the dispatcher of the creating thread
			// has nothing more urgent.
			_timer = new DispatcherTimer(DispatcherPriority.SystemIdle);
			_timer.Interval = new TimeSpan(0, 0, 0, 0, msInterval);
			_timer.Tick += delegate(object src, EventArgs ev)
				{
					if (!IsDownloading)
					{
						// The read runs on its own thread so meter communication does not block
						// the dispatcher thread.
						Thread thread = new Thread(ThreadedUpdate) { Name = "Online Timer Thread" };
						thread.Start();
					}
					TimerTick?.Invoke(this, ev);
				};
			_timer.Start();
			IsRunning = true;
		}

		internal void StopTimer()
		{
			// Stopping the timer does not interrupt an update thread that is already running.
			_timer.Stop();
			IsRunning = false;
		}

	}
}
