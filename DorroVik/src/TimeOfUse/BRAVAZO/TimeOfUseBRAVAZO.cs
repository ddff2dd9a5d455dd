/*
 * Reads and writes a meter's fixed three-rate daily schedule, where the meter keeps only the start
 * times of the P, FPi and FPc periods and P always lasts PontaDuration. Read runs Fetch, which
 * loads six registers and decodes each pair into a TimeSpan, then ConvertOut, which rebuilds the
 * rates from Definition and lays out a single DayDefinition of ranges. Write runs ConvertIn, which
 * takes the start times back out of the first DayDefinition, then Commit, which packs them as BCD
 * and writes all six registers in one call. The tsP, tsFPi and tsFPc fields carry the times
 * between the steps of each path. Season operations always throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PnPAL;
using PnPAL.Physical.Layers;
using PnPAL.Register;
using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;
using static DorroVik.TimeOfUse.Serialization.TimeOfUseEquipDefinition;

namespace DorroVik.TimeOfUse.BRAVAZO
{
    public class TimeOfUseBRAVAZO : ITimeOfuseHandler
    {

        /// <summary>
        /// Each pair stores one start time: entry [1] holds the BCD hour in the low byte and the
        /// BCD minute in the high byte, and entry [2] holds the BCD seconds.
        /// </summary>
        static readonly string[] regNamesFPi = {
            "InicioHoraForaPontaIND[1]", 
            "InicioHoraForaPontaIND[2]",
        };

        static readonly string[] regNamesFPc = {
            "InicioHoraForaPontaCAP[1]",
            "InicioHoraForaPontaCAP[2]",
        };

        static readonly string[] regNamesP = {
            "InicioHoraPonta[1]",
            "InicioHoraPonta[2]",
        };

        /// <summary>
        /// These must match names in Definition.FixedRates, or ConvertOut throws
        /// InvalidDataException.
        /// </summary>
        static readonly string rateNameP = "P";
        static readonly string rateNameFPi = "FPi";
        static readonly string rateNameFPc = "FPc";

        static readonly TimeSpan PontaDuration = new TimeSpan(3, 0, 0); // 3Hrs hard configured on the Meter

        /// <summary>
        /// hourMinuteIdx and secondIdx index both the register-name pairs and the two-int arrays
        /// used by PackTimeSpan and UnpackTimespan.
        /// </summary>
        const int hourMinuteIdx = 0;
        const int hourByte = 0;
        const int minuteByte = 1;
        const int secondIdx = 1;

        const int regsCount = 2;

        /// <summary>
        /// Start times shared between Fetch and ConvertOut on read, and between ConvertIn and
        /// Commit on write.
        /// </summary>
        TimeSpan tsP;
        TimeSpan tsFPi;
        TimeSpan tsFPc;

        /// <summary>
        /// Expects Fetch to have loaded the registers already; it calls Invalidate on both
        /// registers of the pair before taking their values and decoding them.
        /// </summary>
        TimeSpan GetTimespan(Meter equip, string[] regNames)
        {
            int[] val = new int[regsCount];

            var regs = regNames
                .Select(o => equip.Registers[o])
                .ToArray();

            regs[hourMinuteIdx].Invalidate();
            regs[secondIdx].Invalidate();

            val[hourMinuteIdx] = regs[hourMinuteIdx].Value.Value;
            val[secondIdx] = regs[secondIdx].Value.Value;

            return UnpackTimespan(val);
        }

        void Fetch(Meter equip)
        {
            //Step 1: load registers
            var regs = new[] { regNamesFPi, regNamesP, regNamesFPc }
                .SelectMany(o => o)
                .Select(o => equip.Registers[o])
                .ToArray();

            // All six registers are loaded in one call before GetTimespan reads them pair by pair.
            equip.Protocol.LoadRegisters(regs);

            tsP = GetTimespan(equip, regNamesP);
            tsFPc = GetTimespan(equip, regNamesFPc);
            tsFPi = GetTimespan(equip, regNamesFPi);
            //clean seconds
            tsP -= new TimeSpan(0, 0, tsP.Seconds);
            // Removes seconds the same way as for tsP, so 06:00:42 becomes 06:00:00 and only hour
            // and minute reach ConvertOut.
            tsFPi -= new TimeSpan(0, 0, tsFPi.Seconds);
            tsFPc -= new TimeSpan(0, 0, tsFPc.Seconds);

        }

        /// <summary>
        /// Builds one day from the fixed rates. FPi first covers the whole day, then FPc and P
        /// ranges follow; each is passed to SolveOverlapsFor against the ranges already added, so
        /// the order FPi, FPc, P matters.
        /// </summary>
        void ConvertOut(ICollection<Rate> rates, ICollection<DayDefinition> days)
        {

            FillFixedRates(rates);

            // Only the first fixed day definition is used, as the source of DaysOfWeek and the
            // year bounds.
            var knownDays = Definition.FixedDayDefinitions.FirstOrDefault();
            if (knownDays == null)
            {
                    throw new InvalidDataException("Bad XML Definition for DayDefinitions");
            }

            // FillFixedRates has just rebuilt rates, so a missing name here means Definition lacks
            // that rate.
            var RateP = rates.Where(o => o.Name == rateNameP).FirstOrDefault();
            var RateFPi = rates.Where(o => o.Name == rateNameFPi).FirstOrDefault();
            var RateFPc = rates.Where(o => o.Name == rateNameFPc).FirstOrDefault();


            if (RateP == null || RateFPi == null || RateFPc == null)
            {
                throw new InvalidDataException("Bad XML Definition for Rates");
            }

            DayDefinition dd = new DayDefinition(knownDays.DaysOfWeek)
            {
                YearStart = knownDays.YearStart,
                YearEnd = knownDays.YearEnd,
            };

            DayRange dr;

            dr = new DayRange
            {
                Rate = RateFPi,
                Start = DayRange.StartOfDay,
                Stop = DayRange.EndOfDay
            };

            dd.SolveOverlapsFor(dr);
            dd.Ranges.Add(dr);

            // FPc starts at tsFPc, and its end is chosen by comparison.
            dr = new DayRange
            {
                Rate = RateFPc,
                Start = tsFPc
            };
            // Example: with tsFPc 00:00, tsFPi 06:00 and tsP 18:00, FPc stops at 06:00. With tsFPc
            // 21:30 and tsFPi 06:00, it ends at tsP if tsP comes later than 21:30, and otherwise
            // at the end of the day.
            if (tsFPi > tsFPc)
                dr.Stop = tsFPi;
            else if (tsFPc < tsP)
                dr.Stop = tsP;
            else
                dr.Stop = DayRange.EndOfDay;

            dd.SolveOverlapsFor(dr);
            dd.Ranges.Add(dr);

            // P's end is always its start plus PontaDuration; for example, 18:00 gives 21:00.
            dr = new DayRange
            {
                Rate = RateP,
                Start = tsP,
                Stop = tsP + PontaDuration
            };

            dd.SolveOverlapsFor(dr);
            dd.Ranges.Add(dr);

            days.Add(dd);
        }

        /// <summary>
        /// Example: 18:30:05 gives msb = 0x18 | (0x30 &lt;&lt; 8) = 0x3018 and lsb = 0x05. Only the
        /// Hours component is used, so any whole-day part of the TimeSpan is not written.
        /// </summary>
        int[] PackTimeSpan(TimeSpan input)
        {
            int[] res = new int[regsCount];

            int msb = DataConversionHub.ConvertToBCD(input.Hours) | (DataConversionHub.ConvertToBCD(input.Minutes) << 8);
            
            int lsb = DataConversionHub.ConvertToBCD(input.Seconds);

            res[hourMinuteIdx] = msb;
            res[secondIdx] = lsb;

            return res;
        }

        /// <summary>
        /// Reverses PackTimeSpan: msb 0x3018 and lsb 0x05 give 18 hours, 30 minutes and 5 seconds.
        /// </summary>
        TimeSpan UnpackTimespan(int[] input)
        {
            int msb = input[hourMinuteIdx],
                lsb = input[secondIdx],
                h;

            h = (msb >> 0) & 0xFF;
            int min = (msb >> 8) & 0xFF;

            h = DataConversionHub.ConvertFromBCD(h);
            min = DataConversionHub.ConvertFromBCD(min);
            int sec = DataConversionHub.ConvertFromBCD(lsb);

            return new TimeSpan(h, min, sec);
        }


        /// <summary>
        /// The packed values and the register names are flattened in the same FPi, P, FPc order, so
        /// each of the six ints lines up with its register; the two arrays must be kept in matching
        /// order.
        /// </summary>
        void Commit(Meter equip)
        {
            var intermed = new[]
            {
                PackTimeSpan(tsFPi),
                PackTimeSpan(tsP),
                PackTimeSpan(tsFPc)
            };

            var regNameArray = new[]
            {
                regNamesFPi,
                regNamesP,
                regNamesFPc
            };

            int[] vals = intermed
                .SelectMany(o => o)
                .ToArray();

            string[] regName = regNameArray
                    .SelectMany(o => o)
                    .ToArray();

            equip.Protocol.WriteRegisters(regName, vals, false);

        }

        /// <summary>
        /// Takes only the first DayDefinition; an empty collection makes First throw
        /// InvalidOperationException, which Write reports through its generic branch. The FPi range
        /// is not read, because FPi's start is taken from the end of FPc.
        /// </summary>
        void ConvertIn(ICollection<Rate> rates, ICollection<DayDefinition> ranges)
        {
            var day = ranges.First();

            var p = day.Ranges.Where(o => o.Rate.Name == rateNameP);
            var fpc = day.Ranges.Where(o => o.Rate.Name == rateNameFPc);

            // Exactly one P range and exactly one FPc range are required, since the meter holds a
            // single start time for each.
            if (p.Count() != 1 || fpc.Count() != 1)
            {
                throw new InvalidDataException("Invalid Configuration");
            }

            var pDr = p.First();
            var fpcDr = fpc.First();

            // P must last exactly PontaDuration: 18:00 to 21:00 is accepted, and 18:00 to 21:30
            // throws.
            if ((pDr.Stop - pDr.Start) != PontaDuration)
            {
                throw new InvalidDataException("Invalid Configuration");
            }

            // Example: P 18:00 to 21:00 and FPc 00:00 to 06:00 give tsP 18:00, tsFPc 00:00 and
            // tsFPi 06:00, the same case ConvertOut lays out on read.
            tsP = pDr.Start;
            tsFPc = fpcDr.Start;
            tsFPi = fpcDr.Stop;
            
        }


        /// <summary>
        /// Returns false after setting an error status and logging to the console if any step
        /// throws, and true otherwise.
        /// </summary>
        public bool Read(Meter equip, ICollection<Rate> rates, ICollection<DayDefinition> ranges)
        {

            try
            {
                Fetch(equip);

                ConvertOut(rates, ranges);

            }
            catch (Exception ex)
            {
                // Communication errors are mapped in order: ModbusException, then
                // TimeoutException, then SerialPortException, and otherwise Communication. An
                // InvalidDataException from ConvertOut falls to the else branch.
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus error = new ErrorStatus();

                    ErrorCodes.Error errorCode =
                        ex is PnPAL.Protocol.Modbus.ModbusException ? ErrorCodes.Error.Exception :
                        ex is TimeoutException ? ErrorCodes.Error.Timeout :
                        ex is SerialPortException ? ErrorCodes.Error.SerialportError : ErrorCodes.Error.Communication;

                    ErrorCodes.Modules module = ErrorCodes.Modules.TimeOfUse;
                    ErrorCodes.Operations op = ErrorCodes.Operations.ReadFromEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;

                    error.ErrorCode = ErrorStatus.GetErrorCode(module, op, errorCode, severity);

                    Utils.ShowErrorModbus(ex, error);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse,
                            ErrorCodes.Operations.ReadFromEquip,
                            ErrorCodes.Error.InvalidOperation,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }

                Console.WriteLine("BRAVAZO Read Exception {0}", ex);
                return false;

            }

            return true;

        }

        /// <summary>
        /// Returns false after setting an error status and logging if ConvertIn or Commit throws,
        /// and true otherwise.
        /// </summary>
        public bool Write(Meter equip, ICollection<Rate> rates, ICollection<DayDefinition> ranges)
        {
            try
            {
                ConvertIn(rates, ranges);

                Commit(equip);

            }
            catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is IOException)
                {
                    ErrorStatus error = new ErrorStatus();

                    ErrorCodes.Error errorCode =
                        ex is PnPAL.Protocol.Modbus.ModbusException ? ErrorCodes.Error.Exception :
                        ex is TimeoutException ? ErrorCodes.Error.Timeout :
                        ex is SerialPortException ? ErrorCodes.Error.SerialportError : ErrorCodes.Error.Communication;

                    ErrorCodes.Modules module = ErrorCodes.Modules.TimeOfUse;
                    ErrorCodes.Operations op = ErrorCodes.Operations.WriteToEquip;
                    ErrorStatus.ErrorSeverity severity = ErrorStatus.ErrorSeverity.Expected;

                    error.ErrorCode = ErrorStatus.GetErrorCode(module, op, errorCode, severity);

                    Utils.ShowErrorModbus(ex, error);
                }
                else if (ex is InvalidDataException)
                {
                    // Handles the configurations rejected by ConvertIn's checks.
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_NãoSuportado",
                        Description = "ERROR_NãoSuportado_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse,
                            ErrorCodes.Operations.ReadFromEquip,
                            ErrorCodes.Error.InvalidOperation,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus()
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_WriteToEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse,
                            ErrorCodes.Operations.WriteToEquip,
                            ErrorCodes.Error.InvalidOperation,
                            ErrorStatus.ErrorSeverity.Expected)
                    };
                }

                Console.WriteLine("BRAVAZO Write Exception {0}", ex);
                return false;

            }

            return true;
        }


        /// <summary>
        /// Supplies FixedRates and FixedDayDefinitions; ConvertOut and FillFixedRates dereference
        /// it, so it must be set first.
        /// </summary>
        public TimeOfUseDefinition Definition { get; set; }


        /// <summary>
        /// Fills the rates from Definition alone, without touching the meter.
        /// </summary>
        public void QuickFetchRates(Meter equip, ICollection<Rate> rates)
        {
            FillFixedRates(rates);
        }

        /// <summary>
        /// Clears rates and rebuilds them from Definition. Colour editing is disabled, and
        /// MaxLength is set to the length of each name.
        /// </summary>
        private void FillFixedRates(ICollection<Rate> rates)
        {
            rates.Clear();
            foreach (var fr in Definition.FixedRates)
            {
                var rate = new Rate
                {
                    ID = fr.ID,
                    Name = fr.Name,
                    MaxLength = fr.Name.Length,
                    CanEditColor = false
                };
                // AssignColor gets the rates added so far, before the new rate joins them.
                Rate.AssignColor(rates, rate);
                rates.Add(rate);
            }
        }

       /// <summary>
       /// Seasons are not supported for this meter; both season methods throw.
       /// </summary>
       public bool ReadSeasons(Meter meter, ICollection<Season> seasons)
       {
           throw new NotSupportedException();
       }

       public bool WriteSeasons(Meter meter, ICollection<Season> seasons)
       {
           throw new NotSupportedException();
       }

    }
}
