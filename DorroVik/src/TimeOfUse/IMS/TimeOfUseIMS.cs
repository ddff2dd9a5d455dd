/*
 * Reads and writes a meter's time-of-use schedule through indexed device registers, translating
 * between the device's flat table of range and rate slots and the application's Rate and
 * DayDefinition collections. Read runs Fetch and then ConvertOut. Write runs ConvertIn and then
 * Commit, which writes back to the same registers. Each slot is reached by first writing its index
 * to a select register and then touching that slot's registers. The private Rates and Ranges lists
 * are the shared working state: Fetch and ConvertIn clear and rebuild them, and ConvertOut and
 * Commit consume what the preceding step left there. Definition supplies the equipment limits and
 * is looked up from the meter on first use if nothing set it. Communication and format errors are
 * reported through the status handler and turned into a false return, while other exceptions
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

using PnPAL;
using PnPAL.Register;
using PnPAL.Protocol.Modbus;
using PnPAL.Physical.Layers;

using DorroVik.Core;
using DorroVik.StatusServices;
using DorroVik.TimeOfUse.Serialization;

namespace DorroVik.TimeOfUse.IMS
{
    public class TimeOfUseIMS : ITimeOfuseHandler
    {
        /// <summary>
        /// The two select registers choose which range or rate slot the per-slot registers below
        /// refer to, so they must be written before any of those are read or written.
        /// </summary>
        static private readonly string regNameSelectRange = "u16FaixaSelect";
        static private readonly string regNameSelectRate = "u16TarifaSelect";
        static private readonly string regNameUsedRates = "u16TarifasUsadas";
        static private readonly string regNameRangeEnabled = "u16FaixaEnabled";
        static private readonly string regNameYearStart = "u16FaixaAnoIni";
        static private readonly string regNameYearEnd = "u16FaixaAnoFim";
        static private readonly string regNameDayStart = "u16FaixaMinutoIni";
        static private readonly string regNameDayEnd = "u16FaixaMinutoFim";
        static private readonly string regNameDaysOfWeek = "u16FaixaMaskSemana";
        static private readonly string regNameDayNeg = "u16FaixaDiaNegado";
        static private readonly string regNameRangeRateID = "u16FaixaTarifaID";
        /// <summary>
        /// Read and written together as one rate name: Fetch concatenates their decoded contents in
        /// this order, and Commit spreads the encoded name across them in the same order.
        /// </summary>
        static private readonly string[] regNamesRateName = {
                                                             "u16TarifaNome1",
                                                             "u16TarifaNome2",
                                                             "u16TarifaNome3",
                                                             "u16TarifaNome4"
                                                        };
        /// <summary>
        /// Positional: Fetch fills the RGBA array by index from these registers, and Commit writes
        /// RGBColor bytes by index to them, so entries 0 to 3 pair with R, G, B and A.
        /// </summary>
        static private readonly string[] regNamesColor = {
                                                          "u16TarifaCor1/R",
                                                          "u16TarifaCor1/G",
                                                          "u16TarifaCor2/B",
                                                          "u16TarifaCor2/Alpha"
                                                      };

        /// <summary>
        /// Device-side rate held between a fetch and a conversion; ID is the device rate slot
        /// index, and it is also the value a range stores as its rate reference.
        /// </summary>
        private class Rate
        {
            public bool CanEditColor { get; set; }
            public int MaxLength { get; set; }
            public int ID { get; private set; }

            internal Rate(int id)
            {
                ID = id;
            }

            public string Name { get; set; }

            /// <summary>
            /// Compares only ID. It is an overload, not an override of object.Equals, so
            /// List.Contains and similar calls still compare Rate instances by reference.
            /// </summary>
            public bool Equals(Rate comp)
            {
                return (comp.ID == ID);
            }

            /// <summary>
            /// Packs Color as [R, G, B, A]. The setter expects at least four bytes, and a null
            /// value gives a transparent color.
            /// </summary>
            public byte[] RGBColor
            {
                get
                {
                    return new byte[]
                    {
                        Color.R,
                        Color.G,
                        Color.B,
                        Color.A
                    };
                }
                set
                {
                    if (value != null)
                    {
                        Color = new System.Windows.Media.Color
                        {
                            R = value[0],
                            G = value[1],
                            B = value[2],
                            A = value[3]
                        };
                    }
                    else
                    {
                        Color = System.Windows.Media.Colors.Transparent;
                    }
                }
            }
            public System.Windows.Media.Color Color { get; set; }
        }

        /// <summary>
        /// One enabled device range slot: a year window held as whole days, a weekday set, and a
        /// single DayRange with its rate.
        /// </summary>
        private class Range
        {
            public bool IsEnabled { get; set; }
            public TimeSpan YearStart { get; set; }
            public TimeSpan YearEnd { get; set; }
            public DayRange DayRange { get; set; }
            public List<extendedDOW_IMS> DaysOfWeek { get; set; }
            /// <summary>
            /// Bit n of the mask stands for the enum member whose value is n. For example, a list
            /// holding members 0 and 2 gives 0b101 = 5. The setter clears the list and re-adds
            /// members in enum order, so bits with no matching member are dropped.
            /// </summary>
            public int DaysOfWeekINT
            {
                get
                {
                    int res = 0;
                    foreach (extendedDOW_IMS dow in DaysOfWeek)
                    {
                        res |= 1 << ((int)dow);
                    }
                    return res;
                }
                set
                {
                    DaysOfWeek.Clear();
                    foreach (extendedDOW_IMS dow in Enum.GetValues(typeof(extendedDOW_IMS)))
                    {
                        if ((value & (1 << ((int)dow))) != 0)
                        {
                            DaysOfWeek.Add(dow);
                        }
                    }
                }
            }

            public Range()
            {
                DaysOfWeek = new List<extendedDOW_IMS>();
            }

            /// <summary>
            /// Requires DayRange on both instances to be non-null. Like Rate.Equals, it is an
            /// overload, so collection lookups on Range still use reference equality.
            /// </summary>
            public bool Equals(Range comp)
            {
                return YearDefEquals(comp) && comp.DayRange.Equals(DayRange);
            }

            /// <summary>
            /// Matches on enabled flag, year window and weekday mask only. ConvertOut uses this to
            /// gather all device ranges that belong to one DayDefinition.
            /// </summary>
            public bool YearDefEquals(Range comp)
            {
                return comp.IsEnabled == IsEnabled &&
                       comp.YearStart == YearStart &&
                       comp.YearEnd == YearEnd &&
                       comp.DaysOfWeekINT == DaysOfWeekINT;
            }
        }

        /// <summary>
        /// Times are offsets within the day. With DayNegate set, the rate covers the time outside
        /// DayStart to DayEnd, which is how ConvertOut splits it and how ConvertIn builds it.
        /// </summary>
        private class DayRange
        {
            public TimeSpan DayStart { get; set; }
            public TimeSpan DayEnd { get; set; }
            public bool DayNegate { get; set; }
            public Rate Rate { get; set; }

            /// <summary>
            /// The rate slot number as stored on the device. Rate is resolved from it at the end of
            /// Fetch, or set alongside it in ConvertIn.
            /// </summary>
            public int RateID { get; set; }

            public DayRange()
            {
            }

            public bool Equals(DayRange comp)
            {
                return (comp.DayStart == DayStart &&
                        comp.DayEnd == DayEnd &&
                        comp.DayNegate == DayNegate &&
                        comp.Rate.Equals(Rate));
            }
        }

        /// <summary>
        /// Hold only the used rates and the enabled ranges. List positions are therefore not device
        /// slot numbers, except that Commit writes Ranges to consecutive slots from 0.
        /// </summary>
        private List<Rate> Rates;
        private List<Range> Ranges;
        public TimeOfUseEquipDefinition.TimeOfUseDefinition Definition { get; set; }

        public TimeOfUseIMS()
        {
            Rates = new List<Rate>();
            Ranges = new List<Range>();
        }

        private Rate AddRate(string Name = null)
        {
            Rate newRate = new Rate(Rates.Count);
            Rates.Add(newRate);
            newRate.Name = Name;
            return newRate;
        }

        /// <summary>
        /// Rebuilds Rates and, if ranges is true, Ranges from the device. If ranges is false,
        /// Ranges stays empty and the used-rate register decides which rate slots are read. The
        /// method ends by linking each range to its rate object.
        /// </summary>
        private void Fetch(Meter equip, bool ranges = true)
        {
            Rates.Clear();
            Ranges.Clear();

            RegisterBase rangeSelect = equip.Registers[regNameSelectRange];
            RegisterBase rateSelect = equip.Registers[regNameSelectRate];
            RegisterBase rateUsedList = equip.Registers[regNameUsedRates];
            RegisterBase rangeEnabled = equip.Registers[regNameRangeEnabled];
            RegisterBase yearStart = equip.Registers[regNameYearStart];
            RegisterBase yearEnd = equip.Registers[regNameYearEnd];
            RegisterBase dayStart = equip.Registers[regNameDayStart];
            RegisterBase dayEnd = equip.Registers[regNameDayEnd];
            RegisterBase daysOfWeek = equip.Registers[regNameDaysOfWeek];
            RegisterBase dayNeg = equip.Registers[regNameDayNeg];
            RegisterBase rateID = equip.Registers[regNameRangeRateID];
            RegisterBase[] rateNames = (from o in regNamesRateName select equip.Registers[o]).ToArray();
            RegisterBase[] rateColor = (from o in regNamesColor select equip.Registers[o]).ToArray();

            if (ranges)
            {
                // Each per-slot register is invalidated after the select value changes so that its
                // next read reflects the newly selected slot, not a value cached for the previous
                // one.
                rangeSelect.Invalidate();
                for (int i = 0; i < Definition.MaxRanges; i++)
                {
                    Range range = new Range();
                    rangeSelect.Value = i;
                    rangeEnabled.Invalidate();
                    yearStart.Invalidate();
                    yearEnd.Invalidate();
                    dayStart.Invalidate();
                    dayEnd.Invalidate();
                    daysOfWeek.Invalidate();
                    dayNeg.Invalidate();
                    rateID.Invalidate();

                    range.IsEnabled = DataConversionHub.HexToBool(rangeEnabled.Value);
                    // Disabled slots are skipped entirely, so Ranges can be shorter than MaxRanges
                    // and its indices can differ from slot numbers.
                    if (range.IsEnabled)
                    {
                        // Year bounds are stored as day counts and day bounds as minutes. For
                        // example, 31 becomes 31 days, and a day start of 480 becomes 08:00.
                        range.YearStart = TimeSpan.FromDays(yearStart.Value.Value);
                        range.YearEnd = TimeSpan.FromDays(yearEnd.Value.Value);
                        range.DaysOfWeekINT = daysOfWeek.Value.Value;
                        range.DayRange = new DayRange
                        {
                            DayStart = TimeSpan.FromMinutes(dayStart.Value.Value),
                            DayEnd = TimeSpan.FromMinutes(dayEnd.Value.Value),
                            DayNegate = DataConversionHub.HexToBool(dayNeg.Value),
                            RateID = rateID.Value.Value
                        };
                        Ranges.Add(range);
                    }
                }
            }

            // With ranges loaded, the used rates are the distinct IDs they reference. Otherwise
            // the device's used-rates bitmask is decoded, where bit i means rate i is used. For
            // example, 0b1011 yields 0, 1 and 3 when MaxRates is at least 4.
            IEnumerable<int> usedRates;
            if (ranges)
            {
                usedRates = Ranges.Select(o => o.DayRange.RateID).Distinct();
            }
            else
            {
                rateUsedList.Invalidate();
                int list = rateUsedList.Value.Value;
                List<int> usedList = new List<int>();
                for (int i = 0; i < Definition.MaxRates; i++)
                {
                    if ((list & (1 << i)) != 0)
                    {
                        usedList.Add(i);
                    }
                }
                usedRates = usedList;
            }

            rateSelect.Invalidate();
            for (int i = 0; i < Definition.MaxRates; i++)
            {
                rateSelect.Value = i;
                Rate rate = new Rate(i);

                // Unused rate slots add nothing to Rates. The rates that are kept retain their
                // slot number as ID, so IDs can have gaps.
                bool isUsed = usedRates.Contains(i);
                if (isUsed)
                {
                    if (Definition.NamedRates)
                    {
                        string name = "";
                        // Loads the whole name register block for the selected rate in one call
                        // before the individual values are decoded below.
                        equip.Protocol.LoadRegisters(regNamesRateName.First(), regNamesRateName.Last());
                        foreach (RegisterBase nameByte in rateNames)
                        {
                            string read = DataConversionHub.HexToString(nameByte.Value, 2);
                            name += read;
                        }
                        // An empty stored name falls back to the localized label plus the slot
                        // index. For example, slot 2 gives the label followed by " 2".
                        if (name == string.Empty)
                        {
                            name = string.Format(Utils.StringLocalizavel("HOROSAZONAL_Tarifa") + " {0}", i);
                        }
                        rate.Name = name;
                    }
                    else
                    {
                        rate.Name = string.Format(Utils.StringLocalizavel("HOROSAZONAL_Tarifa") + " {0}", i);
                    }

                    if (Definition.ColoredRates)
                    {
                        equip.Protocol.LoadRegisters(rateColor);
                        int j = 0;
                        byte[] RGBA = new byte[4];
                        foreach (RegisterBase colorByte in rateColor)
                        {
                            // A register with no value contributes 0 to that color channel.
                            RGBA[j] = (byte)(colorByte.Value ?? 0);
                            j++;
                        }
                        rate.RGBColor = RGBA;
                    }

                    // A rate name length of 8 is used when the definition gives no size.
                    rate.MaxLength = Definition.RateNameSize ?? 8;
                    rate.CanEditColor = Definition.CanEditColor;
                    Rates.Add(rate);
                }
            }

            // Each range must reference exactly one loaded rate. A rate ID that is not among the
            // fetched slots gives zero matches and raises InvalidDataException, which Read reports
            // as unsupported.
            foreach (Range range in Ranges)
            {
                IEnumerable<Rate> rate = Rates.Where(o => o.ID == range.DayRange.RateID);
                if (rate.Count() != 1)
                {
                    throw new InvalidDataException("Too many/not enough rates for ID");
                }
                range.DayRange.Rate = rate.First();
            }
        }

        /// <summary>
        /// Copies Rates into the caller's collection. When days is given, it also regroups Ranges
        /// into DayDefinitions, one per distinct year window and weekday set, expanding negated
        /// ranges into two.
        /// </summary>
        private void ConvertOut(ICollection<TimeOfUse.Rate> rates, ICollection<DayDefinition> days)
        {
            foreach (Rate o in Rates)
            {
                TimeOfUse.Rate r = new TimeOfUse.Rate();
                r.Name = o.Name;
                r.ID = o.ID;
                r.Color = o.Color;
                r.MaxLength = o.MaxLength;
                r.CanEditColor = o.CanEditColor;
                rates.Add(r);
            }

            // QuickFetchRates passes null here and gets rates only.
            if (days != null)
            {
                List<Range> usedRanges = new List<Range>();
                foreach (Range r in Ranges)
                {
                    // Ranges already absorbed into an earlier group are skipped; membership is by
                    // reference.
                    if (usedRanges.Contains(r))
                    {
                        continue;
                    }
                    DayDefinition newDfn = new DayDefinition();
                    newDfn.DaysOfWeek.AddRange(r.DaysOfWeek.Select(o => o.ToExtendedDayOfWeek()));
                    newDfn.YearStart = r.YearStart;
                    newDfn.YearEnd = r.YearEnd;
                    // Gathers every not-yet-used range with the same year definition, longest day
                    // span first. Shorter ranges are therefore added later, and SolveOverlapsFor
                    // runs for each one against the ranges already present.
                    foreach (Range item in new List<Range>(Ranges.Where(o => !usedRanges.Contains(o) && o.YearDefEquals(r)).OrderByDescending(o => o.DayRange.DayEnd - o.DayRange.DayStart)))
                    {
                        DayRange dr = item.DayRange;
                        DorroVik.TimeOfUse.DayRange range = new DorroVik.TimeOfUse.DayRange();
                        // Fetch has already guaranteed that this rate ID exists among the
                        // converted rates.
                        range.Rate = rates.Where(o => o.ID == dr.RateID).First();

                        // A negated range turns into the two pieces outside its span. For example,
                        // DayStart 08:00 and DayEnd 18:00 give 18:00 to EndOfDay plus StartOfDay
                        // to 08:00.
                        if (dr.DayNegate)
                        {
                            DorroVik.TimeOfUse.DayRange second = new DorroVik.TimeOfUse.DayRange();
                            second.Rate = range.Rate;

                            range.Start = dr.DayEnd;
                            range.Stop = DorroVik.TimeOfUse.DayRange.EndOfDay;

                            second.Start = DorroVik.TimeOfUse.DayRange.StartOfDay;
                            second.Stop = dr.DayStart;

                            // The early-morning piece is kept only when it passes IsValid, and it
                            // goes through overlap resolution before being added.
                            if (second.IsValid())
                            {
                                newDfn.SolveOverlapsFor(second);
                                newDfn.Ranges.Add(second);
                            }
                        }
                        else
                        {
                            range.Start = dr.DayStart;
                            range.Stop = dr.DayEnd;
                        }
                        if (range.IsValid())
                        {
                            newDfn.SolveOverlapsFor(range);
                            newDfn.Ranges.Add(range);
                        }
                        usedRanges.Add(item);
                    }
                    // A grouped definition that fails validation is dropped, while its ranges stay
                    // marked as used.
                    if (newDfn.IsValid())
                    {
                        days.Add(newDfn);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when a communication error or an unsupported device layout is reported.
        /// Any other exception is logged and rethrown. The caller's collections are filled only if
        /// both Fetch and ConvertOut succeed up to their add calls.
        /// </summary>
        public bool Read(Meter equip, ICollection<TimeOfUse.Rate> rates, ICollection<DayDefinition> days)
        {
            if (Definition == null)
            {
                Definition = TimeOfUseEquipDefinition.TimeOfUseForEquip(equip);
            }

            try
            {
                Fetch(equip);
                ConvertOut(rates, days);
            }
            catch (Exception e)
            {
                // Error codes are chosen by checking the exception types in this order, and the
                // first match wins. A PnPAL or IO error that matches none of them gets
                // UnknownError.
                if ((e is PnPALException) || (e is TimeoutException) || (e is IOException))
                {
                    ErrorStatus error = new ErrorStatus();
                    ErrorCodes.Error code = (e is ModbusException)
                        ? ErrorCodes.Error.Modbus
                        : (e is TimeoutException)
                            ? ErrorCodes.Error.Timeout
                            : (e is SerialPortException)
                                ? ErrorCodes.Error.SerialPort
                                : ErrorCodes.Error.UnknownError;
                    error.ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse, ErrorCodes.Operations.ReadFromEquip, code, ErrorStatus.ErrorSeverity.Expected);
                    Utils.ShowErrorModbus(e, error);
                }
                else if (e is InvalidDataException)
                {
                    StatusHandler.Default.Status = new ErrorStatus
                                                {
                                                    Title = "ERROR_NãoSuportado",
                                                    Description = "ERROR_NãoSuportado_Desc",
                                                    Severity = ErrorStatus.ErrorSeverity.Expected,
                                                    InnerException = e,
                                                    ErrorCode = ErrorStatus.GetErrorCode(
                                                           ErrorCodes.Modules.TimeOfUse,
                                                           ErrorCodes.Operations.ReadFromEquip,
                                                           ErrorCodes.Error.InvalidOperation,
                                                           ErrorStatus.ErrorSeverity.Expected)
                                                };
                }
                else
                {
                    // Unexpected exceptions are written to the console and rethrown with their
                    // original stack.
                    Console.WriteLine(e);
                    throw;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds Rates and Ranges from the caller's model and then checks them against the
        /// equipment limits. Rate IDs are reassigned 0, 1, 2 and so on in enumeration order,
        /// ignoring any incoming ID. The dictionary maps each caller Rate object to its device
        /// counterpart.
        /// </summary>
        private void ConvertIn(ICollection<DorroVik.TimeOfUse.Rate> rates, ICollection<DayDefinition> days)
        {
            Ranges.Clear();
            Rates.Clear();

            Dictionary<DorroVik.TimeOfUse.Rate, Rate> idToRate = new Dictionary<DorroVik.TimeOfUse.Rate, Rate>();

            int i = 0;
            foreach (DorroVik.TimeOfUse.Rate r in rates)
            {
                Rate rt = new Rate(i);
                idToRate[r] = rt;

                rt.Name = r.Name;
                // Names longer than RateNameSize are cut to that size; for example, a size of 8
                // turns "Afternoon peak" into "Afternoo". When RateNameSize is null, the lifted
                // comparison is false and no truncation happens.
                if (rt.Name.Length > Definition.RateNameSize)
                {
                    rt.Name = rt.Name.Substring(0, Definition.RateNameSize.Value);
                }
                rt.Color = r.Color;
                Rates.Add(rt);
                i++;
            }

            foreach (DayDefinition def in days)
            {
                List<DorroVik.TimeOfUse.DayRange> used = new List<DorroVik.TimeOfUse.DayRange>();
                foreach (DorroVik.TimeOfUse.DayRange dr in def.Ranges)
                {
                    if (used.Contains(dr))
                    {
                        continue;
                    }
                    Range range = new Range();
                    range.YearStart = def.YearStart;
                    range.YearEnd = def.YearEnd;
                    range.DaysOfWeek.AddRange(def.DaysOfWeek.Select(o => o.ToExtendedDayOfWeek_IMS()));
                    range.IsEnabled = true;
                    range.DayRange = new DayRange();
                    // Each range's rate must be one of the Rate objects passed in rates, because
                    // lookup is by those keys.
                    range.DayRange.Rate = idToRate[dr.Rate];
                    range.DayRange.RateID = range.DayRange.Rate.ID;

                    range.DayRange.DayStart = dr.Start;
                    range.DayRange.DayEnd = dr.Stop;
                    range.DayRange.DayNegate = false;
                    // Reverses the split done in ConvertOut. A range from StartOfDay, paired with
                    // an unused same-rate range ending at EndOfDay, becomes one negated device
                    // range covering the gap. For example, 00:00 to 06:00 plus 22:00 to EndOfDay
                    // gives DayStart 06:00, DayEnd 22:00 and DayNegate true.
                    if ((dr.Start == DorroVik.TimeOfUse.DayRange.StartOfDay) && (dr.Stop != DorroVik.TimeOfUse.DayRange.EndOfDay))
                    {
                        IEnumerable<DorroVik.TimeOfUse.DayRange> secondRange = def.Ranges.Where(o =>
                            o.Stop == DorroVik.TimeOfUse.DayRange.EndOfDay &&
                            o.Rate == dr.Rate &&
                            !used.Contains(o));
                        if (secondRange.Count() != 0)
                        {
                            DorroVik.TimeOfUse.DayRange second = secondRange.First();
                            range.DayRange.DayStart = dr.Stop;
                            range.DayRange.DayEnd = second.Start;
                            range.DayRange.DayNegate = true;
                            used.Add(dr);
                            used.Add(second);
                        }
                    }
                    else if ((dr.Start != DorroVik.TimeOfUse.DayRange.StartOfDay) && (dr.Stop == DorroVik.TimeOfUse.DayRange.EndOfDay))
                    {
                        IEnumerable<DorroVik.TimeOfUse.DayRange> secondRange = def.Ranges.Where(o =>
                            o.Start == DorroVik.TimeOfUse.DayRange.StartOfDay &&
                            o.Rate == dr.Rate &&
                            !used.Contains(o));
                        if (secondRange.Count() != 0)
                        {
                            DorroVik.TimeOfUse.DayRange second = secondRange.First();
                            range.DayRange.DayStart = second.Stop;
                            range.DayRange.DayEnd = dr.Start;
                            range.DayRange.DayNegate = true;
                            used.Add(dr);
                            used.Add(second);
                        }
                    }
                    else
                    {
                        // A range with no wrap-around partner is stored as a plain, non-negated
                        // span.
                        used.Add(dr);
                    }
                    Ranges.Add(range);
                }
            }

            // Limits are checked against the device-side counts, after pairing, so two pieces
            // merged into one negated range count once toward MaxRanges.
            if ((Rates.Count > Definition.MaxRates) ||
                (Rates.Count < Definition.MinRates) ||
                (Ranges.Count > Definition.MaxRanges) ||
                (Ranges.Count < Definition.MinRanges))
            {
                throw new NotSupportedException("Equipment does not support the defined TOU-structure");
            }
        }

        /// <summary>
        /// Writes Rates to their ID slots and Ranges to consecutive range slots, then disables
        /// every remaining slot. It relies on ConvertIn having just filled both lists.
        /// </summary>
        private void Commit(Meter equip)
        {
            RegisterBase rangeSelect = equip.Registers[regNameSelectRange];
            RegisterBase rateSelect = equip.Registers[regNameSelectRate];
            RegisterBase rangeEnabled = equip.Registers[regNameRangeEnabled];
            RegisterBase yearStart = equip.Registers[regNameYearStart];
            RegisterBase yearEnd = equip.Registers[regNameYearEnd];
            RegisterBase dayStart = equip.Registers[regNameDayStart];
            RegisterBase dayEnd = equip.Registers[regNameDayEnd];
            RegisterBase daysOfWeek = equip.Registers[regNameDaysOfWeek];
            RegisterBase dayNeg = equip.Registers[regNameDayNeg];
            RegisterBase rateID = equip.Registers[regNameRangeRateID];
            RegisterBase[] rateNames = (from o in regNamesRateName select equip.Registers[o]).ToArray();

            rateSelect.Invalidate();
            foreach (Rate r in Rates)
            {
                rateSelect.Value = r.ID;
                if (Definition.NamedRates)
                {
                    // Registers past the encoded name are written as 0, so a shorter name also
                    // clears what a longer previous name left in them.
                    int[] name = DataConversionHub.StringToHex(r.Name, 2);
                    int j = 0;
                    foreach (RegisterBase nameByte in rateNames)
                    {
                        nameByte.Invalidate();
                        if (j < name.Length)
                        {
                            nameByte.Value = name[j];
                        }
                        else
                        {
                            nameByte.Value = 0;
                        }
                        j++;
                    }
                }
                if (Definition.ColoredRates)
                {
                    int[] RGBA = (from o in r.RGBColor select (int)o).ToArray();
                    // All four color registers are written by name in one call, with values in
                    // RGBColor order.
                    equip.Protocol.WriteRegisters(regNamesColor, RGBA, false);
                }
            }

            // Ranges go to slots 0 to Count - 1 in list order; i carries on into the clearing loop
            // below.
            int i = 0;
            rangeSelect.Invalidate();
            foreach (Range r in Ranges)
            {
                rangeSelect.Value = i;
                rangeEnabled.Invalidate();
                yearStart.Invalidate();
                yearEnd.Invalidate();
                dayStart.Invalidate();
                dayEnd.Invalidate();
                daysOfWeek.Invalidate();
                dayNeg.Invalidate();
                rateID.Invalidate();

                rangeEnabled.Value = DataConversionHub.BoolToHex(r.IsEnabled);
                rateID.Value = r.DayRange.RateID;
                // Stored as whole days and whole minutes, with the fractional part truncated. For
                // example, a day start of 8 h 30 min is written as 510.
                yearStart.Value = (int)r.YearStart.TotalDays;
                yearEnd.Value = (int)r.YearEnd.TotalDays;
                daysOfWeek.Value = r.DaysOfWeekINT;
                dayStart.Value = (int)r.DayRange.DayStart.TotalMinutes;
                dayEnd.Value = (int)r.DayRange.DayEnd.TotalMinutes;
                dayNeg.Value = DataConversionHub.BoolToHex(r.DayRange.DayNegate);

                i++;
            }
            // Slots after the last written range are disabled so that ranges from an earlier
            // schedule do not stay active on the device.
            for (; i < Definition.MaxRanges; i++ )
            {
                rangeSelect.Value = i;
                rangeEnabled.Invalidate();
                rangeEnabled.Value = DataConversionHub.BoolToHex(false);
            }
        }

        /// <summary>
        /// ConvertIn runs first, so a structure that breaks the limits throws before any register
        /// is written. In that case the device is unchanged, but Rates and Ranges already hold the
        /// new data.
        /// </summary>
        public bool Write(Meter equip, ICollection<TimeOfUse.Rate> rates, ICollection<DayDefinition> ranges)
        {
            if (Definition == null)
            {
                Definition = TimeOfUseEquipDefinition.TimeOfUseForEquip(equip);
            }

            try
            {
                ConvertIn(rates, ranges);
                Commit(equip);
            }
            catch (Exception e)
            {
                if ((e is PnPALException) || (e is TimeoutException) || (e is IOException))
                {
                    ErrorStatus error = new ErrorStatus();
                    ErrorCodes.Error code = (e is ModbusException)
                        ? ErrorCodes.Error.Modbus
                        : (e is TimeoutException)
                            ? ErrorCodes.Error.Timeout
                            : (e is SerialPortException)
                                ? ErrorCodes.Error.SerialPort
                                : ErrorCodes.Error.UnknownError;
                    error.ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.TimeOfUse, ErrorCodes.Operations.WriteToEquip, code, ErrorStatus.ErrorSeverity.Expected);
                    Utils.ShowErrorModbus(e, error);
                }
                else if ((e is InvalidDataException) || (e is NotSupportedException))
                {
                    StatusHandler.Default.Status = new ErrorStatus
                                                {
                                                    Title = "ERROR_NãoSuportado",
                                                    Description = "ERROR_NãoSuportado_Desc",
                                                    Severity = ErrorStatus.ErrorSeverity.Expected,
                                                    InnerException = e,
                                                    ErrorCode = ErrorStatus.GetErrorCode(
                                                           ErrorCodes.Modules.TimeOfUse,
                                                           ErrorCodes.Operations.ReadFromEquip,
                                                           ErrorCodes.Error.InvalidOperation,
                                                           ErrorStatus.ErrorSeverity.Expected)

                                                };
                }
                else
                {
                    throw;
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads only the used rates, taken from the device's used-rates bitmask without reading
        /// any range slots. Every exception is caught, reported as a load error and logged, so
        /// callers get no signal apart from the status and an unfilled collection.
        /// </summary>
        public void QuickFetchRates(Meter equip, ICollection<TimeOfUse.Rate> rates)
        {
            if (Definition == null)
            {
                Definition = TimeOfUseEquipDefinition.TimeOfUseForEquip(equip);
            }

            try
            {
                Fetch(equip, false);
                ConvertOut(rates, null);
            }
            catch (Exception e)
            {
                StatusHandler.Default.Status = new ErrorStatus
                                            {
                                                Title = "MENSAGEM_ErrorLoad",
                                                Description = "ERROR_Load",
                                                Severity = ErrorStatus.ErrorSeverity.Expected,
                                                InnerException = e,
                                                ErrorCode = ErrorStatus.GetErrorCode(
                                                       ErrorCodes.Modules.TimeOfUse,
                                                       ErrorCodes.Operations.Deserialize,
                                                       ErrorCodes.Error.ParseError,
                                                       ErrorStatus.ErrorSeverity.Expected)
                                            };
                Console.WriteLine("TOU Exception: {0}", e);
            }
        }

        /// <summary>
        /// These meters keep no seasons; like the BRAVAZO handler, both methods throw.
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
