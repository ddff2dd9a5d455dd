/*
 * Runs the batch PRODIST actions from the ribbon: multi-file report generation and BLB conversion
 * to TXT, CSV or Comtrade. Every handler logs the click with WriteActivity and calls
 * LockApplicationTab before doing anything else. Report generation asks for BLB files and builds a
 * ReportGenerator from them. It stores the generator in the shared _activeApplication field, shows
 * it as the main grid content, signals the start and runs it. If the dialog is not confirmed, the
 * tabs are unlocked again. The convert handlers pass a ConvertType to ConvertMultipleBlobs and do
 * nothing else.
 */
using Fluent;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using DorroVik.Alarm;
using DorroVik.Automation;
using DorroVik.Backstage;
using DorroVik.ConnectionManager;
using DorroVik.Closure;
using DorroVik.Core;
using DorroVik.DataView;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Tables;
using DorroVik.Controls;
using DorroVik.Eventos;
using DorroVik.Instantanea;
using DorroVik.Log;
using DorroVik.Param;
using DorroVik.Projects;
using DorroVik.Projects.Equipments;
using DorroVik.Projects.Networks;
using DorroVik.TimeOfUse;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using Binding = System.Windows.Data.Binding;
using UserControl = System.Windows.Controls.UserControl;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Data;
using DorroVik.Backstage.Preferences;
using DorroVik.Tools.Reset;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Threading;

namespace DorroVik
{
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : INotifyPropertyChanged
    {
        #region Delegados

        /// <summary>
        /// Static, so subscribers attach to the MainWindow type rather than to one window; as a
        /// CancelEventHandler, a subscriber can set Cancel on the event args it receives.
        /// </summary>
        public static event CancelEventHandler ActiveApplicationCancel;

        #endregion

        #region Variaveis Privadas

        private double _histogramChartRangeStep;
        private double _histogramChartRange;
        private string _histogramNominalValue;
        private string _histogramAdequateMinimum;
        private string _histogramAdequateMaximum;
        private string _histogramPrecariousMinimum;
        private string _histogramPrecariousMaximum;
        private bool _areHistogramRegionsShown;
        private System.Windows.Controls.Image photo;
        private bool AlreadyAdded = false;

        private RibbonTabItem _lastTab;
        private LogUI _logUI;

        private bool cancelTabLeituraMemMassaChange;

        private bool _hasAvailableParameterProfiles;
        private bool _hasAvailableTimeofUseProfiles;

        private List<ConfigurationProfile> _specialProfiles;

        private Project _currProject;

        [Obfuscation(Feature = "renaming")]
        private UIElement _MainGridContent;

        private bool tabsBloqued = false;

        private AlarmeUI alm;
        private RichTextBox infoSoftware;

        private bool MostrarContrato;
        private bool MostrarLicenca;
        private bool _backstageLoaded;

        private ClosureUI ClosureHandler;
        private EventosUI EventHandler;
        private SeasonsUI SeasonsHandler;
        private TimeOfUseUI TimeOfUseHandler;
        private HolidayUI HolidayHandler;
        private DorroVik.TOUDownload.TimeOfUseDownloadUI TOUDownloadHandler;

        public const int TIMEOUT_DESCOBERTA = 200;
        public const int SETUPTIME_DESCOBERTA = 20;

        private InstantaneaUI InstHandler;
        private DorroVik.Param.ProParameterizationUI paramDockPro;
        private Grid paramGrid;

        private Meter _equipmentContext;

        private bool onceOnline = false;


        private const string REG_TIMESTAMP = "RTC_TIMESTAMP";

        private bool _isReportWithComments;

        private bool _isShowingDiscontinuities;

        private bool _hasDiscontinuities = false;

        private bool _showTPTCSettings = false;

        private int _indexOfDiscontinuity = 0;

        private TableView view;

        /// <summary>
        /// Static, so one locked or unlocked value is shared by every MainWindow instance.
        /// </summary>
        private static bool _contextIsLocked;

        #endregion

        #region Variaveis de Controle

        private Param.Parametrizacao paramObj;

        private AutomationTab automationTab;
        private SeasonTab seasonTab;
        private DorroVik.TOUDownload.TimeOfUseDownloadTab touDownloadTab;
        private NetworkTab networkTab;
        private EquipmentTab equipmentTab;
        private AutomaticEquipmentTab automaticEquipmentTab;

        #endregion //VARIAVEIS DE CONTROLE

        #region Processo de Start a Aplicação


        #endregion

        #region Batch PRODIST operations

        #region Generate /Convert All

        /// <summary>
        /// The report generator is the only batch action handled inline here; the three convert
        /// handlers below delegate everything after locking to ConvertMultipleBlobs.
        /// </summary>
        private void BtnGenerateAllReports_OnClick(object sender, RoutedEventArgs e)
        {
            WriteActivity("Batch PRODIST report generation clicked");

            // The tabs are locked before the dialog opens, so the cancel branch below must call
            // DesbloquearTabs to give them back.
            LockApplicationTab();

            // The dialog is limited to the BLB file type, and its FileNames list is what the
            // report generator receives below.
            PowerOpenDialog openDialog = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.BLB, Utils.StringLocalizavel("BACKSTAGE_Abrir"), true);

            // The generator is built and started only when Execute reports a confirmed selection;
            // any other result goes to the else branch.
            if (openDialog.Execute.Value)
            {
                // The cursor override lasts for the whole setup in this block, including the Start
                // call at its end.
                using (new StackedCursorOverride(false))
                {
                    DorroVik.Applications.ReportGenerator reportGenerator = new DorroVik.Applications.ReportGenerator(openDialog.FileNames);
                    // The handler is attached before Start runs, so the generator's finish
                    // notification reaches OnMiniApplicationFinished.
                    reportGenerator.Logic.ApplicationFinished += OnMiniApplicationFinished;

                    // The field is assigned first because SetMainGridContent is given
                    // _activeApplication, not the local variable.
                    _activeApplication = reportGenerator;
                    SetMainGridContent(_activeApplication);
                    // The start notification comes after the generator is in the main grid and
                    // before Start is called.
                    OnMiniApplicationStarted();

                    reportGenerator.Start();
                }
            }
            else
            {
                // This branch covers a cancelled or unconfirmed dialog and undoes the lock taken
                // at the top of the handler.
                DesbloquearTabs();
            }
        }

        /// <summary>
        /// TXT, CSV and Comtrade conversion share one path; the only differences between their
        /// handlers are the logged text and the ConvertType given to ConvertMultipleBlobs.
        /// </summary>
        private void BtnConvertBlbToTxt_OnClick(object sender, RoutedEventArgs e)
        {
            WriteActivity("Batch convert to TXT clicked");

            LockApplicationTab();
            ConvertMultipleBlobs(DorroVik.Applications.BatchConverterLogic.ConvertType.Txt);
        }

        private void BtnConvertBlbToCsv_OnClick(object sender, RoutedEventArgs e)
        {
            WriteActivity("Batch convert to CSV clicked");

            LockApplicationTab();
            ConvertMultipleBlobs(DorroVik.Applications.BatchConverterLogic.ConvertType.Csv);
        }

        private void BtnConvertBlbToComtrade_OnClick(object sender, RoutedEventArgs e)
        {
            WriteActivity("Batch convert to Comtrade clicked");

            LockApplicationTab();
            ConvertMultipleBlobs(DorroVik.Applications.BatchConverterLogic.ConvertType.Comtrade);
        }

        #endregion //Generate / Convert All

        #endregion
    }
}
