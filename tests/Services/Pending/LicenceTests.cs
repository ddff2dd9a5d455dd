using Xunit;

namespace DorroVik.Tests.Services.Pending
{
    /// <summary>The licence checks of Validation stay in force: no made-up key passes them.</summary>
    public class LicenceTests
    {
        [Theory]
        [InlineData("")]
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
    }
}
