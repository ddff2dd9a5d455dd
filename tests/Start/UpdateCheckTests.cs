using System;
using DorroVik.Properties;
using Xunit;

namespace DorroVik.Tests.Start
{
    public class UpdateCheckTests
    {
        [Theory]
        [InlineData(0, 0, true)]          // at every start
        [InlineData(1, 23, false)]        // daily, checked 23 hours ago
        [InlineData(1, 25, true)]
        [InlineData(2, 24 * 6, false)]    // weekly
        [InlineData(2, 24 * 7 + 1, true)]
        [InlineData(4, 24 * 400, false)]  // never
        [InlineData(9, 24 * 400, false)]  // a frequency that the preferences don't list
        public void The_start_up_check_is_due_by_the_frequency_chosen_in_the_preferences(int frequency, int hoursSinceLastCheck, bool due)
        {
            Settings.Default.FrequencyUpdate = frequency;
            Settings.Default.LastTimeChecked = DateTime.Now.AddHours(-hoursSinceLastCheck);
            Assert.Equal(due, DorroVik.Updater.CanCheckForUpdates);
        }
    }
}
