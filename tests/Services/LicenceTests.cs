using System;
using System.Linq;
using Xunit;

namespace DorroVik.Tests.Services
{
    /// <summary>The licence checks of Validation stay in force: no made-up key passes them.</summary>
    public class LicenceTests
    {
        [Theory]
        [InlineData("ABCDE-FGHIJ")]
        [InlineData("AAAAAAAAAAA-AAAAAAAAAAA-AAAAAAAAAAA-AAAAAAAAAAA-AAAAAAAAAAA-AAAAAAAAAAA-AAAAAAAAAAA")]
        public void An_activation_key_that_the_licence_server_did_not_issue_is_refused(string key)
        {
            Assert.False(Validation.IsApplicationValidated(key));
            Assert.False(Validation.IsApplicationValidated(key, true));
            Assert.False(new Validation().ValidateDemonstrationCode(key));
        }

        [Fact]
        public void Without_demonstration_keys_the_demonstration_has_expired()
        {
            var validation = new Validation();

            Assert.False(validation.CheckDemoInformation());
            Assert.Equal(Utils.StringLocalizavel("LICENCA_DemoExpirou"), validation.ErrorMessage);
        }

        /// <summary>The dates that demonstration keys hold (first day, last use, last day): seven bytes each.</summary>
        private static byte[] DemoDates(DateTime begin, DateTime last, DateTime max)
        {
            return begin.ToByteArray().Concat(last.ToByteArray()).Concat(max.ToByteArray()).ToArray();
        }

        [Fact]
        public void A_demonstration_past_its_last_day_or_with_the_clock_turned_back_is_refused()
        {
            var validation = new Validation();
            DateTime today = DateTime.Today;

            Assert.False(validation.CheckAndUpdateDates(DemoDates(today.AddDays(-40), today.AddDays(-10), today.AddDays(-1))));
            Assert.Equal(string.Format(Utils.StringLocalizavel("LICENCA_DemoExpirouEm"), today.AddDays(-1)), validation.ErrorMessage);
            Assert.False(validation.CheckAndUpdateDates(DemoDates(today.AddDays(-10), today.AddDays(2), today.AddDays(20))));
            Assert.Equal(Utils.StringLocalizavel("LICENCA_DemoExpirou"), validation.ErrorMessage);
        }
    }
}
