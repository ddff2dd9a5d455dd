/*
 * Reads and writes per-month closure times (day, hour, minute, second) on a BRAVAZO meter and can
 * trigger a period closure on demand. Register names are built from a month word, an index and a
 * part name. Read runs Fetch then ConvertOut, and Write runs ConvertIn then Commit; all four share
 * the innerData list of per-month entries. Exceptions caught in the public methods are turned into
 * ErrorStatus reports, and the methods return false instead of throwing. PerformClosure needs
 * Definition to be assigned with HasManual set.
 */
namespace DorroVik.Closure.BRAVAZO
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

    /// <summary>
    /// Selects which part of a month's closure time a register holds. Its values key both name
    /// tables below, and GetRegisters loops over all of them in declaration order.
    /// </summary>
    enum regBytes
    {
        Day,
        Hour,
        Minute,
        Second
    }

    public class ClosureBRAVAZO : IClosureHandler
    {
        /// <summary>
        /// One month's closure time as returned by ConvertFromBCD on read, or before ConvertToBCD
        /// on write.
        /// </summary>
        class ClosureDataBRAVAZO
        {
            public ClosureDataMonths Month { get; set; }
            public int Day { get; set; }
            public int Hour { get; set; }
            public int Minute { get; set; }
            public int Second { get; set; }

            /// <summary>
            /// A Day of zero marks a month with no closure. Fetch drops such months and ConvertOut
            /// skips them, while ConvertIn creates them so that Commit writes zeros.
            /// </summary>
            public bool IsValid
            {
                get { return Day != InvalidValue; }
            }
        }

        /// <summary>
        /// Zero stands for an unset field; IsValid tests Day against it.
        /// </summary>
        const int InvalidValue = 0;
        /// <summary>
        /// Format for register names: month word, index, then part name. For January and Minute it
        /// gives dtFechamentoJaneiro[2]/Minuto.
        /// </summary>
        static readonly string regNamesMask = "dtFechamento{0}[{1}]/{2}";
        /// <summary>
        /// Register that PerformClosure sets to request an immediate closure.
        /// </summary>
        static readonly string regNameClose = "FechamentoPeriodo1";
        /// <summary>
        /// Month word for register names. Every ClosureDataMonths value the loops enumerate needs
        /// an entry here, or the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<ClosureDataMonths, string> regNamesMonths = new Dictionary<ClosureDataMonths, string>()
        {
            {ClosureDataMonths.General,"Geral"},
            {ClosureDataMonths.January,"Janeiro"},
            {ClosureDataMonths.February,"Fevereiro"},
            {ClosureDataMonths.March,"Marco"},
            {ClosureDataMonths.April,"Abril"},
            {ClosureDataMonths.May,"Maio"},
            {ClosureDataMonths.June,"Junho"},
            {ClosureDataMonths.July,"Julho"},
            {ClosureDataMonths.August,"Agosto"},
            {ClosureDataMonths.September,"Setembro"},
            {ClosureDataMonths.October,"Outubro"},
            {ClosureDataMonths.November,"Novembro"},
            {ClosureDataMonths.December,"Dezembro"}
        };
        /// <summary>
        /// Part name used as the last segment of each register name.
        /// </summary>
        static Dictionary<regBytes, string> regNamesByteMasks = new Dictionary<regBytes, string>()
        {
            {regBytes.Day,"Dia"},
            {regBytes.Hour,"Hora"},
            {regBytes.Minute,"Minuto"},
            {regBytes.Second,"Segundo"}
        };

        /// <summary>
        /// Day and Hour use index 1, and Minute and Second use index 2, so a month's four names use
        /// only those two indices.
        /// </summary>
        static Dictionary<regBytes, int> regNamesIndexMasks = new Dictionary<regBytes, int>()
        {
            {regBytes.Day,1},
            {regBytes.Hour,1},
            {regBytes.Minute,2},
            {regBytes.Second,2}
        };

        /// <summary>
        /// Collects the four registers of every month so that Fetch can load them all in one
        /// LoadRegisters call.
        /// </summary>
        static RegisterBase[] GetRegisters(Meter e)
        {
            List<RegisterBase> regs = new List<RegisterBase>();

            foreach (ClosureDataMonths month in Enum.GetValues(typeof(ClosureDataMonths)))
                foreach (regBytes specific in Enum.GetValues(typeof(regBytes)))
                    regs.Add(GetRegister(e, month, specific));

            return regs.ToArray();
        }

        /// <summary>
        /// Looks the name up in the meter's register collection. Fetch calls this again after
        /// loading to read the values from the same objects.
        /// </summary>
        static RegisterBase GetRegister(Meter e, ClosureDataMonths month, regBytes specific)
        {
            string name = GetRegisterName(e, month, specific);
            RegisterBase reg = e.Registers[name];

            return reg;
        }

        /// <summary>
        /// Combines the three tables through regNamesMask. Commit uses this name directly instead
        /// of the register object.
        /// </summary>
        static string GetRegisterName(Meter e, ClosureDataMonths month, regBytes specific)
        {
            string word = regNamesMonths[month];
            int index = regNamesIndexMasks[specific];
            string part = regNamesByteMasks[specific];

            string name = string.Format(regNamesMask, word, index, part);

            return name;
        }

        /// <summary>
        /// Shared between Fetch and ConvertOut on read, and between ConvertIn and Commit on write.
        /// Each pair must run in that order, because the second step reads what the first left
        /// here.
        /// </summary>
        List<ClosureDataBRAVAZO> innerData { get; set; }

        public ClosureBRAVAZO()
        {
            innerData = new List<ClosureDataBRAVAZO>();
        }

        /// <summary>
        /// Loads every closure register and rebuilds innerData with only the months whose Day is
        /// non-zero.
        /// </summary>
        void Fetch(Meter e)
        {
            // Cleared first, so when LoadRegisters reports false nothing is added and the load
            // failure is raised to the caller.
            innerData.Clear();
            RegisterBase[] regs = GetRegisters(e);
            // One bulk load; its boolean result decides between decoding the values and throwing.
            bool result = e.Protocol.LoadRegisters(regs);

            if (result == true)
            {
                // The registers were loaded above, so GetRegister returns the same objects now
                // holding loaded values, and each field passes through ConvertFromBCD.
                foreach (ClosureDataMonths month in Enum.GetValues(typeof(ClosureDataMonths)))
                {
                    ClosureDataBRAVAZO data = new ClosureDataBRAVAZO()
                    {
                        Month = month,
                        Day = DataConversionHub.ConvertFromBCD(GetRegister(e, month, regBytes.Day).Value.Value),
                        Hour = DataConversionHub.ConvertFromBCD(GetRegister(e, month, regBytes.Hour).Value.Value),
                        Minute = DataConversionHub.ConvertFromBCD(GetRegister(e, month, regBytes.Minute).Value.Value),
                        Second = DataConversionHub.ConvertFromBCD(GetRegister(e, month, regBytes.Second).Value.Value)
                    };

                    if (data.IsValid == true)
                        innerData.Add(data);
                }
            }
            else
            {
                // IOException is one of the types that Read classifies as a communication error.
                throw new IOException("BRAVAZO closure registers could not be loaded");
            }
        }

        /// <summary>
        /// Writes every innerData entry, cleared months included, as BCD values sent in batches of
        /// three months (twelve registers) per WriteRegisters call.
        /// </summary>
        void Commit(Meter e)
        {
            List<string> regNames = new List<string>();
            List<int> values = new List<int>();

            // Counts the months added to the current batch.
            int day = 0;

            foreach (ClosureDataBRAVAZO i in innerData)
            {
                regNames.Add(GetRegisterName(e, i.Month, regBytes.Day));
                values.Add(DataConversionHub.ConvertToBCD(i.Day));

                regNames.Add(GetRegisterName(e, i.Month, regBytes.Hour));
                values.Add(DataConversionHub.ConvertToBCD(i.Hour));

                regNames.Add(GetRegisterName(e, i.Month, regBytes.Minute));
                values.Add(DataConversionHub.ConvertToBCD(i.Minute));

                regNames.Add(GetRegisterName(e, i.Month, regBytes.Second));
                values.Add(DataConversionHub.ConvertToBCD(i.Second));

                day++;

                // After the third month the batch is sent and the lists are reset. For example,
                // thirteen entries give four batches of twelve registers, and one month of four
                // registers is left for the final call.
                if (day >= 3)
                {
                    e.Protocol.WriteRegisters(regNames.ToArray(), values.ToArray(), false);
                    day = 0;
                    regNames.Clear();
                    values.Clear();
                }
            }

            // Sends whatever remains after the last full batch.
            e.Protocol.WriteRegisters(regNames.ToArray(), values.ToArray(), false);
        }

        /// <summary>
        /// Rebuilds innerData from the caller's ClosureData. It adds one entry per supplied day,
        /// then a zeroed entry for every month not supplied, so that Commit overwrites that month
        /// on the meter.
        /// </summary>
        void ConvertIn(ClosureData data)
        {
            // Thrown before innerData is cleared, so a rejected call leaves the previous entries
            // in place.
            if (data.IsEnabled == false)
                throw new NotSupportedException("BRAVAZO does not support disabled closures");

            innerData.Clear();
            // Starts with every month value. Each supplied day removes its month, and the months
            // left over are added as cleared entries below.
            List<ClosureDataMonths> monthsRemaining = new List<ClosureDataMonths>(Enum.GetValues(typeof(ClosureDataMonths)) as IEnumerable<ClosureDataMonths>);

            foreach (ClosureData.ClosureDataDay day in data.Days)
            {
                // If a month is supplied twice, the second Remove finds nothing, and that month
                // gets two entries in innerData.
                monthsRemaining.Remove(day.Month);
                // ClosureDataDay supplies no seconds here, so Second is always zero for supplied
                // days.
                ClosureDataBRAVAZO cData = new ClosureDataBRAVAZO()
                {
                    Month = day.Month,
                    Day = day.Day,
                    Hour = day.Hour,
                    Minute = day.Minute,
                    Second = InvalidValue
                };
                innerData.Add(cData);
            }

            // These entries have Day zero, so Commit writes zeros for months the caller left out.
            // Second keeps its default of zero.
            foreach (ClosureDataMonths month in monthsRemaining)
            {
                innerData.Add(new ClosureDataBRAVAZO()
                {
                    Month = month,
                    Day = InvalidValue,
                    Hour = InvalidValue,
                    Minute = InvalidValue,
                });
            }
        }

        /// <summary>
        /// Replaces data.Days with the months read. IsEnabled is always set to true, because
        /// disabled closures are not represented.
        /// </summary>
        void ConvertOut(ClosureData data)
        {
            data.IsEnabled = true;
            data.Days.Clear();
            // The IsValid check also drops any zeroed months that ConvertIn left in innerData.
            foreach (ClosureDataBRAVAZO i in innerData)
            {
                if (i.IsValid == true)
                {
                    // Second is not carried over into ClosureDataDay.
                    ClosureData.ClosureDataDay dataDay = new ClosureData.ClosureDataDay()
                    {
                        Month = i.Month,
                        Day = i.Day,
                        Hour = i.Hour,
                        Minute = i.Minute
                    };
                    data.Days.Add(dataDay);
                }
            }
        }

        /// <summary>
        /// Converts the caller's data into device entries and writes them. Returns true only when
        /// both steps finish without throwing.
        /// </summary>
        public bool Write(Meter e, ClosureData data)
        {
            try
            {
                ConvertIn(data);
                Commit(e);
                return true;
            }
            catch (Exception ex)
            {
                // Communication-type exceptions are classified and passed to ShowErrorModbus.
                // Anything else, including the NotSupportedException from ConvertIn, becomes an
                // InvalidOperation status.
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    // ModbusException is tested first. Any other exception from the three types
                    // above that is neither a timeout nor a SerialPortException maps to
                    // NoCommunication.
                    ErrorCodes.Error errorCode = (ex is ModbusException) ? ErrorCodes.Error.StandardError :
                        (ex is TimeoutException) ? ErrorCodes.Error.Timeout :
                        (ex is SerialPortException) ? ErrorCodes.Error.NoSignal :
                        ErrorCodes.Error.NoCommunication;

                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(
                        ErrorCodes.Modules.Closures,
                        ErrorCodes.Operations.WriteToEquip,
                        errorCode,
                        ErrorStatus.ErrorSeverity.Expected);
                    Utils.ShowErrorModbus(ex, errorStatus);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_WriteToEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(
                            ErrorCodes.Modules.Closures,
                            ErrorCodes.Operations.WriteToEquip,
                            ErrorCodes.Error.InvalidOperation,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                // Both branches log to the console and return false, so the caller sees only the
                // boolean and the status.
                Console.WriteLine("BRAVAZO Closure write exception: {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Loads from the meter and fills data. If Fetch throws, data is left untouched, because
        /// ConvertOut has not run yet.
        /// </summary>
        public bool Read(Meter e, ClosureData data)
        {
            try
            {
                Fetch(e);
                ConvertOut(data);
                return true;
            }
            catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus errorStatus = new ErrorStatus();
                    // The load failure thrown by Fetch reaches this point as an IOException and,
                    // unless it is one of the listed subtypes, maps to NoCommunication.
                    ErrorCodes.Error errorCode = (ex is ModbusException) ? ErrorCodes.Error.StandardError :
                        (ex is TimeoutException) ? ErrorCodes.Error.Timeout :
                        (ex is SerialPortException) ? ErrorCodes.Error.NoSignal :
                        ErrorCodes.Error.NoCommunication;

                    errorStatus.ErrorCode = ErrorStatus.GetErrorCode(
                        ErrorCodes.Modules.Closures,
                        ErrorCodes.Operations.ReadFromEquip,
                        errorCode,
                        ErrorStatus.ErrorSeverity.Expected);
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
                Console.WriteLine("BRAVAZO Closure write exception: {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Requests an immediate period closure by assigning BoolToHex(true) to the close register.
        /// Returns false without touching the meter when the definition does not allow manual
        /// closure.
        /// </summary>
        public bool PerformClosure(Meter e)
        {
            bool result;
            // Definition is read outside the try block, so it must be assigned before this call.
            if (Definition.HasManual == true)
            {
                try
                {
                    RegisterBase reg = e.Registers[regNameClose];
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

                        errorStatus.ErrorCode = ErrorStatus.GetErrorCode(
                            ErrorCodes.Modules.Closures,
                            ErrorCodes.Operations.WriteToEquip,
                            errorCode,
                            ErrorStatus.ErrorSeverity.Expected);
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
                    Console.WriteLine("BRAVAZO Closure close period Exception: {0}", ex);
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
