/*
 * Controls which ribbon tabs and buttons are usable, what fills the main content area, and the
 * actions behind the alarm, firmware, address, file-opening and backstage buttons and the keyboard
 * commands. Tab locking disables every ribbon tab outside a given list, along with the backstage,
 * and records this in tabsBloqued. The main area is either the welcome screen or one view set
 * through SetMainGridContent. The alarm handlers share the alm field and CurrentEquipment:
 * btnAlarmes_Click must build alm before the other alarm buttons can run, and closing the alarm
 * editor reverses what opening it set up. Most keyboard commands forward to the matching button
 * handler.
 */
using DorroVik;
using DorroVik.Alarm;
using DorroVik.Backstage;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.Data;
using DorroVik.DefEquipamentos;
using DorroVik.Firmware;
using DorroVik.Param;
using DorroVik.Param;
using DorroVik.Plugins;
using DorroVik.Projects;
using DorroVik.Projects.Networks;
using DorroVik.Properties;
using DorroVik.StatusServices;
using DorroVik.Themes;
using EquipmentCore;
using DorroVik.Param;
using System;
using System.Windows.Threading;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Xps.Packaging;
using System.Xml.Serialization;
using Fluent;
using Microsoft.Win32;

namespace DorroVik
{
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region active/disable items on ribbon

        // Bloqueia todas as abas, exceto as que estão na Lista
        private void BlocksAllTabsExcept(params RibbonTabItem[] activeTabs)
        {
            // Wraps the params array in a list so both overloads share one locking routine.
            List<RibbonTabItem> activeTabList = new List<RibbonTabItem>();
            activeTabList.AddRange(activeTabs);
            BlocksAllTabsExcept(activeTabList);
            tabsBloqued = true;
        }

        /// <summary>
        /// Walks every ribbon tab: tabs outside the list are disabled along with their group, and
        /// listed tabs are enabled. A listed tab's group is not touched here, so a group disabled
        /// by an earlier call stays disabled. An empty list disables every tab.
        /// </summary>
        internal void BlocksAllTabsExcept(List<RibbonTabItem> activeTabList)
        {
            foreach (RibbonTabItem tab in mainRibbon.Tabs)
            {
                if ((!activeTabList.Contains(tab)))
                {
                    tab.IsEnabled = false;
                    if (tab.Group != null)
                    {
                        tab.Group.IsEnabled = false;
                    }
                }
                else
                {
                    tab.IsEnabled = true;
                }
            }
            // The backstage is disabled together with the tabs, so file actions cannot be reached
            // while the ribbon is locked.
            ribbonBackstage.IsEnabled = false;
            tabsBloqued = true;
        }

        /// <summary>
        /// Unlocks the given tabs plus the three data tabs (operation tables, charts, report
        /// options). The caller's list is extended in place, so it holds those three tabs after the
        /// call.
        /// </summary>
        internal void BlocksAllTabsExceptDataTabs(List<RibbonTabItem> activeTabList)
        {
            RibbonTabItem[] otherTabs = new RibbonTabItem[] { tabTabelasOperacoes, tabGraficos, tabRelatorioOpcoes };
            activeTabList.AddRange(otherTabs);
            BlocksAllTabsExcept(activeTabList);
        }

        [global::System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        private void BloquearTodasAbas()
        {
        }

        [global::System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        private void DesbloquearTudo()
        {
        }
        #endregion

        public void RemoveFilhosExcetoRibbon(RibbonTabItem TabDestino = null)
        {

            // Delegates with the same target tab, so both names have identical behaviour.
            RemoveFilhosExcetoRibbonEParametrizacao(TabDestino);
        }

        public void RemoveFilhosExcetoRibbonEParametrizacao(RibbonTabItem TabDestino = null)
        {
            // The docking container is torn down first, then the main area goes back to the
            // welcome screen, and only then is the target tab selected, if one was given.
            _avalonHandler.TryDestroyingContainer();
            ClearMainGrid();

            if (TabDestino != null)
            {
                mainRibbon.SelectedTabItem = TabDestino;
            }
        }

        /// <summary>
        /// Hands the main area back to the welcome screen and makes it visible again, undoing the
        /// hiding that SetMainGridContent does when another view replaces it.
        /// </summary>
        private void ClearMainGrid()
        {
            MainGridContent = null;
            MainGridContent = WelcomeScreen;
            WelcomeScreen.Visibility = Visibility.Visible;
        }

        internal void SetMainGridContent(UIElement grid)
        {
            // The welcome screen is hidden only when it is the content being replaced; a view
            // replacing another view leaves its visibility alone.
            if (MainGridContent == WelcomeScreen)
            {
                WelcomeScreen.Visibility = Visibility.Hidden;
            }

            MainGridContent = grid;
        }

        /// <summary>
        /// ORs the capability over every meter without stopping early, so it is true when at least
        /// one meter has it. An empty collection returns false.
        /// </summary>
        private bool HasCapability(ObservableCollection<Meter> equips, EquipmentCapability capability)
        {
            
            bool hasCapability = false;

            foreach (Meter equip in equips)
            {
                hasCapability |= equip.HasCapability(capability);
            }

            return hasCapability;
        }

        public void HabilitarBotoesGuiaEquipamento()
        {
            // A null ConnectedEquipments is treated as an empty collection, so every capability
            // check below returns false and the buttons are disabled.
            ObservableCollection<Meter> equips = new ObservableCollection<Meter>();
            if (ConnectedEquipments != null)
            {
                equips = ConnectedEquipments;
            }

            btnHoroSazonalDownload.IsEnabled = HasCapability(equips, EquipmentCapability.TimeOfUse);
            btnHoroSazonal.IsEnabled = HasCapability(equips, EquipmentCapability.TimeOfUse);
            btnClosure.IsEnabled = HasCapability(equips, EquipmentCapability.SelfRead);
            btnEventos.IsEnabled = HasCapability(equips, EquipmentCapability.Events);

            #region Botoes rapidos
            // In a quick project, Resets must be present. Otherwise the pro theme enables the
            // button even when no meter reports Resets.
            if (DorroVik.Properties.Settings.Default.IsQuickProject)
            {
                btnZeramentos.IsEnabled = HasCapability(equips, EquipmentCapability.Resets);
            }
            else
            {
                btnZeramentos.IsEnabled = ThemeLoader.IsProTheme || HasCapability(equips, EquipmentCapability.Resets);
            }
            #endregion

            btnAlarmes.IsEnabled = HasCapability(equips, EquipmentCapability.Alarms);
            btnAcionamentos.IsEnabled = HasCapability(equips, EquipmentCapability.Relays);
            btnAutomation.IsEnabled = HasCapability(equips, EquipmentCapability.Automation);
            // The two conditions are checked over the whole collection separately. For example,
            // meter A with Datalog but with its memory disabled, plus meter B without Datalog and
            // with memory not disabled, still enables the button.
            btnLeituraMemoriaMassa.IsEnabled = HasCapability(equips, EquipmentCapability.Datalog) && equips.FirstOrDefault(x => !Utils.IsMemoryDisabled(x)) != null;
            btnInstantanea.IsEnabled = HasCapability(equips, EquipmentCapability.Online);
            btnParametrizacaoPro.IsEnabled = HasCapability(equips, EquipmentCapability.Parameters);

            //Plugins habilitam ou desabilitam botões de acordo com a necessidade deles.
            PluginManager.Default.EnableButtons(CurrentEquipment != null);

            // With no meters at all, the equipment status display is also cleared.
            if (equips.Count == 0)
            {
                Utils.ClearEquipStatus();
            }
        }

        #region region avalon handler events

        /// <summary>
        /// Unlike the other alarm handlers, this one sets the wait cursor through a disposable
        /// override. The using block restores the cursor even if the error display throws.
        /// </summary>
        private void btnNovoAlarme_Click(object sender, RoutedEventArgs e)
        {

            StatusHandler.Default.Status = new ActivityStatus { Title = "Criar Novo Alarme Clicked" };

            using (var cursorOverride = new StackedCursorOverride(false))
            {
                try
                {
                    alm.CriarNovoAlarme();
                }
                catch (Exception exc)
                {
                    alm.ShowErrorRead(exc);
                }
            }
        }

        /// <summary>
        /// Errors are caught and shown, so the arrow cursor is always restored afterwards.
        /// </summary>
        private void btnApagarAlarme_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Apagar Alarmes Selecionados Clicked" };
            Utils.SetCursor(Utils.Ponteiro.Wait);

            try
            {
                alm.ApagarAlarmesSelecionados();
            }
            catch (Exception exc)
            {
                alm.ShowErrorRead(exc);
            }

            Utils.SetCursor(Utils.Ponteiro.Arrow);
        }

        private void btnSalvarAlarmes_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Salvar Todos Alarmes Clicked" };
            Utils.SetCursor(Utils.Ponteiro.Wait);
            // The busy status replaces the activity status logged just before it.
            StatusHandler.Default.Status = new BusyStatus { Title = (LocalizedString)"MENSAGEM_Salvando", Description = (LocalizedString)"MENSAGEM_Salvando" };

            try
            {
                // Alarms are saved before the tolerance is applied. A failed save skips the
                // tolerance step, because the exception jumps to the catch.
                alm.SalvarTodosOsAlarmes();

                int parsedValue;
                // The tolerance is sent only when the text parses as an integer: "5" calls
                // SetarTolerancia(5), while "abc" or an empty box leaves the tolerance unchanged,
                // with no error shown.
                if (int.TryParse(txtTolerancia.Text, out parsedValue))
                    alm.SetarTolerancia(parsedValue);

            }
            catch (Exception exc)
            {
                alm.ShowErrorRead(exc);
            }

            Utils.SetCursor(Utils.Ponteiro.Arrow);
        }

        /// <summary>
        /// Both toggle handlers act on the global enable state of the alarm object that
        /// btnAlarmes_Click creates.
        /// </summary>
        private void btnAlarmesGlobal_Checked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Habilitar Alarmes Checked" };

            try
            {
                alm.AlarmObject.HabilitarAlarmes();
            }
            catch (Exception exc)
            {
                alm.ShowErrorRead(exc);
            }
        }

        private void btnAlarmesGlobal_Unchecked(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Habilitar Alarmes Unchecked" };

            try
            {
                alm.AlarmObject.DesabilitarAlarmes();
            }
            catch (Exception exc)
            {
                alm.ShowErrorRead(exc);
            }
        }

        private void btnAtualizarTelaAlarmes_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atualizar Tela de Alarmes Clicked" };
            Utils.SetCursor(Utils.Ponteiro.Wait);

            try
            {
                // Rebuilds the alarm grid from scratch and replaces the current main content with
                // it.
                CreateGrid();
            }
            catch (Exception exc)
            {
                alm.ShowErrorRead(exc);
            }

            Utils.SetCursor(Utils.Ponteiro.Arrow);
        }

        /// <summary>
        /// Undoes what btnAlarmes_Click set up: drops the alarm socket, hides the alarm ribbon
        /// group, returns to the programming tab with the welcome screen, and unlocks the tabs.
        /// </summary>
        private void btnFecharEdicaoAlarmes_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Alarmes Foi Finalizada" };

            Utils.ClearStatus();
            CurrentEquipment.socketAlarms = null;
            alarmRibbonGroup.Visibility = Visibility.Hidden;
            RemoveFilhosExcetoRibbon(tabProgramacao);
            DesbloquearTabs();
        }
        private void btnAlarmes_Click(object sender, RoutedEventArgs e)
        {
            // Only meters with the Alarms capability are offered. Closing the chooser without a
            // choice returns before any state changes.
            ChooseEquipmentWindow win = new ChooseEquipmentWindow(ConnectedEquipments, EquipmentCapability.Alarms, Utils.StringLocalizavel("ALARME_Alarmes"), Utils.StringLocalizavel("CHOOSEWINDOW_AlarmsDesc"));
            win.Owner = this;
            win.ShowDialog();
            if (win.ChosenEquipment == null)
                return;

            CurrentEquipment = win.ChosenEquipment;

            // The context status is updated only when more than one meter is connected, since with
            // one meter there is nothing to tell apart.
            if (ConnectedEquipments.Count > 1)
                UpdateContextStatus(sender, CurrentEquipment);

            StatusHandler.Default.Status = new ActivityStatus { Title = "Janela de Alarmes Foi Inicializada" };

            // Only the M200 and M500 families get an alarm socket. Every other family has its
            // socket cleared, so no stale socket from an earlier session remains.
            switch (CurrentEquipment.EquipFamily)
            {
                case EquipmentUtils.M200:
                case EquipmentUtils.M500:
                    CurrentEquipment.socketAlarms = new AlarmesM500();
                    break;
                default:
                    CurrentEquipment.socketAlarms = null;
                    break;
            }

            try
            {
                // The alarm UI must exist before CreateGrid, which reads the alm field.
                alm = new AlarmeUI(CurrentEquipment);
                Utils.SetCursor(Utils.Ponteiro.Wait);
                CreateGrid();
                Utils.SetCursor(Utils.Ponteiro.Arrow);

                alarmRibbonGroup.Visibility = Visibility.Visible;
                mainRibbon.SelectedTabItem = tabAlarmes;
                // Locks every tab except the alarm tab until btnFecharEdicaoAlarmes_Click unlocks
                // them.
                BlocksAllTabsExcept(tabAlarmes);
                // The tolerance box and the global toggle are filled from the meter's current
                // values. Setting IsChecked can raise the Checked or Unchecked handlers above.
                txtTolerancia.Text = string.Format("{0}", alm.AlarmObject.GetTolerancia().ToString());
                btnAlarmesGlobal.IsChecked = alm.AlarmObject.AreAlarmsEnabled();
                StatusHandler.Default.Status = new InfoStatus { Title = (LocalizedString)"INFO_Alarmes", Description = (LocalizedString)"INFO_AlarmesOpen" };
            }
            catch (Exception exc)
            {
                // The cursor is reset here as well, because an exception thrown between setting
                // the wait cursor and the arrow cursor would otherwise leave the wait cursor
                // showing.
                ClearContextStatus();
                alm.ShowErrorRead(exc);
                Utils.SetCursor(Utils.Ponteiro.Arrow);
            }
        }

        /// <summary>
        /// Requires alm to be set. The grid built by LoadAlarms becomes the main content.
        /// </summary>
        private void CreateGrid()
        {
            Grid gridAlm = this.alm.LoadAlarms();
            SetMainGridContent(gridAlm);
        }

        #endregion

        #region commands handler events

        /// <summary>
        /// The can-execute handlers decide only after validation has happened. Before that the
        /// event is left unhandled, so CanExecute keeps its default of false and routing continues.
        /// </summary>
        private void Tabela_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void Tabela_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atalho de teclado 'Abrir Tabela' Foi Executado" };
            // While the context is locked, the shortcut does nothing and the event stays
            // unhandled.
            if (!ContextIsLocked)
            {
                btnOpenTable_Click(sender, e);
                e.Handled = true;
            }
        }

        private void Memoria_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                // The shortcut follows the button state that HabilitarBotoesGuiaEquipamento
                // computed from capabilities and memory state.
                if (btnLeituraMemoriaMassa.IsEnabled)
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }
        }

        private void Memoria_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atalho de teclado 'Abrir Memória de Massa' Foi Executado" };
            if (!ContextIsLocked)
            {
                btnLeituraMemoriaMassa_Click(sender, e);
                e.Handled = true;
            }
        }

        private void ListaEquip_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                // The command is available only while a project is open.
                e.CanExecute = CurrentProject != null;
                e.Handled = true;
            }
        }

        private void ListaEquip_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atalho de teclado 'Abrir Lista de Equipamento' Foi Executado" };
            if (!ContextIsLocked)
            {
                listEquipmentButton_Click(sender, e);
                e.Handled = true;
            }
        }

        private void Preferencias_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void Preferencias_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atalho de teclado 'Preferências de Software' Foi Executado" };
            if (!ContextIsLocked)
            {
                btnPreferencias_Click(sender, e);
                e.Handled = true;
            }
        }

        private void Relatorio_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike most shortcuts, this one logs no activity status and defers the logging to the
        /// button handler.
        /// </summary>
        private void Relatorio_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!ContextIsLocked)
            {
                btnAbrirRelatorio_Click(sender, e);
                e.Handled = true;
            }
        }

        private void Grafico_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void Grafico_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!ContextIsLocked)
            {
                btnAbrirGrafico_Click(sender, e);
                e.Handled = true;
            }
        }

        private void AbrirBLB_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void AbrirBLB_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!ContextIsLocked)
            {
                btnAbrirBlbPadrao_Click(sender, e);
                e.Handled = true;
            }
        }

        private void Parametrizacao_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                // When the button is disabled, the event is still marked handled with CanExecute
                // left false, which stops routing at this handler.
                if (btnParametrizacaoPro.IsEnabled)
                { e.CanExecute = true; }
                e.Handled = true;
            }
        }

        private void Parametrizacao_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atalho de teclado 'Abrir Parametrização' Foi Executado" };
            if (!ContextIsLocked)
            {
                // Clears the main area and selects the programming tab before opening
                // parametrisation.
                RemoveFilhosExcetoRibbon(tabProgramacao);
                btnParametrizacaoPro_Click(sender, e);
            }
            // Marked handled even when the context is locked, unlike the other Executed handlers.
            e.Handled = true;
        }

        private void Instantanea_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                if (btnInstantanea.IsEnabled)
                { e.CanExecute = true; }
                e.Handled = true;
            }
        }

        private void Instantanea_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atalho de teclado 'Abrir Leitura Instantanea' Foi Executado" };
            if (!ContextIsLocked)
            {
                btnInstantaneaPro_Click(sender, e);
                e.Handled = true;
            }
        }

        private void ListaRedesS_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                e.CanExecute = CurrentProject != null;
                e.Handled = true;
            }
        }

        private void ListaRedesS_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atalho de teclado 'Abrir Lista de Redes' Foi Executado" };
            if (!ContextIsLocked)
            {
                btnListaRedesSerial_Click(sender, e);
                e.Handled = true;
            }
        }

        private void Quit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (HasValidated)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shuts down without checking ContextIsLocked and without using its arguments, which is
        /// why btnFecharAplicacao_Click can pass null for the event args.
        /// </summary>
        private void Quit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Atalho de teclado 'Fechar PowerManager Desktop' Foi Executado" };
            Application.Current.Shutdown();
        }

        #endregion

        #region función converter

        private void btnConvertPQExpToBlb_Click(object sender, RoutedEventArgs e)
        {
            // The backstage is closed before the modal wizard opens, so the wizard appears over
            // the normal window.
            ribbonBackstage.IsOpen = false;
            PQExportWizardWindow blbWiz = new PQExportWizardWindow();
            blbWiz.Owner = this;
            blbWiz.ShowDialog();
        }

        private void btnConvertImsToBlb_Click(object sender, RoutedEventArgs e)
        {
            ribbonBackstage.IsOpen = false;
            ConversionWizardWindow wiz = new ConversionWizardWindow();
            wiz.Owner = this;
            wiz.ShowDialog();
        }
        #endregion

        #region after user open xml ufu toas
        private void btnAbrirXmlUfu_Click(object sender, RoutedEventArgs e)
        {
            ribbonBackstage.IsOpen = false;
            XmlImporterWindow xiw = new XmlImporterWindow();

            // The handler is subscribed before the modal dialog opens, so a file chosen while the
            // dialog is showing reaches OpenUFUXml through Xiw_FileOpenerChanged.
            xiw.FileOpenerChanged += Xiw_FileOpenerChanged;
            xiw.ShowDialog();
        }


        #endregion


        /// <summary>
        /// Passes the file type, connection type and udin value unchanged to OpenUFUXml.
        /// </summary>
        private void Xiw_FileOpenerChanged(XMLFileType fileType, DataView.Reports.ConnectionType connectionType, float udin)
        {
            OpenUFUXml(fileType, connectionType, udin);
        }

        private void tabAvalon_Selected(object sender, RoutedEventArgs e)
        {
            // The docking view is set only when it is not already the content, which avoids a
            // redundant swap each time the tab is reselected.
            if (MainGridContent != _avalonHandler)
            {
                SetMainGridContent(_avalonHandler);
            }
        }

        private void ribbonBackstage_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only on the first load: it selects the first enabled backstage tab, so later
            // loads keep whatever tab the user last chose.
            if (!_backstageLoaded)
            {
                _backstageLoaded = true;

                foreach (var item in ribbonBackstageControl.Items)
                {
                    // Every backstage item is read as a BackstageTabItem.
                    var btItem = item as BackstageTabItem;

                    if (btItem.IsEnabled)
                    {
                        btItem.IsSelected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Invoca as soluções na thread de orientação da Display;
        /// passa os parâmetros de endereço e bool de atualização de endereço;
        /// retorna o equipamento ancorado "CurrentEquipment".
        /// </summary>
        private Meter updateEquipmentAddress(object address, bool setAddress)
        {
            // Marshals the identification work to the UI dispatcher at Send priority and then
            // waits until the operation completes, so the caller blocks until a meter or null is
            // returned.
            DispatcherOperation op = Application.Current.Dispatcher.BeginInvoke(new Func<object, bool, Meter>(delegate (object a, bool setAdd)
            {
                try
                {
                    // Fixed serial value passed to the address-change call together with the
                    // requested address.
                    int serialDefault = 1234567;
                    NetworkData net = ConnManager.quickConnView.GetNetworkData();

                    // When setAdd is true, a new address is first written through Modbus, with
                    // word swap and long addressing, and there is a pause of 125 ms before the
                    // meter is identified.
                    if (setAdd)
                    {
                        EquipmentIdentification.SetNewAddressFromSerialNumber(net, serialDefault, int.Parse(a.ToString()), NEW_ADDRESS_TYPE.IMS, false, PnPAL.Protocol.Modbus.SwapMode.Word, PnPAL.Protocol.Modbus.AddressingMode.Long);
                        Thread.Sleep(125);
                    }

                    // Identification runs with or without the address change. A null result leaves
                    // the connection unchanged, and the currently held CurrentEquipment is still
                    // returned.
                    EquipmentData meterData = ConnectionUtils.IdentifyEquipment(net, a, false);

                    if (meterData != null)
                    {
                        ConnectToCurrentEquipment(meterData);
                    }
                }
                catch
                {
                    // Any failure, including an address that does not parse as an integer, makes
                    // the delegate return null rather than throw.
                    return null;
                }

                return CurrentEquipment;
            }), DispatcherPriority.Send, address, setAddress);

            while (op.Wait() != DispatcherOperationStatus.Completed) { };

            // The dispatcher result is the delegate's return value: the current meter, or null
            // after a failure.
            return (Meter)op.Result;
        }

        private void btnAtualizarFirmware_Click(object sender, RoutedEventArgs e)
        {
            bool hasCurEquipment = CurrentEquipment != null;

            ChooseEquipmentWindow chosenEquip = new ChooseEquipmentWindow(ConnectedEquipments, EquipmentCapability.Upgrade,
                Utils.StringLocalizavel("EQUIPAMENTO_AtualizarFirmware"), Utils.StringLocalizavel("CHOOSEWINDOW_UpdateFirmwareDesc")) { ShowNoEquipment = true };
            chosenEquip.Owner = this;
            // A true or null dialog result continues, and only false cancels. When the user
            // continues without choosing a meter, the update runs without equipment.
            if (chosenEquip.ShowDialog().GetValueOrDefault(true))
            {
                if (chosenEquip.ChosenEquipment != null)
                {
                    CurrentEquipment = chosenEquip.ChosenEquipment;
                }
                else
                {
                    hasCurEquipment = false;
                }
            }
            else
            {
                // usuário cancelou
                return;
            }

            // A pending upgrade takes priority: the window runs in restore mode, with the current
            // meter if one was chosen, and the meter is disconnected afterwards.
            if (FirmwareUpgrader.HasPendingUpgrade())
            {
                LocalFirmwareUpgradeWindow localFirmwareWnd = new LocalFirmwareUpgradeWindow(
                        hasCurEquipment ? CurrentEquipment : null, FirmwareUpgradeMode.Restoring);
                // The window gets updateEquipmentAddress as its callback so it can re-address and
                // reconnect the meter during the upgrade.
                localFirmwareWnd.ConnectToEquipmentHandler = updateEquipmentAddress;
                localFirmwareWnd.Owner = Application.Current.MainWindow;
                localFirmwareWnd.ShowDialog();
                AttemptToDisconnectCurrentEquipment();
            }
            else if (hasCurEquipment)
            {
                Utils.ClearStatus();
                LocalFirmwareUpgradeWindow localFirmwareWnd = new LocalFirmwareUpgradeWindow(
                        CurrentEquipment, FirmwareUpgradeMode.Equipment);
                localFirmwareWnd.ConnectToEquipmentHandler = updateEquipmentAddress;
                localFirmwareWnd.Owner = Application.Current.MainWindow;
                localFirmwareWnd.ShowDialog();

                // The meter held after the window closes is kept so that SuccessAndReconnect can
                // assign it back to CurrentEquipment.
                Meter prevEquip = CurrentEquipment;
                // Plain Success and Failure leave the connection as it is, SuccessAndReconnect
                // assigns the saved meter back, and the other three outcomes disconnect.
                switch (localFirmwareWnd.Result)
                {
                    case UpgradeOperationResult.Success:
                        break;
                    case UpgradeOperationResult.SuccessAndDisconnect:
                        AttemptToDisconnectCurrentEquipment();
                        break;
                    case UpgradeOperationResult.SuccessAndReconnect:
                        
                        CurrentEquipment = prevEquip;
                        break;
                    case UpgradeOperationResult.Failure:
                        break;
                    case UpgradeOperationResult.FailureAndDisconnect:
                        AttemptToDisconnectCurrentEquipment();
                        break;
                    case UpgradeOperationResult.FailureAndReconnect:
                        AttemptToDisconnectCurrentEquipment();
                        break;
                }
            }
            else
            {
                // With no meter, the upgrade runs in bootloader mode and no reconnect callback is
                // given.
                LocalFirmwareUpgradeWindow localFirmwareWnd = new LocalFirmwareUpgradeWindow(
                        null, FirmwareUpgradeMode.Bootloader);
                localFirmwareWnd.Owner = Application.Current.MainWindow;
                localFirmwareWnd.ShowDialog();
                AttemptToDisconnectCurrentEquipment();
            }
        }

        private void btnChangeAddress_Click(object sender, RoutedEventArgs e)
        {
            // The window receives a disconnect callback so it can drop the current connection
            // itself.
            NewAddressWindow nwa = new NewAddressWindow()
            {
                Disconnect = () => AttemptToDisconnectCurrentEquipment(),
                Owner = Application.Current.MainWindow
            };
            // With a project open, the addresses go out on the network of the connected meter.
            nwa.grdNewAddress.SelectedNetwork = CurrentEquipment?.EquipmentData?.Network as NetworkData;

            nwa.ShowDialog();
        }
        private void btnAbrirGrafico_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Abrir Grafico Foi Clicado na Aba de Backstage" };
            OpenBlobAs(Utils.BlbMode.Chart);
        }

        private void btnAbrirRelatorio_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Abrir Relatorio Foi Clicado na Aba de Backstage" };
            OpenBlobAs(Utils.BlbMode.Report);
        }

        private void btnAbrirTabela_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Abrir Tabela Foi Clicado na Aba de Backstage" };
            OpenBlobAs(Utils.BlbMode.Table);
        }

        /// <summary>
        /// The three backstage open buttons share this path and differ only in the mode that
        /// decides how the opened file is shown.
        /// </summary>
        private void OpenBlobAs(Utils.BlbMode mode)
        {
            PowerOpenDialog dlgOpen = new PowerOpenDialog(PowerOpenDialog.TipoArquivo.BLB, Utils.StringLocalizavel("BACKSTAGE_Abrir"), false);

            if (dlgOpen.Execute == true)
            {
                try
                {
                    // Only an IOException is handled here, by showing the warning that the file is
                    // already open and leaving the backstage open. Other exceptions propagate to
                    // the caller.
                    var blob = SuperBlob.ProtoOpen(dlgOpen.FileName, true);
                    if (blob != null)
                    {
                        AbrirArquivoBlbComo(mode, blob);
                    }

                    // The backstage closes after any successful read, even when ProtoOpen returned
                    // null and nothing was shown.
                    ribbonBackstage.IsOpen = false;
                }
                catch (IOException)
                {
                    StatusHandler.Default.Status = new WarningStatus { Title = (LocalizedString)"EXCEPTION_HasOpen", Description = (LocalizedString)"HINT_HasOpen" };
                }
            }
            
        }

        private void tabRecentes_Selected(object sender, RoutedEventArgs e)
        {
            // The sender is read as the recent-file entry that was selected, and its stored path
            // is opened.
            var arq = sender as RecentFileDescriptor;
            SuperBlob blob;
            try
            {
                blob = SuperBlob.ProtoOpen(arq.FilePath, true);
                if (blob != null)
                    AbrirArquivoBlbComo(blob, false);
            }
            catch (IOException)
            {
                StatusHandler.Default.Status = new WarningStatus { Title = (LocalizedString)"EXCEPTION_HasOpen", Description = (LocalizedString)"HINT_HasOpen" };
                return;
            }
        }

        #region aba sobre
        private void btnFecharAplicacao_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus { Title = "Fechar DorroVik Foi Clicado na Aba de Backstage" };
            // Reuses the shutdown path of the Quit command so the button and the shortcut behave
            // the same.
            Quit_Executed(sender, null);
        }

        /// <summary>
        /// Abre as informações de licença de uso de software
        /// </summary>
        private void btnExibeContrato_Click(object sender, RoutedEventArgs e)
        {
            // MostrarContrato toggles between showing and hiding the license box. The box is built
            // only on the first show and reused after that.
            if (MostrarContrato)
            {
                if (infoSoftware == null)
                {
                    FlowDocument doc = new FlowDocument();
                    // The license text is read from the help folder under the application path,
                    // with the file name taken from the localized string, so each language can use
                    // its own file.
                    doc.Blocks.Add(new Paragraph(new Run(LoadContentFromFile(String.Format(@"{0}\help\{1}", Utils.appPath, Utils.StringLocalizavel("LICENCA_DE_USO"))))));
                    doc.Blocks.Add(new Paragraph(new Run("-------------------------------------------------------------------")));
                    doc.Blocks.Add(new Paragraph(new Run(Utils.StringLocalizavel("ABOUT_CreditosDaVersao"))));
                    // The library names are listed in a single paragraph, separated by commas.
                    doc.Blocks.Add(new Paragraph(new Run(string.Join(", ", Publish.listaBibliotecas))));

                    // The width is fixed at 95% of the license grid's width at the moment the box
                    // is built, for example 760 for a grid 800 wide, and it does not follow later
                    // resizes.
                    infoSoftware = new RichTextBox()
                    {
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        IsReadOnly = true,
                        Margin = new Thickness(15, 0, 0, 15),
                        VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
                        Visibility = Visibility.Hidden,
                        Width = gridLicenca.ActualWidth * 0.95
                    };
                    infoSoftware.Document = doc;
                    gridLicenca.Children.Add(infoSoftware);
                    // Placed in row 1 across both columns of the license grid.
                    Grid.SetColumnSpan(infoSoftware, 2);
                    Grid.SetRow(infoSoftware, 1);
                }
                infoSoftware.Visibility = Visibility.Visible;
                MostrarContrato = false;
            }
            else
            {
                infoSoftware.Visibility = Visibility.Hidden;
                MostrarContrato = true;
            }
        }
        #endregion
    }
}
