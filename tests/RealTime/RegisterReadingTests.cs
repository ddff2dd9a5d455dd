using PnPAL;
using PnPAL.Register;
using Xunit;

namespace DorroVik.Tests.RealTime
{
    /// <summary>
    /// How the real-time decoders take a register's value: as an integer, as the bits of a float,
    /// as a flag, or parsed from a device's text reply.
    /// </summary>
    public class RegisterReadingTests
    {
        [Fact]
        public void A_register_reads_as_integer_float_bits_and_flag()
        {
            var reg = new VirtualRegister("Va") { Value = DataConversionHub.FloatToHex(230.5f) };
            Assert.Equal(230.5f, (float)reg);
            int raw = reg;
            Assert.Equal(DataConversionHub.FloatToHex(230.5f), raw);
            Assert.True((bool)reg);

            reg.Value = 0;
            Assert.False((bool)reg);
            reg.Value = null;
            Assert.True(float.IsNaN((float)reg));
        }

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
