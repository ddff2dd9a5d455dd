/*
 * Reads and writes a meter's time-of-use setup through named Modbus registers: rate names, day
 * ranges that map time windows to rates, and seasons. Each operation builds register names from
 * format templates, invalidates those registers and then loads or writes them in bulk through the
 * meter's protocol. Reads unpack words into Rate, DayRange, DayDefinition and Season objects, and
 * writes pack them back using the same bit layout. All limits and sizes come from Definition, so
 * it must be assigned before any method is called. Communication failures are turned into error
 * codes and reported, and each method handles other exceptions in its own way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using PnPAL;
using PnPAL.Physical.Layers;
using PnPAL.Protocol.Modbus;
using DorroVik.Core;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using DorroVik.TimeOfUse.Serialization;
using static DorroVik.TimeOfUse.Serialization.TimeOfUseEquipDefinition;

namespace DorroVik.TimeOfUse.IMST500
{
    /// <summary>
    /// Time-of-use handler whose only state is Definition; every call works directly on the meter
    /// passed in.
    /// </summary>
    public class TimeOfUseT500 : ITimeOfuseHandler
    {
        #region I/O Definitions

        /// <summary>
        /// The first index is the rate and the second is the chunk of the name; each chunk register
        /// holds CHARS_PER_REGISTER characters.
        /// </summary>
        private static readonly string regTouRateName = "cTOURateName[{0}][{1}]";
        /// <summary>
        /// Holds the slot's rate index, which is resolved against the rates collection by position.
        /// </summary>
        private static readonly string regTouRangeRateSelector = "u16TOURangeRateSelector[{0}]";
        private static readonly string regTouRangeSeasonSelector = "u16TOURangeSeasonMask[{0}]";
        /// <summary>
        /// Packs the day-of-week mask into the low 12 bits and the daylight option into bits 14 and
        /// up.
        /// </summary>
        private static readonly string regTouRangeDaySelector = "u16TOURangeDayMask[{0}]";
        /// <summary>
        /// Holds the hour in the high byte and the minute in the low byte; the end register uses
        /// the same layout.
        /// </summary>
        private static readonly string regTouRangeBeginSelector = "u16TOURangeHourMinBegin[{0}]";
        private static readonly string regTouRangeEndSelector = "u16TOURangeHourMinEnd[{0}]";

        /// <summary>
        /// Supplies MaxRates, MaxRanges, RateNameSize, CanEditColor and the season rules used by
        /// every method.
        /// </summary>
        public TimeOfUseEquipDefinition.TimeOfUseDefinition Definition { get; set; }

        /// <summary>
        /// Appends to rates and ranges without clearing them, and returns false only after a
        /// reported communication or unsupported-data error.
        /// </summary>
        public bool Read(Meter equip, ICollection<Rate> rates, ICollection<DayDefinition> ranges)
        {
            try
            {
                List<PnPAL.Register.RegisterBase> regs = new List<PnPAL.Register.RegisterBase>();
                for (int i = 0; i < Definition.MaxRates; i++)
                {
                    // Uses integer division for the chunk count: RateNameSize 8 gives 4 registers,
                    // 9 also gives 4, and a null size gives 0, which leaves every name empty.
                    for (int j = 0; j < Definition.RateNameSize.GetValueOrDefault() / CHARS_PER_REGISTER; j++)
                    {
                        regs.Add(equip.Registers[string.Format(regTouRateName, i, j)]);
                    }
                    
                }
                for (int i = 0; i < Definition.MaxRanges; i++)
                {
                    regs.Add(equip.Registers[string.Format(regTouRangeRateSelector, i)]);
                    regs.Add(equip.Registers[string.Format(regTouRangeSeasonSelector, i)]);
                    regs.Add(equip.Registers[string.Format(regTouRangeDaySelector, i)]);
                    regs.Add(equip.Registers[string.Format(regTouRangeBeginSelector, i)]);
                    regs.Add(equip.Registers[string.Format(regTouRangeEndSelector, i)]);
                }
                // Every register is invalidated and then fetched in one LoadRegisters call, and
                // the decoding loops below read values from those same register objects.
                regs.ForEach(x => { x.Invalidate(); });
                equip.Protocol.LoadRegisters(regs);
                for (int i = 0; i < Definition.MaxRates; i++)
                {
                    var rate = new Rate();
                    rate.ID = i;
                    // Joins the decoded chunks in index order, 0 up to chunk count minus 1, into
                    // one name.
                    rate.Name = string.Join(string.Empty, (from x in Enumerable.Range(0, Definition.RateNameSize.GetValueOrDefault() / CHARS_PER_REGISTER)
                                                           select DataConversionHub.HexToString(equip.Registers[string.Format(regTouRateName, i, x)].Value, CHARS_PER_REGISTER)).ToArray());
                    // DefaultColors has seven entries, so this assumes MaxRates is at most seven.
                    rate.Color = DefaultColors[i];
                    // The fallback of 8 only affects the editing limit, because the register count
                    // above falls back to 0.
                    rate.MaxLength = (Definition.RateNameSize ?? 8);
                    rate.CanEditColor = Definition.CanEditColor;
                    rates.Add(rate);
                }
                for (int i = 0; i < Definition.MaxRanges; i++)
                {
                    var dr = new DayRange();
                    // ElementAt uses collection order, so the selector is the rate's position; a
                    // selector at or beyond rates.Count throws ArgumentOutOfRangeException, which
                    // Read rethrows.
                    dr.RateID = (int)equip.Registers[string.Format(regTouRangeRateSelector, i)];
                    dr.Rate = rates.ElementAt(dr.RateID);
                    // Example: 0x081E gives hour 8 (high byte) and minute 30 (low byte), so Start
                    // is 08:30. An hour byte of 24 becomes one day.
                    dr.Start = new TimeSpan((int)equip.Registers[string.Format(regTouRangeBeginSelector, i)] >> 8, (int)equip.Registers[string.Format(regTouRangeBeginSelector, i)] & 0xff, 0);
                    dr.Stop = new TimeSpan((int)equip.Registers[string.Format(regTouRangeEndSelector, i)] >> 8, (int)equip.Registers[string.Format(regTouRangeEndSelector, i)] & 0xff, 0);
                    dr.SeasonMask = (int)equip.Registers[string.Format(regTouRangeSeasonSelector, i)];
                    // Bits 12 and 13 of the day word are dropped by both the mask and the shift
                    // below.
                    dr.DOWMask = (int)equip.Registers[string.Format(regTouRangeDaySelector, i)] & 0xfff;
                    dr.DaylightOption = (int)equip.Registers[string.Format(regTouRangeDaySelector, i)] >> 14;
                    // Slots with equal start and stop, or with a zero season or day mask, are
                    // skipped; the all-zero slots that Write uses for blanks fall here.
                    if (dr.Start != dr.Stop && dr.SeasonMask.GetValueOrDefault() != 0 && dr.DOWMask.GetValueOrDefault() != 0)
                    {
                        // Ranges that share season mask, day mask and daylight option are grouped
                        // into one DayDefinition.
                        var matchingDayDef = FindValidDefinition(dr, ranges);
                        if (matchingDayDef != null)
                        {
                            if (dr.IsValid())
                            {
                                // Overlaps with ranges already in the definition are resolved
                                // before the new range is added.
                                matchingDayDef.SolveOverlapsFor(dr);
                                matchingDayDef.Ranges.Add(dr);
                            }
                        }
                        else
                        {
                            // A new definition takes its grouping keys from this range and is kept
                            // only if it passes its own IsValid check.
                            matchingDayDef = new DayDefinition();
                            if (dr.IsValid())
                            {
                                matchingDayDef.SolveOverlapsFor(dr);
                                matchingDayDef.Ranges.Add(dr);
                            }
                            matchingDayDef.DaylightOption = dr.DaylightOption;
                            matchingDayDef.DaysOfWeek = dr.DOWMask.GetDaysOfWeek();
                            matchingDayDef.SeasonMask = dr.SeasonMask;
                            if (matchingDayDef.IsValid())
                            {
                                ranges.Add(matchingDayDef);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first matching test wins: ModbusException maps to WrongData,
                // TimeoutException to Timeout, SerialPortException to NoResponse, and anything
                // else in this group to NoDevice.
                if (ex is PnPALException || ex is TimeoutException || ex is System.IO.IOException)
                {
                    ErrorStatus eStatus = new ErrorStatus();

                    Error err = ex is ModbusException ? Error.WrongData :
                                ex is TimeoutException ? Error.Timeout :
                                ex is SerialPortException ? Error.NoResponse :
                                Error.NoDevice;

                    eStatus.ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip, err);

                    Utils.ShowErrorModbus(ex,eStatus);
                }else if (ex is System.IO.InvalidDataException)
                {
                    // InvalidDataException is reported as an unsupported operation with Expected
                    // severity instead of as a communication error.
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_NãoSuportado",
                        Description = "ERROR_NãoSuportado_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip, Error.InvalidOperation),
                    };
                }
                else
                {
                    // Exceptions in no handled group are logged to the console and rethrown to the
                    // caller.
                    System.Console.WriteLine(ex);
                    throw;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes rate names by position, then flattens all day ranges into numbered slots, and
        /// returns false if any WriteRegisters call reports failure.
        /// </summary>
        public bool Write(Meter equip, ICollection<Rate> rates, ICollection<DayDefinition> ranges)
        {
            try
            {
                Dictionary<string, int> bytesRates = new Dictionary<string, int>();
                Dictionary<string, int> bytesRanges = new Dictionary<string, int>();
                for (int i = 0; i < rates.Count; i++)
                {
                    // The buffer is zero-filled at RateNameSize bytes, so longer names are cut and
                    // shorter ones are padded with zero bytes; for example "Peak" with size 8
                    // becomes P,e,a,k,0,0,0,0 across 4 registers.
                    byte[] array = new byte[Definition.RateNameSize.GetValueOrDefault()];
                    byte[] bytes = System.Text.Encoding.Default.GetBytes(rates.ElementAt(i).Name);
                    for (int j = 0; j < Math.Min(array.Length, bytes.Length); j++)
                    {
                        array[j] = bytes[j];
                    }
                    int[] array2 = DataConversionHub.StringToHex(System.Text.Encoding.Default.GetString(array, 0, array.Length), CHARS_PER_REGISTER);
                    for (int k = 0; k < Definition.RateNameSize.GetValueOrDefault() / CHARS_PER_REGISTER; k++)
                    {
                        bytesRates.Add(string.Format(regTouRateName, i, k), array2[k]);
                    }
                }
                // TOU Day Ranges - convert ranges into modbus registers
                int nRanges = 0;
                // Slots are numbered in order across every definition's ranges; ranges beyond
                // MaxRanges are dropped without notice.
                foreach (DayDefinition dayDefinition in ranges)
                {
                    foreach (DayRange range in dayDefinition.Ranges)
                    {
                        if (nRanges < Definition.MaxRanges)
                        {
                            bytesRanges.Add(string.Format(regTouRangeRateSelector, nRanges), range.Rate.ID);
                            bytesRanges.Add(string.Format(regTouRangeSeasonSelector, nRanges), dayDefinition.SeasonMask ?? 0);
                            // Mirrors Read's decode: the daylight option goes to bits 14 and up,
                            // and the day mask goes to the low bits.
                            bytesRanges.Add(string.Format(regTouRangeDaySelector, nRanges), (dayDefinition.DaylightOption << 14) + dayDefinition.DaysOfWeek.GetDaysOfWeekInt());
                            bytesRanges.Add(string.Format(regTouRangeBeginSelector, nRanges), (range.Start.Hours << 8) + range.Start.Minutes);
                            // Stop includes whole days, so a range ending at midnight stored as
                            // 1.00:00 is written as hour 24 (0x1800), which Read turns back into
                            // one day.
                            bytesRanges.Add(string.Format(regTouRangeEndSelector, nRanges), ((range.Stop.Days * 24 + range.Stop.Hours) << 8) + range.Stop.Minutes);
                            nRanges++;
                        }
                    }
                }
                // Blank unused ranges
                for (int i = nRanges; i < Definition.MaxRanges; i++)
                {
                    // Unused slots are zeroed so that Read skips them because start equals stop.
                    bytesRanges.Add(string.Format(regTouRangeRateSelector, i), 0);
                    bytesRanges.Add(string.Format(regTouRangeSeasonSelector, i), 0);
                    bytesRanges.Add(string.Format(regTouRangeDaySelector, i), 0);
                    bytesRanges.Add(string.Format(regTouRangeBeginSelector, i), 0);
                    bytesRanges.Add(string.Format(regTouRangeEndSelector, i), 0);
                }

                // Resolving every key through equip.Registers happens before any write, so an
                // unknown register name fails before anything is sent.
                bytesRates.Keys.Select((x) => equip.Registers[x]).ToList().ForEach((y) => { y.Invalidate(); });
                bytesRanges.Keys.Select((x) => equip.Registers[x]).ToList().ForEach((y) => { y.Invalidate(); });
                // Dictionary keys and values enumerate in matching order, so the two arrays pair
                // each register with its value. All rate names go out in one request.
                bool r = equip.Protocol.WriteRegisters(bytesRates.Keys.ToArray(), bytesRates.Values.ToArray(), false);
                const int MAX_TOU_BATCH = 15; // limit the number of registers sent per request
                // Example: MaxRanges 10 gives 50 entries, sent as batches of 15, 15, 15 and 5.
                for (int i = 0; i < bytesRanges.Keys.Count; i += MAX_TOU_BATCH)
                {
                    // &= always evaluates its right side, so later batches are still sent after an
                    // earlier one fails, and r ends up false if any batch fails.
                    r &= equip.Protocol.WriteRegisters(
                        bytesRanges.Keys.Skip(i).Take(MAX_TOU_BATCH).ToArray(),
                        bytesRanges.Values.Skip(i).Take(MAX_TOU_BATCH).ToArray(), 
                        false);
                }
                return r;
            }
            catch (Exception ex)
            {
                // ArgumentOutOfRangeException, for example from ElementAt, matches none of the
                // specific tests and is reported as NoDevice.
                if (ex is PnPALException || ex is TimeoutException || ex is System.IO.IOException || ex is ArgumentOutOfRangeException)
                {
                    ErrorStatus eStatus = new ErrorStatus();

                    Error err = ex is ModbusException ? Error.WrongData :
                                ex is TimeoutException ? Error.Timeout :
                                ex is SerialPortException ? Error.NoResponse :
                                Error.NoDevice;

                    eStatus.ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.WriteToEquip, err);

                    Utils.ShowErrorModbus(ex, eStatus);
                }else if ( ex is System.IO.InvalidDataException ||
                            ex is NotSupportedException)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_NãoSuportado",
                        Description = "ERROR_NãoSuportado_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip, Error.InvalidOperation),
                    };
                }
                else
                {
                    // Unlike Read, other exceptions are rethrown without console logging.
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Loads only the rate names, in the same way Read does. It returns nothing, so on a
        /// reported error the caller only sees rates left unchanged or partly filled.
        /// </summary>
        public void QuickFetchRates(Meter equip, ICollection<Rate> rates)
        {
            try
            {
                List<PnPAL.Register.RegisterBase> regs = new List<PnPAL.Register.RegisterBase>();
                for (int i = 0; i < Definition.MaxRates; i++)
                {
                    for (int j = 0; j < Definition.RateNameSize.GetValueOrDefault() / CHARS_PER_REGISTER; j++)
                    {
                        regs.Add(equip.Registers[string.Format(regTouRateName, i, j)]);
                    }

                }
                regs.ForEach(x => { x.Invalidate(); });
                equip.Protocol.LoadRegisters(regs);
                for (int i = 0; i < Definition.MaxRates; i++)
                {
                    var rate = new Rate();
                    rate.ID = i;
                    rate.Name = string.Join(string.Empty, (from x in Enumerable.Range(0, Definition.RateNameSize.GetValueOrDefault() / CHARS_PER_REGISTER)
                                                           select DataConversionHub.HexToString(equip.Registers[string.Format(regTouRateName, i, x)].Value, CHARS_PER_REGISTER)).ToArray());
                    // As in Read, each rate ID indexes DefaultColors.
                    rate.Color = DefaultColors[i];
                    rate.MaxLength = (Definition.RateNameSize ?? 8);
                    rate.CanEditColor = Definition.CanEditColor;
                    rates.Add(rate);
                }
            }
            catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is System.IO.IOException)
                {
                    ErrorStatus eStatus = new ErrorStatus();

                    Error err = ex is ModbusException ? Error.WrongData :
                                ex is TimeoutException ? Error.Timeout :
                                ex is SerialPortException ? Error.NoResponse :
                                Error.NoDevice;

                    eStatus.ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip, err);

                    Utils.ShowErrorModbus(ex, eStatus);
                } else if(ex is System.IO.InvalidDataException)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_NãoSuportado",
                        Description = "ERROR_NãoSuportado_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip, Error.InvalidOperation),
                    };
                }
                else
                {
                    // Unhandled exception types are logged and rethrown, as in Read.
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        #endregion I/O Definitions

        #region Equipment reading and writing helper functions
        /// <summary>
        /// Indexed by rate ID when rates are read, which limits the readable rates to seven.
        /// </summary>
        private static readonly Color[] DefaultColors = new Color[]
        {
            Colors.PaleGreen,Colors.PaleVioletRed,Colors.PaleTurquoise,Colors.LightYellow,
            Colors.Orange,Colors.Olive,Colors.Orchid
        };

        /// <summary>
        /// Each 16-bit register holds two characters of a rate name.
        /// </summary>
        private static readonly int CHARS_PER_REGISTER = 2;

        /// <summary>
        /// Returns the first definition whose season mask, day mask (converted back to an int) and
        /// daylight option all equal the range's, or null if there is none.
        /// </summary>
        private DayDefinition FindValidDefinition(DayRange dr, ICollection<DayDefinition> ranges)
        {
            return ranges.FirstOrDefault(x => x.SeasonMask == dr.SeasonMask &&
                                                                    x.DaysOfWeek.GetDaysOfWeekInt() == dr.DOWMask &&
                                                                    x.DaylightOption == dr.DaylightOption);
        }
        #endregion

        #region Seasons

        #region I/O Def
        /// <summary>
        /// Season name registers are indexed by season and chunk, like rate names, but the chunk
        /// size comes from the season rules.
        /// </summary>
        private static readonly string regNamesSeasonName = "cTOUSeasonName[{0}][{1}]";
        /// <summary>
        /// Holds the month in the high byte and the day in the low byte; the end register uses the
        /// same layout.
        /// </summary>
        private static readonly string regSeasonBegin = "u16TOUSeasonMonDayBegin[{0}]";
        private static readonly string regSeasonEnd = "u16TOUSeasonMonDayEnd[{0}]";
        #endregion

        /// <summary>
        /// Replaces the contents of seasons with MaxSeasons entries. The clear happens only after
        /// LoadRegisters succeeds, so a failed load leaves existing seasons untouched.
        /// </summary>
        public bool ReadSeasons(Meter meter, ICollection<Season> seasons)
        {
            try
            {
                Seasons seasonRules = Definition.Seasons;
                List<PnPAL.Register.RegisterBase> regs = new List<PnPAL.Register.RegisterBase>();
                for (int i = 0; i < seasonRules.MaxSeasons; i++)
                {
                    for (int j = 0; j < seasonRules.SeasonNameSize / seasonRules.SeasonCharsPerRegister; j++)
                    {
                        regs.Add(meter.Registers[string.Format(regNamesSeasonName, i, j)]);
                    }
                    regs.Add(meter.Registers[string.Format(regSeasonBegin, i)]);
                    regs.Add(meter.Registers[string.Format(regSeasonEnd, i)]);
                }
                regs.ForEach(x => { x.Invalidate(); });
                meter.Protocol.LoadRegisters(regs);
                seasons.Clear();
                for (int i = 0; i < seasonRules.MaxSeasons; i++)
                {
                    var season = new Season();
                    season.ID = i;
                    season.Name = string.Join(string.Empty, (from x in Enumerable.Range(0, seasonRules.SeasonNameSize / seasonRules.SeasonCharsPerRegister)
                                                                 select DataConversionHub.HexToString(meter.Registers[string.Format(regNamesSeasonName, i, x)].Value, seasonRules.SeasonCharsPerRegister)).ToArray());
                    // Example: 0x0315 gives month 3 and day 21, which is 21 March.
                    var begin = (int)meter.Registers[string.Format(regSeasonBegin, i)];
                    var end = (int)meter.Registers[string.Format(regSeasonEnd, i)];
                    var beginDay = begin & 0xff;
                    var beginMonth = begin >> 8;
                    var endDay = end & 0xff;
                    var endMonth = end >> 8;
                    // A zero month or day becomes 1. Year 2000 is a leap year, so 29 February is
                    // accepted; an out-of-range value such as month 13 makes DateTime throw.
                    season.Start = new DateTime(2000, beginMonth > 0 ? beginMonth : 1, beginDay > 0 ? beginDay : 1);
                    season.End = new DateTime(2000, endMonth > 0 ? endMonth : 1, endDay > 0 ? endDay : 1);
                    seasons.Add(season);
                }
            }
            catch (Exception ex)
            {
                // Unlike Read, every exception outside the communication group is reported as a
                // load error and turns into a false return, never a rethrow.
                if (ex is PnPALException || ex is TimeoutException || ex is System.IO.IOException)
                {
                    ErrorStatus eStatus = new ErrorStatus();

                    Error err = ex is ModbusException ? Error.WrongData :
                                ex is TimeoutException ? Error.Timeout :
                                ex is SerialPortException ? Error.NoResponse :
                                Error.NoDevice;

                    eStatus.ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip, err);

                    Utils.ShowErrorModbus(ex, eStatus);
                }
                else
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_ModbusException",
                        Description = "ERROR_LoadFromEquip",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip, Error.InvalidOperation)
                    };
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes exactly MaxSeasons entries by position, so seasons must hold at least that many;
        /// a shorter collection makes ElementAt throw ArgumentOutOfRangeException, which is
        /// reported as NoDevice.
        /// </summary>
        public bool WriteSeasons(Meter meter, ICollection<Season> seasons)
        {
            try
            {
                Seasons seasonRules = Definition.Seasons;
                var bytesSeasons = new Dictionary<string, int>();
                // TOU Seasons - convert seasons into modbus registers;
                for (int i = 0; i < seasonRules.MaxSeasons; i++)
                {
                    var seasonName = new byte[seasonRules.SeasonNameSize];
                    // Names are copied into a zero-filled SeasonNameSize buffer, which cuts longer
                    // names and pads shorter ones.
                    var bytes = System.Text.Encoding.Default.GetBytes(seasons.ElementAt(i).Name);
                    for (int j = 0; j < Math.Min(seasonName.Length, bytes.Length); j++)
                    {
                        seasonName[j] = bytes[j];
                    }
                    var data_hex = DataConversionHub.StringToHex(System.Text.Encoding.Default.GetString(seasonName, 0, seasonName.Length), seasonRules.SeasonCharsPerRegister);
                    for (int j = 0; j < seasonRules.SeasonNameSize / seasonRules.SeasonCharsPerRegister; j++)
                    {
                        bytesSeasons.Add(string.Format(regNamesSeasonName, i, j), data_hex[j]);
                    }
                    // Only the month and day are packed (month << 8 plus day), so the year is
                    // ignored.
                    bytesSeasons.Add(string.Format(regSeasonBegin, i), (seasons.ElementAt(i).Start.Month << 8) + seasons.ElementAt(i).Start.Day);
                    bytesSeasons.Add(string.Format(regSeasonEnd, i), (seasons.ElementAt(i).End.Month << 8) + seasons.ElementAt(i).End.Day);
                }

                bytesSeasons.Keys.Select((x) => meter.Registers[x]).ToList().ForEach((y) => { y.Invalidate(); });
                // Every season register goes out in a single request, without the batching used
                // for ranges.
                return meter.Protocol.WriteRegisters(bytesSeasons.Keys.ToArray(), bytesSeasons.Values.ToArray(), false);
            } catch (Exception ex)
            {
                if (ex is PnPALException || ex is TimeoutException || ex is System.IO.IOException || ex is ArgumentOutOfRangeException)
                {
                    ErrorStatus eStatus = new ErrorStatus();

                    Error err = ex is ModbusException ? Error.WrongData :
                                ex is TimeoutException ? Error.Timeout :
                                ex is SerialPortException ? Error.NoResponse :
                                Error.NoDevice;

                    eStatus.ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.WriteToEquip, err);

                    Utils.ShowErrorModbus(ex, eStatus);
                } else if (ex is System.IO.InvalidDataException || ex is NotSupportedException)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                    {
                        Title = "ERROR_NãoSuportado",
                        Description = "ERROR_NãoSuportado_Desc",
                        Severity = ErrorStatus.ErrorSeverity.Expected,
                        InnerException = ex,
                        ErrorCode = ErrorStatus.GetErrorCode(Modules.TimeOfUse, Operations.ReadFromEquip, Error.InvalidOperation),
                    };
                }
                else
                {
                    // Unhandled exception types are rethrown to the caller.
                    throw;
                }
                return false;
            }
        }
        #endregion Seasons

    }
}
