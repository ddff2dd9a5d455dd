using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using DorroVik.Properties;
using DorroVik.StatusServices;
using Xunit;

namespace DorroVik.Tests.Start
{
    /// <summary>
    /// The files named on the command line (at the start, from the Loaded handler) or handed over by a second
    /// instance reach MainWindow.OpenFileFromArgs. The window is not built here: the method runs on a MainWindow
    /// whose constructor never ran, in the branches that decide before any control is touched. The flags
    /// --no-update and --unregister are read in App.Main from the process's own command line, which a test
    /// can't set.
    /// </summary>
    public class CommandLineTests
    {
        static readonly MethodInfo OpenFileFromArgs = typeof(MainWindow).GetMethod("OpenFileFromArgs", BindingFlags.Instance | BindingFlags.NonPublic);

        static object WindowNotBuilt()
        {
            return FormatterServices.GetUninitializedObject(typeof(MainWindow));
        }

        [Fact]
        public void The_program_s_own_flag_on_the_command_line_is_not_opened_as_a_file()
        {
            var before = new MessageStatus { Title = "before" };
            StatusHandler.Default.Status = before;

            OpenFileFromArgs.Invoke(WindowNotBuilt(), new object[] { new List<string> { "DorroVik.exe", "--no-update" } });

            Assert.Same(before, StatusHandler.Default.Status);
        }

        [Fact]
        public void A_file_handed_over_while_a_task_holds_the_tabs_is_refused()
        {
            object window = WindowNotBuilt();
            typeof(MainWindow).GetField("tabsBloqued", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(window, true);

            OpenFileFromArgs.Invoke(window, new object[] { new List<string> { "DorroVik.exe", @"C:\data\measures 1.blb" } });

            var status = Assert.IsType<ErrorStatus>(StatusHandler.Default.Status);
            Assert.Equal("ERROR_OpenSingleInstance", status.Title.ToString());
            Assert.Equal(ErrorStatus.ErrorSeverity.Alarming, status.Severity);
            Assert.Equal(ErrorStatus.GetErrorCode(ErrorCodes.Modules.MainWindow, ErrorCodes.Operations.OpenBlob, ErrorCodes.Error.InvalidOperation, ErrorStatus.ErrorSeverity.Expected), status.ErrorCode);
        }

        [Fact]
        public void The_start_upgrades_the_settings_of_a_previous_version_once()
        {
            Settings.Default.NeedSettingsUpgrade = true;

            typeof(App).GetMethod("upgradeApplicationSettingsIfNecessary", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

            Assert.False(Settings.Default.NeedSettingsUpgrade);
        }
    }
}
