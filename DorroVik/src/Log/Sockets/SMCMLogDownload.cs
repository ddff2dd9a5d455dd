/*
 * Downloads logged records from an SMCM meter's memory areas and turns the raw register bytes into
 * per-observation tables of hex-encoded values. GetColumnCount reads the area header, rebuilds
 * _quantityList from the header's flag bits and wiring type, and pushes the per-record response
 * size to the ModbusSMCM protocol; SetCurrentObservation calls it, so header-derived state follows
 * each change of observation. StartDownload gathers observation metadata through
 * LoadObservationInfo on the caller's thread, then a BackgroundWorker runs RunDownload for each
 * observation. RunDownload fetches records in blocks, EvaluateColumns decodes each record into
 * _partialData, and EvaluateVirtualColumns appends derived columns. Disturbances come instead from
 * a fixed energy-outage table whose year is borrowed from the first measures or harmonics record.
 * Start, progress, finish and cancellation are reported through events, with _stepCounter as the
 * shared progress count.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;

using DefEquip = DorroVik.DefEquipamentos;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.Properties;

using PnPAL;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using RegIMSLegacy = PnPAL.Register.RegVELLENOLegacy;

#endregion

namespace DorroVik.Log.Sockets
{
  /// <summary>
  /// Holds the state of one download at a time: StartDownload runs on the caller's thread while
  /// RunDownload and EvaluateColumns run on the worker thread, and both sides share the fields
  /// below.
  /// </summary>
  public class SMCMLogDownload : ILogDownload
  {


    #region Variaveis

    /// <summary>
    /// Keys into SMCMEquip.Registers; each is loaded with Protocol.LoadRegister and its bytes are
    /// then read from the RegIMSLegacy Response.
    /// </summary>
    public const string Func30Address2 = "LOG_STATUS";
    public const string Func30Address3 = "QuantAreas";
    public const string Func30Address150 = "Mem_Livre";
    public const string Func30Address200 = "InfoArea";
    /// <summary>
    /// Func30Address400 returns the one record chosen by SetCurrentRecord, while Func30Address600
    /// returns as many records as SetCurrentBlockSize asked for, back to back.
    /// </summary>
    public const string Func30Address400 = "Descarrega_Um_Registro";
    public const string Func30Address600 = "DescarregaBloco";
    public const string Func30Address800 = "FaltasDeEnergia";

    /// <summary>
    /// MemorySize writes 1 to this register before it reads mbInfoMemoria and writes 0 afterwards.
    /// </summary>
    public const string mbEnableMemory = "emAfericao";
    public const string mbInfoMemoria = "InfoMemoria[0]";

    private BackgroundWorker _downloadDataThread;

    private bool _isDownloadCancelled;
    private bool _isDownloading;
    private DateTime _startDateTime;
    /// <summary>
    /// Copied from the observation in RunDownload together with _rowsCount, and together they give
    /// the size of _partialData.
    /// </summary>
    private int _columnsCount;
    ///<summary> Current area to log </summary>
    private int _currentArea;

    /// <summary>
    /// Observation Index Id.
    /// </summary>
    private int _currentObservation;

    private int _rowsCount;
    /// <summary>
    /// Progress units: reset by StartDownload and raised as columns are decoded or derived; the CRC
    /// retry paths in RunDownload lower it again. The ProgressChanged handler divides it by half
    /// the caller's step count.
    /// </summary>
    private int _stepCounter;
    /// <summary>
    /// Mirrors TP, both set by GetColumnCount from header bytes 11 to 14.
    /// </summary>
    private float _TP;
    /// <summary>
    /// Rows by columns table for the observation being downloaded, allocated in RunDownload and
    /// filled row by row by EvaluateColumns. Cells hold uint float encodings, except column 0,
    /// which holds the long hex form of the record date.
    /// </summary>
    private object[,] _partialData;
    /// <summary>
    /// Header byte 31; it decides whether the voltage groups are the U or the V variants.
    /// </summary>
    private SMCMWiringType _wiringType;

    /// <summary>
    /// ReadEnergyOutage's table has this many slots: its loop walks 10-byte slots from offset 3 up
    /// to offset 202.
    /// </summary>
    public const int NumeroFaltasEnergiaP600 = 20;

    /// <summary>
    /// Used both as the number of attempts per block before CanResumeLogDownloadHandler is asked,
    /// and as the number of single-record refetches after a CRC mismatch.
    /// </summary>
    private const int TIMEOUT_RETRY_COUNT = 3;
    private const int BLOCKSIZE = 50; // Informado pelo SMCM.
    #endregion

    #region Propriedades

    /// <summary>
    /// Rebuilt by every GetColumnCount call. Order matters: EvaluateColumns decodes groups in list
    /// order, and CreateRawHeaders maps headers in the same order, so a group's position decides
    /// its columns. ObservationType -1 marks the DateTime group, which every filtered view
    /// includes.
    /// </summary>
    private List<SMCMQuantityGroup> _quantityList = new List<SMCMQuantityGroup>();

    /// <summary>
    /// Reference to Parent Equipment
    /// </summary>
    public EquipSMCM SMCMEquip { get; set; }

    public bool isBlockDownload { get; set; }
    
    /// <summary>
    /// Set by GetColumnCount from header bytes 11 to 14, read as a big-endian float;
    /// EvaluateColumns multiplies voltage readings by it.
    /// </summary>
    public float TP{ get; set; }

    /// <summary>
    /// Set by GetColumnCount from header bytes 9 and 10, read big-endian and divided by 10: bytes
    /// 0x01 0xF4 give 500, so TC is 50.0. Current readings are multiplied by it.
    /// </summary>
    public float TC { get; set; }

    /// <summary>
    /// Asked with the exception when a block fails for a reason other than a timeout, or when the
    /// timeout retries run out. A true result restarts the block with a fresh retry count; a false
    /// result, or no handler, cancels the download.
    /// </summary>
    public CanResumeLogDownloadDelegate CanResumeLogDownloadHandler { get; set; }

    /// <summary> List of all available observations </summary>
    public List<ObservationBase> ObservationList
    {
      get
      {
        // Re-reads the header so that _quantityList matches the device before the groups are
        // checked.
        GetColumnCount();
        List<ObservationBase> list = new List<ObservationBase>();

        // Measures and Harmonics are listed only when the header flags added at least one group of
        // that type; Disturbances is added unconditionally below.
        if (_quantityList.Where(x => x.ObservationType == (int)ObservationType.Measures).Count() > 0)
          list.Add(new MeasureObservation());

        if (_quantityList.Where(x => x.ObservationType == (int)ObservationType.Harmonics).Count() > 0)
          list.Add(new HarmonicsObservation());

        list.Add(new DisturbancesObservation());

        return list;
      }
    }

    public Core.Meter Equipment { get; set; }

    /// <summary>
    /// Current area being used.
    /// </summary>
    public int CurrentArea
    {
      get
      {
        // Returns the one-based number the setter stored, not the value that was assigned.
        return _currentArea;
      }
      set
      {
        // The setter takes a zero-based index and stores and sends index + 1. Setting 0 stores 1
        // and calls SetArea(1), so assigning _currentArea - 1 selects the same area again.
        _currentArea = value + 1;
        (SMCMEquip.Protocol as ModbusSMCM).SetArea(value + 1);
      }
    }

    public string AreaName
    {
      get
      {
        // Takes bytes 19 to 26 of the header response, eight bytes, and casts each one to a char
        // to build the name.
        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address200]);
        var areaAddress = (SMCMEquip.Registers[Func30Address200] as RegIMSLegacy).Response;
        string tempstring = string.Empty;
        for (int i = 19; i <= 26; i++)
        {
          tempstring += ((char)areaAddress.ElementAt(i)).ToString();
        }

        return tempstring;
      }
    }

    /// <summary>
    /// Quantity of Areas
    /// </summary>
    public int AreaCount
    {
      get
      {
        // The count is the single byte at index 4 of the Func30Address3 response, so it ranges
        // from 0 to 255.
        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address3]);
        var areasCount = (SMCMEquip.Registers[Func30Address3] as RegIMSLegacy).Response;
        return areasCount.ElementAt(4);
      }
    }

    /// <summary>
    /// Quantity of free memory with available to log.
    /// </summary>
    public int FreeMemory
    {
      get
      {
        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address150]);
        byte[] freeMemory = (SMCMEquip.Registers[Func30Address150] as RegIMSLegacy).Response;
        // Bytes 3 to 6 form a big-endian 32-bit value: 00 01 00 00 gives 65536.
        return (freeMemory.ElementAt(3) << 24) + (freeMemory.ElementAt(4) << 16) +
               (freeMemory.ElementAt(5) << 8) + freeMemory.ElementAt(6);
      }
    }

    public int MemorySize
    {
      get
      {
        // The memory info registers are read with mbEnableMemory set to 1, and the flag is cleared
        // again after the read.
        SMCMEquip.Registers[mbEnableMemory].Value = 1;
        SMCMEquip.Protocol.LoadRegisters(mbInfoMemoria, null, 6);
        var sizeRespose = SMCMEquip.Protocol.GetRegisters(mbInfoMemoria, 6);
        // Registers 2 and 3 of the six form a 32-bit value, high word first: 1 and 0x2000 give
        // 65536 + 8192 = 73728.
        int memroySize = ((((int)sizeRespose[2]) << 16) + ((int)(sizeRespose[3])));
        SMCMEquip.Registers[mbEnableMemory].Value = 0;

        return memroySize;
      }
    }

    public TimeZoneInfo TimeZoneValue
    {
      get
      {
        // A new instance on every get, with no daylight time and a zero offset; DoWork passes it
        // to AddRecords.
        return (new TimeZoneInfo { IsDaylightTime = false, TimeOffset = new TimeSpan() });
      }
    }

    #endregion

    #region Metodos Publicos

    /// <summary>
    /// No area handshake is made here; the area is chosen through CurrentArea.
    /// </summary>
    public void OpenArea() { }


    public void CloseArea() { }

    #region Downloads
    public void StartDownload(int steps, IEnumerable<ObservationType> observations)
    {
      // ToList forces every LoadObservationInfo call to happen now, on the calling thread, so the
      // device reads for row counts and first and last dates finish before the worker starts.
      List<ObservationBase> observationsBases = (from x in observations select LoadObservationInfo(x)).ToList();
      _stepCounter = 0;
      // The halved value becomes the divisor in the progress handler below.
      steps = steps / 2;

      _startDateTime = DateTime.Now;
      // Setting false raises no event; the following IsDownloading assignment raises
      // DownloadStarted only if no download was already running.
      IsDownloadCancelled = false;
      IsDownloading = true;

      _downloadDataThread = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};

      _downloadDataThread.DoWork += _downloadDataThread_DoWork;
      _downloadDataThread.RunWorkerCompleted += _downloadDataThread_RunWorkerCompleted;

      _downloadDataThread.ProgressChanged += delegate(object src, ProgressChangedEventArgs e)
      {
        // The percentage argument from ReportProgress is ignored; progress is recomputed as
        // _stepCounter per million of the halved steps. With 4000 steps, halved to 2000, a counter
        // of 500 reports 250000.
        ProgressChanged.Invoke(src, new ProgressChangedEventArgs((int)((_stepCounter * 1000000.0f) / steps), null));
      };

      // The observation list reaches DoWork as e.Argument.
      _downloadDataThread.RunWorkerAsync(observationsBases);
    }


    /// <summary>
    /// Cancels the current download
    /// </summary>
    public void CancelDownload()
    {
      // Setting the flag raises DownloadCancelled. CancelAsync makes CancellationPending true,
      // which RunDownload checks before each block attempt. RunDownload also calls this method
      // from the worker thread, so these events can arrive on that thread.
      IsDownloadCancelled = true;

      if (_downloadDataThread != null) _downloadDataThread.CancelAsync();

      IsDownloading = false;
    }

    public ObservationBase LoadObservationInfo(ObservationType obsType, bool doReload = true)
    {
      ObservationBase observation = obsType.AsObservationBase();

      // Must come first: the row count, column count and dates below all depend on
      // _currentObservation and on the _quantityList that SetCurrentObservation rebuilds.
      SetCurrentObservation(GetSMCMObservationIndex(obsType));

      observation.RowsCount = GetRecordCount();
      observation.ColumnsCount = GetColumnCount();
      // Each column takes two bytes, so 12 columns give a RecordSize of 24, and with 100 rows an
      // ObservationSize of 2400.
      observation.RecordSize = observation.ColumnsCount * 2;
      observation.LogInterval = AreaInterval();
      // The first and last records are read only when rows exist; otherwise both dates stay at
      // DateTime's default value.
      observation.FirstRegister = observation.RowsCount > 0 ? GetFirstRegister() : new DateTime();
      observation.LastRegister = observation.RowsCount > 0 ? GetLastRegister() : new DateTime();

      observation.ObservationSize = 2 * observation.ColumnsCount * observation.RowsCount;

      return observation;
    }
    #endregion

    #endregion


    #region Propriedades de Download
    /// <summary>
    /// Event that tells the download process is progressing with new information
    /// </summary>
    public event ProgressChangedEventHandler ProgressChanged;

    /// <summary>
    /// envent that tells the download process has started
    /// </summary>
    public event EventHandler DownloadStarted;

    /// <summary>
    /// envent that tells the download process has  finished
    /// </summary>
    public event DownloadFinishedEventHandler DownloadFinished;
    public event EventHandler DownloadCancelled;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Informs if we are downloading data from the logger
    /// </summary>
    public bool IsDownloading
    {
      get { return _isDownloading; }
      set
      {
        // DownloadStarted fires only on a change from false to true with a subscriber attached;
        // PropertyChanged fires on every set, even when the value does not change.
        if (_isDownloading == false && value && DownloadStarted != null)
        {
          _isDownloading = value;
          DownloadStarted.Invoke(this, new EventArgs());
        }
        else
        {
          _isDownloading = value;
        }

        if (PropertyChanged != null)
          PropertyChanged.Invoke(this, new PropertyChangedEventArgs("IsDownloading"));
      }
    }

    /// <summary>
    /// has the download been finished?
    /// </summary>
    public bool IsDownloadFinished { get; set; }

    /// <summary>
    /// has the download been cancelled by the user?
    /// </summary>
    public bool IsDownloadCancelled
    {
      get { return _isDownloadCancelled; }
      set
      {
        _isDownloadCancelled = value;


        // Fires on every true assignment. RunWorkerCompleted also raises DownloadCancelled when
        // the flag is set, so a cancelled download notifies subscribers from both places.
        if (value && DownloadCancelled != null) DownloadCancelled.Invoke(this, new EventArgs());
      }
    }

    #endregion

    #region MetodosPrivados

    //############################################################################################################


    private int GetColumnCount()
    {
      // Reads the area header, rebuilds _quantityList from it, sets the protocol's per-record
      // response size, and returns the number of columns for the current observation, virtual
      // columns included. Calling it resets TP, TC and _wiringType as well.
      SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address200]);
      var headerArea = (SMCMEquip.Registers[Func30Address200] as RegIMSLegacy).Response;
      // A 16-bit flag word from header bytes 17 and 18: bits 8 to 15 enable measures groups and
      // bits 0 and 1 enable harmonics groups, as the checks below show.
      var infoGrandezasGravadas = ((headerArea.ElementAt(17) << 8) + (headerArea.ElementAt(18)));

      // The four bytes are reversed because BitConverter reads in host order while the header
      // holds them big-endian.
      _TP = BitConverter.ToSingle(headerArea.ToArray().SubArray(11, 4).Reverse().ToArray(), 0);
      TP = _TP;
      TC = ((headerArea.ElementAt(9) << 8) + (headerArea.ElementAt(10))) / 10.0f;
      _wiringType = (SMCMWiringType)headerArea.ElementAt(31);

      (SMCMEquip.Protocol as ModbusSMCM).InfoGrandezasGravadas = infoGrandezasGravadas;

      // Cleared first so that repeated calls do not append duplicate groups.
      _quantityList.Clear();
      // The date column, shared by every observation through ObservationType -1. EvaluateColumns
      // starts at offset 3 and moves 10 bytes past the date, which accounts for its 13 bytes.
      _quantityList.Add(new SMCMQuantityGroup
      {
        Identifier = SMCMQuantityGroupType.DateTime,
        ObservationType = -1,
        TotalByteCount = 13,
        ColumnCount = 1,
        StartingIndex = 0
      });

      // With Disturbances selected, the columns are DateTime 1 plus these 4, giving 5, which
      // matches the five columns RunDownload fills and the five headers CreateRawHeaders builds
      // for that case.
      _quantityList.Add(new SMCMQuantityGroup
      {
        Identifier = SMCMQuantityGroupType.EnergyOutage,
        ObservationType = (int)ObservationType.Disturbances,
        TotalByteCount = 5,
        ColumnCount = 4
      });

      // StartingIndex is the first header index CreateRawHeaders looks up for the group's columns,
      // and VirtualColumns lists the header indices of its derived columns. If the wiring is
      // neither Delta nor Wye, no voltage group is added, but Frequency and RecordValidation still
      // are.
      if ((infoGrandezasGravadas & (1 << 8)) != 0)
      {
        if (_wiringType == SMCMWiringType.Delta)
        {
          _quantityList.Add(new SMCMQuantityGroup
          {
            Identifier = SMCMQuantityGroupType.VoltageU,
            ObservationType = 0,
            TotalByteCount = 8,
            ColumnCount = 3,
            StartingIndex = 11,
            VirtualColumns = new List<int> { 14 }
          });
        }
        else if (_wiringType == SMCMWiringType.Wye)
        {
          _quantityList.Add(new SMCMQuantityGroup
          {
            Identifier = SMCMQuantityGroupType.VoltageV,
            ObservationType = 0,
            TotalByteCount = 8,
            ColumnCount = 3,
            StartingIndex = 1,
            VirtualColumns = new List<int> { 4 }
          });
        }


        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.Frequency,
          ObservationType = 0,
          TotalByteCount = 2,
          ColumnCount = 1,
          StartingIndex = 21
        });

        // Counts 0 bytes because it reads the same word as Frequency; see EvaluateColumns.
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.RecordValidation,
          ObservationType = 0,
          TotalByteCount = 0,
          ColumnCount = 1,
          StartingIndex = 311
        });
      }

      if ((infoGrandezasGravadas & (1 << 9)) != 0)
      {
        if (_wiringType == SMCMWiringType.Delta)
        {
          _quantityList.Add(new SMCMQuantityGroup
          {
            Identifier = SMCMQuantityGroupType.MaxMinVoltageU,
            ObservationType = 0,
            TotalByteCount = 14,
            ColumnCount = 6,
            StartingIndex = 15
          });
        }
        else if (_wiringType == SMCMWiringType.Wye)
        {
          _quantityList.Add(new SMCMQuantityGroup
          {
            Identifier = SMCMQuantityGroupType.MaxMinVoltageV,
            ObservationType = 0,
            TotalByteCount = 14,
            ColumnCount = 6,
            StartingIndex = 5
          });
        }
      }

      if ((infoGrandezasGravadas & (1 << 10)) != 0)
      {
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.Current,
          ObservationType = 0,
          TotalByteCount = 10,
          ColumnCount = 4,
          StartingIndex = 22,
          VirtualColumns = new List<int> { 26 }
        });
      }

      if ((infoGrandezasGravadas & (1 << 11)) != 0)
      {
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.MaxMinCurrent,
          ObservationType = 0,
          TotalByteCount = 14,
          ColumnCount = 6,
          StartingIndex = 27
        });
      }

      if ((infoGrandezasGravadas & (1 << 12)) != 0)
      {
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.PowerFactor,
          ObservationType = 0,
          TotalByteCount = 8,
          ColumnCount = 3,
          StartingIndex = 33
        });
      }

      if ((infoGrandezasGravadas & (1 << 13)) != 0)
      {
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.MaxMinPowerFactor,
          ObservationType = 0,
          TotalByteCount = 14,
          ColumnCount = 6,
          StartingIndex = 37
        });
      }

      if ((infoGrandezasGravadas & (1 << 14)) != 0)
      {
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.Power,
          ObservationType = 0,
          TotalByteCount = 26,
          ColumnCount = 6,
          StartingIndex = 43,
          VirtualColumns = new List<int>( new int[]{36,49,50,51,52,53,54})
        });
      }

      if ((infoGrandezasGravadas & (1 << 15)) != 0)
      {
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.Energy,
          ObservationType = 0,
          TotalByteCount = 26,
          ColumnCount = 6,
          StartingIndex = 55
        });
      }
      
      if ((infoGrandezasGravadas & (1 << 0)) != 0)
      {
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.THDVoltage,
          ObservationType = 1,
          TotalByteCount = 7,
          ColumnCount = 3,
          StartingIndex = 61
        });

        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.THDCurrent,
          ObservationType = 1,
          TotalByteCount = 7,
          ColumnCount = 3,
          StartingIndex = 64
        });
      }

      if ((infoGrandezasGravadas & (1 << 1)) != 0)
      {
        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.HarmonicsVoltage,
          ObservationType = 1,
          TotalByteCount = 61,
          ColumnCount = 45,
          StartingIndex = 67
        });

        _quantityList.Add(new SMCMQuantityGroup
        {
          Identifier = SMCMQuantityGroupType.HarmonicsCurrent,
          ObservationType = 1,
          TotalByteCount = 61,
          ColumnCount = 45,
          StartingIndex = 112
        });
      }

      (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd400 = _quantityList
        .Where(x => x.ObservationType != (int)ObservationType.Disturbances)
        .Sum(x => x.TotalByteCount) + 2;

      // The statement just above sets the protocol's per-record size to the summed TotalByteCount
      // of every group except EnergyOutage, plus 2. With Wye wiring and bits 8 to 15 set, that is
      // 13 + 8 + 2 + 0 + 14 + 10 + 14 + 8 + 14 + 26 + 26 + 2 = 137. The return counts real and
      // virtual columns for the current observation and the DateTime group: with only bits 8 and
      // 10 under Measures, 1 + 3 + 1 + 1 + 4 = 10, plus 2 virtual columns, gives 12.
      return _quantityList
        .Where(x => x.ObservationType == _currentObservation || x.ObservationType == -1)
        .Sum(x => x.ColumnCount) +
             _quantityList
               .Where(x => x.ObservationType == _currentObservation || x.ObservationType == -1)
               .Select(x => x.VirtualColumns.Count).Sum();
    }

    private float AreaInterval()
    {
      // The interval is header bytes 7 and 8 read big-endian and divided by 4: 0x00 0x3C gives 60
      // / 4 = 15.0. Disturbances use a fixed 1.0.
      if (_currentObservation != (int)ObservationType.Disturbances)
      {
        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address200]);
        var headerArea = (SMCMEquip.Registers[Func30Address200] as RegIMSLegacy).Response;
        return ((headerArea.ElementAt(7) << 8) + (headerArea.ElementAt(8))) / 4.0f;
      }

      if (_currentObservation == (int)ObservationType.Disturbances)
      {
        return 1.0f;
      }
      return 0;
    }

    private int GetRecordCount()
    {
      // For measures or harmonics, the count is header bytes 5 and 6 read big-endian. For
      // Disturbances it is the number of filled outage slots, and ReadEnergyOutage switches the
      // observation back and forth while computing it.
      if (_currentObservation != (int)ObservationType.Disturbances)
      {
        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address200]);
        var headerArea = (SMCMEquip.Registers[Func30Address200] as RegIMSLegacy).Response;
        return ((headerArea.ElementAt(5) << 8) + (headerArea.ElementAt(6)));
      }
      SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address800]);
      var headerFault = (SMCMEquip.Registers[Func30Address800] as RegIMSLegacy).Response;
      //quantidade de registros 
      return ReadEnergyOutage(headerFault).Count();
    }

    private DateTime GetFirstRegister()
    {
      if (_currentObservation != (int)ObservationType.Disturbances)
      {
        // Records are numbered from 1. Response bytes 3 to 8 hold hour, minute, second, day, month
        // and the year counted from 2000, the same layout GenerateDateTime reads.
        SetCurrentRecord(1);
        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address400]);
        var response = (SMCMEquip.Registers[Func30Address400] as RegIMSLegacy).Response;
        return new DateTime(2000 + response.ElementAt(8), response.ElementAt(7), response.ElementAt(6),
                            response.ElementAt(3), response.ElementAt(4), response.ElementAt(5));
      }
      SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address800]);
      var response2 = (SMCMEquip.Registers[Func30Address800] as RegIMSLegacy).Response;
      var list = ReadEnergyOutage(response2);
      if (list.Count() > 0)
        return list.ElementAt(0).OutageStart;
      return new DateTime();
    }

    private DateTime GetLastRegister()
    {
      if (_currentObservation != (int)ObservationType.Disturbances)
      {
        // The last record's number equals the record count, which is read from the header again
        // here; callers reach this only when the count is above 0.
        SetCurrentRecord(GetRecordCount());
        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address400]);
        var response = (SMCMEquip.Registers[Func30Address400] as RegIMSLegacy).Response;
        return new DateTime(2000 + response.ElementAt(8), response.ElementAt(7), response.ElementAt(6),
                            response.ElementAt(3), response.ElementAt(4), response.ElementAt(5));
      }
      SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address800]);
      var response2 = (SMCMEquip.Registers[Func30Address800] as RegIMSLegacy).Response;
      var list = ReadEnergyOutage(response2);
      if (list.Count() > 0)
        return list.ElementAt(list.Count() - 1).OutageStart;
      return new DateTime();
    }

    private void SetCurrentObservation(int i)
    {
      // Store the index before GetColumnCount runs, because its return value and the response-size
      // update depend on it.
      _currentObservation = i;
      GetColumnCount();
    }

    /// <summary>
    /// Takes a one-based record number; callers pass a row index plus 1.
    /// </summary>
    private void SetCurrentRecord(int record)
    {
       (SMCMEquip.Protocol as ModbusSMCM).SetRegister(record);
    }

    private int GetSMCMObservationIndex(ObservationType obsType)
    {
      // The returned numbers are compared with the integer ObservationType values given to the
      // groups in GetColumnCount: 0 for measures groups and 1 for harmonics groups. Any other type
      // throws, and inside the worker that surfaces as e.Error in RunWorkerCompleted.
      switch (obsType)
      {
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
    /// Sets how many records the next Func30Address600 read returns.
    /// </summary>
    private void SetCurrentBlockSize(int blockSize)
    {
      (SMCMEquip.Protocol as ModbusSMCM).SetBlockSize(blockSize);
    }

    private void _downloadDataThread_DoWork(object sender, DoWorkEventArgs e)
    {
      // Observations are handled in list order. If either step below returns null, the worker
      // stops, and the observations after the current one are left without records.
      List<ObservationBase> observations = e.Argument as List<ObservationBase>;

      foreach (ObservationBase observation in observations)
      {

        SetCurrentObservation(GetSMCMObservationIndex(observation.ObservationType));

        // Headers must be built after SetCurrentObservation, because they come from the freshly
        // rebuilt _quantityList in the same order that EvaluateColumns fills the columns.
        ulong[] rawHeaders = CreateRawHeaders();
        if (rawHeaders == null) 
          {
            e.Cancel = true; 
            return;
          }

        observation.AddHeaders(rawHeaders, Equipment.GetCapabilityFullPath(DefEquip.EquipmentCapability.DatalogHeaders), 1,
                               2, 3, false);

        object[,] data = RunDownload(observation) as object[,];
        if (data == null)
          {
            e.Cancel = true; 
            return;
          }

        observation.AddRecords(data, TimeZoneValue);
      }

      // One final report after all observations; RunDownload also reports after each block fetch.
      _downloadDataThread.ReportProgress(_stepCounter);

      e.Result = observations;
      // Runs on the worker thread, so PropertyChanged is raised there.
      IsDownloading = false;
    }

    /// <summary>
    /// Allocates _partialData for the observation's row and column counts, fills it from the outage
    /// table for Disturbances or from block reads otherwise, and returns it with the virtual
    /// columns appended. It returns null when cancellation is seen before a block attempt.
    /// </summary>
    private object RunDownload(ObservationBase obs)
    {
      IsDownloadFinished = false;
      _rowsCount = 0;
      _rowsCount = obs.RowsCount;
      _columnsCount = 0;
      _columnsCount = obs.ColumnsCount;

      bool doRetry = false;
      _partialData = new object[_rowsCount, _columnsCount];

      if (_currentObservation == (int)ObservationType.Disturbances)
      {
        // The outage table is read again here, and every row takes one list entry.
        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address800]);
        var responseFault = (SMCMEquip.Registers[Func30Address800] as RegIMSLegacy).Response.ToArray();

        var list = ReadEnergyOutage(responseFault);
        for (int i = 0; i < _rowsCount; i++)
        {
          var item = list.ElementAt(i);
          // The columns are the long hex start date, the start date in date form, alarm code 0,
          // the duration in seconds as a float encoding, and a flags word with bit 2 set. An
          // outage lasting 90 seconds stores 90.0f in column 3.
          _partialData[i, 0] = item.OutageStart.DateTimeToLongHex();  // Datalonga
          _partialData[i, 1] = (uint)item.OutageStart.DateTimeToHex();// Data no tipo Data
          _partialData[i, 2] = (uint)0;                               // Codigo de Alarme
          _partialData[i, 3] = (uint)((float)item.OutageEnd.Subtract(item.OutageStart).TotalSeconds).FloatToHex();    // Valores
          _partialData[i, 4] = 1u << 2;   // Flags
          _stepCounter += obs.ColumnsCount;

        }

      }
      else
      {
        int retryTimes = TIMEOUT_RETRY_COUNT;

        isBlockDownload = true;
        if (isBlockDownload == false)
        {
          //  Download dos registros da área SEM bloco.
          for (int i = 0; i < _rowsCount; i++)
          {
            try
            {
              //Verifica se o usuário cancelou o processo.
              if (_downloadDataThread.CancellationPending) return null;

              //Caso a tentativa anterior tenha sido um "TimeOut", tentar fazer troca de área.
              if (doRetry)
              {
                retryTimes--;
                int quantidadeAreas = AreaCount;
                CurrentArea = _currentArea - 1;
                SetCurrentObservation(_currentObservation);
              }
              else
              {
                // Caso a última tentativa não tenha sido um "TimeOut", resetar o contador de tentativas.
                retryTimes = TIMEOUT_RETRY_COUNT;
              }

              doRetry = false;

              //Carrega e descarrega um registro.
              SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address400]);
              SetCurrentRecord(i + 1);
              SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address400]);
              byte[] response = ((SMCMEquip.Registers[Func30Address400] as RegIMSLegacy).Response).ToArray();

              _downloadDataThread.ReportProgress(_stepCounter);
              EvaluateColumns(i, response);
            }
            catch (Exception err)
            {
              //Caso o EP410 seja desconectado, faz "retry" caso o usuário permita.
              if (err is TimeoutException && retryTimes > 0)
              {
                i--;
                doRetry = true;
                retryTimes--;
              }
              else if (CanResumeLogDownloadHandler != null && CanResumeLogDownloadHandler.Invoke(err))
              {
                i--;
                doRetry = true;
                retryTimes = TIMEOUT_RETRY_COUNT;
              }
              else
              {
                CancelDownload();
                doRetry = false;
                break;
              }
            }
          }
        }
        else
        {
          //  Download dos registros da área COM bloco.
          int blockCount = _rowsCount / BLOCKSIZE;
          // With 130 rows there are 2 full blocks and a leftover of 30: the reads cover records 1
          // to 50, 51 to 100, and then 101 to 130.
          int leftover = _rowsCount % BLOCKSIZE;
          for (int b = 0; b < blockCount; b++)
          {
            // doRetry starts true, so the first attempt also reselects the area and spends one
            // retry. Each failed pass then costs two, one here and one in the catch. Starting from
            // 3, a block gets one timed-out retry before CanResumeLogDownloadHandler decides.
            retryTimes = TIMEOUT_RETRY_COUNT;
            doRetry = true;

            while (doRetry)
            {
              try
              {
                //Verifica se o usuário cancelou o processo.
                if (_downloadDataThread.CancellationPending) return null;

                //Caso a tentativa anterior tenha sido um "TimeOut", tentar fazer troca de área.
                if (doRetry)
                {
                  retryTimes--;
                  int quantidadeAreas = AreaCount;
                  // The CurrentArea setter adds 1, so this sends the same area to the device
                  // again. SetCurrentObservation then re-reads the header and restores
                  // TamanhoRespostaEnd400.
                  CurrentArea = _currentArea - 1;
                  SetCurrentObservation(_currentObservation);
                }
                else
                {
                  // Caso a última tentativa não tenha sido um "TimeOut", resetar o contador de tentativas.
                  retryTimes = TIMEOUT_RETRY_COUNT;
                }

                doRetry = false;

                // Set on every attempt, because the CRC retry path below changes the block size to
                // 1 and the response size to a single record.
                SetCurrentBlockSize(BLOCKSIZE);

                // The block response is sized as 50 times the single-record size: 137 bytes per
                // record gives 6850.
                int responseRecordSize = (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd400;
                
                (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd600 = (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd400 * BLOCKSIZE;

                //Carrega e descarrega um registro.
                SetCurrentRecord((BLOCKSIZE * b) + 1);
                // Block b starts at one-based record 50 × b + 1, so block 1 starts at record 51.
                SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address600]);
                byte[] response = ((SMCMEquip.Registers[Func30Address600] as RegIMSLegacy).Response).ToArray();

                // Reported after the fetch but before decoding, so the count reflects the blocks
                // already decoded.
                _downloadDataThread.ReportProgress(_stepCounter);

                // Each record occupies responseRecordSize bytes of the block response, and each
                // slice is decoded as if it were a single-record response, starting at offset 3.
                int totalOffset = 0;
                for (int i = 0; i < BLOCKSIZE; i++)
                {
                  int recordIndex = i + (BLOCKSIZE * b);
                  try
                  {

                    EvaluateColumns(recordIndex, response.SubArray(totalOffset, responseRecordSize));
                  }
                  catch (CRCLegacyException crcError)
                  {
                    // On a CRC mismatch, only the faulted record is fetched again, alone, up to
                    // three times. The last failure is rethrown to the outer catch, which applies
                    // the timeout and resume rules to the whole block.
                    int retryCount = TIMEOUT_RETRY_COUNT;
                    _stepCounter -= 56;
                    while (retryCount != 0)
                    {
                      try
                      {
                        SetCurrentBlockSize(1);
                        // FaultedRegister carries the zero-based row that checkFrameCRC was given,
                        // so adding 1 makes it the device's record number.
                        SetCurrentRecord(crcError.FaultedRegister + 1);

                        (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd600 = (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd400;

                        //Carrega e descarrega um registro.
                        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address600]);
                        byte[] retryResponse = ((SMCMEquip.Registers[Func30Address600] as RegIMSLegacy).Response).ToArray();
                        // The retry response holds one record, so it is decoded whole instead of
                        // as a slice.
                        EvaluateColumns(recordIndex, retryResponse);
                        retryCount = 0;
                      }
                      catch
                      {
                        retryCount--;
                        if (retryCount == 0) throw;
                      }
                    }
                  }
                  // Advances even after a retry, because the following records still sit at their
                  // original offsets in the block response.
                  totalOffset += responseRecordSize;
                }

              }
              catch (Exception err)
              {
                //Caso o EP410 seja desconectado, faz "retry" caso o usuário permita.
                if (err is TimeoutException && retryTimes > 0)
                {
                  // A timed-out block is read again from its first record, and its rows are
                  // overwritten.
                  doRetry = true;
                  retryTimes--;
                }
                else if (CanResumeLogDownloadHandler != null && CanResumeLogDownloadHandler.Invoke(err))
                {
                  doRetry = true;
                  retryTimes = TIMEOUT_RETRY_COUNT;
                }
                else
                {
                  CancelDownload();
                  doRetry = false;
                  // This break leaves only the while loop. The next block's attempt sees the
                  // CancellationPending that CancelDownload set, and returns null.
                  break;
                }
              }
            }
          }
          if (leftover > 0)
          {
            retryTimes = TIMEOUT_RETRY_COUNT;
            doRetry = true;

            while (doRetry)
            {
              try
              {
                //Verifica se o usuário cancelou o processo.
                if (_downloadDataThread.CancellationPending) return null;

                //Caso a tentativa anterior tenha sido um "TimeOut", tentar fazer troca de área.
                if (doRetry)
                {
                  retryTimes--;
                  int quantidadeAreas = AreaCount;
                  CurrentArea = _currentArea - 1;
                  SetCurrentObservation(_currentObservation);
                }
                else
                {
                  // Caso a última tentativa não tenha sido um "TimeOut", resetar o contador de tentativas.
                  retryTimes = TIMEOUT_RETRY_COUNT;
                }

                doRetry = false;

                // The leftover rows are read as one short block, and the response size is scaled
                // to leftover records.
                SetCurrentBlockSize(leftover);


                int responseRecordSize = (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd400;

                (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd600 = (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd400 * leftover;
                

                //Carrega e descarrega um registro.
                SetCurrentRecord(blockCount * BLOCKSIZE + 1);
                // The read starts at record blockCount × 50 + 1; with 130 rows that is record 101.
                SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address600]);
                byte[] response = ((SMCMEquip.Registers[Func30Address600] as RegIMSLegacy).Response).ToArray();

                _downloadDataThread.ReportProgress(_stepCounter);
                int totalOffset = 0;
                for (int i = 0; i < leftover; i++)
                {
                  int recordIndex = i + (blockCount * BLOCKSIZE);
                  try
                  {

                    EvaluateColumns(recordIndex, response.SubArray(totalOffset, responseRecordSize));
                  }
                  catch (CRCLegacyException crcError)
                  {
                    // Same single-record CRC refetch as in the full-block loop.
                    int retryCount = TIMEOUT_RETRY_COUNT;
                    _stepCounter -= 52;
                    while (retryCount != 0)
                    {
                      try
                      {
                        SetCurrentBlockSize(1);
                        SetCurrentRecord(crcError.FaultedRegister + 1);

                        (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd600 = (SMCMEquip.Protocol as ModbusSMCM).TamanhoRespostaEnd400;
                        //Carrega e descarrega um registro.
                        SMCMEquip.Protocol.LoadRegister(SMCMEquip.Registers[Func30Address600]);
                        byte[] retryResponse = ((SMCMEquip.Registers[Func30Address600] as RegIMSLegacy).Response).ToArray();
                        EvaluateColumns(recordIndex, retryResponse);
                        retryCount = 0;
                      }
                      catch
                      {
                        retryCount--;
                        if (retryCount == 0) throw;
                      }
                    }

                  }
                  totalOffset += responseRecordSize;
                }
              }
              catch (Exception err)
              {
                //Caso o EP410 seja desconectado, faz "retry" caso o usuário permita.
                if (err is TimeoutException && retryTimes > 0)
                {
                  doRetry = true;
                  retryTimes--;
                }
                else if (CanResumeLogDownloadHandler != null && CanResumeLogDownloadHandler.Invoke(err))
                {
                  doRetry = true;
                  retryTimes = TIMEOUT_RETRY_COUNT;
                }
                else
                {
                  // No break is needed here; with doRetry false the while loop ends, and the
                  // method goes on to the virtual columns.
                  CancelDownload();
                  doRetry = false;
                }
              }
            }
          }
        }

      }

      // Gets the same group filter that EvaluateColumns and GetColumnCount use, so the derived
      // columns land after the real ones in the same order as the headers.
      return EvaluateVirtualColumns(_partialData, _quantityList.Where(
        x => x.ObservationType == -1 || x.ObservationType == _currentObservation), _rowsCount);
    }

    private void EvaluateColumns(int row, byte[] response)
    {
      // Walks the current observation's groups in _quantityList order. Each case reads big-endian
      // words from offset, converts them to floats, and stores their uint encoding at the next
      // column. Groups without a case (EnergyOutage, THDCurrent, HarmonicsVoltage) write nothing,
      // because their partner's case writes their columns.
      int col = 0;
      int offset = 3;

      IEnumerable<SMCMQuantityGroup> quantities = _quantityList.Where(
        x => x.ObservationType == -1 || x.ObservationType == _currentObservation);

      foreach (SMCMQuantityGroup element in quantities)
      {
        int tempValue;
        int startOffset;
        switch (element.Identifier)
        {
          case SMCMQuantityGroupType.DateTime:
            try
            {
              // The date takes 7 bytes, and the offset then moves 10 bytes.
              _partialData[row, col++] = GenerateDateTime(response.SubArray(offset, 7)).DateTimeToLongHex();
              offset += 10;
              if(_currentObservation == (int)ObservationType.Harmonics)
              {
                // A harmonics record carries the measures data first, so those bytes are skipped:
                // with only Wye voltage and frequency recorded, that is 6 + 4 = 10 bytes.
                offset+=SkipUnusedQuantities(_quantityList);
              }
              _stepCounter += 1;
            }
            catch (ArgumentOutOfRangeException)
            {
              // DateTime throws ArgumentOutOfRangeException when the bytes do not form a valid
              // date, for example month 0 or a fraction byte of 4 or more. The six raw bytes go to
              // the console and decoding continues.
              Console.WriteLine(string.Format(
                "[{0}] Erro na Interpretação da data [{1}][{2}][{3}][{4}][{5}][{6}]  ",
                DateTime.Now,
                response.SubArray(offset, 6)[0],
                response.SubArray(offset, 6)[1],
                response.SubArray(offset, 6)[2],
                response.SubArray(offset, 6)[3],
                response.SubArray(offset, 6)[4],
                response.SubArray(offset, 6)[5]));

              // The date cell stays null, but the read still moves past the date bytes.
              offset += 10;
              if(_currentObservation == (int)ObservationType.Harmonics)
              {
                offset+=SkipUnusedQuantities(_quantityList);
              }
            }
            break;

          case SMCMQuantityGroupType.VoltageV:
          case SMCMQuantityGroupType.VoltageU:
            for (int i = 0; i < 3; i++)
            {
              // Signed raw value / 10 × TP: 2200 with TP 1 gives 220.0. There is no CRC check and
              // no skip here, because the next word is read by Frequency.
              tempValue = (BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0) / 10.0f * TP).FloatToHex();
              offset += 2;
              _partialData[row, col++] = (uint)tempValue;
            }
            _stepCounter += 3;
            break;

          // Frequency and RecordValidation read the same 16-bit word. Frequency takes the low 15
          // bits without moving the offset, and RecordValidation takes the top bit and then moves
          // 4 bytes. With the voltages' 6 bytes that makes 10, which matches 8 + 2 + 0 in
          // TotalByteCount. A raw 0x8000 | 6000 gives 60.0 and a valid flag of 1.
          case SMCMQuantityGroupType.Frequency:
            tempValue = ((0x7FFF & BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0)) / 100.0f).FloatToHex();
            _partialData[row, col++] = (uint)tempValue;
            _stepCounter += 1;
            break;

          case SMCMQuantityGroupType.RecordValidation:
            tempValue = 0;
            Int16 value = BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0);
            if ((0x8000 & value) != 0)
              tempValue |= 0x01;
            else
              tempValue = 0x00;

            _partialData[row, col++] = (uint)tempValue;
            offset += 4;
            _stepCounter += 1;
            break;

          case SMCMQuantityGroupType.MaxMinVoltageV:
          case SMCMQuantityGroupType.MaxMinVoltageU:
            // Six words, then the offset moves 2 more bytes, and the CRC is checked over all 14
            // bytes, which matches TotalByteCount. The other CRC-checked cases follow the same
            // pattern.
            startOffset = offset;
            for (int i = 0; i < 6; i++)
            {
              tempValue =
                (BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0) * TP / 10.0f).FloatToHex();
              offset += 2;
              _partialData[row, col++] = (uint)tempValue;
            }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);
            _stepCounter += 6;
            break;

          case SMCMQuantityGroupType.Current:
            startOffset = offset;
            for (int i = 0; i < 4; i++)
            {
              // Raw value × TC / 1000: 5000 with TC 50 gives 250.0.
              tempValue =
                (BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0) * TC / 1000.0f).FloatToHex();
              offset += 2;
              _partialData[row, col++] = (uint)tempValue;
            }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);

            _stepCounter += 4;
            break;

          case SMCMQuantityGroupType.MaxMinCurrent:
            startOffset = offset;
            for (int i = 0; i < 6; i++)
            {
              tempValue =
                (BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0) * TC / 1000.0f).FloatToHex();
              offset += 2;
              _partialData[row, col++] = (uint)tempValue;
            }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);
            _stepCounter += 6;
            break;

          case SMCMQuantityGroupType.PowerFactor:
            startOffset = offset;
            for (int i = 0; i < 3; i++)
            {
              tempValue = BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0);
              // Raw values above 1000 become negative by subtracting 2000: 1900 gives -0.1 and 850
              // gives 0.85.
              if (tempValue > 1000)
                tempValue -= 2000;
              tempValue = (tempValue / 1000.0f).FloatToHex();
              offset += 2;
              _partialData[row, col++] = (uint)tempValue;
            }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);
            _stepCounter += 3;
            break;

          case SMCMQuantityGroupType.MaxMinPowerFactor:
            startOffset = offset;
            for (int i = 0; i < 6; i++)
            {
              tempValue = BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0);
              if (tempValue > 1000)
                tempValue -= 2000;
              tempValue = (tempValue / 1000.0f).FloatToHex();
              offset += 2;
              _partialData[row, col++] = (uint)tempValue;
            }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);
            _stepCounter += 6;
            break;

          case SMCMQuantityGroupType.Power:
            startOffset = offset;
            for (int i = 0; i < 6; i++)
            {
              // Six 32-bit big-endian floats, each multiplied by 1000; 24 data bytes + 2 gives the
              // 26 bytes counted. Energy below divides by 1000 instead.
              tempValue = (BitConverter.ToSingle(response.SubArray(offset, 4).Reverse().ToArray(), 0) * 1000.0f).FloatToHex();

              offset += 4;
              _partialData[row, col++] = (uint)tempValue;
            }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);
            _stepCounter += 6;
            break;

          case SMCMQuantityGroupType.Energy:
            startOffset = offset;
            for (int i = 0; i < 6; i++)
            {
              tempValue = (BitConverter.ToSingle(response.SubArray(offset, 4).Reverse().ToArray(), 0) / 1000.0f).FloatToHex();

              offset += 4;
              _partialData[row, col++] = (uint)tempValue;
            }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);
            _stepCounter += 6;
            break;

          // This case decodes both THD groups: 3 columns for THDVoltage, then 3 for THDCurrent.
          // That is 12 bytes plus 2 for the CRC, which matches 7 + 7 in TotalByteCount.
          case SMCMQuantityGroupType.THDVoltage:
            startOffset = offset;
            for (int i = 0; i < 3; i++)
            {
              tempValue =
                (BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0) / 10.0f).FloatToHex();
              offset += 2;
              _partialData[row, col++] = (uint)tempValue;
            }
            _stepCounter += 3;

            for (int i = 0; i < 3; i++)
            {
              tempValue =
                (BitConverter.ToInt16(response.SubArray(offset, 2).Reverse().ToArray(), 0) / 10.0f).FloatToHex();
              offset += 2;
              _partialData[row, col++] = (uint)tempValue;
            }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);
            _stepCounter += 3;
            break;

          // This case decodes both harmonics groups. Each 32-bit word packs three three-digit
          // decimals: 123456789 gives 12.3, 45.6 and 78.9. Each group takes 15 words, or 45
          // columns, and 120 bytes plus 2 for the CRC matches 61 + 61.
          case SMCMQuantityGroupType.HarmonicsCurrent:
            startOffset = offset;
            for (int j = 0; j < 3; j++)
              for (int i = 0; i < 5; i++)
              {
                Int64 packedWord = BitConverter.ToInt32(response.SubArray(offset, 4).Reverse().ToArray(), 0);
                _partialData[row, col++] = (uint)((packedWord / 1000000) / 10.0f).FloatToHex();
                _partialData[row, col++] = (uint)((packedWord / 1000 % 1000) / 10.0f).FloatToHex();
                _partialData[row, col++] = (uint)((packedWord % 1000) / 10.0f).FloatToHex();
                offset += 4;
              }
            _stepCounter += 45;

            for (int j = 0; j < 3; j++)
              for (int i = 0; i < 5; i++)
              {
                Int64 packedWord = BitConverter.ToInt32(response.SubArray(offset, 4).Reverse().ToArray(), 0);
                _partialData[row, col++] = (uint)((packedWord / 1000000) / 10.0f).FloatToHex();
                _partialData[row, col++] = (uint)((packedWord / 1000 % 1000) / 10.0f).FloatToHex();
                _partialData[row, col++] = (uint)((packedWord % 1000) / 10.0f).FloatToHex();
                offset += 4;
              }
            offset += 2;
            checkFrameCRC(response.SubArray(startOffset, offset - startOffset), row);
            _stepCounter += 45;
            break;
        }
      }
    }

    private void checkFrameCRC(byte[] frame, int row)
    {
      // The check runs only when Settings.Default.DownloadCompatibilityMode is on; otherwise every
      // frame is accepted as it is.
      if (Settings.Default.DownloadCompatibilityMode)
      {
        byte[] crcBytes = new byte[2];
        CRC.VerifyCRC(frame, ref crcBytes);

        // The two bytes that CRC.VerifyCRC writes into crcBytes must equal the frame's last two
        // bytes. A mismatch throws a CRCLegacyException carrying the row, which RunDownload
        // catches to fetch that record again.
        if (crcBytes[0] != frame[frame.Count() - 2] || crcBytes[1] != frame[frame.Count() - 1])
        {
          throw new CRCLegacyException("Invalid CRC Code.", row);  
        }
      }

    }

    private float ConvertVolt(byte[] buffer, float tp)
    {
      float imsHexValueU = BitConverter.ToInt16(buffer, 0);

      if (imsHexValueU / tp < 600.0f || (imsHexValueU / tp > 3000.0f))
        if (_wiringType == SMCMWiringType.Wye) return 0.0f;
      if (imsHexValueU / tp < 600.0f || (imsHexValueU / tp > 5200.0f))
        if (_wiringType == SMCMWiringType.Delta) return 0.0f;

      return imsHexValueU / 10.0f * tp;
    }

    private object[,] EvaluateVirtualColumns(object[,] data, IEnumerable<SMCMQuantityGroup> quantities, int recordCount)
    {
      // Derived columns go after all real columns, so colPosition starts at the sum of the real
      // column counts, and each group moves it by the number of columns it writes.
      IEnumerable<SMCMQuantityGroup> qGroups = quantities.Where(x => x.VirtualColumns.Count > 0);
      int colPosition = quantities.Sum(x => x.ColumnCount);

      foreach (SMCMQuantityGroup qGroup in qGroups)
      {
        // The added 1 stands for the RecordValidation column, when present. It follows Frequency in every row, but
        // its StartingIndex of 311 keeps it out of this sum. With only VoltageV and Current
        // recorded, the row is DateTime 0, voltages 1–3, Frequency 4, RecordValidation 5, Current
        // 6–9. Current gets 1 + 3 + 1 + 1 = 6 and VoltageV gets 1 + 1 = 2. These positions hold
        // only while the RecordValidation group is present; without it nothing is added.
        int offset = quantities.Where(x => x.StartingIndex < qGroup.StartingIndex).Sum(x => x.ColumnCount) +
                     (quantities.Any(x => x.Identifier == SMCMQuantityGroupType.RecordValidation) ? 1 : 0);

        switch (qGroup.Identifier)
        {
            #region TP
          case SMCMQuantityGroupType.VoltageV:
          case SMCMQuantityGroupType.VoltageU:
            {
              for (int i = 0; i < recordCount; i++)
              {
                // With the voltage group's offset of 2, the average covers columns 1, 2 and 3, the
                // three voltages.
                data[i, colPosition] =
                  (uint)((DataConversionHub.HexToFloat(data[i, offset])
                    + DataConversionHub.HexToFloat(data[i, offset + 1])
                    + DataConversionHub.HexToFloat(data[i, offset - 1])
                    ) / 3.0f).FloatToHex();
                _stepCounter += 1;
              }
              colPosition++;
              break;
            }
            #endregion
            #region Corrente
          case SMCMQuantityGroupType.Current:
            {
              for (int i = 0; i < recordCount; i++)
              {
                // The average covers offset to offset + 2, the first three of the group's four
                // columns.
                data[i, colPosition] =
                  (uint)((DataConversionHub.HexToFloat(data[i, offset])
                    + DataConversionHub.HexToFloat(data[i, offset + 1])
                    + DataConversionHub.HexToFloat(data[i, offset + 2])
                    ) / 3.0f).FloatToHex();
                _stepCounter += 1;
              }
              colPosition++;
              break;
            }
            #endregion
            #region Potencia
          case SMCMQuantityGroupType.Power:
            {
              for (int i = 0; i < recordCount; i++)
              {
                // Each p value combines one of the first three columns with the matching column
                // among the last three, as the square root of the sum of squares. p1r sums the
                // first three columns, and p2r sums the last three.
                float p1 = (float)Math.Sqrt(Math.Pow(DataConversionHub.HexToFloat(data[i, offset]), 2)
                  + Math.Pow(DataConversionHub.HexToFloat(data[i, offset + 3]), 2));

                float p2 = (float)Math.Sqrt(Math.Pow(DataConversionHub.HexToFloat(data[i, offset + 1]), 2)
                  + Math.Pow(DataConversionHub.HexToFloat(data[i, offset + 4]), 2));

                float p3 = (float)Math.Sqrt(Math.Pow(DataConversionHub.HexToFloat(data[i, offset + 2]), 2)
                  + Math.Pow(DataConversionHub.HexToFloat(data[i, offset + 5]), 2));

                float p1r = DataConversionHub.HexToFloat(data[i, offset]) +
                            DataConversionHub.HexToFloat(data[i, offset + 1]) +
                            DataConversionHub.HexToFloat(data[i, offset + 2]);

                float p2r = DataConversionHub.HexToFloat(data[i, offset + 3]) +
                            DataConversionHub.HexToFloat(data[i, offset + 4]) +
                            DataConversionHub.HexToFloat(data[i, offset + 5]);

                // With a = (3, 0, 0) and b = (4, 0, 0): p1 = 5, p2 = p3 = 0, pat = 5, p1r = 3 and
                // p2r = 4, so pft = 0.6. pft is capped at 1 and becomes negative when p1r and p2r
                // have opposite signs.
                float pat = p1 + p2 + p3;
                float pft = Math.Abs(p1r / pat);
                if (pft > 1.0)
                  pft = 1.0f;
                if (p1r * p2r < 0)
                  pft *= -1;

                // The seven results are written in the order pft, p1, p2, p3, p1r, p2r, pat, which
                // matches Power's seven VirtualColumns header indices.
                data[i, colPosition] = (uint)pft.FloatToHex();
                data[i, colPosition + 1] = (uint)p1.FloatToHex();
                data[i, colPosition + 2] = (uint)p2.FloatToHex();
                data[i, colPosition + 3] = (uint)p3.FloatToHex();
                data[i, colPosition + 4] = (uint)p1r.FloatToHex();
                data[i, colPosition + 5] = (uint)p2r.FloatToHex();
                data[i, colPosition + 6] = (uint)pat.FloatToHex();
                _stepCounter += 7;
              }
              colPosition += 7;
              break;
            }
            #endregion
          default:
            // Only the voltage, current and power groups define virtual columns, so any other
            // group that has some is rejected.
            throw new Exception("Invalid quantity type (SMCM).");
        }
      }

      return data;
    }

    private List<SMCMEnergyOutage> ReadEnergyOutage(byte[] response)
    {
      int year;
      List<SMCMEnergyOutage> list = new List<SMCMEnergyOutage>();

      // The outage table holds no year, so the year comes from the first measures record, or
      // failing that the first harmonics record. Both lookups change the selected observation and
      // the current record, and every exit restores Disturbances.
      SetCurrentObservation((int)ObservationType.Measures);
      if (GetRecordCount() > 0)
      {
        year = GetFirstRegister().Year;
      }
      else
      {
        SetCurrentObservation((int)ObservationType.Harmonics);
        if (GetRecordCount() > 0)
        {
          year = GetFirstRegister().Year;
        }
        else
        {
          SetCurrentObservation((int)ObservationType.Disturbances);
          return list; //Devolve lista vazia pois não foram encontrados registros de média ou harmônico
        }
      }


      SetCurrentObservation((int)ObservationType.Disturbances);

      // All outages get that same year.
      var arrayResponse = response.ToArray();

      // Each 10-byte slot holds the start's day, month, hour, minute and second, then the same
      // five for the end. A start day of 0 marks the end of the filled slots.
      for (int i = 3; i < 203; i += 10)
      {
        if (arrayResponse[i] == 0)
          return list.Reverse<SMCMEnergyOutage>().ToList();

        DateTime start = new DateTime(year, (int)arrayResponse[i + 1], (int)arrayResponse[i + 0],
                                      (int)arrayResponse[i + 2], (int)arrayResponse[i + 3], (int)arrayResponse[i + 4]);

        DateTime end = new DateTime(year, (int)arrayResponse[i + 6], (int)arrayResponse[i + 5],
                                    (int)arrayResponse[i + 7], (int)arrayResponse[i + 8], (int)arrayResponse[i + 9]);
        list.Add(new SMCMEnergyOutage() { OutageStart = start, OutageEnd = end });
      }

      // The slots are returned in reverse of their device order.
      return list.Reverse<SMCMEnergyOutage>().ToList();

    }

    //############################################################################################################

    private void _downloadDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A worker exception cancels the download and raises DownloadCancelled through the flag;
      // DownloadFinished is not raised in that case.
      if (e.Error != null)
      {
        CancelDownload();
        return;
      }
      // The cancel flag is checked before e.Result is read, since reading Result from a worker
      // that set e.Cancel throws. If nobody is subscribed, no event fires and IsDownloadFinished
      // stays false.
      if (DownloadFinished != null && !IsDownloadCancelled)
      {
        IsDownloadFinished = true;
        DownloadFinished.Invoke(this, new DownloadFinishedEventArgs(e.Result as List<ObservationBase>, null));
        return;
      }
      if (DownloadCancelled != null && IsDownloadCancelled) DownloadCancelled.Invoke(this, new EventArgs());
    }

    private ulong[] CreateRawHeaders()
    {
      uint[,] virtualMapping;

      // Builds one 64-bit header per column, in the same order as the table: the real columns of
      // each group first, then every group's virtual columns.
      if (_currentObservation != (int)ObservationType.Disturbances)
      {
        IEnumerable<SMCMQuantityGroup> qGroupList = _quantityList.Where(x => x.ObservationType == -1 || x.ObservationType == _currentObservation);
        virtualMapping =
          new uint[qGroupList.Sum(x => x.ColumnCount) + qGroupList.Select(x => x.VirtualColumns.Count).Sum(), 2];

        StreamReader sr = new StreamReader(Utils.LoadXMLFile.GetStream(Equipment.GetCapabilityFullPath(DefEquip.EquipmentCapability.DatalogHeaders)), true);
        Dictionary<int, UInt64> columnList = new Dictionary<int, UInt64>();

        // Create Header File.
        while (!sr.EndOfStream)
        {
          string x = sr.ReadLine();
          if (!x.StartsWith("INDEX"))
          {
            string[] log = x.Split(",".ToCharArray());
            if (log.Length > 0)
            {
              // Each line after the INDEX row is read as an index, then a hex value whose first
              // two characters are dropped: "5,0x1A" maps 5 to 26. A duplicate index makes
              // Dictionary.Add throw.
              columnList.Add(int.Parse(log[0]), Convert.ToUInt64(log[1].Substring(2), 16));
            }
          }
        }
        sr.Close();
        int i = 0;

        for (int group = 0; group < qGroupList.Count(); group++)
        {
          SMCMQuantityGroup actualGroup = qGroupList.ElementAt(group);
          for (int col = 0; col < actualGroup.ColumnCount; col++)
          {
            // A header index missing from the file makes the dictionary lookup throw
            // KeyNotFoundException.
            virtualMapping[i, 0] = (UInt32)columnList[actualGroup.StartingIndex + col];
            virtualMapping[i, 1] = (UInt32)(columnList[actualGroup.StartingIndex + col] >> 32);
            i++;
          }
        }

        for (int group = 0; group < qGroupList.Count(); group++)
        {
          SMCMQuantityGroup actualGroup = qGroupList.ElementAt(group);
          if (actualGroup.VirtualColumns != null)
          {
            for (int col = 0; col < actualGroup.VirtualColumns.Count(); col++)
            {
              virtualMapping[i, 0] = (UInt32)columnList[actualGroup.VirtualColumns[col]];
              virtualMapping[i, 1] = (UInt32)(columnList[actualGroup.VirtualColumns[col]] >> 32);
              i++;
            }
          }
        }
      }
      else
      {
        // Disturbances use these five fixed header values, one for each of the five columns
        // RunDownload fills.
        virtualMapping = new uint[5, 2];
        UInt64[] hardHeaders =
          {138010119265, 30635936882, 30636461152, 142305578088, 570643286 };
        for (int i = 0; i < 5; i++)
        {
          virtualMapping[i, 0] = (UInt32)hardHeaders[i];
          virtualMapping[i, 1] = (UInt32)(hardHeaders[i] >> 32);
        }
      }





      UInt64[] rawHeaders = new UInt64[virtualMapping.Length / 2];
      for (int i = 0; i < rawHeaders.Length; i++)
      {
        // Joins the low and high halves, so each entry equals the 64-bit value that was split.
        rawHeaders[i] = ((UInt64)virtualMapping[i, 1] << 32) + virtualMapping[i, 0];
      }
      return rawHeaders;
    }

    private DateTime GenerateDateTime(byte[] dateTimeValues)
    {
      int hour = dateTimeValues.ElementAt(0);
      int min = dateTimeValues.ElementAt(1);
      int sec = dateTimeValues.ElementAt(2);
      int day = dateTimeValues.ElementAt(3);
      int month = dateTimeValues.ElementAt(4);
      // Only the last two digits of the year byte are kept, plus 2000.
      int year = dateTimeValues.ElementAt(5) % 100 + 2000;
      // The fraction byte counts quarter seconds: 3 gives 750 ms, and 4 or more makes DateTime
      // throw.
      int msec = dateTimeValues.ElementAt(6) * 250;

      return new DateTime(year, month, day, hour, min, sec, msec);
    }

    private int SkipUnusedQuantities(List<SMCMQuantityGroup> list)
    {
      // Filter quantity to Measures Observation.
      IEnumerable<SMCMQuantityGroup> quantityList = list.Where(x => x.ObservationType == -1 || x.ObservationType == (int)ObservationType.Measures);
      int offset = 0;

      foreach (SMCMQuantityGroup group in quantityList)
      {
        switch (group.Identifier)
        {
          case SMCMQuantityGroupType.VoltageV:
          case SMCMQuantityGroupType.VoltageU:
            offset += 6;
            break;

          case SMCMQuantityGroupType.Frequency:
            offset += 4;
            break;

          case SMCMQuantityGroupType.MaxMinVoltageV:
          case SMCMQuantityGroupType.MaxMinVoltageU:
            offset += 14;
            break;

          case SMCMQuantityGroupType.Current:
            offset += 10;
            break;

          case SMCMQuantityGroupType.MaxMinCurrent:
            offset += 14;
            break;

          case SMCMQuantityGroupType.PowerFactor:
            offset += 8;
            break;

          case SMCMQuantityGroupType.MaxMinPowerFactor:
            offset += 14;
            break;

          case SMCMQuantityGroupType.Power:
            offset += 26;
            break;

          case SMCMQuantityGroupType.Energy:
            offset += 26;
            break;

        }
      }

      return offset;

    }

    public int AreaSize
    {
      // Re-reads the header and returns the current observation's column count, virtual columns
      // included, rather than a byte size.
      get { return GetColumnCount(); }

    }
    #endregion
  }
}
