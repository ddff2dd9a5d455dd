using DorroVik.StatusServices;
using Xunit;

namespace DorroVik.Tests.Base
{
    public class SettingsAndErrorCodeTests
    {
        [Fact]
        public void A_text_is_looked_up_by_its_key_and_a_missing_key_shows_as_itself()
        {
            Assert.Equal("PowerManagerUpdater.exe", "UPDATER_UpdaterFileName".StringLocalizavel());
            Assert.Equal("STATUS_NenhumEquipamento", Utils.StringLocalizavel("STATUS_NenhumEquipamento"));
            Assert.Equal("STATUS_NenhumEquipamento", new ActivityStatus("STATUS_NenhumEquipamento").Description.Localized);
        }

        [Fact]
        public void An_error_code_carries_module_operation_error_and_severity()
        {
            ulong code = ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Fatal);

            Assert.Equal((ulong)ErrorCodes.Modules.Utils, (code >> 48) & 0xFFFF);
            Assert.Equal((ulong)ErrorCodes.Operations.OpenBlob, (code >> 24) & 0xFFFF);
            Assert.Equal((ulong)ErrorCodes.Error.ParseError, code & 0xFFFF);
            Assert.Equal((ulong)ErrorStatus.ErrorSeverity.Fatal, (code >> 40) & 0xFF);
            Assert.Equal(ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected),
                ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError));
        }
    }
}
