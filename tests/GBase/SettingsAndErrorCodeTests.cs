using DorroVik.Controls;
using DorroVik.Properties;
using DorroVik.StatusServices;
using DorroVik.Themes;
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

            // The language setting "default" names none: MainWindow and the About tab then take pt-BR.
            Assert.Null(ThemeLoader.GetDefaultLanguage());

            // LogUI asks again after a download error unless "yes/no to all" was kept.
            Assert.Equal(MessageWindowResult.None, settings.BehaviorWithDownloadErrors);
            Assert.Equal(Protocols.ModbusRTU, settings.SelectedProtocol);
            Assert.Equal(';', settings.CSVSeparador);
            Assert.Equal(',', settings.CSVDecimal);
        }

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

            Assert.Equal((ulong)ErrorCodes.Modules.Utils, (code >> 16) & 0xFF);
            Assert.Equal((ulong)ErrorCodes.Operations.OpenBlob, (code >> 24) & 0xFFFF);
            Assert.Equal((ulong)ErrorCodes.Error.ParseError, code & 0xFFFF);
            Assert.Equal((ulong)ErrorStatus.ErrorSeverity.Fatal, code >> 40);
            Assert.Equal(ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError, ErrorStatus.ErrorSeverity.Expected),
                ErrorStatus.GetErrorCode(ErrorCodes.Modules.Utils, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.ParseError));
        }
    }
}
