using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Fluent;
using ReportType = DorroVik.DataView.Reports.ReportType;
using ChartType = DorroVik.DataView.Charts.ChartType;
using ObservationType = DorroVik.Data.ObservationType;
using TableType = DorroVik.DataView.Tables.TableType;
using ValidTableTypes = DorroVik.DataView.Tables.ValidTableTypes;

namespace DorroVik
{
    /// <summary>
    /// The window's start: the controls that InitializeLayout builds are placed in the window (ribbon with its tabs,
    /// groups and buttons, backstage, status bar, main grid) and the buttons get the handlers that the pieces define.
    /// </summary>
    public partial class MainWindow
    {
        internal enum ActionTab { Load, Select, Deselect, Close }

        /// <summary>The quantities whose columns a TP/TC ratio scales.</summary>
        private enum MeasureType { Voltage, Current, Power }

        internal delegate void ConnectedEquipmentsEventHandler(System.Collections.ObjectModel.ObservableCollection<Core.Meter> connectedEquipments);

        public delegate void ParametersSentDelegate(object sender, EventArgs e);

        /// <summary>Numbers the temporary XPS files of the reports that plug-ins hand over.</summary>
        private static int tempFileCount;

        /// <summary>
        /// The memory states that a meter's LOG_STATUS register reports, as the recordings' status matrices hold them
        /// (M500LogRecording 0 to 8, P600LogRecording 0 to 2), with the resource keys of their title and description.
        /// Any other value is a memory error.
        /// </summary>
        private static readonly Dictionary<int, string> dicTitleM500 = Enumerable.Range(0, 9).ToDictionary(x => x, x => "LOGSTATUS_Title" + x);
        private static readonly Dictionary<int, string> dicDescM500 = Enumerable.Range(0, 9).ToDictionary(x => x, x => "LOGSTATUS_Desc" + x);
        private static readonly Dictionary<int, string> dicTitleP600 = Enumerable.Range(0, 3).ToDictionary(x => x, x => "LOGSTATUS_Title" + x);
        private static readonly Dictionary<int, string> dicDescP600 = Enumerable.Range(0, 3).ToDictionary(x => x, x => "LOGSTATUS_Desc" + x);

        internal static string ParamProfilesFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProjectUtils.FolderDefault, "Parameters"); }
        }

        internal static string SpecialParamProfilesFolder
        {
            get { return Path.Combine(Utils.EquipBasePath, "Parameters"); }
        }

        internal static string TouProfilesFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProjectUtils.FolderDefault, "TimeOfUse"); }
        }

        /// <summary>The context-menu command that connects to the equipment chosen in a list.</summary>
        public class ConnectToEquipmentCommand : ICommand
        {
            public delegate void ICommandOnExecute(object item);

            public ICommandOnExecute ExecuteAction { get; set; }

            public event EventHandler CanExecuteChanged { add { CommandManager.RequerySuggested += value; } remove { CommandManager.RequerySuggested -= value; } }

            public bool CanExecute(object parameter) { return parameter != null && ExecuteAction != null; }

            // The lists' menus pass their selected row; the action gets what the row stands for, its Tag.
            public void Execute(object parameter) { ExecuteAction(parameter is CustomListViewItem row ? row.Tag : parameter); }
        }

        /// <summary>The context-menu command that opens the equipment list of the network chosen in a list.</summary>
        public class GoToEquipmentListCommand : ConnectToEquipmentCommand
        {
        }

        private void InitializeComponent()
        {
            InitializeLayout();
            // The connected meters' pop-up takes its item template from the window's own resources.
            Resources["PopupEquipmentTemplate"] = TryFindResource("PopupEquipmentTemplate");
            // The report items and the table's area report button carry the report type that their handlers read.
            btnRelatorioUnbalance.CommandParameter = ReportType.ANEELUnbalance;
            btnGerarRelatorioSagsSwells.CommandParameter = ReportType.ANEELDisturbances;
            btnRelatorioFlicker.CommandParameter = ReportType.ANEELFlicker;
            btnRelatorioHarmonics.CommandParameter = ReportType.ANEELHarmonics;
            btnGerarRelatorio.CommandParameter = ReportType.ANEELConformity;
            btnGerarRelatorioFaltas.CommandParameter = ReportType.Outage;
            btnGerarRelatorioPontaForaPonta.CommandParameter = ReportType.TimeOfUse;
            btnGerarRelatorioResumo.CommandParameter = ReportType.Digest;
            btnGerarRelatorioMensal.CommandParameter = ReportType.MonthDigest;
            btnGerarRelatorioFrequencia.CommandParameter = ReportType.ANEELFrequencies;
            btnGerarRelatorioArea.CommandParameter = ReportType.Area;
            // The report items carry the observations that feed their reports, as the custom report offers them
            // (CustomReportSettingsInterface): the table's report menu enables the items that the shown table feeds.
            btnGerarRelatorio.Tag = btnGerarRelatorioPontaForaPonta.Tag = btnGerarRelatorioResumo.Tag = btnGerarRelatorioMensal.Tag =
                btnGerarRelatorioFrequencia.Tag = new DataView.Charts.ValidObservationType { ObservationType.Measures };
            btnRelatorioUnbalance.Tag = new DataView.Charts.ValidObservationType { ObservationType.Unbalance, ObservationType.Measures };
            btnGerarRelatorioSagsSwells.Tag = btnGerarRelatorioFaltas.Tag = new DataView.Charts.ValidObservationType { ObservationType.Disturbances, ObservationType.Inrush };
            btnRelatorioFlicker.Tag = new DataView.Charts.ValidObservationType { ObservationType.Flicker };
            btnRelatorioHarmonics.Tag = new DataView.Charts.ValidObservationType { ObservationType.Harmonics };
            // The table items carry the observation that their handlers open or switch to; the chart items their chart
            // type, and the line chart the observation that it draws.
            btnOpenTableMeasures.Tag = btnAlternateTableMeasures.Tag = ObservationType.Measures;
            btnOpenTableHarmonics.Tag = btnAlternateTableHarmonics.Tag = ObservationType.Harmonics;
            btnOpenInterharmonics.Tag = btnAlternateTableInterharmonics.Tag = ObservationType.Interharmonics;
            btnOpenTableFlicker.Tag = btnAlternateTableFlicker.Tag = ObservationType.Flicker;
            btnOpenTableDisturbances.Tag = btnAlternateTableDisturbances.Tag = ObservationType.Disturbances;
            btnOpenTableInrush.Tag = btnAlternateTableInrush.Tag = ObservationType.Inrush;
            btnOpenTableWaveform.Tag = btnAlternateTableWaveform.Tag = ObservationType.Waveform;
            btnOpenTableCycle.Tag = btnAlternateTableCycle.Tag = ObservationType.Cycle;
            btnOpenTableUnbalance.Tag = btnAlternateTableUnbalance.Tag = ObservationType.Unbalance;
            btnOpenTableMains3s.Tag = btnAlternateTableMains3s.Tag = ObservationType.MainsSignalling3s;
            btnOpenTableMains200ms.Tag = btnAlternateTableMains200ms.Tag = ObservationType.MainsSignalling200ms;
            btnOpenRVC.Tag = btnAlternateTableRVC.Tag = ObservationType.Rvc;
            btnOpenTableFrequency.Tag = btnAlternateTableFrequency.Tag = ObservationType.Frequency;
            btnAlternateTableIO.Tag = ObservationType.IO;
            btnCreateCycleChart.CommandParameter = ChartType.CycleChart;
            btnCreateDisturbancesChart.CommandParameter = ChartType.Disturbances;
            btnCriarGraficoFatorPotencia.CommandParameter = ChartType.PowerFactorChart;
            btnCriarGraficoFatorPotenciaFasores.CommandParameter = ChartType.PowerFactorPhasorChart;
            btnCriarGraficoHarmonicos.CommandParameter = ChartType.HarmonicsChart;
            btnCriarHistogramaTensao.CommandParameter = ChartType.HistogramChart;
            btnCriarGraficoInterharmonicos.CommandParameter = ChartType.InterharmonicsChart;
            btnCriarGraficoFormaOnda.CommandParameter = ChartType.WaveForm;
            btnCriarGraficoPotenciaDemanda.CommandParameter = ChartType.PowerDemandEnergyChart;
            btnCriarGraficoWaveReplay.CommandParameter = ChartType.WaveReplayChart;
            btnCriarGraficoLinhas.CommandParameter = ChartType.LineChart;
            btnCriarGraficoLinhas.Tag = new DataView.Charts.ValidObservationType { ObservationType.Measures };
            // The cycle and waveform charts open only from a table of their observation (btnCreateChart_Click refuses
            // them): the table's chart menu enables them by these.
            btnCreateCycleChart.Tag = new DataView.Charts.ValidObservationType { ObservationType.Cycle };
            btnCriarGraficoFormaOnda.Tag = new DataView.Charts.ValidObservationType { ObservationType.Waveform };
            btnCreateUnbalanceChart.CommandParameter = ChartType.UnbalanceChart;
            btnCriarGraficoLinhasFlicker.CommandParameter = ChartType.FlickerLineChart;
            btnCriarGraficoFrequencia.CommandParameter = ChartType.FrequencyChart;
            btnCriarGraficoLinhasHarm.CommandParameter = ChartType.HarmonicsLineChart;
            // The table's export buttons show for the tables whose observations their documents are written from: the
            // QEE XML documents (PQV, PQI, PQE) and COMTRADE (the waveform).
            btnExportarParaXML.Tag = new ValidTableTypes { TableType.MEASURES, TableType.HARMONICS, TableType.UNBALANCE, TableType.FLICKER, TableType.DISTURBANCES };
            btnExportarParaComtrade.Tag = new ValidTableTypes { TableType.WAVEFORM };
            AllowDrop = true;
            SetBinding(TitleProperty, new Binding("CurrentProject") { Source = this, Converter = new Utils.TitleBarByProjectConverter() });

            // Ribbon: contextual groups, then the tabs with their groups and controls.
            foreach (var group in new[] { parametrizacaoGroup, alarmRibbonGroup, eventoRibbonGroup, listEquipsGroup, listRedesGroup,
                memoriaMassaGroup, tabelasGroup, relatoriosRibbonGroup, instantaneasProNoEquipGroup, zeramentosRibbonGroup,
                graficosRibbonGroup, horosazonalDownloadRibbonGroup, horosazonalRibbonGroup, automationGroup })
            {
                group.Visibility = Visibility.Collapsed;
                mainRibbon.ContextualGroups.Add(group);
            }
            // The mini application's close group and the report's tools group show only while an application runs or a
            // report with tools is selected, as their handlers show and collapse them.
            CloseMiniAppGbx.Visibility = groupExtra.Visibility = Visibility.Collapsed;
            tabParametrizacao.Group = parametrizacaoGroup;
            tabAlarmes.Group = alarmRibbonGroup;
            tabEventos.Group = eventoRibbonGroup;
            tabLeituraMemoriaMassa.Group = tabGravarMemoriaMassa.Group = memoriaMassaGroup;
            tabTabelasOperacoes.Group = tabelasGroup;
            tabRelatorioOpcoes.Group = relatoriosRibbonGroup;
            tabGraficos.Group = graficosRibbonGroup;
            tabInstantaneasPro.Group = instantaneasProNoEquipGroup;
            resetTab.Group = zeramentosRibbonGroup;
            tabHoroSazonalEdit.Group = tabFeriado.Group = tabClosure.Group = horosazonalRibbonGroup;

            Put(mainTabEquipamento, Group(ConnManager, btnEquipmentList), Put(RedesGroupBox, ddbListaRedes),
                Put(rgxFirmwareUpdate, btnAtualizarFirmware, btnInstallApp), Put(gbxEquipmentActions, btnChangeAddress),
                gbxTabEquipamentoPlugins, gbxTabEquipamentoExtensionPlugins);
            Put(tabProgramacao, Put(gbxEntradasSaidas, btnAutomation, btnAcionamentos, btnAlarmes, btnEventos),
                Put(gbxConfiguracao, btnOfflineParam, btnOfflineParamGen, btnParametrizacaoPro, btnZeramentos),
                Put(gbxTarifacao, btnHoroSazonal, btnClosure), gbxPluginRenleto, gbxTabProgramacaoPlugins);
            Put(btnOpenTable, btnOpenTableMeasures, btnOpenTableHarmonics, btnOpenInterharmonics, btnOpenTableFlicker,
                btnOpenTableDisturbances, btnOpenTableInrush, btnOpenTableWaveform, btnOpenTableCycle, btnOpenTableUnbalance,
                btnOpenTableMains3s, btnOpenTableMains200ms, btnOpenRVC, btnOpenTableFrequency);
            Put(btnOpenChart, btnCreateCycleChart, btnCreateDisturbancesChart, btnCriarGraficoFatorPotencia,
                btnCriarGraficoFatorPotenciaFasores, btnCriarGraficoHarmonicos, btnCriarHistogramaTensao,
                btnCriarGraficoInterharmonicos, btnCriarGraficoFormaOnda, btnCriarGraficoPotenciaDemanda,
                btnCriarGraficoWaveReplay, btnCriarGraficoLinhas, btnCreateUnbalanceChart, btnCriarGraficoLinhasFlicker,
                btnCriarGraficoFrequencia, btnCriarGraficoLinhasHarm);
            Put(btnOpenReport, btnRelatorioUnbalance, btnGerarRelatorioSagsSwells, btnRelatorioFlicker, btnRelatorioHarmonics,
                btnGerarRelatorio, btnGerarRelatorioFaltas, btnGerarRelatorioPontaForaPonta, btnGerarRelatorioResumo,
                btnGerarRelatorioMensal, btnGerarRelatorioFrequencia);
            Put(tabDados, Put(gbxInstantaneas, btnInstantanea),
                Put(gbxDataAquisition, btnLeituraMemoriaMassa, btnHoroSazonalDownload, btnConvertPQExp), gbxDadosAnalise,
                Put(gbxDataView, btnAbrirBlbPadrao, btnOpenTable, btnOpenChart, btnOpenReport));
            Put(tabAplicacao, Put(BatchOperationsGbx, btnGenerateAllReports, btnConvertBlbToTxt, btnConvertBlbToCsv, btnConvertBlbToComtrade),
                Put(XMLOperationsGbx, btnConvertBlbToXml), Put(BlbFilesOperationsGbx, btnMergeBlbs, btnConvertBlbToBlbx),
                Put(CloseMiniAppGbx, btnCancelarMiniAplicacao, btnFecharMiniAplicacao));
            Put(tabAlarmes, Group(btnAlarmesGlobal, txtTolerancia, btnNovoAlarme, btnApagarAlarme, btnSalvarAlarmes, btnAtualizarTelaAlarmes),
                Group(btnFecharEdicaoAlarmes));
            Put(tabEventos, Group(btnAdicionarEvento, btnRemoverEvento, btnImportarEvento, btnExportarEvento, btnCarregarEvento, btnSalvarEvento),
                Group(btnFecharEdicaoEventos));
            Put(tabLeituraMemoriaMassa, Group(btnBaixarArea, btnAbrirUltimaArea, btnExibirInfoMem), Group(btnFecharMemMassa));
            Put(tabGravarMemoriaMassa, Group(btnIniciarGravacao, btnPausarGravacao, btnPararGravacao, btnFormatarMemoriaMassa),
                Group(btnFecharGravacaoMassa));
            Put(btnAlternateTable, btnAlternateTableMeasures, btnAlternateTableHarmonics, btnAlternateTableInterharmonics,
                btnAlternateTableFlicker, btnAlternateTableDisturbances, btnAlternateTableInrush, btnAlternateTableWaveform,
                btnAlternateTableCycle, btnAlternateTableUnbalance, btnAlternateTableMains3s, btnAlternateTableMains200ms,
                btnAlternateTableRVC, btnAlternateTableFrequency, btnAlternateTableIO);
            // The TP/TC ratios that the apply button reads are typed beside it, shown while the ratio toggle is on; the
            // comment button acts only on a report that takes comments.
            var tptcSettings = new StackPanel();
            foreach (string ratio in new[] { "TP_Prim", "TP_Sec", "TC_Prim", "TC_Sec" })
            {
                var box = new Fluent.TextBox { Header = Utils.StringLocalizavel(ratio) };
                box.SetBinding(System.Windows.Controls.TextBox.TextProperty, new Binding(ratio) { Source = this });
                tptcSettings.Children.Add(box);
            }
            Put(tptcSettings, btnApplyTPTCSettings);
            tptcSettings.SetBinding(VisibilityProperty, new Binding("ShowTPTCSettings") { Source = this, Converter = new BooleanToVisibilityConverter() });
            btnAddCommentReport.SetBinding(IsEnabledProperty, new Binding("IsReportWithComments") { Source = this });
            Put(tabTabelasOperacoes, Group(Put(btnInfoTabela, grdInfoTable), btnGerarRelatorioArea, btnSalvarTabela),
                Group(btnMostrarDescontinuidades, btnPreviousDiscontinuity, btnNextDiscontinuity, btnMostrarRelacaoTPTC, tptcSettings),
                Group(Put(btnFiltrarLinhas, dtInicioFiltro, dtFinalFiltro, Put(grdButtons, btnResetFiltro, btnAplicarFiltro,
                    btnResetFiltroSomenteValidos, btnAplicarFiltroSomenteValidos)), btnModificarColunas, btnAlternateTable,
                    btnCriarGraficoTabela, btnCriarRelatorioTabela, btnCustomReportOpen,
                    Put(drpChangeBLBInterval, cbxChangeBLBInterval, btnChangeBLBInterval)),
                Group(btnExportarParaCSV, btnExportarParaTXT, btnExportarParaXML, btnExportarParaComtrade), Group(btnFecharTabelaAvalon));
            Put(tabRelatorioOpcoes, Group(grdInfoReport), Group(btnExportarPDF, btnExportarXPS, btnExportCSV, btnAddCommentReport),
                groupExtra, Put(rgxPreferenciasANEEL, ddbReportPreferences), Group(btnFecharRelatorioAvalon));
            Put(tabGraficos, Put(groupInfo, grdInfoChart),
                Put(groupGraficoLinha, Put(seletorGrandezas, galleryGrandezas), Put(seletorGrandezasSecundario, galleryGrandezasSecundario),
                    Put(btnShowOptions, btnSaveConfiguration, btnLoadConfiguration), btnLimparGrandezasLinha),
                Put(groupDisturbancesCharts, XAxisSelector, YAxisSelector, phaseGallery, btnHabilitarITIC, btnClearChart),
                Put(groupGraficoBarra, txtChartHarmonics, btnChartApplyChanges, btnChartPatterns, btnMostrarPares, btnMostrarImpares,
                    btnMostrarTodas, btnShowTHD, Put(btnAlternateHarmonics, btnAlternateHarmonicsVal, btnAlternateHarmonicsAvg),
                    btnVoltarRegistro, btnAvancarRegistro),
                Put(groupGraficoBarraIHarm, txtChartIHarm, btnChartApplyChangesIHarm, btnChartPatternsIHarm, btnMostrarParesIHarm,
                    btnMostrarImparesIHarm, btnMostrarTodasIHarm, btnShowTID,
                    Put(btnAlternateInterharmonics, btnAlternateInterharmonicsVal, btnAlternateInterharmonicsAvg)),
                Put(groupPowerFactorChart, galleryGrandezasPFChart, btnLimparGrandezasPF),
                Put(groupPowerFactorSimulatekVAr, spinPFkVAr, btnAtualizarkVAr, btnRemoverSimulacaokVAr),
                Put(groupPowerFactorMode, btnShowGeneration, btnShowConsumption),
                Put(groupWaveReplayControls, btnWaveReplayPlay, btnWaveReplayRepeat, cbxTimer),
                Put(groupWaveReplayPhaseQuantitys, btnWaveVa, btnWaveVb, btnWaveVc, btnWaveIa, btnWaveIb, btnWaveIc),
                Put(groupWaveReplaySamples, cbxWaveSamples, cbxWaveCycles, cbxVoltageType),
                Put(groupWaveReplayDistControls, btnBackDist, btnFrontDist, cbxStartCycles, cbxDistCycles, cbxEndCycles),
                Put(groupPowerDemandEnergySeries, Put(seletorPowerEnergyDemand, galleryPowerEnergyDemand)),
                Put(groupPowerDemandEnergyTimeOfUse, btnMostrarOcultarFaixasDeUso, btnCarregarXMLFaixasUso, btnSalvarXMLFaixasUso, btnEditarFaixasUso),
                groupUnknown, Put(groupHistogramCategories, sldHistChartRange, btnApplyLimits), Put(groupHistogramRanges, btnShowRegions),
                Put(groupZoom, btnHabilitarGrid, btnSizeToFit, btnMaisZoom, btnMenosZoom, cbxZoomGrafico, cbxRegistrosJanela),
                Put(groupDiscontinuity, btnShowRange, btnShowDiscontinuity, btnShowInvalidRecords, btnShowSamples),
                Put(groupCycle, btnShowCycleAnnotation, btnEnableCounting), Put(groupFP, btnShowReferenceRange),
                Put(groupFiltrosGrafico, ctrlAmplitudeFilter1, Put(btnFiltrarGraficos, dtInicioFiltroGrafico, dtFinalFiltroGrafico,
                    btnAplicarFiltroGrafico), ctrlAmplitudeFilter2),
                Put(groupChartColors, btnEditChartElementColor), Put(groupExport, btnExportarPng), btnSaveWaveReplay, Group(btnFecharGraficoAvalon));
            // The histogram's axis menu offers each horizontal axis, carried in the Tag that its click handler reads.
            foreach (DataView.Charts.HistogramHorizontalAxis axis in Enum.GetValues(typeof(DataView.Charts.HistogramHorizontalAxis)))
                Put((DropDownButton)groupHistogramCategories.Items[0], new Fluent.MenuItem { Header = Utils.StringLocalizavel(axis.ToString()), Tag = axis });
            Put(tabInstantaneasPro, Group(btnGroupPerEquipment, btnGroupSameWindow), Group(btnStartAllReadings, btnStopAllReadings),
                Group(btnCloseAllTabs, btnCloseAllTabsAndReturn));
            Put(tabHoroSazonalEdit, Group(btnHoroSazonalAddRate, btnHoroSazonalDeleteRate, galleryHoroSazonalRates),
                Group(Put(gridFormHoroSazonal, colorGalleryHoroSazonal, btnHorosazonalAddRange)),
                Put(gbxTouEditFiles, btnImportTimeOfUse, btnExportTimeOfUse, btnLoadTimeOfUse, btnSaveTimeOfUse), Group(btnFecharHorosazonalFeriado));
            Put(tabFeriado, Group(btnAdicionarFeriado, btnRemoverFeriado, btnIncrementarAno),
                Group(btnImportarFeriado, btnExportarFeriado, btnCarregarHoliday, btnSalvarHoliday));
            Put(tabClosure, Group(btnClosureClosePeriod, btnClosureEnable),
                Group(btnImportClosure, btnExportClosure, btnLoadClosure, btnSaveClosure), Group(btnFecharClosure));
            Put(mainRibbon, mainTabEquipamento, tabProgramacao, tabDados, tabAplicacao, tabParametrizacao, tabAlarmes, tabEventos,
                tabLeituraMemoriaMassa, tabGravarMemoriaMassa, tabTabelasOperacoes, tabRelatorioOpcoes, tabGraficos, resetTab,
                tabInstantaneasPro, tabHoroSazonalEdit, tabFeriado, tabClosure);

            // Backstage, status bar and the window: ribbon on top, status bar below, the main grid's content between.
            ribbonBackstage.Content = Put(ribbonBackstageControl,
                Put(tabProjetos, Put(new StackPanel(), btnNovoProjeto, btnAbrirProjeto, btnFecharProjeto, btnFecharAplicacao)),
                Put(tabProjetosRecentes, recentProjects),
                Put(tabAbrir, Put(new StackPanel(), btnAbrirTabela, btnAbrirGrafico, btnAbrirRelatorio, btnAbrirXmlUfu, btnConvertPQExpToBlb, btnConvertImsToBlb)),
                Put(tabRecentes, recentBlbs),
                Put(tabPluginManager, Put(new StackPanel(), PluginList(), staPluginModifications, txtPluginRedeemCode, btnRedeemPluginCode, staPluginRedeemCodeModifications)),
                Put(tabLicenciado, Put(new StackPanel(), gridLicenca, btnExibeContrato)),
                backstageNotLoggedIn, Put(backstageLoggedIn, loginBackstage), tabPreferences, tabSobre);
            // Each recent list keeps the files of its kind in its Recent setting and opens the one chosen.
            recentProjects.FileType = ProjectUtils.ProjectExtension.TrimStart('.');
            recentBlbs.FileType = "blb";
            recentProjects.SetBinding(Backstage.Recent.SettingsProperty, new Binding("RecentProjects") { Source = Properties.Recent.Default, Mode = BindingMode.TwoWay });
            recentBlbs.SetBinding(Backstage.Recent.SettingsProperty, new Binding("RecentBlbs") { Source = Properties.Recent.Default, Mode = BindingMode.TwoWay });
            Put(status, smartStatus, Put(stpContextEquip, imgContextStatus, txtContextEquip), MensagensEquipamento);
            stpContextEquip.Orientation = Orientation.Horizontal;
            var top = Put(new DockPanel(), ribbonBackstage, btnHelp, btnEmpresa, mainRibbon);
            DockPanel.SetDock(btnHelp, Dock.Right);
            DockPanel.SetDock(btnEmpresa, Dock.Right);
            var mainGrid = new ContentControl();
            mainGrid.SetBinding(ContentProperty, new Binding("MainGridContent") { Source = this });
            Content = Put(new DockPanel(), top, status, mainGrid);
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(status, Dock.Bottom);

            // Handlers of the controls that InitializeLayout leaves unwired.
            btnHelp.Click += btnHelp_Click;
            btnEquipmentList.Click += listEquipmentButton_Click;
            ddbListaRedes.Click += btnListaRedesSerial_Click;
            btnAtualizarFirmware.Click += btnAtualizarFirmware_Click;
            btnInstallApp.Click += btnInstallApp_Click;
            btnChangeAddress.Click += btnChangeAddress_Click;
            btnAutomation.Click += btnAutomation_Click;
            btnAlarmes.Click += btnAlarmes_Click;
            btnEventos.Click += btnEventos_Click;
            btnOfflineParam.Click += btnOfflineParam_Click;
            btnOfflineParamGen.Click += btnOfflineParamGen_Click;
            btnParametrizacaoPro.Click += btnParametrizacaoPro_Click;
            btnZeramentos.Click += btnZeramentos_Click;
            btnHoroSazonal.Click += btnHoroSazonal_Click;
            btnClosure.Click += btnClosure_Click;
            btnInstantanea.Click += btnInstantaneaPro_Click;
            btnLeituraMemoriaMassa.Click += btnLeituraMemoriaMassa_Click;
            btnHoroSazonalDownload.Click += btnHoroSazonalDownload_Click;
            btnConvertPQExp.Click += btnConvertPQExpToBlb_Click;
            btnAbrirBlbPadrao.Click += btnAbrirBlbPadrao_Click;
            btnGenerateAllReports.Click += BtnGenerateAllReports_OnClick;
            btnConvertBlbToTxt.Click += BtnConvertBlbToTxt_OnClick;
            btnConvertBlbToCsv.Click += BtnConvertBlbToCsv_OnClick;
            btnConvertBlbToComtrade.Click += BtnConvertBlbToComtrade_OnClick;
            btnConvertBlbToXml.Click += BtnConvertBlbToXml_OnClick;
            btnMergeBlbs.Click += BtnMergeBlbs_OnClick;
            btnConvertBlbToBlbx.Click += BtnConvertBlbToBlbx_OnClick;
            btnAtualizarParam.Click += btnAtualizarParam_Click;
            btnSalvarParametrizacaoPRO.Click += btnSalvarParametrizacaoPRO_Click;
            btnAbrirParametrosDoXML.Click += btnAbrirParametros_Click;
            btnSalvarParametrosNoXML.Click += btnSalvarParametrizados_Click;
            btnFecharParametrizacao.Click += btnParametrizacao_Unchecked;
            btnMostrarDescontinuidades.Checked += btnMostrarDescontinuidades_Checked;
            btnMostrarDescontinuidades.Unchecked += btnMostrarDescontinuidades_Unchecked;
            btnPreviousDiscontinuity.Click += btnPreviousDiscontinuity_Click;
            btnNextDiscontinuity.Click += btnNextDiscontinuity_Click;
            btnMostrarRelacaoTPTC.Checked += btnMostrarRelacaoTPTC_Checked;
            btnMostrarRelacaoTPTC.Unchecked += btnMostrarRelacaoTPTC_Unchecked;
            btnShowTHD.Checked += btnShowTHD_Checked;
            btnShowTHD.Unchecked += btnShowTHD_Unchecked;
            btnShowTID.Checked += btnShowTHD_Checked;
            btnShowTID.Unchecked += btnShowTHD_Unchecked;
            btnShowGeneration.Checked += btnShowGeneration_Checked;
            btnShowGeneration.Unchecked += btnShowGeneration_Unchecked;
            btnShowConsumption.Checked += btnShowConsumption_Checked;
            btnShowConsumption.Unchecked += btnShowConsumption_Unchecked;
            btnWaveReplayPlay.Checked += btnWaveReplayPlay_Checked;
            btnWaveReplayPlay.Unchecked += btnWaveReplayPlay_Unchecked;
            btnMostrarOcultarFaixasDeUso.Click += btnMostrarOcultarFaixasDeUso_Click;
            btnApplyLimits.Click += btnApplyLimits_Click_1;
            btnShowRegions.Checked += btnShowRegions_Checked;
            btnShowRegions.Unchecked += btnShowRegions_Unchecked;
            btnSizeToFit.Click += btnSizeToFit_Click;
            btnShowRange.Click += btnShowRanges_Click;
            btnShowDiscontinuity.Click += btnShowDiscontinuity_Click;
            btnShowInvalidRecords.Click += btnShowInvalidRecords_Click;
            btnShowSamples.Click += btnShowSamples_Click;
            btnShowCycleAnnotation.Click += btnShowCycleAnnotation_Click;
            btnEnableCounting.Click += btnEnableCounting_Click;
            btnShowReferenceRange.Click += btnShowReferenceRange_Click;
            btnGroupPerEquipment.Click += btnGroupPerEquipment_Click;
            btnGroupSameWindow.Click += btnGroupSameWindow_Click;
            btnStartAllReadings.Click += btnStartAllReadings_Click;
            btnStopAllReadings.Click += btnStopAllReadings_Click;
            btnCloseAllTabs.Click += btnCloseAllTabs_Click;
            btnCloseAllTabsAndReturn.Click += btnCloseAllTabsAndReturn_Click;
            btnHoroSazonalAddRate.Click += btnAddRate_Click;
            btnHoroSazonalDeleteRate.Click += btnDeleteRate_Click;
            btnHorosazonalAddRange.Click += btnAddRange_Click;
            btnImportTimeOfUse.Click += btnImportTimeOfUse_Click;
            btnExportTimeOfUse.Click += btnExportTimeOfUse_Click;
            btnLoadTimeOfUse.Click += btnLoadTimeOfUse_Click;
            btnSaveTimeOfUse.Click += btnSaveTimeOfUse_Click;
            btnFecharHorosazonalFeriado.Click += btnFecharHorosazonal_Click;
            btnAdicionarFeriado.Click += btnAdicionarFeriado_Click;
            btnRemoverFeriado.Click += btnRemoverFeriado_Click;
            btnIncrementarAno.Click += btnIncrementarAno_Click;
            btnImportarFeriado.Click += btnImportHoliday_Click;
            btnExportarFeriado.Click += btnExportHoliday_Click;
            btnCarregarHoliday.Click += btnCarregarHoliday_Click;
            btnSalvarHoliday.Click += btnSalvarHoliday_Click;
            btnImportClosure.Click += btnImportClosure_Click;
            btnExportClosure.Click += btnExportClosure_Click;
            btnLoadClosure.Click += btnLoadClosure_Click;
            btnSaveClosure.Click += btnSaveClosure_Click;
            btnFecharClosure.Click += btnFecharClosure_Click;
            btnNovoProjeto.Click += btnNovoProjeto_Click;
            btnAbrirProjeto.Click += btnAbrirProjeto_Click;
            btnFecharProjeto.Click += btnFecharProjeto_Click;
            recentProjects.RecentSelected += tabProjetosRecentes_Selected;
            btnAbrirTabela.Click += btnAbrirTabela_Click;
            btnAbrirGrafico.Click += btnAbrirGrafico_Click;
            btnAbrirRelatorio.Click += btnAbrirRelatorio_Click;
            btnAbrirXmlUfu.Click += btnAbrirXmlUfu_Click;
            btnConvertPQExpToBlb.Click += btnConvertPQExpToBlb_Click;
            btnConvertImsToBlb.Click += btnConvertImsToBlb_Click;
            recentBlbs.RecentSelected += tabRecentes_Selected;
            btnExibeContrato.Click += btnExibeContrato_Click;
            tabPreferences.Loaded += Preferences_Loaded;
            LabelControls();
            // The table's chart and report menus copied the open menus' items before the loop gave those their headers.
            btnGraficoTabela_Initialized(btnCriarGraficoTabela, EventArgs.Empty);
            btnRelatorioTabela_Initialized(btnCriarRelatorioTabela, EventArgs.Empty);
        }

        /// <summary>
        /// Each control without a header shows the text of its own name's resource. It runs again once the
        /// constructor has added the tabs that it builds after InitializeComponent.
        /// </summary>
        private void LabelControls()
        {
            foreach (FieldInfo field in typeof(MainWindow).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                object control = field.GetValue(this);
                // Each control takes its field's name, as x:Name gives it: PluginManager finds the tab and group box of a plug-in by it.
                if (control is FrameworkElement element && string.IsNullOrEmpty(element.Name) && !field.Name.StartsWith("<")) element.Name = field.Name;
                // The theme hides the controls that it lists by name (ThemeLoader.ItemVisibilityTheme).
                if (control is FrameworkElement themed && Themes.ThemeLoader.ItemVisibilityTheme.ContainsKey(field.Name)) themed.Visibility = Themes.ThemeLoader.ItemVisibilityTheme[field.Name];
                PropertyInfo header = control == null ? null : control.GetType().GetProperties().FirstOrDefault(p => p.Name == "Header" && p.CanWrite);
                if (header != null && header.GetValue(control) == null && (header.PropertyType == typeof(object) || header.PropertyType == typeof(string)))
                    header.SetValue(control, Utils.StringLocalizavel(field.Name));
            }
        }

        /// <summary>
        /// The plug-in tab lists the loaded plug-ins: each row's toggle, information and remove buttons carry the
        /// plug-in in the Tag that their handlers read.
        /// </summary>
        private ItemsControl PluginList()
        {
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var toggle = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
            toggle.SetBinding(ContentProperty, new Binding("Value.Button.Header"));
            toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("Value.IsEnabled") { Mode = BindingMode.OneWay });
            toggle.SetBinding(TagProperty, new Binding());
            // On a click, not on Checked: the state that the row shows when it is built enables nothing.
            toggle.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (((System.Windows.Controls.Primitives.ToggleButton)s).IsChecked == true) btnEnableDisablePlugin_Checked(s, e);
                else btnEnableDisablePlugin_Unchecked(s, e);
            }));
            row.AppendChild(toggle);
            foreach (var action in new Dictionary<string, RoutedEventHandler> { { "showPluginVersionInfo", showPluginVersionInfo_Click }, { "btnRemovePlugin", btnRemovePlugin_Click } })
            {
                var button = new FrameworkElementFactory(typeof(System.Windows.Controls.Button));
                button.SetValue(ContentProperty, Utils.StringLocalizavel(action.Key));
                button.SetBinding(TagProperty, new Binding());
                button.AddHandler(ButtonBase.ClickEvent, action.Value);
                row.AppendChild(button);
            }
            var list = new ItemsControl { ItemTemplate = new DataTemplate { VisualTree = row } };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SimplePlugins") { Source = Plugins.PluginManager.Default });
            return list;
        }

        /// <summary>The drop-down lists the profiles by name, each in a menu item whose DataContext is the profile, as its click handler reads it.</summary>
        private static void ProfileMenu(DropDownButton button, System.Collections.IEnumerable profiles)
        {
            button.ItemsSource = profiles;
        }

        private static RibbonGroupBox Group(params UIElement[] children)
        {
            return Put(new RibbonGroupBox(), children);
        }

        /// <summary>Adds the children to the parent's tabs, groups, items or panel, as its kind holds them.</summary>
        private static T Put<T>(T parent, params UIElement[] children) where T : UIElement
        {
            foreach (UIElement child in children)
            {
                if (parent is Ribbon ribbon)
                    ribbon.Tabs.Add((RibbonTabItem)child);
                else if (parent is RibbonTabItem tab)
                    tab.Groups.Add((RibbonGroupBox)child);
                else if (parent is ItemsControl items)
                    items.Items.Add(child);
                else if (parent is Grid grid)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    Grid.SetColumn(child, grid.Children.Count);
                    grid.Children.Add(child);
                }
                else if (parent is Panel panel)
                    panel.Children.Add(child);
                else if (parent is ContentControl content)
                    content.Content = child;
            }
            return parent;
        }
    }
}
