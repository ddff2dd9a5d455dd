using DorroVik.Tools.Reset;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace DorroVik.Tests.Program
{
    /// <summary>A meter model's reset file, and how the results of several meters add up.</summary>
    public class ResetTests
    {
        [Fact]
        public void A_reset_file_lists_the_resets_with_their_registers()
        {
            const string file = "<Zeramentos xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><TiposDeZeramento>"
                + "<TipoZeramento xsi:type=\"ZDemandas\"><Variaveis><Variavel>ResetDemand</Variavel></Variaveis></TipoZeramento>"
                + "<TipoZeramento xsi:type=\"ZTOU\"><Variaveis><Variavel>SelfRead2</Variavel></Variaveis><ZeramentoManual>true</ZeramentoManual><Index>2</Index></TipoZeramento>"
                + "</TiposDeZeramento></Zeramentos>";

            var resets = (Zeramentos)new XmlSerializer(typeof(Zeramentos)).Deserialize(new StringReader(file));

            Assert.Equal(new[] { typeof(ZDemandas), typeof(ZTOU) }, resets.TiposDeZeramento.ConvertAll(x => x.Type));
            Assert.Equal(new[] { "ResetDemand" }, resets.TiposDeZeramento[0].Variaveis);
            var tou = (ZTOU)resets.TiposDeZeramento[1];
            Assert.Equal(2, tou.Index);
            Assert.True(tou.ZeramentoManual);
            Assert.Null(tou.Value);
        }

        [Fact]
        public void One_failed_meter_makes_the_whole_reset_fail()
        {
            StatusResetHandler result = new StatusResetHandler();

            result += STATUS_RESET.SucessMulticast;
            Assert.Equal(STATUS_RESET.SucessMulticast, result.Status);
            result += STATUS_RESET.ErrorMulticast;
            result += STATUS_RESET.SucessMulticast;
            Assert.Equal(STATUS_RESET.ErrorMulticast, result.Status);
        }
    }
}
