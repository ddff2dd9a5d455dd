using System;
using DorroVik.Properties;
using Xunit;

namespace DorroVik.Tests.Start
{
    public class UpdateCheckTests
    {
        [Theory]
        [InlineData(1, 23, false)]        // daily, checked 23 hours ago
        [InlineData(1, 25, true)]
        public void The_start_up_check_is_due_by_the_frequency_chosen_in_the_preferences(int frequency, int hoursSinceLastCheck, bool due)
        {
            Settings.Default.FrequencyUpdate = frequency;
            Settings.Default.LastTimeChecked = DateTime.Now.AddHours(-hoursSinceLastCheck);
            Assert.Equal(due, DorroVik.Updater.CanCheckForUpdates);
        }
    }
}
