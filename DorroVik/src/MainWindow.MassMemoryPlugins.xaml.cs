#define CloseFileButtonIndependentForContent

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Fluent;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32;
using PnPAL;
using PnPAL.Protocol.Modbus;
using DorroVik.Core;
using DorroVik.Core.Plugins;
using DorroVik.Data;
using DorroVik.DataView;
using DorroVik.DataView.Charts;
using DorroVik.DataView.Reports;
using DorroVik.DataView.Tables;
using DorroVik.DefEquipamentos;
using DorroVik.Log;
using DorroVik.Log.Sockets;
using DorroVik.Log.Sockets.RecordControl;
using DorroVik.Param;
using DorroVik.Plugins;
using DorroVik.Properties;
using DorroVik.StatusServices;
using static DorroVik.StatusServices.ErrorCodes;
using Error = DorroVik.StatusServices.ErrorCodes.Error;
using Module = DorroVik.StatusServices.ErrorCodes.Modules;
using Operation = DorroVik.StatusServices.ErrorCodes.Operations;
using MenuItem = Fluent.MenuItem;
using Button = System.Windows.Controls.Button;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using AvalonDock;
using System.Windows.Markup;

#if DEBUG
#endif

namespace DorroVik
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        private List<MenuItem> PopulateTableSource(DropDownButton btn, RoutedEventHandler Handler)
        {
            List<MenuItem> bufferList = new List<MenuItem>();
            foreach (var item in btn.Items)
            {
                var c = item as MenuItem;
                if (c != null)
                {
                    if (c.Visibility == Visibility.Visible)
                    {
                        MenuItem newItem = (MenuItem)Utils.CloneObject(c);
                        newItem.Click -= Handler;
                        newItem.Click += Handler;
                        newItem.Name += "FromTable";
                        bufferList.Add(newItem);
                    }
                }
            }
            return bufferList;
        }

        private void SelectTab(RibbonContextualTabGroup group, RibbonTabItem tab, ActionTab action)
        {
            switch (action)
            {
                case ActionTab.Load:
                    if (MainGridContent != _avalonHandler)
                    {
                        SetMainGridContent(_avalonHandler);
                    }

                    if (_avalonHandler != null)
                    {
                        _avalonHandler.RefreshSlider(); 
                    }

                    if (_lastTab == null)
                    {
                        _lastTab = mainRibbon.SelectedTabItem;
                    }
                    tab.IsSelected = true;
                    group.Visibility = Visibility.Visible;
                    break;
                case ActionTab.Select:
                    if (_avalonHandler != null)
                    {
                        _avalonHandler.RefreshSlider();
                    }
                    tab.IsSelected = true;
                    group.Visibility = Visibility.Visible;
                    break;
                case ActionTab.Deselect:
                    tab.IsSelected = false;
                    group.Visibility = Visibility.Collapsed;
                    break;
                case ActionTab.Close:
                    if (_avalonHandler.TryDestroyingContainer())
                    {
                        ClearMainGrid();
                        group.Visibility = Visibility.Collapsed;
                        SelectAvailableTab(_lastTab);
                        _lastTab = null;
                    }
                    else
                    {
                        _avalonHandler.SetActiveContent(_avalonHandler.GetDocuments().First());
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        internal void SelectAvailableTab(RibbonTabItem tab)
        {
            if (tab.IsEnabled && tab.Visibility == Visibility.Visible)
            {
                mainRibbon.SelectedTabItem = tab;
                return;
            }

            if (tabDados.IsEnabled == true && tabDados.Visibility == Visibility.Visible)
            {
                mainRibbon.SelectedTabItem = tabDados;
                return;
            }

            foreach (var item in mainRibbon.Tabs)
            {
                if (item.IsEnabled == true && item.Visibility == Visibility.Visible)
                {
                    mainRibbon.SelectedTabItem = item;
                    return;
                }
            }
        }

        private void btnFecharAvalon_Click(object sender, RoutedEventArgs e)
        {
            var doc = _avalonHandler.GetActiveDocument();
            if (doc != null)
            {
                doc.Close();
                if (doc.Content is TableView)
                {
                    ((TableView)doc.Content).UnregisterAllEvents();
                    this.UnregisterViewTableEvents();
                }
                Utils.ClearStatus();
            }
            GC.Collect();
        }

        private void newItemChart_Click(object sender, RoutedEventArgs e)
        {
            ChartType chartType = (ChartType)(sender as MenuItem).CommandParameter;

            TableView tv = _avalonHandler.GetActiveDocument().Content as TableView;
            if (tv != null)
            {
                SuperBlob blob = tv.GetClonedDataSource();
                var type = Utils.dicReverseTableType[tv.CurrentType];
                blob.Select(type);

                OpenChart(blob, chartType, Utils.dicReverseTableType[tv.CurrentType]);
            }
        }

        private void newItemReport_Click(object sender, RoutedEventArgs e)
        {
            ReportType reportType = (ReportType)(sender as MenuItem).CommandParameter;
            TableView tv = _avalonHandler.GetActiveDocument().Content as TableView;
            if (tv != null)
            {
                SuperBlob blob = tv.GetClonedDataSource();
                var type = Utils.dicReverseTableType[tv.CurrentType];
                blob.Select(type);
                OpenReport(blob, reportType);
            }
        }

        public void PopulatePreferencesSource()
        {
            TableItemsSource = CreatePreferencesSource(btnOpenTable);
            ReportItemsSource = CreatePreferencesSource(btnOpenReport);
            ChartItemsSource = CreatePreferencesSource(btnOpenChart);
        }

        private List<PreferencesSource> CreatePreferencesSource(DropDownButton btnSource)
        {
            List<PreferencesSource> bufferList = new List<PreferencesSource>();
            bool prioritizeOpenDoc = false;
            foreach (var item in btnSource.Items)
            {
                var c = item as MenuItem;
                if (c != null)
                {
                    if (c.Visibility == Visibility.Visible)
                    {
                        prioritizeOpenDoc = c.CommandParameter != null ? prioritizeOpenDoc : true;
                        bufferList.Add(new PreferencesSource((string)c.Header, (Enum)c.CommandParameter));
                    }
                }
            }
            return bufferList;
        }

        // ==> Open our screen (memory read)

        private void btnLeituraMemoriaMassa_Click(object sender, RoutedEventArgs e)
        {
            if (ContextIsLocked)
            {
                return;
            }

            var cw = new ChooseEquipmentWindow(ConnectedEquipments.Where(x => !Utils.IsMemoryDisabled(x)).ToObservableCollection(),
                EquipmentCapability.Datalog,
                Utils.StringLocalizavel("INFO_MemoriaMassa"), Utils.StringLocalizavel("CHOOSEWINDOW_LogDownloadDesc"));
            cw.Owner = this;
            cw.ShowDialog();
            if (cw.ChosenEquipment == null)
            {
                return;
            }

            this.CurrentEquipment = cw.ChosenEquipment;
            LogRecordingLogic.Equipment = CurrentEquipment;

            if (ConnectedEquipments.Count > 1)
            {
                UpdateContextStatus(sender, CurrentEquipment);
            }

            ContextIsLocked = true;

            using (WaitCursor.InThisRegion)
            {
                StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Leitura de Memória de Massa Iniciada" };
                StatusHandler.Default.Status = new InfoStatus { Title = "INFO_MemoriaMassa", Description = "INFO_MemoriaMassa" };
                memoriaMassaGroup.Visibility = Visibility.Visible;
                RemoveFilhosExcetoRibbon(tabLeituraMemoriaMassa);

                BlocksAllTabsExcept(tabLeituraMemoriaMassa);

                _logUI = new LogUI(CurrentEquipment);

                Closing -= _logUI.Closing;
                Closing += _logUI.Closing;

                SetMainGridContent(new Grid());

                if (CurrentEquipment.socketLogRecording != null)
                {
                    try
                    {
                        LogRecordingLogic.SetMultiBinding(btnIniciarGravacao, "IsDownloading", "Status",
                            (CurrentEquipment.socketLogRecording as ILogRecording).Converter, _logUI.Logic);
                        LogRecordingLogic.SetMultiBinding(btnPausarGravacao, "IsDownloading", "Status",
                            (CurrentEquipment.socketLogRecording as ILogRecording).Converter, _logUI.Logic);
                        LogRecordingLogic.SetMultiBinding(btnPararGravacao, "IsDownloading", "Status",
                            (CurrentEquipment.socketLogRecording as ILogRecording).Converter, _logUI.Logic);
                        LogRecordingLogic.SetMultiBinding(btnFormatarMemoriaMassa, "IsDownloading", "Status",
                            (CurrentEquipment.socketLogRecording as ILogRecording).Converter, _logUI.Logic);
                        LogRecordingLogic.SetNameBinding(btnIniciarGravacao, "Status",
                            (CurrentEquipment.socketLogRecording as ILogRecording).NameConverter);

                        tabGravarMemoriaMassa.IsEnabled = true;
                    }
                    catch (Exception ex)
                    {
                        // This exception is expected if the device suddenly disconnects
                        TreatModbusException(ex);
                        return; // Do not update the button
                    }
                }

            }
        }
        // ==> Close our threaded form (memory read)

        private void btnFecharMemMassa_Click(object sender, RoutedEventArgs e)
        {
            if (_logUI != null && !_logUI.CheckDownloadingAndStop())
            {
                return;
            }

            StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Leitura de Memória de Massa Finalizada" };

            Utils.ClearStatus();



            using (WaitCursor.InThisRegion)
            {
                _logUI.Logic.Reset();
                this.CurrentEquipment.socketLogDownload = null;
                btnExibirInfoMem.IsChecked = false;
                _logUI = null;
                DesbloquearTabs();
                RemoveFilhosExcetoRibbon(tabDados);

                memoriaMassaGroup.Visibility = Visibility.Collapsed;
            }

            ContextIsLocked = false;
        }

        private void btnBaixarArea_Click(object sender, RoutedEventArgs e)
        {
            using (new StackedCursorOverride(false))
            {
                RemoveFilhosExcetoRibbon(tabLeituraMemoriaMassa);
                _logUI = new LogUI(CurrentEquipment);
                _logUI.InitializeUI();
                Closing -= _logUI.Closing;
                Closing += _logUI.Closing;
                _logUI.Logic.TaskbarProgressUpdated += (s, args) => Dispatcher.BeginInvoke(new Action(() =>
                {
                    taskbarInfo.ProgressState = args.ProgressPercentage > 0 ? System.Windows.Shell.TaskbarItemProgressState.Normal : System.Windows.Shell.TaskbarItemProgressState.None;
                    taskbarInfo.ProgressValue = args.ProgressPercentage / 100.0;
                }));
                SetMainGridContent(_logUI);
                LogLogic.SetBinding(btnBaixarArea, LogLogic.IsDownloadingPropertyPath, false, _logUI.Logic, true);
                LogLogic.SetBinding(btnAbrirUltimaArea, LogLogic.IsDownloadFinishedPropertyPath, true, _logUI.Logic, false);
            }
        }

        private void btnAbrirUltimaArea_Click(object sender, RoutedEventArgs e)
        {
            if (System.IO.File.Exists(_logUI.Logic.LastFile))
            {
                StatusHandler.Default.Status = new ActivityStatus { Title = "Abrir Última Área Clicked" };
                using (WaitCursor.InThisRegion)
                {

                    memoriaMassaGroup.Visibility = Visibility.Collapsed;
                    RemoveFilhosExcetoRibbon(null);
                    DesbloquearTabs();

                    try
                    {
                        SuperBlob blob = SuperBlob.ProtoOpen(_logUI.Logic.LastFile, true);
                        if (blob != null)
                        {
                            AbrirArquivoBlbComo(blob, false);
                        }
                    }
                    catch (IOException ex)
                    {
                        StatusHandler.Default.Status = new WarningStatus { Title = "EXCEPTION_HasOpen", Description = "HINT_HasOpen" };
                    }
                }
            }
            ContextIsLocked = false;
        }

        private void btnExibirInfoMem_Checked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Exibir Informações da Memória Clicked" };
            using (WaitCursor.InThisRegion)
            {
                if (_logUI != null)
                {
                    _logUI.Logic.IsMapVisible = true;
                }
            }
        }

        private void btnExibirInfoMem_Unchecked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Exibir Informações da Memória Unchecked" };
            using (WaitCursor.InThisRegion)
            {
                if (_logUI != null)
                {
                    _logUI.Logic.IsMapVisible = false;
                }
            }
        }

        private void btnExibirInfoMem_Click(object sender, RoutedEventArgs e)
        {
            using (WaitCursor.InThisRegion)
            {
                if (_logUI != null)
                {
                    _logUI.Logic.IsMapVisible = true;
                }
            }
        }

        private void btnIniciarGravacao_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Gravar Área : Iniciar" };
            LogRecordingLogic.Default.StartDownload(true);
        }

        private void btnPausarGravacao_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Gravar Área : Pausar" };
            using (new StackedCursorOverride(false))
            {
                LogRecordingLogic.Default.PauseDownload();
            }
        }

        private void btnPararGravacao_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Gravar Área : Parar" };
            using (new StackedCursorOverride(false))
            {
                LogRecordingLogic.Default.StopDownload();
            }
        }

        private void btnFormatarMemoriaMassa_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Gravar Área : Formatar" };

            if (MessageBox.Show(Utils.StringLocalizavel("MEMMASSA_ConfirmarFormatar"),
                    Utils.StringLocalizavel("WARNING_Aviso"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                using (new StackedCursorOverride(false))
                {
                    LogRecordingLogic.Default.FormatMemory(true);
                }
            }
        }

        private void tabLeituraMemoriaMassa_Unselected(object sender, RoutedEventArgs e)
        {
            if (_logUI == null || _logUI.CheckDownloadingAndStop())
            {
                btnAbrirUltimaArea.Visibility = Visibility.Collapsed;
                ContextIsLocked = false;
            }
            else
            {
                this.cancelTabLeituraMemMassaChange = true;
            }
        }

        private void TreatModbusException(Exception ex)
        {
            if (ex is PnPAL.PnPALException || ex is System.TimeoutException || ex is System.InvalidCastException)
            {
                // This exception is expected if the device suddenly disconnects
                Error code = (ex is ModbusException) ? Error.UnexpectedDisconnectModbus : Error.CommunicationTimeout;

                StatusHandler.Default.Status = new ErrorStatus
                {
                    Title = "ERROR_ModbusException",
                    Description = "ERROR_ModbusException_Desc",
                    Severity = ErrorStatus.ErrorSeverity.Expected,
                    InnerException = ex,
                    ErrorCode = ErrorStatus.GetErrorCode(Module.Log, Operation.LogRecording, code,
                        ErrorStatus.ErrorSeverity.Expected)
                };
            }
            else
            {
                throw ex;
            }
        }

        private void tabGravarMemoriaMassa_Selected(object sender, RoutedEventArgs e)
        {
            if (cancelTabLeituraMemMassaChange == true)
            {
                tabLeituraMemoriaMassa.IsSelected = true;
                tabGravarMemoriaMassa.IsSelected = false;
                cancelTabLeituraMemMassaChange = false;
                e.Handled = true;
                return;
            }

            if (ContextIsLocked == false)
            { // whenever it's coming from another tab...
                ContextIsLocked = true;

                RemoveFilhosExcetoRibbon();

                SetMainGridContent(new Grid());

                try
                {
                    if (CurrentEquipment != null)
                    {
                        if ((CurrentEquipment.socketLogRecording is M500LogRecording) && _logUI.Logic.IsDownloading == false)
                        {
                            CurrentEquipment.Registers["LOG_STATUS"].Invalidate();
                            int log_status = CurrentEquipment.Registers["LOG_STATUS"].Value.Value;
                            if (!dicTitleM500.ContainsKey(log_status) || !dicDescM500.ContainsKey(log_status))
                            {
                                StatusHandler.Default.Status = new ErrorStatus
                                {
                                    Title = "ERROR_Memory",
                                    Description = "MENSAGEM_MemoryError",
                                    Severity = ErrorStatus.ErrorSeverity.Expected,
                                    InnerException = null,
                                    ErrorCode = ErrorStatus.GetErrorCode(Module.Log, Operation.ReadFromEquip, Error.MemoryError,
                                        ErrorStatus.ErrorSeverity.Expected)
                                };
                            }
                        }
                        else if (_logUI.Logic._logHandler != null && _logUI.Logic._logHandler.IsDownloading)
                        {
                            _logUI.Logic._logHandler.CancelDownload();
                        }
                        else if (CurrentEquipment.socketLogRecording is P600LogRecording)
                        {
                            CurrentEquipment.Registers["LOG_STATUS"].Invalidate();
                            CurrentEquipment.Protocol.LoadRegister(CurrentEquipment.Registers["LOG_STATUS"]);
                            int log_status = ((CurrentEquipment.Registers["LOG_STATUS"] as PnPAL.Register.RegVELLENOLegacy).Response)[4];
                            (CurrentEquipment.socketLogRecording as ILogRecording).Status = log_status;

                            if (!dicTitleP600.ContainsKey(log_status) || !dicDescP600.ContainsKey(log_status))
                            {
                                StatusHandler.Default.Status = new ErrorStatus
                                {
                                    Title = "ERROR_Memory",
                                    Description = "MENSAGEM_MemoryError",
                                    Severity = ErrorStatus.ErrorSeverity.Expected,
                                    InnerException = null,
                                    ErrorCode = ErrorStatus.GetErrorCode(Module.Log, Operation.ReadFromEquip, Error.MemoryError,
                                        ErrorStatus.ErrorSeverity.Expected)
                                }; // Dizer que a memoria do equipamento não pode ser lida
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex is System.TimeoutException || ex is PnPAL.PnPALException)
                    {
                        ErrorStatus error = new ErrorStatus()
                        {
                            ErrorCode =
                            ErrorStatus.GetErrorCode(Module.Log, Operation.ReadFromEquip, Error.CommunicationTimeout,
                            ErrorStatus.ErrorSeverity.Expected),
                        };
                        Utils.ShowErrorModbus(ex, error);
                    }
                }
            }
        }
        // ==> PLUGINS 

        // Habilitar (licenciar e ativar) plugin
        private void btnEnableDisablePlugin_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var data = (sender as ToggleButton).Tag as Lazy<IPlugin, IDictionary<string, object>>;
                using (new StackedCursorOverride(false))
                {
                    data.Value.IsEnabled = true;
                    PluginManager.Default.Start(mainRibbon);
                    data.Value.Button.IsEnabled = true;
                    staPluginModifications.Visibility = Visibility.Visible;
                    mainTabEquipamento.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                (sender as ToggleButton).IsChecked = false;
                if (ex is InvalidDataException)
                {
                    MessageBox.Show(Utils.StringLocalizavel("PLUGIN_ErroValidacaoNaoHaLicenca"), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (ex is TimeoutException)
                {
                    MessageBox.Show(Utils.StringLocalizavel("PLUGIN_NaoFoiPossivelConectarAoServidorVerifiqueProxy"), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (ex is UnauthorizedAccessException)
                {
                    MessageBox.Show(Utils.StringLocalizavel("LICENCA_EhPrecisoTerPermissaoAdmin"), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(Utils.StringLocalizavel("PLUGIN_ErroValidacao"), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnEnableDisablePlugin_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        // Janela de informação de plugin (versão e se está habilitado ou não)
        private void showPluginVersionInfo_Click(object sender, RoutedEventArgs e)
        {
            var data = (sender as Button).Tag as Lazy<IPlugin, IDictionary<string, object>>;
            PluginInformationWindow pluginInfoWindow = new PluginInformationWindow(data)
            {
                Owner = Application.Current.MainWindow
            };
            pluginInfoWindow.ShowDialog();
        }

        // Remoção de Plugin (sempre à prova de pirata)
        private void btnRemovePlugin_Click(object sender, RoutedEventArgs e)
        {
            if (!Validation.IsUserAdmin())
            {
                MessageBox.Show(Utils.StringLocalizavel("LICENCA_EhPrecisoTerPermissaoAdmin"), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (MessageBox.Show(string.Format("{0} {1}?", Utils.StringLocalizavel("PLUGIN_DesejaRemoverPlugin"), ((sender as Button).Tag as Lazy<IPlugin, IDictionary<string, object>>).Value.Button.Header), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var data = (sender as Button).Tag as Lazy<IPlugin, IDictionary<string, object>>;
                bool unregisterOnline = false;
                try
                {
                    if (Services.Connect())
                    {
                        var client = new LicenseSvc.LicenseSvcClient(Services.CreateWsHttpBinding(65536),
                           Services.CreateEndpointAddress(Services.LicenseSvcAddress, true, "svc"));
                        Services.SetCredentialsValidation(client);
                        unregisterOnline = client.ReleasePluginLicense(data.Value.ID, Validation.RetrieveFromRegistryKey(RegistryKeyType.VK));
                    }
                }
                // remover uma licença de plugin à prova de pirata é uma ação que independe de ter ou não conexão com a internet
                // ou seja, se ele não conseguir resetar a licença online, ele vai resetar a licença tradicionalmente
                catch { }
                finally
                {
                    if (unregisterOnline)
                    {

                        // liberando a licença no arquivo
                        Validation.ReleasePluginLicense(data);

                        staPluginModifications.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        var unregisterWindow = new UnregisterPluginWindow(data)
                        {
                            Owner = this,
                        };
                        unregisterWindow.ShowDialog();

                        if (unregisterWindow.Unregistered)
                        {
                            // liberando a licença no arquivo
                            Validation.ReleasePluginLicense(data);

                            staPluginModifications.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            MessageBox.Show(Utils.StringLocalizavel("ERROR_PluginRemovido"));
                        }
                    }
                }
            }
        }

        private void btnRedeemPluginCode_Click(object sender, RoutedEventArgs e)
        {
            if (!Validation.IsUserAdmin())
            {
                MessageBox.Show(Utils.StringLocalizavel("LICENCA_EhPrecisoTerPermissaoAdmin"), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var code = txtPluginRedeemCode.Text;

            var xmlCrypto = new IMS.Crypto.XMLCrypto(Utils.ImageConverterData());

            try
            {
                var s = xmlCrypto.DecData(code);

                var i = s.Split(new char[] { ';' });

                if (i[1] == Validation.RetrieveFromRegistryKey(RegistryKeyType.VK))
                {
                    var plugID = int.Parse(i[0]);

                    bool foundPlug = false;
                    foreach (var plugin in PluginManager.Default.SimplePlugins)
                    {
                        if (plugin.Value.ID == plugID)
                        {
                            //se o plugin ja estiver licenciado, a gente cai fora disso
                            if (!Validation.ValidatePlugin(plugin) && string.IsNullOrEmpty(Validation.RetrieveFromRegistryKey(RegistryKeyType.KeyName, DorroVik.Validation.GetMd5Hash(code))))
                            {
                                Validation.WriteToRegistryKey(RegistryKeyType.KeyName, "0x01",
                                    DorroVik.Validation.GetMd5Hash(code));

                                Validation.WriteToRegistryKey(RegistryKeyType.KeyName, code,
                                    DorroVik.Validation.GetMd5Hash(plugin.Metadata["Name"] as string));

                                PluginManager.Default.Start(mainRibbon);
                                plugin.Value.IsEnabled = true;
                                plugin.Value.Button.IsEnabled = true;

                                staPluginRedeemCodeModifications.Visibility = Visibility.Visible;
                                foundPlug = true;
                                txtPluginRedeemCode.Text = string.Empty;

                                MessageBox.Show($"{Utils.StringLocalizavel("LICENSE_PluginAtivado")}: {plugin.Value.Button.Header}", Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Information);

                                break;
                            }
                        }
                    }
                    if (!foundPlug)
                    {
                        MessageBox.Show(Utils.StringLocalizavel("LICENSE_CodigoAtivacaoPluginInseridoInvalido"));
                    }
                }
            }
            catch
            {
                MessageBox.Show(Utils.StringLocalizavel("LICENSE_CodigoAtivacaoPluginInseridoInvalido"));
            }
        }
        #region AvailableOfflineParameterProfiles

        private string _canGenerateOfflineParam = "Collapsed";
        public string CanGenerateOfflineParam
		{
			get { return "Collapsed"; }
			set { _canGenerateOfflineParam = value; }
		}

		private bool _hasAvailableOfflineParameterProfiles = false;
		[Obfuscation(Feature = "renaming")]
		public bool HasAvailableOfflineParameterProfiles
		{
			get { return _hasAvailableOfflineParameterProfiles; }
			set
			{
				_hasAvailableOfflineParameterProfiles = value;
				this.OnPropertyChanged("HasAvailableOfflineParameterProfiles");
			}
		}

		#endregion
    }
}
