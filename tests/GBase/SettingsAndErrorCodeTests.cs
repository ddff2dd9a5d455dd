using DorroVik.Controls;
using DorroVik.Properties;
using DorroVik.StatusServices;
using PnPAL.Protocol;
using Xunit;

namespace DorroVik.Tests.GBase
{
    public class SettingsAndErrorCodeTests
    {
        [Fact]
        public void Settings_start_from_the_defaults_their_callers_expect()
        {
            var settings = new Settings();

            // LogUI asks again after a download error unless "yes/no to all" was kept.
            Assert.Equal(MessageWindowResult.None, settings.BehaviorWithDownloadErrors);
            Assert.Equal(Protocols.ModbusRTU, settings.SelectedProtocol);
            Assert.Equal(';', settings.CSVSeparador);
            Assert.Equal(',', settings.CSVDecimal);
        }

        [Fact]
        public void An_error_code_carries_module_operation_error_and_severity()
        {
            ulong code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Fatal);

            Assert.Equal((ulong)ErrorCodes.Modules.Utils, (code >> 16) & 0xFF);
            Assert.Equal((ulong)ErrorCodes.Operations.OpenBlob, (code >> 24) & 0xFFFF);
            Assert.Equal((ulong)ErrorCodes.Error.ParseError, code & 0xFFFF);
            Assert.Equal((ulong)ErrorStatus.ErrorSeverity.Fatal, code >> 40);
            Assert.Equal(ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected),
                ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError));
        }
    }
}
