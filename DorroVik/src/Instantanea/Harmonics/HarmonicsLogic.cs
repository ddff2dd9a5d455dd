/*
 * Drives periodic reading of harmonic values from a meter and keeps the selected harmonic orders.
 * A DispatcherTimer on the UI thread starts a worker thread on each tick unless a read is already
 * running. That thread locks the phase list and the monitoring lock, then either loads every
 * phase's registers in one request or lets each phase read its own. Read failures become status
 * messages instead of being thrown. The order methods parse a range text into MinHarmonic and
 * MaxHarmonic, filter chosen orders against it and store the result for the even, odd and all
 * queries.
 */
using System.Collections.Generic;
using DorroVik.Core;
using System.Linq;
using System.Threading;
using static DorroVik.StatusServices.ErrorCodes;
using System.Windows.Threading;
using System;
using PnPAL;
using PnPAL.Register;
using DorroVik.DataView.Charts;
using OxyPlot;
using PnPAL.Protocol.Modbus;

namespace DorroVik.Instantanea.Harmonics
{
  using System.IO;
  using System.Xml.Serialization;
  using DorroVik.StatusServices;

  public class HarmonicsLogic
  {
    private DispatcherTimer _timer;
    private Meter _equipment;
    /// <summary>
    /// Set by the first failed read and never reset here, so from then on every successful pass
    /// clears the status.
    /// </summary>
    private bool _errorHandled;
    private List<int> _orders;
    private bool _showTHD = true; // by default is true.
    public int MaxHarmonic { get; set; }
    public int MinHarmonic { get; set; }
    public int ActualMaxValue { get; set; }
    public int ActualMinValue { get; set; }
    public bool ShowTHD
    {
        get { return _showTHD; }
        set
        {
            _showTHD = value;
            this.SetOrders(_orders);
        }
    }

    private const string PORT_CLOSED = "THE PORT IS CLOSED.";

    /// <summary>
    /// Orders a chosen harmonic must belong to; when this list is empty, any order from MinHarmonic
    /// to MaxHarmonic is accepted.
    /// </summary>
    public List<int> _originalOrders = new List<int>();

    public HarmonicsLogic(List<HarmonicsPlot> harms, Meter equip, bool readInOneBlock)
        {
      _equipment = equip;
      HarmonicsBlocks = harms;
      // Flattens the phases of every plot into one list. harms must hold at least one plot,
      // because Aggregate without a seed throws on an empty sequence.
      ActiveBlocks = harms.Select(x => x.HarmonicsPhaseList)
                          .Aggregate((a, b) => a
                                          .ToList()
                                          .Concat(b.ToList()
                                          ).ToList()
                                 );
      _orders = new List<int>();
      ReadInOneBlock = readInOneBlock;
        }

    public bool ReadInOneBlock { get; private set; }

    public bool IsRunning { get; set; }

    public bool IsDownloading { get; private set; }

    public List<HarmonicsPlot> HarmonicsBlocks { get; private set; }

    public List<HarmonicsPhase> ActiveBlocks { get; set; }

    public event EventHandler TimerTick;

    private void UpdateAllGroups()
    {
        try
        {
            if (ReadInOneBlock)
            {
                UpdateGroupsAtOnce(ActiveBlocks);
            }
            else
            {
                foreach (var target in ActiveBlocks)
                {
                    UpdateGroup(target);
                }
            }

            if (this._errorHandled)
            {
                Utils.ClearStatus();
            }
        }
        catch (Exception ex)
        {
            this._errorHandled = true;
            if (ex is PnPALException || ex is TimeoutException)
            {
              Error error = Error.PhysicalLayer;
              // A ModbusException is coded as a Modbus error and any other of these as a
              // physical-layer error; both are shown through ShowErrorModbus.
              if (ex is ModbusException)
                  error = Error.Modbus;
              StatusServices.ErrorCodes.Error errorMessage = error;
              Modules modules = Modules.Online;
              Operations operations = Operations.ReadFromEquip;
              StatusServices.ErrorStatus.ErrorSeverity errorSeverity = StatusServices.ErrorStatus.ErrorSeverity.Expected;
              
              var sts = new ErrorStatus();
              sts.ErrorCode = ErrorStatus.GetErrorCode(modules, operations, errorMessage, errorSeverity);
              Utils.ShowErrorModbus(ex, sts);
            }
            else if (ex is NullReferenceException || ex is IOException)
            {
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_NullReference",
                    Description = "MENSAGEM_NullReference",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.Online, Operations.ReadFromEquip, Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                };
            }
            else if (ex is InvalidOperationException && ex.Message.ToUpper() == PORT_CLOSED)
            {
                // Reached only when the upper-cased message equals PORT_CLOSED, so only that exact
                // text, in any letter case, lands here.
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_PortClosed",
                    Description = "MENSAGEM_PortClosed",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(Modules.Online, Operations.ReadFromEquip, Error.NullReference, ErrorStatus.ErrorSeverity.Expected)
                };
            }
            else
            {
                // Any other exception is reported as a status, since nothing handles it on the worker thread.
                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = ex.GetType().Name,
                    Description = ex.Message,
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex
                };
            }
        }
    }

    private void UpdateGroupsAtOnce(List<HarmonicsPhase> ActiveBlocks)
    {
        // Collects each phase's THD register, when it has an address, and its block of Length
        // registers from StartingAddress. All of them are invalidated and loaded in one request,
        // and the phases are updated only if that load reports success.
        List<RegisterBase> registerList = new List<RegisterBase>();
        foreach (var item in ActiveBlocks)
        {
            if (!string.IsNullOrEmpty(item.THDAddress))
            {
                registerList.Add(_equipment.Registers[item.THDAddress]);
            }

            registerList.AddRange(_equipment.Protocol.GetRegisters(item.StartingAddress, item.Length));
        }

        registerList.ForEach(x => x.Invalidate());

        if (this._equipment.Protocol.LoadRegisters(registerList))
        {
          foreach (var target in ActiveBlocks)
          {
            target.UpdateTargets(this._equipment, MinHarmonic);
          }
        }
    }

    internal void UpdateGroup(HarmonicsPhase o)
    {
        o.UpdateTargets(this._equipment, MinHarmonic);
    }

    internal void ThreadedUpdate(object input)
    {
        // Holding the phase list serializes worker threads started by ticks that arrived before
        // IsDownloading became true. MonitoringLock keeps this update from running at the same
        // time as other code that takes the same lock.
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
        // SystemIdle priority runs ticks only when the dispatcher has nothing more urgent. Each
        // tick runs on the UI thread and hands the read to a new thread. A tick that finds a read
        // in progress skips the read but still raises TimerTick.
        _timer = new DispatcherTimer(DispatcherPriority.SystemIdle);
        _timer.Interval = new System.TimeSpan(0, 0, 0, 0, msInterval);
        _timer.Tick += (src, ev) =>
        {
            if (!this.IsDownloading)
            {
                Thread thr = new Thread(new ParameterizedThreadStart(this.ThreadedUpdate)) { Name = "Online Timer Thread" };
                thr.Start();
            }

            if (TimerTick != null)
            {
              TimerTick(this, ev);
            }
        };
        _timer.Start();
        this.IsRunning = true;
    }

    internal void StopTimer()
    {
        // Requires an earlier StartTimer call, since _timer is only created there.
        _timer.Stop();
        this.IsRunning = false;
    }

    internal void SetVisibleHarmonics(List<int> _orders)
    {
        // Every phase receives the same list instance, so a later change to that list shows in all
        // phases.
        ActiveBlocks.ForEach(phase => phase.AvailableOrders = _orders);
    }

    internal List<int> GetVisibleHarmonics()
    {
        // Returns the first phase's orders, since SetVisibleHarmonics gives every phase the same
        // list. Returns a new empty list when there are no phases.
        if ((ActiveBlocks == null) || (ActiveBlocks.Count == 0))
        {
            return new List<int>();
        }

        return ActiveBlocks[0].AvailableOrders;
    }

    internal void SetMaxMinimum(string StandardText)
    {
        // Takes the first and last numbers of a text split on '-' and ','. "2-50" gives 2 and 50,
        // and "1,3,5" gives 1 and 5. Int32.Parse throws on any part that is not a number.
        List<string> sarray = StandardText.Split(new char[2] { '-', ',' }).ToList();
        MinHarmonic = Int32.Parse(sarray.First());
        MaxHarmonic = Int32.Parse(sarray.Last());
    }

    internal List<int> ValidateHarmonicsRange(string harmonics)
    {
        // Orders that fail ValidateOrder are dropped. If none remain, or SelectRange gives null,
        // null is returned and the stored orders and actual bounds stay as they were.
        var orders = Utils.SelectRange(harmonics);
        if (orders != null)
        {
            orders = orders.Where(x => ValidateOrder(x)).ToList();
            if (orders.Count > 0)
            {
                this.ActualMaxValue = orders.Max();
                this.ActualMinValue = orders.Min();
                this.SetOrders(orders);
                return orders;
            }
        }

        return null;
    }

    internal bool ValidateOrder(int _order)
    {
        // With MinHarmonic 2, MaxHarmonic 50 and no original orders, 7 passes and 51 fails. With
        // original orders [3, 5], only 3 and 5 pass.
        return (_order >= MinHarmonic && _order <= MaxHarmonic && (_originalOrders.Contains(_order) || _originalOrders.Count == 0));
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
        // Writes the bounds in the "min-max" form that SetMaxMinimum reads back.
        return MinHarmonic.ToString() + "-" + MaxHarmonic.ToString();
    }

    internal bool ExistParity()
    {
        // True only when the stored orders contain both even and odd orders.
        return (GetEvenHarmonics().Count > 0 && GetOddHarmonics().Count > 0);
    }

    internal string GetEquipmentString()
    {
        return _equipment.EquipmentData.PrettyName;
    }
  }
}
