/*
 * Reads and writes twelve self-read closure slots on an IMST500 meter and can force a closure
 * immediately. Each slot uses two registers that hold month and day, and hour and minute, as high
 * and low bytes. Write packs ClosureData.Days into them, and Read unpacks them back into twelve
 * day entries. Failures are reported through ErrorStatus, and PerformClosure needs Definition to
 * be assigned with HasManual set.
 */
namespace DorroVik.Closure.IMST500
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using PnPAL;
    using PnPAL.Protocol.Modbus;
    using PnPAL.Physical.Layers;
    using DorroVik.Closure.Data;
    using DorroVik.Core;
    using DorroVik.StatusServices;
    using static DorroVik.StatusServices.ErrorCodes;
    using PnPAL.Register;

    public class ClosureIMST500 : IClosureHandler
    {
        /// <summary>
        /// Number of closure slots; Write indexes data.Days from 0 up to this count minus one.
        /// </summary>
        private const int MAX_CLOSURE_DEF = 12;
        /// <summary>
        /// Register name template, filled with the slot number 0 to 11.
        /// </summary>
        private const string CLOSURE_REG_DAY_MONTH = "u16TOUSelfReadMonDay[{0}]";
        private const string CLOSURE_REG_HOUR_MINUTE = "u16TOUSelfReadHourMin[{0}]";
        private const string CLOSURE_FORCE_CLOSURE_NOW = "forceSelfRead";

        /// <summary>
        /// Packs each slot into a high and a low byte, writes all 24 registers in one
        /// WriteRegisters call and returns that call's result.
        /// </summary>
        public bool Write(Meter e, ClosureData data)
        {
            try
            {
                Dictionary<string, int> values = new Dictionary<string, int>();
                for (int i = 0; i < MAX_CLOSURE_DEF; i ++)
                {
                    // A disabled slot is written as zero in both registers, and Read treats a zero
                    // date as disabled.
                    if (data.Days[i].IsEnabled)
                    {
                        // March 15 packs to (3 << 8) + 15 = 783, and 14:30 packs to (14 << 8) + 30
                        // = 3614.
                        values.Add(string.Format(CLOSURE_REG_DAY_MONTH, i), (data.Days[i].DateSelfRead.Month << 8) + (data.Days[i].DateSelfRead.Day));
                        values.Add(string.Format(CLOSURE_REG_HOUR_MINUTE, i), (data.Days[i].TimeSelfRead.Hour << 8) + (data.Days[i].TimeSelfRead.Minute));
                    } else
                    {
                        values.Add(string.Format(CLOSURE_REG_DAY_MONTH, i), 0);
                        values.Add(string.Format(CLOSURE_REG_HOUR_MINUTE, i), 0);
                    }
                }
                // Each target register is looked up and invalidated before the bulk write.
                values.Keys.Select(x => e.Registers[x]).ToList().ForEach(y => y.Invalidate());
                // Keys and Values of the same unmodified Dictionary enumerate in matching order,
                // so each name stays paired with its value.
                return e.Protocol.WriteRegisters(values.Keys.ToArray(), values.Values.ToArray(), false);
            }
            catch (Exception ex)
            {
                // Communication errors are reported, and the method returns false.
                // InvalidDataException and NotSupportedException get a not-supported status. Every
                // other exception is rethrown to the caller.
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    ErrorCodes.Error errorCode = (ex is ModbusException) ? ErrorCodes.Error.StandardError :
                        (ex is TimeoutException) ? ErrorCodes.Error.Timeout :
                        (ex is SerialPortException) ? ErrorCodes.Error.NoSignal :
                        ErrorCodes.Error.NoCommunication;

                    ErrorCodes.Modules module = ErrorCodes.Modules.TimeOfUse;
                    ErrorCodes.Operations operation = ErrorCodes.Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(
                        module,
                        operation,
                        errorCode,
                        severity);
                    Utils.ShowErrorModbus(ex, errorStatus);
                } else if (ex is InvalidDataException || ex is NotSupportedException)
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_NãoSuportado",
                        Description = "ERROR_NãoSuportado_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                            ErrorCodes.Modules.TimeOfUse,
                            ErrorCodes.Operations.ReadFromEquip,
                            ErrorCodes.Error.InvalidOperation,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                } else
                {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Loads all 24 slot registers, then rebuilds data.Days with exactly twelve entries whose
        /// Index runs from 1 to 12.
        /// </summary>
        public bool Read(Meter e, ClosureData data)
        {
            try
            {
                var regs = new List<RegisterBase>();
                for (int i = 0; i < MAX_CLOSURE_DEF; i++)
                {
                    regs.Add(e.Registers[string.Format(CLOSURE_REG_DAY_MONTH, i)]);
                    regs.Add(e.Registers[string.Format(CLOSURE_REG_HOUR_MINUTE, i)]);
                }
                regs.ForEach(x => x.Invalidate());
                e.Protocol.LoadRegisters(regs);

                data.IsEnabled = true;
                data.Version = 1.0F;
                data.Days.Clear();
                for (int i = 0; i < MAX_CLOSURE_DEF; i ++)
                {
                    // The explicit cast reads the register's loaded value as an int.
                    int dateUsed = (int)e.Registers[string.Format(CLOSURE_REG_DAY_MONTH, i)];
                    int timeUsed = (int)e.Registers[string.Format(CLOSURE_REG_HOUR_MINUTE, i)];
                    // A packed date of zero marks a disabled slot.
                    ClosureData.ClosureDataDay day = new ClosureData.ClosureDataDay()
                    {
                        IsEnabled = dateUsed != 0,
                        Index = i + 1
                    };
                    if (day.IsEnabled)
                    {
                        // For example, 783 unpacks to month 3 (783 >> 8) and day 15 (783 & 0xFF).
                        // The year comes from the current clock, so a stored February 29 throws in
                        // a non-leap year and is reported through the non-communication branch.
                        day.DateSelfRead = new DateTime(DateTime.Now.Year, dateUsed >> 8, dateUsed & 0xFF);
                        // TimeSelfRead repeats the same date and adds hour and minute; seconds are
                        // always zero.
                        day.TimeSelfRead = new DateTime(DateTime.Now.Year, dateUsed >> 8, dateUsed & 0xFF, timeUsed >> 8, timeUsed & 0xFF, 0);
                    } else
                    {
                        // Disabled slots get January 1 of the current year at midnight as
                        // placeholder values.
                        day.DateSelfRead = new DateTime(DateTime.Now.Year, 1, 1);
                        day.TimeSelfRead = new DateTime(DateTime.Now.Year, 1, 1, 0, 0, 0);
                    }
                    data.Days.Add(day);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    ErrorCodes.Error errorCode = (ex is ModbusException) ? ErrorCodes.Error.StandardError :
                        (ex is TimeoutException) ? ErrorCodes.Error.Timeout :
                        (ex is SerialPortException) ? ErrorCodes.Error.NoSignal :
                        ErrorCodes.Error.NoCommunication;

                    ErrorCodes.Modules module = ErrorCodes.Modules.Closures;
                    ErrorCodes.Operations operation = ErrorCodes.Operations.ReadFromEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(
                        module,
                        operation,
                        errorCode,
                        severity);
                    Utils.ShowErrorModbus(ex, errorStatus);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                            ErrorCodes.Modules.Closures,
                            ErrorCodes.Operations.WriteToEquip,
                            ErrorCodes.Error.InvalidOperation,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                Console.WriteLine("VELLENO Closure Read Exception: {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Forces a closure by assigning BoolToHex(true) to the forceSelfRead register when manual
        /// closure is allowed, and otherwise returns false without touching the meter.
        /// </summary>
        public bool PerformClosure(Meter e)
        {
            bool result;
            // Definition is read outside the try block, so it must be assigned before this call.
            if (Definition.HasManual == true)
            {
                try
                {
                    RegisterBase reg = e.Registers[CLOSURE_FORCE_CLOSURE_NOW];
                    reg.Invalidate();
                    reg.Value = DataConversionHub.BoolToHex(true);
                    result = true;
                }
                catch (Exception ex)
                {
                    if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                    {
                        ErrorStatus errorStatus = new ErrorStatus();
                        ErrorCodes.Error errorCode = (ex is ModbusException) ? ErrorCodes.Error.StandardError :
                            (ex is TimeoutException) ? ErrorCodes.Error.Timeout :
                            (ex is SerialPortException) ? ErrorCodes.Error.NoSignal :
                            ErrorCodes.Error.NoCommunication;

                        ErrorCodes.Modules module = ErrorCodes.Modules.Closures;
                        ErrorCodes.Operations operation = ErrorCodes.Operations.WriteToEquip;
                        ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;
                        errorStatus.ErrorCode = ErrorStatus.GetErrorCode(
                            module,
                            operation,
                            errorCode,
                            severity);
                        Utils.ShowErrorModbus(ex, errorStatus);
                    }
                    else
                    {
                        StatusHandler.Default.Status = new ErrorStatus()
                        {
                            Title = "ERROR_ClosePeriod",
                            Description = "ERROR_ClosePeriod",
                            Severity = ErrorStatus.ErrorSeverity.Expected,
                            InnerException = ex,
                            ErrorCode = ErrorStatus.GetErrorCode(
                                ErrorCodes.Modules.Closures,
                                ErrorCodes.Operations.WriteToEquip,
                                ErrorCodes.Error.InvalidOperation,
                                ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                    Console.WriteLine("VELLENO Closure close period Exception: {0}", ex);
                    result = false;
                }
            }
            else
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// Must be assigned before PerformClosure is called; Read and Write do not use it.
        /// </summary>
        public ClosureDefinition Definition { get; set; }
    }
}
