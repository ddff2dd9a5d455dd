using System;

namespace DorroVik
{
    /// <summary>
    /// Decides whether the start-up update check is due, from the update frequency chosen in the preferences
    /// (the index of its list: every start, daily, weekly, monthly, never) and the time of the last check.
    /// </summary>
    public static class Updater
    {
        private static readonly TimeSpan?[] Intervals = { TimeSpan.Zero, TimeSpan.FromDays(1), TimeSpan.FromDays(7), TimeSpan.FromDays(30), null };

        public static bool CanCheckForUpdates
        {
            get { return IsCheckDue(Properties.Settings.Default.FrequencyUpdate, Properties.Settings.Default.LastTimeChecked, DateTime.Now); }
        }

        internal static bool IsCheckDue(int frequency, DateTime lastTimeChecked, DateTime now)
        {
            if (frequency < 0 || frequency >= Intervals.Length || Intervals[frequency] == null)
                return false;
            return now - lastTimeChecked >= Intervals[frequency].Value;
        }
    }
}
