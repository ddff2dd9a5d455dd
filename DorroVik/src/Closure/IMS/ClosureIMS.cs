/*
 * Reads and writes an IMS meter's closure schedule over the meter's register protocol, and
 * triggers a manual period close. The device exposes 13 closure slots through one select register:
 * writing an index there selects the slot whose day and time registers are then read or written.
 * Write converts a ClosureData into one record per slot and commits all 13. Read fetches all 13
 * and converts the valid ones back. Each public operation catches failures, reports them through
 * the status services, logs them to the console and returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PnPAL;
using PnPAL.Physical.Layers;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using DorroVik.Closure.Data;

namespace DorroVik.Closure.IMS
{
    public class ClosureIMS : IClosureHandler
    {
        #region Constants

        static readonly string regNameSelect = "u16FechamentoSelect";
        static readonly string regNameDay = "u16FechamentoDia";
        static readonly string regNameTime = "u16FechamentoHorario";
        /// <summary>
        /// Day and time register names, day first and time second; the value array in Commit and
        /// the indexing in Fetch rely on this order.
        /// </summary>
        readonly static string[] dataRegs = { regNameDay, regNameTime };
        static readonly string regNameClosePeriod = "touClosePeriod";
        /// <summary>
        /// Number of slots, indexes 0 to 12, each cast to and from ClosureDataMonths.
        /// </summary>
        const int closureCount = 13;
        /// <summary>
        /// A day of 0 marks a slot as unused; IsValid tests only the day.
        /// </summary>
        const int InvalidValue = 0;

        #endregion

        #region Properties

        /// <summary>
        /// Buffer shared by the private steps: ConvertIn fills it for Commit, and Fetch fills it
        /// for ConvertOut. Each fill clears it first, so it only ever holds the latest operation's
        /// slots.
        /// </summary>
        List<IMSClosureData> dataList;

        #endregion

        #region Private Methods

        /// <summary>
        /// For each slot in order, writes the slot index to the select register and then writes its
        /// day and time together in one call.
        /// </summary>
        private void Commit(Meter e)
        {
            RegisterBase reg = e.Registers[regNameSelect];

            foreach (IMSClosureData closure in this.dataList)
            {
                // Invalidated before each index write, as in Fetch.
                reg.Invalidate();

                // Write Index
                reg.Value = closure.Index;

                // Write Day and Time
                e.Protocol.WriteRegisters(dataRegs, new[] { closure.Day, closure.Time }, false);
            }
        }

        IMSClosureData GetNullDataForIndex(int i)
        {
            return new IMSClosureData { Index = i, Day = InvalidValue, Time = InvalidValue };
        }

        /// <summary>
        /// Always produces 13 records. If the schedule is disabled they are all zeroed. Otherwise
        /// each index takes the first Days entry whose month casts to that index, and months with
        /// no entry are zeroed.
        /// </summary>
        private void ConvertIn(ClosureData data)
        {
            this.dataList.Clear();

            // if disabled, add trivial transitions and return
            if (!data.IsEnabled)
            {
                for (int i = 0; i < closureCount; i++)
                    this.dataList.Add(this.GetNullDataForIndex(i));

                return;
            }

            // else, fill the remains
            for (int i = 0; i < ClosureIMS.closureCount; i++)
            {
                var selected = (from o in data.Days
                                where (int)o.Month == i
                                select o).FirstOrDefault();

                if (selected == null)
                {
                    this.dataList.Add(this.GetNullDataForIndex(i));
                    continue;
                }

                // Time is stored as minutes after midnight; for example, day 15 at 13:30 becomes
                // Day 15, Time 810.
                IMSClosureData d = new IMSClosureData
                {
                    Index = i,
                    Day = selected.Day,
                    Time = (int)selected.Time.TimeOfDay.TotalMinutes
                };

                this.dataList.Add(d);
            }
        }

        /// <summary>
        /// Each iteration writes the slot index and then loads the day and time registers, so the
        /// values read belong to that slot.
        /// </summary>
        private void Fetch(Meter e)
        {
            this.dataList.Clear();

            RegisterBase idReg = e.Registers[regNameSelect];
            RegisterBase[] dataRegs = (from o in ClosureIMS.dataRegs select e.Registers[o]).ToArray();
            RegisterBase dayReg = dataRegs[0];
            RegisterBase timeReg = dataRegs[1];

            for (int i = 0; i < closureCount; i++)
            {
                // Force for reading
                idReg.Invalidate(); 
                idReg.Value = i;

                e.Protocol.LoadRegisters(dataRegs);

                IMSClosureData d = new IMSClosureData
                {
                    Index = i,
                    Day = (int)dayReg.Value,
                    Time = (int)timeReg.Value,
                };

                this.dataList.Add(d);
            }
        }

        /// <summary>
        /// If no slot has a non-zero day, only IsEnabled is cleared and Days keeps its old entries.
        /// Otherwise Days is rebuilt from the valid slots only.
        /// </summary>
        private void ConvertOut(ClosureData data)
        {
            if ((from o in this.dataList where o.IsValid select o).Count() == 0)
            {
                data.IsEnabled = false;
                return;
            }

            data.IsEnabled = true;
            data.Days.Clear();

            foreach (IMSClosureData closure in this.dataList)
            {
                if (closure.IsValid)
                {
                    ClosureData.ClosureDataDay day = new ClosureData.ClosureDataDay
                            {
                                Month = (ClosureDataMonths)closure.Index,
                                Day = closure.Day,
                                DayTimeSpan = new TimeSpan(0, closure.Time, 0)
                            };
                    data.Days.Add(day);
                }
            }
        }
        #endregion

        #region IClosureHandler

        /// <summary>
        /// Returns true once every slot is committed. A failure partway leaves the earlier slots
        /// already written on the device.
        /// </summary>
        public bool Write(Meter e, ClosureData data)
        {
            try
            {
                this.ConvertIn(data);
                this.Commit(e);

                return true;
            }
            catch (Exception ex)
            {
                // Communication exceptions get an error kind checked in this order:
                // ModbusException gives NotSpecified, TimeoutException gives Timeout,
                // SerialPortException gives CommFail, and anything else gives InvalidOperation.
                // These are shown through ShowErrorModbus. Any other exception becomes a status
                // with InvalidOperation.
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    Error error = ex is ModbusException ? Error.NotSpecified : ex is TimeoutException ? Error.Timeout : ex is SerialPortException ? Error.CommFail : Error.InvalidOperation;
                    Modules module = Modules.Closures;
                    Operations operation = Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(module, operation, error, severity);
                    Utils.ShowErrorModbus(ex, errorStatus);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_WriteToEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.Closures, Operations.WriteToEquip, Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                Console.WriteLine("IMS Closure Write Exception: {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// data is changed only after all 13 slots are fetched, so a failure during Fetch leaves it
        /// as it was.
        /// </summary>
        public bool Read(Meter e, ClosureData data)
        {
            try
            {
                this.Fetch(e);
                this.ConvertOut(data);
                return true;
            }
            catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    Error error = ex is ModbusException ? Error.NotSpecified : ex is TimeoutException ? Error.Timeout : ex is SerialPortException ? Error.CommFail : Error.InvalidOperation;
                    Modules module = Modules.Closures;
                    Operations operation = Operations.ReadFromEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(module, operation, error, severity);
                    Utils.ShowErrorModbus(ex, errorStatus);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.Closures, Operations.ReadFromEquip, Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                Console.WriteLine("IMS Closure Read Exception: {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns false without contacting the meter when the definition does not allow manual
        /// closing. Definition must already be set, which GetHandler does.
        /// </summary>
        public bool PerformClosure(Meter e)
        {
            if (!this.Definition.HasManual)
                return false;
            try
            {
                RegisterBase regClosing = e.Registers[regNameClosePeriod];
                regClosing.Invalidate();
                // Writes the converted true value to the close-period register to request the
                // close.
                regClosing.Value = DataConversionHub.BoolToHex(true);

                return true;
            }
            catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    Error error = ex is ModbusException ? Error.NotSpecified : ex is TimeoutException ? Error.Timeout : ex is SerialPortException ? Error.CommFail : Error.InvalidOperation;
                    Modules module = Modules.Closures;
                    Operations operation = Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(module, operation, error, severity);
                    Utils.ShowErrorModbus(ex, errorStatus);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_ClosePeriod",
                        Description = "ERROR_ClosePeriod",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.Closures, Operations.WriteToEquip, Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                Console.WriteLine("IMS Closure close period Exception: {0}", ex);
                return false;
            }
        }

        public ClosureDefinition Definition { get; set; }

        #endregion

        #region Constructors

        public ClosureIMS()
        {
            this.dataList = new List<IMSClosureData>();
        }

        #endregion

        #region Objects

        /// <summary>
        /// One slot as the device stores it: Index selects the slot, Day is the day number with 0
        /// meaning unused, and Time is minutes after midnight.
        /// </summary>
        private class IMSClosureData
        {
            public int Index { get; set; }
            public int Day { get; set; }
            public int Time { get; set; }

            public bool IsValid { get { return this.Day != InvalidValue; } }

            public IMSClosureData() { }
        }
        #endregion
    }
}
