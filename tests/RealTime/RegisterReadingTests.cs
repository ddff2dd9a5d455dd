using PnPAL.Register;
using Xunit;

namespace DorroVik.Tests.RealTime
{
    /// <summary>
    /// How the real-time decoders take a register's value parsed from a device's text reply.
    /// </summary>
    public class RegisterReadingTests
    {
        [Fact]
        public void A_text_reply_gives_each_register_its_own_line()
        {
            var thd = new OptisenseRegister("THD_Va");
            var count = new OptisenseRegister("Count");
            var missing = new OptisenseRegister("Ib");
            const string reply = "Count=12\r\nTHD_Va: 4.25\r\nOther=7";

            thd.LoadStream(reply);
            count.LoadStream(reply);
            missing.LoadStream(reply);

            Assert.Equal(4.25f, (float)thd);
            Assert.Equal(12, count.Value);
            Assert.Null(missing.Value);
            Assert.Equal(reply, missing.Stream);
        }
    }
}
