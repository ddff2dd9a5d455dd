/*
 * Defines which weekdays, which span of the year and which timed rate ranges make up a day type,
 * and converts weekday lists to and from integer bit masks. DayOfWeekExtensions maps
 * System.DayOfWeek to ExtendedDayOfWeek, where a null weekday stands for Holiday, and finds the
 * midnight of the next given weekday. SolveOverlaps runs when a new range is placed over existing
 * ones: it rebuilds the list so the other ranges are clipped, split, dropped or merged into the
 * new range, which the caller must then add itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using DorroVik.TimeOfUse.IMST500;
using System.Reflection;

namespace DorroVik.TimeOfUse
{
    public static class DayOfWeekExtensions
    {
        /// <summary>
        /// Holds only the seven real weekdays, and null is not a key, so callers must handle null
        /// before a lookup, as ToExtendedDOW does.
        /// </summary>
        public static readonly Dictionary<DayOfWeek?, ExtendedDayOfWeek> RegularToExtended = new Dictionary<DayOfWeek?, ExtendedDayOfWeek>()
        {
            { DayOfWeek.Sunday, ExtendedDayOfWeek.Sunday },
            { DayOfWeek.Monday, ExtendedDayOfWeek.Monday },
            { DayOfWeek.Tuesday, ExtendedDayOfWeek.Tuesday },
            { DayOfWeek.Wednesday, ExtendedDayOfWeek.Wednesday },
            { DayOfWeek.Thursday, ExtendedDayOfWeek.Thursday },
            { DayOfWeek.Friday, ExtendedDayOfWeek.Friday },
            { DayOfWeek.Saturday, ExtendedDayOfWeek.Saturday }
        };

        /// <summary>
        /// Inverse built from RegularToExtended, which must be declared first because static fields
        /// are initialized in textual order; ExtendedDayOfWeek members other than the seven
        /// weekdays, such as Holiday, have no entry.
        /// </summary>
        public static readonly Dictionary<ExtendedDayOfWeek, DayOfWeek?> ExtendedToRegular = RegularToExtended.ToDictionary(x => x.Value, x => x.Key);

        /// <summary>
        /// Sets bit (int)dow for every day in the list, so duplicates change nothing and an empty
        /// list gives 0; e.g. days with enum values 1 and 3 give 2 | 8 = 10.
        /// </summary>
        internal static int GetDaysOfWeekInt(this List<ExtendedDayOfWeek> list)
        {
            int ret = 0;
            foreach (ExtendedDayOfWeek dow in list)
            {
                ret |= 1 << (int)dow;
            }
            return ret;
        }

        /// <summary>
        /// Reverses GetDaysOfWeekInt. Null gives an empty list, and only bits 0 up to the number of
        /// ExtendedDayOfWeek members minus one are read, so higher bits are ignored; mask 10 gives
        /// the members with values 1 and 3, in ascending order.
        /// </summary>
        internal static List<ExtendedDayOfWeek> GetDaysOfWeek(this int? dayMask)
        {
            List<ExtendedDayOfWeek> ret = new List<ExtendedDayOfWeek>();
            if (dayMask == null) return ret;

            for (int i = 0; i < Enum.GetValues(typeof(ExtendedDayOfWeek)).Length; i++)
            {
                if (((dayMask & (1 << i)) > 0))
                {
                    ret.Add((ExtendedDayOfWeek)i);
                }
            }

            return ret;
        }

        /// <summary>
        /// A null weekday means a holiday; any non-null value is found because all seven weekdays
        /// are keys.
        /// </summary>
        public static ExtendedDayOfWeek ToExtendedDOW(this DayOfWeek? dow)
        {
            if (dow != null)
                return RegularToExtended[dow];
            else
                return ExtendedDayOfWeek.Holiday;
        }

        /// <summary>
        /// Returns null for any member that has no weekday, such as Holiday.
        /// </summary>
        public static DayOfWeek? ToRegularDOW(this ExtendedDayOfWeek dow)
        {
            if (ExtendedToRegular.Keys.Contains(dow))
                return ExtendedToRegular[dow];
            else
                return null;
        }

        /// <summary>
        /// Returns the midnight of the next date that falls on dayOfWeek; when from is already that
        /// weekday, addOneWeek chooses between today and a week later. E.g. from a Wednesday (3) at
        /// 14:30 asking for Monday (1): 1 &lt; 3, so nDay becomes 8, five days are added and the
        /// time of day removed, giving next Monday at 00:00.
        /// </summary>
        public static DateTime Next(this DateTime from, DayOfWeek dayOfWeek, bool addOneWeek)
        {
            int nFrom = (int)from.DayOfWeek;
            int nDay = (int)dayOfWeek;

            if ((addOneWeek && nDay <= nFrom) || (!addOneWeek && nDay < nFrom))
                nDay += 7;//real difference

            return from.AddDays(nDay - nFrom).Subtract(from.TimeOfDay);
        }

    }

    /// <summary>
    /// A day type made of the weekdays it applies to, a year span given as offsets from YearStart
    /// to YearEnd, and its timed rate ranges.
    /// </summary>
    public class DayDefinition
    {
        public List<ExtendedDayOfWeek> DaysOfWeek { get; set; }

        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        public TimeSpan YearStart { get; set; }
        /// <summary>
        /// Writes YearStart as an xs:duration string; an empty value reads back as zero.
        /// </summary>
        [XmlElement(ElementName = "YearStart", DataType = "duration")]
        public string YearStartString { get { return XmlConvert.ToString(YearStart); } set { YearStart = (String.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value)); } }
        [XmlIgnore]
        [Obfuscation(Feature = "renaming")]
        public TimeSpan YearEnd { get; set; }
        [XmlElement(ElementName = "YearEnd", DataType = "duration")]
        public string YearEndString { get { return XmlConvert.ToString(YearEnd); } set { YearEnd = (String.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value)); } }

        public int? SeasonMask { get; set; }

        public int DaylightOption { get; set; }
        public List<DayRange> Ranges { get; set; }

        /// <summary>
        /// Defaults span 0 to 365 days with no days and no ranges, so a new instance fails IsValid
        /// until at least one weekday is added.
        /// </summary>
        public DayDefinition()
        {
            this.Ranges = new List<DayRange>();
            this.DaysOfWeek = new List<ExtendedDayOfWeek>();
            this.YearStart = new TimeSpan(0);
            this.YearEnd = new TimeSpan(365, 0, 0, 0);
        }

        public DayDefinition(IEnumerable<ExtendedDayOfWeek> days)
            : this()
        {
            this.DaysOfWeek.AddRange(days);
        }

        /// <summary>
        /// Passes only if every range has Start before Stop, YearStart is before YearEnd and at
        /// least one weekday is set; an empty Ranges list is accepted.
        /// </summary>
        public bool IsValid()
        {
            foreach (DayRange d in Ranges)
                if (!d.IsValid())
                    return false;
            if (YearStart >= YearEnd)
                return false;
            if (DaysOfWeek.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Rebuilds list so that no range overlaps master, changing master along the way but never
        /// adding it; rates are compared by reference and touching ends count as overlaps. A slave
        /// with another rate is clipped, split in two if master lies strictly inside it, or dropped
        /// if covered; a slave with the same rate is dropped and master widened over it, so later
        /// slaves meet the widened master. Returns true if any slave changed. E.g. slave
        /// 08:00-18:00 rate A under master 12:00-14:00 rate B leaves 08:00-12:00 and 14:00-18:00
        /// for A.
        /// </summary>
        public static bool SolveOverlaps(List<DayRange> original, DayRange master, List<DayRange> list)
        {
            List<DayRange> toCheck = new List<DayRange>(list);
            list.Clear();
            bool ret = false;
            foreach (DayRange slave in toCheck)
            {
                bool split = true;
                // Pieces cut from this slave take the DayDefinitionType of the first range in
                // original whose rate has the same ID, Color and Name, or Original when none
                // matches.
                DayDefinitionType? type = original.FirstOrDefault(x => x.Rate.ID == slave.Rate.ID && x.Rate.Color == slave.Rate.Color && x.Rate.Name == slave.Rate.Name)?.DayDefinitionType;
                if (master.Start > slave.Start && master.Start <= slave.Stop)
                {//starts after and cuts

                    if (master.Stop < slave.Stop)
                    {//ends before
                        if (master.Rate != slave.Rate)
                        {
                            DayRange range1 = new DayRange() { Rate = slave.Rate, Start = slave.Start, Stop = master.Start };
                            DayRange range2 = new DayRange() { Rate = slave.Rate, Start = master.Stop, Stop = slave.Stop };
                            range1.DayDefinitionType = type.HasValue ? type.Value : DayDefinitionType.Original;
                            range2.DayDefinitionType = type.HasValue ? type.Value : DayDefinitionType.Original;
                            list.Add(range1);
                            list.Add(range2);
                        }
                        else
                        {
                            master.Start = slave.Start;
                            master.Stop = slave.Stop;
                        }
                    }
                    else
                    {//ends after
                        if (master.Rate != slave.Rate)
                        {
                            DayRange range1 = new DayRange() { Rate = slave.Rate, Start = slave.Start, Stop = master.Start };
                            range1.DayDefinitionType = type.HasValue ? type.Value : DayDefinitionType.Original;
                            list.Add(range1);
                        }
                        else
                        {
                            master.Start = slave.Start;
                        }
                    }
                }
                else if (master.Start <= slave.Start && master.Stop >= slave.Start)
                {//starts before and cuts
                    if (master.Stop <= slave.Stop)
                    {
                        if (master.Rate != slave.Rate)
                        {
                            DayRange range1 = new DayRange() { Rate = slave.Rate, Start = master.Stop, Stop = slave.Stop };
                            range1.DayDefinitionType = type.HasValue ? type.Value : DayDefinitionType.Original;
                            if (master.Stop < slave.Stop)
                                list.Add(range1);
                        }
                        else
                        {
                            master.Stop = slave.Stop;
                        }
                    }
                    else
                    {//ends after
                        //nulls
                    }
                }
                else
                {
                    list.Add(slave);
                    split = false;
                }
                ret |= split;
            }
            return ret;
        }

        /// <summary>
        /// Same clipping, splitting and merging as the overload above, but new pieces get no
        /// DayDefinitionType assigned and keep the property's default.
        /// </summary>
        public static bool SolveOverlaps(DayRange master, List<DayRange> list)
        {
            List<DayRange> toCheck = new List<DayRange>(list);
            list.Clear();
            bool ret = false;
            foreach (DayRange slave in toCheck)
            {
                bool split = true;
                if (master.Start > slave.Start && master.Start <= slave.Stop)
                {//starts after and cuts

                    if (master.Stop < slave.Stop)
                    {//ends before
                        if (master.Rate != slave.Rate)
                        {
                            DayRange range1 = new DayRange() { Rate = slave.Rate, Start = slave.Start, Stop = master.Start };
                            DayRange range2 = new DayRange() { Rate = slave.Rate, Start = master.Stop, Stop = slave.Stop };
                            list.Add(range1);
                            list.Add(range2);
                        }
                        else
                        {
                            master.Start = slave.Start;
                            master.Stop = slave.Stop;
                        }
                    }
                    else
                    {//ends after
                        if (master.Rate != slave.Rate)
                        {
                            DayRange range1 = new DayRange() { Rate = slave.Rate, Start = slave.Start, Stop = master.Start };
                            list.Add(range1);
                        }
                        else
                        {
                            master.Start = slave.Start;
                        }
                    }
                }
                else if (master.Start <= slave.Start && master.Stop >= slave.Start)
                {//starts before and cuts
                    if (master.Stop <= slave.Stop)
                    {
                        if (master.Rate != slave.Rate)
                        {
                            DayRange range1 = new DayRange() { Rate = slave.Rate, Start = master.Stop, Stop = slave.Stop };
                            if (master.Stop < slave.Stop)
                                list.Add(range1);
                        }
                        else
                        {
                            master.Stop = slave.Stop;
                        }
                    }
                    else
                    {//ends after
                        //nulls
                    }
                }
                else
                {
                    list.Add(slave);
                    split = false;
                }
                ret |= split;
            }
            return ret;
        }

        /// <summary>
        /// Applies SolveOverlaps to this definition's own Ranges in place; the caller still has to
        /// add master to Ranges.
        /// </summary>
        public bool SolveOverlapsFor(DayRange master)
        {
            return SolveOverlaps(master, this.Ranges);
        }
    }
}
