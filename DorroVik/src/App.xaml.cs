/*
 * Starts the application as a single instance and records a no-update flag from the command line.
 * It then chooses between a normal run with a splash screen and an unregister-only run. At startup
 * it creates the timer daemon, upgrades stored settings once, attaches the dispatcher-exception
 * and exit handlers, and shows the main or unregister window. Unhandled UI-thread exceptions are
 * sorted by type into a status message, an error box, a shutdown or an error-report dialog, and
 * each is marked handled. On exit, the enabled plugins are asked to close.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Microsoft.Shell;
using DorroVik.Plugins;
using System.Linq;
using DorroVik.TimerDaemon;
using System.ComponentModel;
using DorroVik.Log;
using DorroVik.StatusServices;
using DorroVik.Properties;
using System.Printing;
using System.Windows.Threading;

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Exit code passed to Shutdown when a theme error reaches the dispatcher exception
        /// handler.
        /// </summary>
        public const int GeneralFailureErrorCode = -1;

        /// <summary>
        /// True only when the one argument after the first entry is --no-update; it is set once in
        /// Main, before Run.
        /// </summary>
        public static bool DoNotCheckUpdates { get; private set; }

        [STAThread]
        public static void Main()
        {
            // Only the process that wins this named mutex runs the UI; any later launch goes to
            // the else branch below.
            if (SingleInstance<App>.InitializeAsFirstInstance("PowerMANAGERSingleInstanceMutex"))
            {
                // The check requires exactly two entries, so --no-update is recognised only when
                // it is the sole argument and cannot be combined with --unregister.
                DoNotCheckUpdates =
                    SingleInstance<App>.CommandLineArgs.Count == 2 &&
                    SingleInstance<App>.CommandLineArgs[1] == "--no-update";
                
                if (SingleInstance<App>.CommandLineArgs.Count == 2 &&
                    SingleInstance<App>.CommandLineArgs[1] == "--unregister")
                {
                    // This must be set before Run, because Application_Startup reads it to decide
                    // which window to show.
                    DorroVik.MainWindow.UnregisterMode = true;
                    var app = new App();
                    app.InitializeComponent();
                    app.Run();
                }
                else
                {
                    // The splash screen is loaded only on this normal path and not in unregister
                    // mode.
                    Themes.ThemeLoader.LoadSplashScreen();
                    var application = new App();
                    application.InitializeComponent();
                    application.Run();

                    // Allow single instance code to perform cleanup operations
                    SingleInstance<App>.Cleanup();
                }
            }
            else if (SingleInstance<App>.CommandLineArgs.Count == 1)
            {
                //Esconder
                Window aux = new Window()
                {
                    Visibility = Visibility.Hidden
                };
                // A second launch with no extra arguments shows the error below over this hidden
                // window; a launch with arguments shows nothing here.
                aux.Show();

                Utils.ShowError("ERRO_PowerMANAGERSingleInstance", "");
            }
        }



        private static void upgradeApplicationSettingsIfNecessary()
        {
            // The method provides backward compatibility for upgrades from
            // old verision in xcopy-deployment mode to ClickOnce for
            // which the settings need be upgraded explicitly

            try
            {
                // The flag is cleared after the first upgrade so later starts skip this block; any
                // exception is swallowed so startup continues with whatever settings loaded.
                if (Settings.Default.NeedSettingsUpgrade)
                {
                    // Upgrade the settings from the previous version
                    Settings.Default.Upgrade();
                    Aneel.Default.Upgrade();
                    Recent.Default.Upgrade();

                    // Prevent this upgrade code from running
                    // on subsequent runs of this new version.
                    Settings.Default.NeedSettingsUpgrade = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Assigned once in Application_Startup and null until that event runs.
        /// </summary>
        public TimerDaemon.TimerDaemon TimerDaemon { get; private set; }

        /// <summary>
        /// Receives the arguments of a later launch through ISingleInstanceApp and hands them to
        /// the main window to open a file; it always returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            (this.MainWindow as MainWindow).OpenFileFromArgs(args);
            return true;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Only one daemon can run per application instance
            TimerDaemon = new TimerDaemon.TimerDaemon(true);

            // Settings are upgraded before any window is built, so the windows created below read
            // the upgraded values.
            upgradeApplicationSettingsIfNecessary();
            // From this point on, UI-thread exceptions go to App_DispatcherUnhandledException; an
            // exception raised earlier in this method does not reach it.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            Exit += App_Exit;
            // In unregister mode (--unregister) the program only releases its registration.
            if (DorroVik.MainWindow.UnregisterMode) new UnregisterWindow().Show(); else new MainWindow().Show();
        }



        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Physical-layer and I/O failures become an expected-severity status instead of a
            // dialog, so the application keeps running.
            if (e.Exception is PnPAL.Physical.PhysicalLayerException ||
                e.Exception is System.IO.IOException)
            {
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "EXCEPTION_PhysicalLayerException",
                    Description = "EXCEPTION_PhysicalLayerException_Desc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = e.Exception,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.EquipmentList, ErrorCodes.Operations.ConnectEquip, ErrorCodes.Error.CommunicationTimeout, ErrorStatus.ErrorSeverity.Expected)
                };

                // Restores the arrow cursor so the pointer set by the interrupted operation does
                // not stay on screen.
                Utils.SetCursor(Utils.Ponteiro.Arrow);
            }
            else if(e.Exception.Source == "AvalonDock")
            {
                //Bug conhecido do AvalonDock, que não afeta o funcionamento da aplicacao
                Utils.SetCursor(Utils.Ponteiro.Arrow);
            }
            else if (e.Exception is System.OutOfMemoryException)
            {
                // Forces a collection to reclaim what it can before the error box is shown.
                GC.Collect();
                Utils.SetCursor(Utils.Ponteiro.Arrow);
                Utils.ShowError("ERROR_OutOfMemoryException", "");
            }
            else if(e.Exception.InnerException is Themes.ThemeErrorException)
            {
                // Only a theme error wrapped as the inner exception reaches this branch, and it is
                // the one branch that shuts the application down, using GeneralFailureErrorCode.
                Utils.SetCursor(Utils.Ponteiro.Arrow);
                Utils.ShowError("ERROR_CouldNotLoadTheme", "");
                Application.Current.Shutdown(App.GeneralFailureErrorCode);
            }
            else
            {
                // Any other exception becomes a fatal status whose module, operation and error
                // parts are all zero, and a modal error-report dialog then blocks until it is
                // closed.
                StatusHandler.Default.Status = new ErrorStatus()
                {
                    Title = "ERROR_UnhandledException",
                    Description = "ERROR_UnhandledException",
                    InnerException = e.Exception,
                    ErrorCode = ErrorStatus.GetErrorCode(0u, 0u, 0u, ErrorStatus.ErrorSeverity.Fatal)
                };

                ErrorReportWindow dlg = new ErrorReportWindow();
                dlg.ShowDialog();
            }
            // Every branch, including the shutdown one, marks the exception handled, so WPF does
            // not end the process by itself.
            e.Handled = true;
        }

        /// <summary>
        /// Runs when the application exits and closes only plugins whose IsEnabled is true; it does
        /// nothing when the collection is null or empty.
        /// </summary>
        void App_Exit(object sender, ExitEventArgs e)
        {
            //Fechar os plugins 
            if (PluginManager.Default.SimplePlugins != null && PluginManager.Default.SimplePlugins.Count() > 0)
            {
                var enabled = PluginManager.Default.SimplePlugins.Where(x => x.Value.IsEnabled);

                //caso ocorra algum erro durante a finalização do plugin encerramos o mesmo.
                try
                {
                    // One try wraps the whole loop, so an exception from any ClosePlugin is
                    // swallowed and ends the loop.
                    foreach (var tmp in enabled.Select(x => x.Value))
                        tmp.ClosePlugin();
                }
                catch { }
            }
        }

    }
}
