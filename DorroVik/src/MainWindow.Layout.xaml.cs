/*
 * Builds the main ribbon window's interface in code. InitializeLayout creates the control stored
 * in each internal field below: ribbon tabs, contextual groups, buttons, menu entries, galleries,
 * backstage pages and status-bar items. It subscribes the window's handler methods to them as it
 * goes. Many controls share one handler, so those handlers receive the triggering control as
 * sender and must tell sources apart that way. Only a few group boxes and one tab are filled with
 * children here. The method ends by registering eleven command bindings through AddCommandBinding.
 * Every field stays null until InitializeLayout has run.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shell;
using Fluent;
using DorroVik.Backstage;
using DorroVik.ConnectionManager;
using DorroVik.Controls;
using DorroVik.Tools.Reset;
using Selector = System.Windows.Controls.Primitives.Selector;
#endregion

namespace DorroVik
{
    public partial class MainWindow: RibbonWindow
    {
        /// <summary>
        /// Set to the window itself at the start of InitializeLayout, so code can reach the window
        /// through a named field just like any other element.
        /// </summary>
        internal MainWindow MainRibbonWindow;
        /// <summary>
        /// Holds the same instance that InitializeLayout assigns to the window's TaskbarItemInfo
        /// property, so members can change the taskbar entry through this field without reading
        /// that property back.
        /// </summary>
        internal TaskbarItemInfo taskbarInfo;
        /// <summary>
        /// InitializeLayout creates this ribbon and routes its SelectedTabChanged event to
        /// context_TabChanged, so every tab switch inside it reaches that one handler.
        /// </summary>
        internal Ribbon mainRibbon;
        /// <summary>
        /// btnEmpresa is a TextBlock whose only inline is a Hyperlink wired to btnEmpresa_Click.
        /// MensagensEquipamento reports MouseEnter to MensagensEquipamento_MouseEnter.
        /// txtContextEquip gets no subscription here.
        /// </summary>
        internal TextBlock btnEmpresa, txtContextEquip, MensagensEquipamento;

        /// <summary>
        /// Fourteen contextual tab groups, each created as an empty instance by InitializeLayout.
        /// No header, tab or visibility is assigned to any of them in this method.
        /// </summary>
        internal RibbonContextualTabGroup parametrizacaoGroup, alarmRibbonGroup, eventoRibbonGroup, listEquipsGroup,
            listRedesGroup, memoriaMassaGroup, tabelasGroup, relatoriosRibbonGroup, instantaneasProNoEquipGroup,
            zeramentosRibbonGroup, graficosRibbonGroup, horosazonalDownloadRibbonGroup, horosazonalRibbonGroup,
            automationGroup;

        /// <summary>
        /// Sixteen ribbon tabs. Eleven subscribe to the Selector Selected or Unselected routed
        /// events. mainTabEquipamento, tabParametrizacao, tabAlarmes, tabEventos and
        /// tabInstantaneasPro get neither. Only tabParametrizacao receives a group box in this
        /// method.
        /// </summary>
        internal RibbonTabItem mainTabEquipamento, tabProgramacao, tabDados, tabAplicacao, tabParametrizacao,
            tabAlarmes, tabEventos, tabLeituraMemoriaMassa, tabGravarMemoriaMassa, tabTabelasOperacoes,
            tabRelatorioOpcoes, tabGraficos, tabInstantaneasPro, tabHoroSazonalEdit, tabFeriado, tabClosure;

        /// <summary>
        /// Created in the equipment section of InitializeLayout; this method only constructs it and
        /// sets no property or handler on it.
        /// </summary>
        internal ConnectionMngControl ConnManager;

        /// <summary>
        /// Buttons of the TipButton type. InitializeLayout subscribes no Click handler on any of
        /// them. Only the import, export and save buttons of the time-of-use and closure sections
        /// get a localized Header here.
        /// </summary>
        internal TipButton btnHelp, btnEquipmentList, ddbListaRedes, btnAtualizarFirmware, btnInstallApp,
            btnChangeAddress, btnAutomation, btnAlarmes, btnEventos, btnOfflineParam, btnOfflineParamGen,
            btnParametrizacaoPro, btnZeramentos, btnHoroSazonal, btnClosure, btnInstantanea, btnLeituraMemoriaMassa,
            btnHoroSazonalDownload, btnConvertPQExp, btnAbrirBlbPadrao, btnGenerateAllReports, btnConvertBlbToTxt,
            btnConvertBlbToCsv, btnConvertBlbToComtrade, btnConvertBlbToXml, btnMergeBlbs, btnConvertBlbToBlbx,
            btnAtualizarParam, btnSalvarParametrizacaoPRO, btnAbrirParametrosDoXML, btnSalvarParametrosNoXML,
            btnFecharParametrizacao, btnPreviousDiscontinuity, btnNextDiscontinuity, btnApplyLimits, btnSizeToFit,
            btnGroupPerEquipment, btnGroupSameWindow, btnStartAllReadings, btnStopAllReadings, btnCloseAllTabs,
            btnCloseAllTabsAndReturn, btnHoroSazonalAddRate, btnHoroSazonalDeleteRate, btnHorosazonalAddRange,
            btnFecharHorosazonalFeriado, btnAdicionarFeriado, btnRemoverFeriado, btnIncrementarAno,
            btnImportarFeriado, btnExportarFeriado, btnCarregarHoliday, btnSalvarHoliday, btnFecharClosure,
            btnImportTimeOfUse, btnExportTimeOfUse, btnLoadTimeOfUse, btnSaveTimeOfUse, btnImportClosure,
            btnExportClosure, btnLoadClosure, btnSaveClosure;

        /// <summary>
        /// Ribbon group boxes. Only groupPowerDemandEnergyTimeOfUse, groupHistogramCategories,
        /// groupExport, btnSaveWaveReplay and gbxTouEditFiles receive items in this method. Despite
        /// its name, btnSaveWaveReplay holds a group box; the button inside it is a local variable
        /// with no field.
        /// </summary>
        internal RibbonGroupBox RedesGroupBox, rgxFirmwareUpdate, gbxEquipmentActions, gbxTabEquipamentoPlugins,
            gbxTabEquipamentoExtensionPlugins, gbxEntradasSaidas, gbxConfiguracao, gbxTarifacao, gbxPluginRenleto,
            gbxTabProgramacaoPlugins, gbxInstantaneas, gbxDataAquisition, gbxDadosAnalise, gbxDataView,
            BatchOperationsGbx, XMLOperationsGbx, BlbFilesOperationsGbx, CloseMiniAppGbx, groupExtra,
            rgxPreferenciasANEEL, groupInfo, groupGraficoLinha, groupDisturbancesCharts, groupGraficoBarra,
            groupGraficoBarraIHarm, groupPowerFactorChart, groupPowerFactorSimulatekVAr, groupPowerFactorMode,
            groupWaveReplayControls, groupWaveReplayPhaseQuantitys, groupWaveReplaySamples,
            groupWaveReplayDistControls, groupPowerDemandEnergySeries, groupPowerDemandEnergyTimeOfUse,
            groupUnknown, groupHistogramCategories, groupHistogramRanges, groupZoom, groupDiscontinuity, groupCycle,
            groupFP, groupFiltrosGrafico, groupChartColors, groupExport, btnSaveWaveReplay, gbxTouEditFiles;

        /// <summary>
        /// Fluent toggle buttons. btnAlarmesGlobal and btnExibirInfoMem each report Checked and
        /// Unchecked separately. The six btnWave toggles share NewWaves_Checked and
        /// NewWaves_Unchecked. btnAcionamentos, btnWaveReplayRepeat and btnHabilitarGrid use Click,
        /// which fires on every press whichever way the state flips.
        /// </summary>
        internal Fluent.ToggleButton btnAcionamentos, btnAlarmesGlobal, btnExibirInfoMem, btnHabilitarITIC,
            btnWaveReplayRepeat, btnWaveVa, btnWaveVb, btnWaveVc, btnWaveIa, btnWaveIb, btnWaveIc, btnHabilitarGrid,
            btnClosureEnable;

        /// <summary>
        /// Drop-down buttons. btnCriarGraficoTabela and btnCriarRelatorioTabela are the only ones
        /// given an Initialized handler. The rest get no subscription in InitializeLayout.
        /// </summary>
        internal DropDownButton btnOpenTable, btnOpenChart, btnOpenReport, btnInfoTabela, btnFiltrarLinhas,
            btnAlternateTable, btnCriarGraficoTabela, btnCriarRelatorioTabela, btnCustomReportOpen,
            drpChangeBLBInterval, ddbReportPreferences, seletorGrandezas, seletorGrandezasSecundario,
            btnShowOptions, XAxisSelector, YAxisSelector, btnAlternateHarmonics, btnAlternateInterharmonics,
            seletorPowerEnergyDemand, btnFiltrarGraficos;

        /// <summary>
        /// Thirteen menu entries that all share btnOpenTable_Click. That handler gets the clicked
        /// entry as sender and must use it to know which table was asked for.
        /// </summary>
        internal Fluent.MenuItem btnOpenTableMeasures, btnOpenTableHarmonics, btnOpenInterharmonics,
            btnOpenTableFlicker, btnOpenTableDisturbances, btnOpenTableInrush, btnOpenTableWaveform,
            btnOpenTableCycle, btnOpenTableUnbalance, btnOpenTableMains3s, btnOpenTableMains200ms, btnOpenRVC,
            btnOpenTableFrequency;

        /// <summary>
        /// Fifteen menu entries that all share btnCreateChart_Click, so the handler must use the
        /// sender to decide which chart to build.
        /// </summary>
        internal Fluent.MenuItem btnCreateCycleChart, btnCreateDisturbancesChart, btnCriarGraficoFatorPotencia,
            btnCriarGraficoFatorPotenciaFasores, btnCriarGraficoHarmonicos, btnCriarHistogramaTensao,
            btnCriarGraficoInterharmonicos, btnCriarGraficoFormaOnda, btnCriarGraficoPotenciaDemanda,
            btnCriarGraficoWaveReplay, btnCriarGraficoLinhas, btnCreateUnbalanceChart, btnCriarGraficoLinhasFlicker,
            btnCriarGraficoFrequencia, btnCriarGraficoLinhasHarm;

        /// <summary>
        /// Ten menu entries that all share btnCreateReport_Click; the sender is the only thing
        /// telling the handler which entry was chosen.
        /// </summary>
        internal Fluent.MenuItem btnRelatorioUnbalance, btnGerarRelatorioSagsSwells, btnRelatorioFlicker,
            btnRelatorioHarmonics, btnGerarRelatorio, btnGerarRelatorioFaltas, btnGerarRelatorioPontaForaPonta,
            btnGerarRelatorioResumo, btnGerarRelatorioMensal, btnGerarRelatorioFrequencia;

        /// <summary>
        /// Fourteen menu entries that all share btnAlternateTable_Click. The list matches the
        /// thirteen open-table entries plus btnAlternateTableIO, which has no open-table
        /// counterpart.
        /// </summary>
        internal Fluent.MenuItem btnAlternateTableMeasures, btnAlternateTableHarmonics,
            btnAlternateTableInterharmonics, btnAlternateTableFlicker, btnAlternateTableDisturbances,
            btnAlternateTableInrush, btnAlternateTableWaveform, btnAlternateTableCycle, btnAlternateTableUnbalance,
            btnAlternateTableMains3s, btnAlternateTableMains200ms, btnAlternateTableRVC, btnAlternateTableFrequency,
            btnAlternateTableIO;

        /// <summary>
        /// Save and Load configuration each have their own Click handler. The Val and Avg entries
        /// for harmonics and for interharmonics share btnAlternateHarmonicsVal_Click and
        /// btnAlternateHarmonicsAvg_Click, so each of those two handlers serves both chart kinds.
        /// </summary>
        internal Fluent.MenuItem btnSaveConfiguration, btnLoadConfiguration, btnAlternateHarmonicsVal,
            btnAlternateHarmonicsAvg, btnAlternateInterharmonicsVal, btnAlternateInterharmonicsAvg;

        /// <summary>
        /// Fluent buttons, nearly all wired to a Click handler right after construction. Close
        /// buttons share handlers: btnFecharGravacaoMassa uses btnFecharMemMassa_Click, and the
        /// table, report and chart close buttons all use btnFecharAvalon_Click.
        /// </summary>
        internal Fluent.Button btnCancelarMiniAplicacao, btnFecharMiniAplicacao, btnNovoAlarme, btnApagarAlarme,
            btnSalvarAlarmes, btnAtualizarTelaAlarmes, btnFecharEdicaoAlarmes, btnAdicionarEvento, btnRemoverEvento,
            btnImportarEvento, btnExportarEvento, btnCarregarEvento, btnSalvarEvento, btnFecharEdicaoEventos,
            btnBaixarArea, btnAbrirUltimaArea, btnFecharMemMassa, btnIniciarGravacao, btnPausarGravacao,
            btnPararGravacao, btnFormatarMemoriaMassa, btnFecharGravacaoMassa, btnGerarRelatorioArea,
            btnSalvarTabela, btnModificarColunas, btnExportarParaCSV, btnExportarParaTXT, btnExportarParaXML,
            btnExportarParaComtrade, btnFecharTabelaAvalon, btnExportarPDF, btnExportarXPS, btnExportCSV,
            btnAddCommentReport, btnFecharRelatorioAvalon, btnLimparGrandezasLinha, btnClearChart,
            btnChartApplyChanges, btnChartPatterns, btnMostrarPares, btnMostrarImpares, btnMostrarTodas,
            btnChartApplyChangesIHarm, btnChartPatternsIHarm, btnMostrarParesIHarm, btnMostrarImparesIHarm,
            btnMostrarTodasIHarm, btnLimparGrandezasPF, btnAtualizarkVAr, btnRemoverSimulacaokVAr, btnBackDist,
            btnFrontDist, btnCarregarXMLFaixasUso, btnSalvarXMLFaixasUso, btnEditarFaixasUso, btnMaisZoom,
            btnMenosZoom, btnExportarPng, btnFecharGraficoAvalon, btnClosureClosePeriod, btnFecharAplicacao,
            btnVoltarRegistro, btnAvancarRegistro;

        /// <summary>
        /// Plain WPF buttons rather than Fluent ones; each of these eight gets a Click handler in
        /// InitializeLayout. Handler names do not always mirror button names, for example
        /// btnAplicarFiltro goes to btnFiltrarLinhas_Click.
        /// </summary>
        internal System.Windows.Controls.Button btnApplyTPTCSettings, btnResetFiltro, btnAplicarFiltro,
            btnResetFiltroSomenteValidos, btnAplicarFiltroSomenteValidos, btnChangeBLBInterval,
            btnAplicarFiltroGrafico, btnRedeemPluginCode;

        /// <summary>
        /// Switch toggles. InitializeLayout subscribes no event on any of them and sets no initial
        /// state.
        /// </summary>
        internal SwitchToggleButton btnMostrarDescontinuidades, btnMostrarRelacaoTPTC, btnShowTHD, btnShowTID,
            btnShowGeneration, btnShowConsumption, btnWaveReplayPlay, btnMostrarOcultarFaixasDeUso, btnShowRegions,
            btnShowRange, btnShowDiscontinuity, btnShowInvalidRecords, btnShowSamples, btnShowCycleAnnotation,
            btnEnableCounting, btnShowReferenceRange;

        /// <summary>
        /// Plain WPF text boxes: txtTolerancia is created in the alarms section and
        /// txtPluginRedeemCode in the plugin backstage section. Neither has a handler here.
        /// </summary>
        internal System.Windows.Controls.TextBox txtTolerancia, txtPluginRedeemCode;
        /// <summary>
        /// Fluent text boxes for the harmonic and interharmonic bar charts, created beside their
        /// apply buttons; no change handler is attached.
        /// </summary>
        internal Fluent.TextBox txtChartHarmonics, txtChartIHarm;
        /// <summary>
        /// Three InfoTable instances, one built in each of the table, report and chart sections.
        /// </summary>
        internal InfoTable grdInfoTable, grdInfoReport, grdInfoChart;
        /// <summary>
        /// Two date pickers for the table row filter and two for the chart filter. No value-changed
        /// handler is attached to any of them here.
        /// </summary>
        internal Xceed.Wpf.Toolkit.DateTimePicker dtInicioFiltro, dtFinalFiltro, dtInicioFiltroGrafico, dtFinalFiltroGrafico;
        /// <summary>
        /// Grids created empty: grdButtons in the table section, gridFormHoroSazonal in the
        /// time-of-use section, gridLicenca in the licence backstage section.
        /// </summary>
        internal Grid grdButtons, gridFormHoroSazonal, gridLicenca;
        /// <summary>
        /// The one plain WPF combo box, created beside drpChangeBLBInterval and
        /// btnChangeBLBInterval in the table section.
        /// </summary>
        internal System.Windows.Controls.ComboBox cbxChangeBLBInterval;

        /// <summary>
        /// Fluent combo boxes. Every one except cbxTimer reports SelectionChanged to a handler
        /// named after it.
        /// </summary>
        internal Fluent.ComboBox cbxTimer, cbxWaveSamples, cbxWaveCycles, cbxVoltageType, cbxStartCycles,
            cbxDistCycles, cbxEndCycles, cbxZoomGrafico, cbxRegistrosJanela;

        /// <summary>
        /// Created in the report section of InitializeLayout with no properties or handlers set
        /// there.
        /// </summary>
        internal ResetTab resetTab;

        /// <summary>
        /// In-ribbon galleries. Only galleryHoroSazonalRates subscribes to SelectionChanged, routed
        /// to horoSazonalRateChanged.
        /// </summary>
        internal InRibbonGallery galleryGrandezas, galleryGrandezasSecundario, phaseGallery, galleryGrandezasPFChart,
            galleryPowerEnergyDemand, galleryHoroSazonalRates;

        /// <summary>
        /// Spinner for the power-factor kVAr simulation group; btnAtualizarkVAr and
        /// btnRemoverSimulacaokVAr sit beside it with their own Click handlers.
        /// </summary>
        internal Spinner spinPFkVAr;
        /// <summary>
        /// Range slider for the histogram. It is distinct from the step slider, which lives only as
        /// a local inside groupHistogramCategories.
        /// </summary>
        internal Slider sldHistChartRange;
        /// <summary>
        /// Two amplitude filters, both created in the chart filter section, on either side of the
        /// chart date-range pickers.
        /// </summary>
        internal AmplitudeFilter ctrlAmplitudeFilter1, ctrlAmplitudeFilter2;
        /// <summary>
        /// An ItemsControl rather than a button, created empty in the chart colour group.
        /// </summary>
        internal ItemsControl btnEditChartElementColor;
        /// <summary>
        /// Its SelectedColorChanged event is routed to
        /// colorGalleryHoroSazonal_SelectedColorChanged.
        /// </summary>
        internal ColorGallery colorGalleryHoroSazonal;
        /// <summary>
        /// Created in the backstage section. The tab control below is a separate instance, and this
        /// method does not link the two.
        /// </summary>
        internal Fluent.Backstage ribbonBackstage;
        /// <summary>
        /// Its Loaded event goes to ribbonBackstage_Loaded. That handler therefore runs when this
        /// tab control loads, not when the Backstage object does.
        /// </summary>
        internal BackstageTabControl ribbonBackstageControl;

        /// <summary>
        /// Backstage tab items. tabLicenciado is the only one with a handler, on Loaded.
        /// </summary>
        internal BackstageTabItem tabProjetos, tabProjetosRecentes, tabAbrir, tabRecentes, tabPluginManager,
            tabLicenciado, backstageLoggedIn;

        /// <summary>
        /// Backstage buttons, none of which gets a Click subscription in InitializeLayout.
        /// </summary>
        internal BackstageButton btnNovoProjeto, btnAbrirProjeto, btnFecharProjeto, btnAbrirTabela, btnAbrirGrafico,
            btnAbrirRelatorio, btnAbrirXmlUfu, btnConvertPQExpToBlb, btnConvertImsToBlb, btnExibeContrato;

        /// <summary>
        /// Two separate Recent lists, created in the backstage section next to the recent-projects
        /// tab and the recent-files tab.
        /// </summary>
        internal Recent recentProjects, recentBlbs;
        /// <summary>
        /// Panels created empty: two in the plugin manager backstage page and stpContextEquip in
        /// the status-bar section.
        /// </summary>
        internal StackPanel staPluginModifications, staPluginRedeemCodeModifications, stpContextEquip;
        /// <summary>
        /// Both login-related panes are created in the backstage section alongside
        /// backstageLoggedIn; nothing here decides which one is shown.
        /// </summary>
        internal NotLoggedInBackstagePane backstageNotLoggedIn;
        internal LoginBackstagePane loginBackstage;
        internal Backstage.Preferences.Preferences tabPreferences;
        internal AboutTab tabSobre;
        /// <summary>
        /// Two status bars are built, a Fluent one and a SmartStatusBar, and this method does not
        /// nest one inside the other.
        /// </summary>
        internal Fluent.StatusBar status;
        internal SmartStatusBar smartStatus;
        /// <summary>
        /// Created with stpContextEquip and txtContextEquip in the status-bar section, with no
        /// source image set here.
        /// </summary>
        internal Image imgContextStatus;

        /// <summary>
        /// Works through the window, then each ribbon tab in turn, then the backstage, the status
        /// bar and the command bindings. Each control is constructed and its handlers attached
        /// straight away. Any member that reads these fields needs this method to have run first. A
        /// second call would replace every control and subscribe the window's own events again, so
        /// Closed, KeyDown and the rest would each run their handler twice.
        /// </summary>
        private void InitializeLayout()
        {
            // Window
            MainRibbonWindow = this;
            // Window events are attached to this window itself. Loaded and Activated must be
            // subscribed before the window loads and activates, or their first occurrence would go
            // unhandled.
            Closed += RibbonWindow_Closed;
            KeyDown += MainRibbonWindow_KeyDown;
            Drop += MainRibbonWindow_Drop;
            // DragOver fires repeatedly while a drag moves across the window; Drop fires once when
            // the payload is released.
            DragOver += MainRibbonWindow_DragOver;
            Activated += MainRibbonWindow_Activated;
            Loaded += MainRibbonWindow_Loaded;
            SizeChanged += MainRibbonWindow_SizeChanged;

            // A fresh TaskbarItemInfo is created and then assigned to the window's own property,
            // so the field and the property refer to one object.
            taskbarInfo = new TaskbarItemInfo();
            TaskbarItemInfo = taskbarInfo;

            mainRibbon = new Ribbon();
            // One subscription on the ribbon covers every tab inside it, as opposed to the per-tab
            // Selected and Unselected handlers added further down.
            mainRibbon.SelectedTabChanged += context_TabChanged;

            btnEmpresa = new TextBlock();
            // A TextBlock has no Click event, so a Hyperlink inline carries the click; no text is
            // added to the link in this method.
            var companyLink = new Hyperlink();
            companyLink.Click += btnEmpresa_Click;
            btnEmpresa.Inlines.Add(companyLink);
            btnHelp = new TipButton();

            // Contextual groups
            parametrizacaoGroup = new RibbonContextualTabGroup();
            // These groups are bare instances at this point; nothing in this method attaches them
            // to the ribbon or gives them tabs.
            alarmRibbonGroup = new RibbonContextualTabGroup();
            eventoRibbonGroup = new RibbonContextualTabGroup();
            listEquipsGroup = new RibbonContextualTabGroup();
            listRedesGroup = new RibbonContextualTabGroup();
            memoriaMassaGroup = new RibbonContextualTabGroup();
            tabelasGroup = new RibbonContextualTabGroup();
            relatoriosRibbonGroup = new RibbonContextualTabGroup();
            instantaneasProNoEquipGroup = new RibbonContextualTabGroup();
            zeramentosRibbonGroup = new RibbonContextualTabGroup();
            graficosRibbonGroup = new RibbonContextualTabGroup();
            horosazonalDownloadRibbonGroup = new RibbonContextualTabGroup();
            horosazonalRibbonGroup = new RibbonContextualTabGroup();
            automationGroup = new RibbonContextualTabGroup();

            // Equipment tab
            mainTabEquipamento = new RibbonTabItem();
            // The connection control is constructed first in this section and left unconfigured.
            ConnManager = new ConnectionMngControl();
            btnEquipmentList = new TipButton();
            RedesGroupBox = new RibbonGroupBox();
            ddbListaRedes = new TipButton();
            rgxFirmwareUpdate = new RibbonGroupBox();
            btnAtualizarFirmware = new TipButton();
            btnInstallApp = new TipButton();
            gbxEquipmentActions = new RibbonGroupBox();
            btnChangeAddress = new TipButton();
            gbxTabEquipamentoPlugins = new RibbonGroupBox();
            gbxTabEquipamentoExtensionPlugins = new RibbonGroupBox();

            // Programming tab
            tabProgramacao = new RibbonTabItem();
            // AddHandler with Selector.UnselectedEvent subscribes to that attached routed event on
            // the tab item. tabProgramacao_Unselected runs when this tab reports being deselected.
            tabProgramacao.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(tabProgramacao_Unselected));
            gbxEntradasSaidas = new RibbonGroupBox();
            btnAutomation = new TipButton();
            btnAcionamentos = new Fluent.ToggleButton();
            // btnAcionamentos uses Click, not Checked or Unchecked, so its handler must read
            // IsChecked itself to learn the new state.
            btnAcionamentos.Click += btnAcionamentos_Click;
            btnAlarmes = new TipButton();
            btnEventos = new TipButton();
            gbxConfiguracao = new RibbonGroupBox();
            btnOfflineParam = new TipButton();
            btnOfflineParamGen = new TipButton();
            btnParametrizacaoPro = new TipButton();
            btnZeramentos = new TipButton();
            gbxTarifacao = new RibbonGroupBox();
            btnHoroSazonal = new TipButton();
            btnClosure = new TipButton();
            gbxPluginRenleto = new RibbonGroupBox();
            gbxTabProgramacaoPlugins = new RibbonGroupBox();

            // Data tab
            tabDados = new RibbonTabItem();
            // Only the Unselected side is handled for the data tab; selecting it triggers nothing
            // from this method.
            tabDados.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(tabDados_Unselected_1));
            gbxInstantaneas = new RibbonGroupBox();
            btnInstantanea = new TipButton();
            gbxDataAquisition = new RibbonGroupBox();
            btnLeituraMemoriaMassa = new TipButton();
            btnHoroSazonalDownload = new TipButton();
            btnConvertPQExp = new TipButton();
            gbxDadosAnalise = new RibbonGroupBox();
            gbxDataView = new RibbonGroupBox();
            // btnAbrirBlbPadrao is created but wired to nothing here.
            btnAbrirBlbPadrao = new TipButton();

            // The three drop-downs that follow, for tables, charts and reports, each get a batch
            // of menu entries that share one handler through a foreach loop.
            btnOpenTable = new DropDownButton();
            btnOpenTableMeasures = new Fluent.MenuItem();
            btnOpenTableHarmonics = new Fluent.MenuItem();
            btnOpenInterharmonics = new Fluent.MenuItem();
            btnOpenTableFlicker = new Fluent.MenuItem();
            btnOpenTableDisturbances = new Fluent.MenuItem();
            btnOpenTableInrush = new Fluent.MenuItem();
            btnOpenTableWaveform = new Fluent.MenuItem();
            btnOpenTableCycle = new Fluent.MenuItem();
            btnOpenTableUnbalance = new Fluent.MenuItem();
            btnOpenTableMains3s = new Fluent.MenuItem();
            btnOpenTableMains200ms = new Fluent.MenuItem();
            btnOpenRVC = new Fluent.MenuItem();
            btnOpenTableFrequency = new Fluent.MenuItem();
            // The array literal is the only place these entries get btnOpenTable_Click. An entry
            // created above but left out of the array would have no Click handler at all.
            foreach (var item in new[]
                     {
                         btnOpenTableMeasures, btnOpenTableHarmonics, btnOpenInterharmonics, btnOpenTableFlicker,
                         btnOpenTableDisturbances, btnOpenTableInrush, btnOpenTableWaveform, btnOpenTableCycle,
                         btnOpenTableUnbalance, btnOpenTableMains3s, btnOpenTableMains200ms, btnOpenRVC,
                         btnOpenTableFrequency
                     })
                item.Click += btnOpenTable_Click;

            // The chart entries below follow the same pattern, with btnCreateChart_Click as their
            // common handler.
            btnOpenChart = new DropDownButton();
            btnCreateCycleChart = new Fluent.MenuItem();
            btnCreateDisturbancesChart = new Fluent.MenuItem();
            btnCriarGraficoFatorPotencia = new Fluent.MenuItem();
            btnCriarGraficoFatorPotenciaFasores = new Fluent.MenuItem();
            btnCriarGraficoHarmonicos = new Fluent.MenuItem();
            btnCriarHistogramaTensao = new Fluent.MenuItem();
            btnCriarGraficoInterharmonicos = new Fluent.MenuItem();
            btnCriarGraficoFormaOnda = new Fluent.MenuItem();
            btnCriarGraficoPotenciaDemanda = new Fluent.MenuItem();
            btnCriarGraficoWaveReplay = new Fluent.MenuItem();
            btnCriarGraficoLinhas = new Fluent.MenuItem();
            btnCreateUnbalanceChart = new Fluent.MenuItem();
            btnCriarGraficoLinhasFlicker = new Fluent.MenuItem();
            btnCriarGraficoFrequencia = new Fluent.MenuItem();
            btnCriarGraficoLinhasHarm = new Fluent.MenuItem();
            // Every chart entry is listed here. Adding a new chart entry requires adding it to
            // this array too.
            foreach (var item in new[]
                     {
                         btnCreateCycleChart, btnCreateDisturbancesChart, btnCriarGraficoFatorPotencia,
                         btnCriarGraficoFatorPotenciaFasores, btnCriarGraficoHarmonicos, btnCriarHistogramaTensao,
                         btnCriarGraficoInterharmonicos, btnCriarGraficoFormaOnda, btnCriarGraficoPotenciaDemanda,
                         btnCriarGraficoWaveReplay, btnCriarGraficoLinhas, btnCreateUnbalanceChart,
                         btnCriarGraficoLinhasFlicker, btnCriarGraficoFrequencia, btnCriarGraficoLinhasHarm
                     })
                item.Click += btnCreateChart_Click;

            btnOpenReport = new DropDownButton();
            btnRelatorioUnbalance = new Fluent.MenuItem();
            btnGerarRelatorioSagsSwells = new Fluent.MenuItem();
            btnRelatorioFlicker = new Fluent.MenuItem();
            btnRelatorioHarmonics = new Fluent.MenuItem();
            btnGerarRelatorio = new Fluent.MenuItem();
            btnGerarRelatorioFaltas = new Fluent.MenuItem();
            btnGerarRelatorioPontaForaPonta = new Fluent.MenuItem();
            btnGerarRelatorioResumo = new Fluent.MenuItem();
            btnGerarRelatorioMensal = new Fluent.MenuItem();
            btnGerarRelatorioFrequencia = new Fluent.MenuItem();
            // Same pattern for the ten report entries, all sent to btnCreateReport_Click.
            foreach (var item in new[]
                     {
                         btnRelatorioUnbalance, btnGerarRelatorioSagsSwells, btnRelatorioFlicker,
                         btnRelatorioHarmonics, btnGerarRelatorio, btnGerarRelatorioFaltas,
                         btnGerarRelatorioPontaForaPonta, btnGerarRelatorioResumo, btnGerarRelatorioMensal,
                         btnGerarRelatorioFrequencia
                     })
                item.Click += btnCreateReport_Click;

            // Application tab
            tabAplicacao = new RibbonTabItem();
            // The application tab handles both directions: TabAplicacao_OnSelected on entry and
            // TabAplicacao_OnUnselected on leaving.
            tabAplicacao.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(TabAplicacao_OnSelected));
            tabAplicacao.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(TabAplicacao_OnUnselected));
            BatchOperationsGbx = new RibbonGroupBox();
            btnGenerateAllReports = new TipButton();
            btnConvertBlbToTxt = new TipButton();
            btnConvertBlbToCsv = new TipButton();
            btnConvertBlbToComtrade = new TipButton();
            XMLOperationsGbx = new RibbonGroupBox();
            btnConvertBlbToXml = new TipButton();
            BlbFilesOperationsGbx = new RibbonGroupBox();
            btnMergeBlbs = new TipButton();
            btnConvertBlbToBlbx = new TipButton();
            CloseMiniAppGbx = new RibbonGroupBox();
            btnCancelarMiniAplicacao = new Fluent.Button();
            // Cancel and close for the application tab go to separate handlers,
            // BtnCancelarMiniAplicacao_OnClick and BtnFecharMiniAplicacao_OnClick.
            btnCancelarMiniAplicacao.Click += BtnCancelarMiniAplicacao_OnClick;
            btnFecharMiniAplicacao = new Fluent.Button();
            btnFecharMiniAplicacao.Click += BtnFecharMiniAplicacao_OnClick;

            // Parameters tab
            tabParametrizacao = new RibbonTabItem();
            btnAtualizarParam = new TipButton();
            btnSalvarParametrizacaoPRO = new TipButton();
            btnAbrirParametrosDoXML = new TipButton();
            btnSalvarParametrosNoXML = new TipButton();
            var parametersProfileButton = new DropDownButton();
            // MenuItem.ClickEvent bubbles, so this single handler on the drop-down catches clicks
            // from any MenuItem inside it, whenever that item was added. No per-item subscription
            // is needed, and the handler finds the chosen item from the event's original source.
            parametersProfileButton.AddHandler(System.Windows.Controls.MenuItem.ClickEvent,
                new RoutedEventHandler(btnOpenParametersProfile_Click));
            // ProfileMenu receives the drop-down and the ParameterProfiles collection. The routed
            // Click handler above is in place whatever that call adds.
            ProfileMenu(parametersProfileButton, ParameterProfiles);
            btnFecharParametrizacao = new TipButton();
            // The one tab filled here: an unnamed group box holding six controls in the listed
            // order, with the profile drop-down fifth. The group box has no field, so it is
            // reachable only through tabParametrizacao.Groups.
            tabParametrizacao.Groups.Add(new RibbonGroupBox { Items = { btnAtualizarParam, btnSalvarParametrizacaoPRO, btnAbrirParametrosDoXML, btnSalvarParametrosNoXML, parametersProfileButton, btnFecharParametrizacao } });

            // Alarms tab
            tabAlarmes = new RibbonTabItem();
            btnAlarmesGlobal = new Fluent.ToggleButton();
            // Checked and Unchecked go to separate handlers. This covers state set in code as well
            // as by clicks, unlike a Click subscription.
            btnAlarmesGlobal.Checked += btnAlarmesGlobal_Checked;
            btnAlarmesGlobal.Unchecked += btnAlarmesGlobal_Unchecked;
            // txtTolerancia has no handler; its text stays as typed until some member reads it.
            txtTolerancia = new System.Windows.Controls.TextBox();
            btnNovoAlarme = new Fluent.Button();
            btnNovoAlarme.Click += btnNovoAlarme_Click;
            btnApagarAlarme = new Fluent.Button();
            btnApagarAlarme.Click += btnApagarAlarme_Click;
            btnSalvarAlarmes = new Fluent.Button();
            btnSalvarAlarmes.Click += btnSalvarAlarmes_Click;
            btnAtualizarTelaAlarmes = new Fluent.Button();
            btnAtualizarTelaAlarmes.Click += btnAtualizarTelaAlarmes_Click;
            btnFecharEdicaoAlarmes = new Fluent.Button();
            btnFecharEdicaoAlarmes.Click += btnFecharEdicaoAlarmes_Click;

            // Events tab
            tabEventos = new RibbonTabItem();
            btnAdicionarEvento = new Fluent.Button();
            btnAdicionarEvento.Click += btnAdicionarEvento_Click;
            btnRemoverEvento = new Fluent.Button();
            btnRemoverEvento.Click += btnRemoverEvento_Click;
            btnImportarEvento = new Fluent.Button();
            btnImportarEvento.Click += btnImportarEvento_Click;
            btnExportarEvento = new Fluent.Button();
            btnExportarEvento.Click += btnExportarEvento_Click;
            btnCarregarEvento = new Fluent.Button();
            btnCarregarEvento.Click += btnCarregarEvento_Click;
            btnSalvarEvento = new Fluent.Button();
            btnSalvarEvento.Click += btnSalvarEvento_Click;
            btnFecharEdicaoEventos = new Fluent.Button();
            btnFecharEdicaoEventos.Click += btnFecharEdicaoEventos_Click;

            // Mass memory reading tab
            tabLeituraMemoriaMassa = new RibbonTabItem();
            // Leaving the mass memory reading tab runs tabLeituraMemoriaMassa_Unselected; entering
            // it runs nothing from here.
            tabLeituraMemoriaMassa.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(tabLeituraMemoriaMassa_Unselected));
            btnBaixarArea = new Fluent.Button();
            btnBaixarArea.Click += btnBaixarArea_Click;
            btnAbrirUltimaArea = new Fluent.Button();
            btnAbrirUltimaArea.Click += btnAbrirUltimaArea_Click;
            // btnExibirInfoMem is the second toggle in this method with separate Checked and
            // Unchecked handlers.
            btnExibirInfoMem = new Fluent.ToggleButton();
            btnExibirInfoMem.Checked += btnExibirInfoMem_Checked;
            btnExibirInfoMem.Unchecked += btnExibirInfoMem_Unchecked;
            btnFecharMemMassa = new Fluent.Button();
            btnFecharMemMassa.Click += btnFecharMemMassa_Click;

            // Mass memory recording tab
            tabGravarMemoriaMassa = new RibbonTabItem();
            // The recording tab is the reverse of the reading tab: only its Selected event is
            // handled.
            tabGravarMemoriaMassa.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tabGravarMemoriaMassa_Selected));
            btnIniciarGravacao = new Fluent.Button();
            btnIniciarGravacao.Click += btnIniciarGravacao_Click;
            btnPausarGravacao = new Fluent.Button();
            btnPausarGravacao.Click += btnPausarGravacao_Click;
            btnPararGravacao = new Fluent.Button();
            btnPararGravacao.Click += btnPararGravacao_Click;
            btnFormatarMemoriaMassa = new Fluent.Button();
            btnFormatarMemoriaMassa.Click += btnFormatarMemoriaMassa_Click;
            // Each recording button carries a fixed string in Tag, readable from the sender. Each
            // still has its own Click handler, so the Tag is not needed to route the click.
            btnIniciarGravacao.Tag = "Start";
            btnPausarGravacao.Tag = "Pause";
            btnPararGravacao.Tag = "Stop";
            btnFormatarMemoriaMassa.Tag = "Format";
            btnFecharGravacaoMassa = new Fluent.Button();
            // The recording tab's close button reuses the reading tab's handler, so
            // btnFecharMemMassa_Click serves both tabs.
            btnFecharGravacaoMassa.Click += btnFecharMemMassa_Click;

            // Table tab
            tabTabelasOperacoes = new RibbonTabItem();
            // The table, report and chart tabs all send Selected to tabAvalon_Selected, so that
            // handler receives the tab in its event data.
            tabTabelasOperacoes.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tabAvalon_Selected));
            btnInfoTabela = new DropDownButton();
            grdInfoTable = new InfoTable();
            btnGerarRelatorioArea = new Fluent.Button();
            // Note the pairing: btnGerarRelatorioArea goes to btnCreateReportArea_Click.
            btnGerarRelatorioArea.Click += btnCreateReportArea_Click;
            btnSalvarTabela = new Fluent.Button();
            btnSalvarTabela.Click += btnSalvarTabela_Click;
            btnMostrarDescontinuidades = new SwitchToggleButton();
            btnPreviousDiscontinuity = new TipButton();
            btnNextDiscontinuity = new TipButton();
            btnMostrarRelacaoTPTC = new SwitchToggleButton();
            btnApplyTPTCSettings = new System.Windows.Controls.Button();
            // btnApplyTPTCSettings is a plain WPF button wired to BtnApplyTPTCSettings_Click. Its
            // neighbour btnMostrarRelacaoTPTC has no handler here.
            btnApplyTPTCSettings.Click += BtnApplyTPTCSettings_Click;
            btnFiltrarLinhas = new DropDownButton();
            dtInicioFiltro = new Xceed.Wpf.Toolkit.DateTimePicker();
            dtFinalFiltro = new Xceed.Wpf.Toolkit.DateTimePicker();
            grdButtons = new Grid();
            btnResetFiltro = new System.Windows.Controls.Button();
            // The four filter buttons pair up as reset and apply, for all rows and for valid rows
            // only. Each of the four goes to its own handler.
            btnResetFiltro.Click += btnResetLinhas_Click;
            btnAplicarFiltro = new System.Windows.Controls.Button();
            btnAplicarFiltro.Click += btnFiltrarLinhas_Click;
            btnResetFiltroSomenteValidos = new System.Windows.Controls.Button();
            btnResetFiltroSomenteValidos.Click += btnResetLinhasSomenteValidos_Click;
            btnAplicarFiltroSomenteValidos = new System.Windows.Controls.Button();
            btnAplicarFiltroSomenteValidos.Click += btnFiltrarSomenteValidos_Click;
            btnModificarColunas = new Fluent.Button();
            btnModificarColunas.Click += btnModificarColunas_Click;

            // Alternate-table entries follow the same shared-handler pattern as the open-table
            // ones, with btnAlternateTable_Click.
            btnAlternateTable = new DropDownButton();
            btnAlternateTableMeasures = new Fluent.MenuItem();
            btnAlternateTableHarmonics = new Fluent.MenuItem();
            btnAlternateTableInterharmonics = new Fluent.MenuItem();
            btnAlternateTableFlicker = new Fluent.MenuItem();
            btnAlternateTableDisturbances = new Fluent.MenuItem();
            btnAlternateTableInrush = new Fluent.MenuItem();
            btnAlternateTableWaveform = new Fluent.MenuItem();
            btnAlternateTableCycle = new Fluent.MenuItem();
            btnAlternateTableUnbalance = new Fluent.MenuItem();
            btnAlternateTableMains3s = new Fluent.MenuItem();
            btnAlternateTableMains200ms = new Fluent.MenuItem();
            btnAlternateTableRVC = new Fluent.MenuItem();
            btnAlternateTableFrequency = new Fluent.MenuItem();
            btnAlternateTableIO = new Fluent.MenuItem();
            // This array includes btnAlternateTableIO, the fourteenth entry. The open-table array
            // has thirteen.
            foreach (var item in new[]
                     {
                         btnAlternateTableMeasures, btnAlternateTableHarmonics, btnAlternateTableInterharmonics,
                         btnAlternateTableFlicker, btnAlternateTableDisturbances, btnAlternateTableInrush,
                         btnAlternateTableWaveform, btnAlternateTableCycle, btnAlternateTableUnbalance,
                         btnAlternateTableMains3s, btnAlternateTableMains200ms, btnAlternateTableRVC,
                         btnAlternateTableFrequency, btnAlternateTableIO
                     })
                item.Click += btnAlternateTable_Click;

            btnCriarGraficoTabela = new DropDownButton();
            // FrameworkElement raises Initialized on EndInit or when a visual parent is set.
            // Subscribing right after construction, before either can happen, ensures the event is
            // caught.
            btnCriarGraficoTabela.Initialized += btnGraficoTabela_Initialized;
            btnCriarRelatorioTabela = new DropDownButton();
            btnCriarRelatorioTabela.Initialized += btnRelatorioTabela_Initialized;
            btnCustomReportOpen = new DropDownButton();
            drpChangeBLBInterval = new DropDownButton();
            cbxChangeBLBInterval = new System.Windows.Controls.ComboBox();
            btnChangeBLBInterval = new System.Windows.Controls.Button();
            // The interval change is applied only through the button's Click. cbxChangeBLBInterval
            // itself reports no selection change.
            btnChangeBLBInterval.Click += btnChangeBLBInterval_Click;
            btnExportarParaCSV = new Fluent.Button();
            btnExportarParaCSV.Click += btnExportarParaCSV_Click;
            btnExportarParaTXT = new Fluent.Button();
            btnExportarParaTXT.Click += btnExportarParaTXT_Click;
            btnExportarParaXML = new Fluent.Button();
            btnExportarParaXML.Click += btnExportarParaXML_Click;
            btnExportarParaComtrade = new Fluent.Button();
            btnExportarParaComtrade.Click += btnExportarParaComtrade_Click;
            btnFecharTabelaAvalon = new Fluent.Button();
            // btnFecharAvalon_Click is shared by the table, report and chart close buttons, so it
            // must act on whichever of those contexts is active.
            btnFecharTabelaAvalon.Click += btnFecharAvalon_Click;

            // Report tab
            tabRelatorioOpcoes = new RibbonTabItem();
            // Second of three tabs sharing tabAvalon_Selected.
            tabRelatorioOpcoes.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tabAvalon_Selected));
            grdInfoReport = new InfoTable();
            btnExportarPDF = new Fluent.Button();
            btnExportarPDF.Click += btnExportarPDF_Click;
            btnExportarXPS = new Fluent.Button();
            btnExportarXPS.Click += btnExportarXPS_Click;
            btnExportCSV = new Fluent.Button();
            btnExportCSV.Click += btnExportCSV_Click;
            btnAddCommentReport = new Fluent.Button();
            // btnAddCommentReport goes to btnAddCommentReport_Click, next to the PDF, XPS and CSV
            // export buttons, which each have their own handler.
            btnAddCommentReport.Click += btnAddCommentReport_Click;
            groupExtra = new RibbonGroupBox();
            rgxPreferenciasANEEL = new RibbonGroupBox();
            ddbReportPreferences = new DropDownButton();
            btnFecharRelatorioAvalon = new Fluent.Button();
            btnFecharRelatorioAvalon.Click += btnFecharAvalon_Click;

            // The reset tab is constructed here between the report and chart sections and is given
            // no handlers.
            resetTab = new ResetTab();

            // Chart tab
            tabGraficos = new RibbonTabItem();
            // Third tab sharing tabAvalon_Selected, alongside the table and report tabs.
            tabGraficos.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tabAvalon_Selected));
            groupInfo = new RibbonGroupBox();
            grdInfoChart = new InfoTable();
            groupGraficoLinha = new RibbonGroupBox();
            seletorGrandezas = new DropDownButton();
            galleryGrandezas = new InRibbonGallery();
            seletorGrandezasSecundario = new DropDownButton();
            galleryGrandezasSecundario = new InRibbonGallery();
            btnShowOptions = new DropDownButton();
            btnSaveConfiguration = new Fluent.MenuItem();
            // The save and load configuration entries each get a dedicated handler rather than a
            // shared one.
            btnSaveConfiguration.Click += btnSaveConfiguration_Click;
            btnLoadConfiguration = new Fluent.MenuItem();
            btnLoadConfiguration.Click += btnLoadConfiguration_Click;
            btnLimparGrandezasLinha = new Fluent.Button();
            btnLimparGrandezasLinha.Click += btnLimparGrandezasLinha_Click;

            groupDisturbancesCharts = new RibbonGroupBox();
            XAxisSelector = new DropDownButton();
            YAxisSelector = new DropDownButton();
            phaseGallery = new InRibbonGallery();
            btnHabilitarITIC = new Fluent.ToggleButton();
            // btnClearChart is the only Fluent button in the chart section created without a Click
            // handler.
            btnClearChart = new Fluent.Button();

            groupGraficoBarra = new RibbonGroupBox();
            txtChartHarmonics = new Fluent.TextBox();
            btnChartApplyChanges = new Fluent.Button();
            btnChartApplyChanges.Click += btnChartApplyChanges_Click;
            btnChartPatterns = new Fluent.Button();
            btnChartPatterns.Click += btnChartPatterns_Click;
            btnMostrarPares = new Fluent.Button();
            btnMostrarPares.Click += btnMostrarPares_Click;
            btnMostrarImpares = new Fluent.Button();
            btnMostrarImpares.Click += btnMostrarImpares_Click;
            btnMostrarTodas = new Fluent.Button();
            btnMostrarTodas.Click += btnMostrarTodas_Click;
            btnShowTHD = new SwitchToggleButton();
            btnAlternateHarmonics = new DropDownButton();
            btnAlternateHarmonicsVal = new Fluent.MenuItem();
            btnAlternateHarmonicsVal.Click += btnAlternateHarmonicsVal_Click;
            btnAlternateHarmonicsAvg = new Fluent.MenuItem();
            btnAlternateHarmonicsAvg.Click += btnAlternateHarmonicsAvg_Click;
            // The object initializer sets Header from a localized string looked up by key before
            // the Click handler is attached.
            btnVoltarRegistro = new Fluent.Button { Header = Utils.StringLocalizavel("BUTTON_VoltarRegistro") };
            btnVoltarRegistro.Click += btnVoltarRegistro_Click;
            btnAvancarRegistro = new Fluent.Button { Header = Utils.StringLocalizavel("BUTTON_AvancarRegistro") };
            btnAvancarRegistro.Click += btnAvancarRegistro_Click;

            groupGraficoBarraIHarm = new RibbonGroupBox();
            txtChartIHarm = new Fluent.TextBox();
            btnChartApplyChangesIHarm = new Fluent.Button();
            // The interharmonic group reuses the harmonic group's handlers for apply, patterns and
            // even/odd/all. Each of those handlers is shared by two buttons and can tell them
            // apart only by sender.
            btnChartApplyChangesIHarm.Click += btnChartApplyChanges_Click;
            btnChartPatternsIHarm = new Fluent.Button();
            btnChartPatternsIHarm.Click += btnChartPatterns_Click;
            btnMostrarParesIHarm = new Fluent.Button();
            btnMostrarParesIHarm.Click += btnMostrarPares_Click;
            btnMostrarImparesIHarm = new Fluent.Button();
            btnMostrarImparesIHarm.Click += btnMostrarImpares_Click;
            btnMostrarTodasIHarm = new Fluent.Button();
            btnMostrarTodasIHarm.Click += btnMostrarTodas_Click;
            btnShowTID = new SwitchToggleButton();
            btnAlternateInterharmonics = new DropDownButton();
            btnAlternateInterharmonicsVal = new Fluent.MenuItem();
            // The interharmonic Val and Avg entries likewise reuse the harmonic handlers.
            btnAlternateInterharmonicsVal.Click += btnAlternateHarmonicsVal_Click;
            btnAlternateInterharmonicsAvg = new Fluent.MenuItem();
            btnAlternateInterharmonicsAvg.Click += btnAlternateHarmonicsAvg_Click;

            groupPowerFactorChart = new RibbonGroupBox();
            galleryGrandezasPFChart = new InRibbonGallery();
            btnLimparGrandezasPF = new Fluent.Button();
            btnLimparGrandezasPF.Click += btnLimparGrandezasPF_Click;
            groupPowerFactorSimulatekVAr = new RibbonGroupBox();
            // The spinner has no value-changed handler; the simulation changes only through
            // btnAtualizarkVAr and btnRemoverSimulacaokVAr.
            spinPFkVAr = new Spinner();
            btnAtualizarkVAr = new Fluent.Button();
            btnAtualizarkVAr.Click += btnAtualizarkVAr_Click;
            btnRemoverSimulacaokVAr = new Fluent.Button();
            btnRemoverSimulacaokVAr.Click += btnRemoverSimulacaokVAr_Click;
            groupPowerFactorMode = new RibbonGroupBox();
            btnShowGeneration = new SwitchToggleButton();
            btnShowConsumption = new SwitchToggleButton();

            groupWaveReplayControls = new RibbonGroupBox();
            // btnWaveReplayPlay is a switch toggle with no handler here, while the repeat toggle
            // beside it uses Click.
            btnWaveReplayPlay = new SwitchToggleButton();
            btnWaveReplayRepeat = new Fluent.ToggleButton();
            btnWaveReplayRepeat.Click += btnWaveReplayRepeat_Click;
            cbxTimer = new Fluent.ComboBox();
            groupWaveReplayPhaseQuantitys = new RibbonGroupBox();
            btnWaveVa = new Fluent.ToggleButton();
            btnWaveVb = new Fluent.ToggleButton();
            btnWaveVc = new Fluent.ToggleButton();
            btnWaveIa = new Fluent.ToggleButton();
            btnWaveIb = new Fluent.ToggleButton();
            btnWaveIc = new Fluent.ToggleButton();
            // All six phase toggles share one Checked and one Unchecked handler. The sender tells
            // the handler which phase changed.
            foreach (var wave in new[] { btnWaveVa, btnWaveVb, btnWaveVc, btnWaveIa, btnWaveIb, btnWaveIc })
            {
                wave.Checked += NewWaves_Checked;
                wave.Unchecked += NewWaves_Unchecked;
            }
            groupWaveReplaySamples = new RibbonGroupBox();
            cbxWaveSamples = new Fluent.ComboBox();
            // Each wave replay combo box reports SelectionChanged to its own handler.
            cbxWaveSamples.SelectionChanged += cbxWaveSamples_SelectionChanged;
            cbxWaveCycles = new Fluent.ComboBox();
            cbxWaveCycles.SelectionChanged += cbxWaveCycles_SelectionChanged;
            cbxVoltageType = new Fluent.ComboBox();
            cbxVoltageType.SelectionChanged += cbxVoltageType_SelectionChanged;
            groupWaveReplayDistControls = new RibbonGroupBox();
            btnBackDist = new Fluent.Button();
            // Back and front navigation buttons each have their own Click handler.
            btnBackDist.Click += btnBackDist_Click;
            btnFrontDist = new Fluent.Button();
            btnFrontDist.Click += btnFrontDist_Click;
            cbxStartCycles = new Fluent.ComboBox();
            cbxStartCycles.SelectionChanged += cbxStartCycles_SelectionChanged;
            cbxDistCycles = new Fluent.ComboBox();
            cbxDistCycles.SelectionChanged += cbxDistCycles_SelectionChanged;
            cbxEndCycles = new Fluent.ComboBox();
            cbxEndCycles.SelectionChanged += cbxEndCycles_SelectionChanged;

            groupPowerDemandEnergySeries = new RibbonGroupBox();
            seletorPowerEnergyDemand = new DropDownButton();
            galleryPowerEnergyDemand = new InRibbonGallery();
            groupPowerDemandEnergyTimeOfUse = new RibbonGroupBox();
            btnMostrarOcultarFaixasDeUso = new SwitchToggleButton();
            btnCarregarXMLFaixasUso = new Fluent.Button();
            btnCarregarXMLFaixasUso.Click += btnCarregarXMLFaixasUso_Click;
            btnSalvarXMLFaixasUso = new Fluent.Button();
            btnSalvarXMLFaixasUso.Click += btnSalvarXMLFaixasUso_Click;
            btnEditarFaixasUso = new Fluent.Button();
            btnEditarFaixasUso.Click += btnEditarFaixasUso_Click;
            // This chart drop-down shares btnLoadTouProfiles_DropDownOpened with the time-of-use
            // tab's drop-down. Its menu clicks go to btnOpenTimeofUseProfileChart_Click instead of
            // the tab's handler.
            var chartTouProfilesButton = new DropDownButton();
            chartTouProfilesButton.DropDownOpened += btnLoadTouProfiles_DropDownOpened;
            chartTouProfilesButton.AddHandler(System.Windows.Controls.MenuItem.ClickEvent,
                new RoutedEventHandler(btnOpenTimeofUseProfileChart_Click));
            // The button is added to its group before ProfileMenu runs. The routed Click handler
            // above still covers whatever items end up inside it.
            groupPowerDemandEnergyTimeOfUse.Items.Add(chartTouProfilesButton);
            ProfileMenu(chartTouProfilesButton, TimeofUseProfiles);

            groupUnknown = new RibbonGroupBox();
            groupHistogramCategories = new RibbonGroupBox();
            var histogramCategoriesButton = new DropDownButton();
            // Any MenuItem click bubbling out of the categories drop-down reaches
            // DropDownButton_Checked.
            histogramCategoriesButton.AddHandler(System.Windows.Controls.MenuItem.ClickEvent,
                new RoutedEventHandler(DropDownButton_Checked));
            var histogramStepSlider = new Slider();
            // The step slider has no field. Its Loaded handler gets it as sender, and it is
            // reachable otherwise only through groupHistogramCategories.Items.
            histogramStepSlider.Loaded += sliderHistChartStep_Loaded;
            groupHistogramCategories.Items.Add(histogramCategoriesButton);
            groupHistogramCategories.Items.Add(histogramStepSlider);
            // sldHistChartRange is built after the categories group is filled and is not added to
            // any group here.
            sldHistChartRange = new Slider();
            btnApplyLimits = new TipButton();
            groupHistogramRanges = new RibbonGroupBox();
            btnShowRegions = new SwitchToggleButton();

            groupZoom = new RibbonGroupBox();
            btnHabilitarGrid = new Fluent.ToggleButton();
            // Grid visibility uses Click on a toggle, so the handler must read IsChecked to know
            // the new state.
            btnHabilitarGrid.Click += btnHabilitarGrid_Click;
            btnSizeToFit = new TipButton();
            btnMaisZoom = new Fluent.Button();
            btnMaisZoom.Click += btnMaisZoom_Click;
            btnMenosZoom = new Fluent.Button();
            btnMenosZoom.Click += btnMenosZoom_Click;
            cbxZoomGrafico = new Fluent.ComboBox();
            // Zoom can change through the combo box's SelectionChanged as well as through the plus
            // and minus buttons' Click handlers.
            cbxZoomGrafico.SelectionChanged += cbxZoomGrafico_SelectionChanged;
            cbxRegistrosJanela = new Fluent.ComboBox();
            cbxRegistrosJanela.SelectionChanged += cbxRegistrosJanela_SelectionChanged;

            groupDiscontinuity = new RibbonGroupBox();
            // The range, discontinuity, invalid-record and sample switches have no handlers in
            // this method.
            btnShowRange = new SwitchToggleButton();
            btnShowDiscontinuity = new SwitchToggleButton();
            btnShowInvalidRecords = new SwitchToggleButton();
            btnShowSamples = new SwitchToggleButton();
            groupCycle = new RibbonGroupBox();
            btnShowCycleAnnotation = new SwitchToggleButton();
            btnEnableCounting = new SwitchToggleButton();
            groupFP = new RibbonGroupBox();
            btnShowReferenceRange = new SwitchToggleButton();

            groupFiltrosGrafico = new RibbonGroupBox();
            ctrlAmplitudeFilter1 = new AmplitudeFilter();
            btnFiltrarGraficos = new DropDownButton();
            dtInicioFiltroGrafico = new Xceed.Wpf.Toolkit.DateTimePicker();
            dtFinalFiltroGrafico = new Xceed.Wpf.Toolkit.DateTimePicker();
            btnAplicarFiltroGrafico = new System.Windows.Controls.Button();
            // Among the chart filter controls, only the apply button has a handler; the pickers
            // and amplitude filters report nothing by themselves.
            btnAplicarFiltroGrafico.Click += btnAplicarFiltroGrafico_Click;
            ctrlAmplitudeFilter2 = new AmplitudeFilter();

            groupChartColors = new RibbonGroupBox();
            btnEditChartElementColor = new ItemsControl();

            groupExport = new RibbonGroupBox();
            // The print button exists only as a local added to groupExport, so btnPrintChart_Click
            // is its only link to code.
            var printChartButton = new Fluent.Button();
            printChartButton.Click += btnPrintChart_Click;
            groupExport.Items.Add(printChartButton);
            btnExportarPng = new Fluent.Button();
            btnExportarPng.Click += btnExportarPng_Click;
            // btnSaveWaveReplay holds a group box. The save button is a local added to it, wired
            // to btnSaveWaveReplay_Click.
            btnSaveWaveReplay = new RibbonGroupBox();
            var saveWaveReplayButton = new Fluent.Button();
            saveWaveReplayButton.Click += btnSaveWaveReplay_Click;
            btnSaveWaveReplay.Items.Add(saveWaveReplayButton);
            btnFecharGraficoAvalon = new Fluent.Button();
            // Third close button sharing btnFecharAvalon_Click.
            btnFecharGraficoAvalon.Click += btnFecharAvalon_Click;

            // Instantaneous readings tab
            tabInstantaneasPro = new RibbonTabItem();
            // The six instantaneous-reading buttons are TipButtons with no handlers wired here.
            btnGroupPerEquipment = new TipButton();
            btnGroupSameWindow = new TipButton();
            btnStartAllReadings = new TipButton();
            btnStopAllReadings = new TipButton();
            btnCloseAllTabs = new TipButton();
            btnCloseAllTabsAndReturn = new TipButton();

            // Time of use tab
            tabHoroSazonalEdit = new RibbonTabItem();
            // The time-of-use edit tab handles both selection directions with separate handlers.
            tabHoroSazonalEdit.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tabHoroSazonalEdit_Selected));
            tabHoroSazonalEdit.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(tabHoroSazonalEdit_Unselected));
            btnHoroSazonalAddRate = new TipButton();
            btnHoroSazonalDeleteRate = new TipButton();
            galleryHoroSazonalRates = new InRibbonGallery();
            // Changing the selected rate in this gallery runs horoSazonalRateChanged.
            galleryHoroSazonalRates.SelectionChanged += horoSazonalRateChanged;
            gridFormHoroSazonal = new Grid();
            colorGalleryHoroSazonal = new ColorGallery();
            // Picking a colour runs colorGalleryHoroSazonal_SelectedColorChanged.
            colorGalleryHoroSazonal.SelectedColorChanged += colorGalleryHoroSazonal_SelectedColorChanged;
            btnHorosazonalAddRange = new TipButton();
            var touProfilesButton = new DropDownButton();
            // Shares the DropDownOpened handler with the chart's profile drop-down, but routes
            // menu clicks to btnOpenTimeofUseProfile_Click.
            touProfilesButton.DropDownOpened += btnLoadTouProfiles_DropDownOpened;
            touProfilesButton.AddHandler(System.Windows.Controls.MenuItem.ClickEvent,
                new RoutedEventHandler(btnOpenTimeofUseProfile_Click));
            gbxTouEditFiles = new RibbonGroupBox();
            gbxTouEditFiles.Items.Add(touProfilesButton);
            // Same order as in the parameters tab: the routed Click handler first, then
            // ProfileMenu with the TimeofUseProfiles collection.
            ProfileMenu(touProfilesButton, TimeofUseProfiles);
            // Three of the time-of-use buttons get their Header from a localized key at
            // construction; btnLoadTimeOfUse does not.
            btnImportTimeOfUse = new TipButton { Header = Utils.StringLocalizavel("HOROSAZONAL_ImportarTOU") };
            btnExportTimeOfUse = new TipButton { Header = Utils.StringLocalizavel("HOROSAZONAL_ExportarTOU") };
            btnLoadTimeOfUse = new TipButton();
            btnSaveTimeOfUse = new TipButton { Header = Utils.StringLocalizavel("BUTTON_Salvar") };
            btnFecharHorosazonalFeriado = new TipButton();

            // Holidays tab
            tabFeriado = new RibbonTabItem();
            // The holidays tab handles both selection directions. Its handler for leaving is
            // spelled tabFeriado_UnSelected.
            tabFeriado.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tabFeriado_Selected));
            tabFeriado.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(tabFeriado_UnSelected));
            btnAdicionarFeriado = new TipButton();
            btnRemoverFeriado = new TipButton();
            btnIncrementarAno = new TipButton();
            btnImportarFeriado = new TipButton();
            btnExportarFeriado = new TipButton();
            btnCarregarHoliday = new TipButton();
            btnSalvarHoliday = new TipButton();

            // Closure tab
            tabClosure = new RibbonTabItem();
            // The closure tab handles both selection directions with tabClosure_Selected and
            // tabClosure_Unselected.
            tabClosure.AddHandler(Selector.SelectedEvent, new RoutedEventHandler(tabClosure_Selected));
            tabClosure.AddHandler(Selector.UnselectedEvent, new RoutedEventHandler(tabClosure_Unselected));
            btnClosureClosePeriod = new Fluent.Button();
            btnClosureClosePeriod.Click += btnClosureClosePeriod_Click;
            // btnClosureEnable is a toggle with no Checked, Unchecked or Click handler here.
            btnClosureEnable = new Fluent.ToggleButton();
            // As with time of use, import, export and save get a localized Header at construction,
            // while load does not.
            btnImportClosure = new TipButton { Header = Utils.StringLocalizavel("HINTS_Titulo_ImportarClosure") };
            btnExportClosure = new TipButton { Header = Utils.StringLocalizavel("HINTS_Titulo_ExportarClosure") };
            btnLoadClosure = new TipButton();
            btnSaveClosure = new TipButton { Header = Utils.StringLocalizavel("BUTTON_Salvar") };
            btnFecharClosure = new TipButton();

            // Backstage
            ribbonBackstage = new Fluent.Backstage();
            ribbonBackstageControl = new BackstageTabControl();
            // ribbonBackstage_Loaded is attached to the tab control, not to the Backstage object,
            // so it fires when the tab control loads.
            ribbonBackstageControl.Loaded += ribbonBackstage_Loaded;
            tabProjetos = new BackstageTabItem();
            btnNovoProjeto = new BackstageButton();
            btnAbrirProjeto = new BackstageButton();
            btnFecharProjeto = new BackstageButton();
            tabProjetosRecentes = new BackstageTabItem();
            recentProjects = new Recent();
            tabAbrir = new BackstageTabItem();
            btnAbrirTabela = new BackstageButton();
            btnAbrirGrafico = new BackstageButton();
            btnAbrirRelatorio = new BackstageButton();
            btnAbrirXmlUfu = new BackstageButton();
            btnConvertPQExpToBlb = new BackstageButton();
            btnConvertImsToBlb = new BackstageButton();
            tabRecentes = new BackstageTabItem();
            recentBlbs = new Recent();
            tabPluginManager = new BackstageTabItem();
            staPluginModifications = new StackPanel();
            txtPluginRedeemCode = new System.Windows.Controls.TextBox();
            btnRedeemPluginCode = new System.Windows.Controls.Button();
            // Redeeming a code goes through btnRedeemPluginCode_Click; the text box beside it has
            // no handler.
            btnRedeemPluginCode.Click += btnRedeemPluginCode_Click;
            staPluginRedeemCodeModifications = new StackPanel();
            tabLicenciado = new BackstageTabItem();
            // tabLicenciado_Loaded runs each time this tab item raises Loaded, which can happen
            // again after it is unloaded and reloaded.
            tabLicenciado.Loaded += tabLicenciado_Loaded;
            gridLicenca = new Grid();
            btnExibeContrato = new BackstageButton();
            // The login-related panes and the logged-in tab are created together. Nothing here
            // decides which one is shown.
            backstageNotLoggedIn = new NotLoggedInBackstagePane();
            backstageLoggedIn = new BackstageTabItem();
            loginBackstage = new LoginBackstagePane();
            tabPreferences = new Backstage.Preferences.Preferences();
            tabSobre = new AboutTab();
            btnFecharAplicacao = new Fluent.Button();
            // btnFecharAplicacao is wired to btnFecharAplicacao_Click, separate from the Quit
            // command binding registered below.
            btnFecharAplicacao.Click += btnFecharAplicacao_Click;

            // Status bar
            status = new Fluent.StatusBar();
            smartStatus = new SmartStatusBar();
            stpContextEquip = new StackPanel();
            imgContextStatus = new Image();
            txtContextEquip = new TextBlock();
            MensagensEquipamento = new TextBlock();
            // Only MensagensEquipamento in the status bar reacts to input, through MouseEnter.
            MensagensEquipamento.MouseEnter += MensagensEquipamento_MouseEnter;

            // Commands
            AddCommandBinding(Commands.Command.Tabela, Tabela_CanExecute, Tabela_Executed);
            // Each call adds one CommandBinding to the window, giving eleven in all. Commands
            // routed to the window reach its CanExecute and Executed pair.
            AddCommandBinding(Commands.Command.Memoria, Memoria_CanExecute, Memoria_Executed);
            AddCommandBinding(Commands.Command.ListaEquip, ListaEquip_CanExecute, ListaEquip_Executed);
            AddCommandBinding(Commands.Command.Preferencias, Preferencias_CanExecute, Preferencias_Executed);
            AddCommandBinding(Commands.Command.ListaRedesS, ListaRedesS_CanExecute, ListaRedesS_Executed);
            AddCommandBinding(Commands.Command.Parametrizacao, Parametrizacao_CanExecute, Parametrizacao_Executed);
            AddCommandBinding(Commands.Command.Instantanea, Instantanea_CanExecute, Instantanea_Executed);
            AddCommandBinding(Commands.Command.Quit, Quit_CanExecute, Quit_Executed);
            AddCommandBinding(Commands.Command.Grafico, Grafico_CanExecute, Grafico_Executed);
            AddCommandBinding(Commands.Command.Relatorio, Relatorio_CanExecute, Relatorio_Executed);
            AddCommandBinding(Commands.Command.AbrirBLB, AbrirBLB_CanExecute, AbrirBLB_Executed);
        }

        /// <summary>
        /// Wraps one command with its CanExecute and Executed handlers in a new CommandBinding and
        /// adds it to the window's CommandBindings. InitializeLayout calls it once per command.
        /// </summary>
        private void AddCommandBinding(ICommand command, CanExecuteRoutedEventHandler canExecute, ExecutedRoutedEventHandler executed)
        {
            var binding = new CommandBinding(command);
            // CanExecute decides whether sources bound to the command are enabled; Executed runs
            // when the command is invoked.
            binding.CanExecute += canExecute;
            binding.Executed += executed;
            // Adding the binding to the window's own collection makes it apply to commands routed
            // through the window from any element inside it.
            CommandBindings.Add(binding);
        }
    }
}
