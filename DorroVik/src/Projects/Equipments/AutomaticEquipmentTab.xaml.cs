/*
 * Backs a ribbon tab that lists project equipment and adds entries either by probing one address
 * on a chosen network or by scanning a serial-type network. It also defines a settings model that
 * picks an equipment definition through cascading vendor, category, model and firmware choices.
 * The tab exposes bindable SelectedNetwork, Address and EquipmentName; the click handlers read
 * them, report results through StatusHandler.Default and call EquipmentTab.UpdateSource after the
 * list changes. Start must run before the list is used, and the host must set CloseAction,
 * GridBuilder and DataChanged, which are called without null checks.
 */
using Fluent;
using PnPAL.Protocol;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Projects.Networks;
using DorroVik.StatusServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using Button = Fluent.Button;
using ComboBox = Fluent.ComboBox;

namespace DorroVik.Projects.Equipments {
    /// <summary>
    /// Interaction logic for AutomaticEquipmentTab.xaml
    /// </summary>
    public partial class AutomaticEquipmentTab : RibbonTabItem, System.ComponentModel.INotifyPropertyChanged {
        NetworkData _SelectedNetwork;
        string _Address;
        string _EquipmentName;

        #region Properties

        public Action CloseAction { get; set; }
        public Action<CustomListView> GridBuilder { get; set; }
        /// <summary>
        /// Passes through the equipment tab's current item and raises no change notification of its
        /// own, so UpdateProperties must be called for bindings to see a new selection.
        /// </summary>
        public EquipmentData SelectedEquipment => EquipmentTab.EquipmentItem;
        public Action DataChanged { get; set; }

        #endregion


        public AutomaticEquipmentTab() {
            InitializeComponent();
        }

        #region Equipment List Events
        private void btnCloseNetworkList_Click(object sender, RoutedEventArgs e) {
            CloseAction();
        }

        #region Grid
        /// <summary>
        /// The order matters: the list view is created, filled by UpdateSource, given its context
        /// menu, and only then handed to GridBuilder. Calling Start again replaces the list view.
        /// </summary>
        internal void Start(MainWindow.ConnectToEquipmentCommand.ICommandOnExecute action) {
            EquipmentTab.ListView = new CustomListView() { SelectionMode = SelectionMode.Single };
            EquipmentTab.UpdateSource();
            EquipmentTab.ListView.ContextMenu = ContextMenuInitialization(action);
            GridBuilder(EquipmentTab.ListView);
        }

        /// <summary>
        /// Builds a one-item menu whose Connect command runs the given action.
        /// </summary>
        private static Fluent.ContextMenu ContextMenuInitialization(MainWindow.ConnectToEquipmentCommand.ICommandOnExecute action) {
            Fluent.ContextMenu cm = new Fluent.ContextMenu();
            Fluent.MenuItem Connect = new Fluent.MenuItem();
            Connect.Header = Utils.StringLocalizavel("EQUIPAMENTO_Conectar");
            Connect.Command = new MainWindow.ConnectToEquipmentCommand() { ExecuteAction = action };
            // A context menu sits outside the list view's visual tree, so the binding climbs to
            // the menu and follows PlacementTarget back to the list view. The command parameter is
            // the row selected when the menu opens, or null if none is.
            Binding bind = new Binding() { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Fluent.ContextMenu), 1), Path = new PropertyPath("PlacementTarget.SelectedItem") };
            BindingOperations.SetBinding(Connect, System.Windows.Controls.MenuItem.CommandParameterProperty, bind);
            cm.Items.Add(Connect);
            return cm;
        }
        #endregion

        #endregion

        #region Equipment List

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local first so a subscriber leaving between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected void NotifyPropertyChanged(String name) {
            System.ComponentModel.PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null) {
                changed(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// ValidNetworkList is computed on each read, so raising its name is the only way bound
        /// controls re-query it.
        /// </summary>
        internal void UpdateNetworkList() {
            NotifyPropertyChanged("ValidNetworkList");
        }

        /// <summary>
        /// Does nothing without a selection; DataChanged fires before the removal, not after.
        /// </summary>
        private void btnDelEquip_Click(object sender, RoutedEventArgs e) {
            if (SelectedEquipment == null) return;
            DataChanged();
            EquipmentTab.RemoveSelectedEquipment(SelectedEquipment);
        }
        #endregion

        #region Add Equipment Panel
        /// <summary>
        /// Null when no default NetworkList exists; otherwise it is fetched again on every access.
        /// </summary>
        public IEnumerable<NetworkData> ValidNetworkList => NetworkList.Default == null ? null : NetworkList.Default.GetNetworks();

        public NetworkData SelectedNetwork {
            get { return _SelectedNetwork; }
            set {
                // Notifies only on a real change: networks compare by reference here, strings by
                // value.
                if (value != _SelectedNetwork) {
                    _SelectedNetwork = value;
                    NotifyPropertyChanged("SelectedNetwork");
                }
            }
        }

        public string Address {
            get { return _Address; }
            set {
                if (value != _Address) {
                    _Address = value;
                    NotifyPropertyChanged("Address");
                }
            }
        }

        public string EquipmentName {
            get { return _EquipmentName; }
            set {
                if (value != _EquipmentName) {
                    _EquipmentName = value;
                    NotifyPropertyChanged("EquipmentName");
                }
            }
        }

        private void btnVarredura_Click(object sender, RoutedEventArgs e) {
            // The scan uses the network chosen in cbxLocVarreduraRede, not SelectedNetwork.
            NetworkData element = cbxLocVarreduraRede.SelectedItem as NetworkData;
            if (element != null) {
                try {
                    // Only serial and serial-over-Ethernet networks are scanned; any other network
                    // type gets an error status and no window.
                    if (element is SerialNetworkData || element is SerialOverEthernetNetworkData) {
                        // The candidate addresses are the strings "1" through "247". The dialog is
                        // modal and owned by the main window, so UpdateSource runs only after it
                        // closes.
                        ScanningWindow sw = new ScanningWindow(Enumerable.Range(1, 247).Select(x => x.ToString()), element) { Owner = Application.Current.MainWindow };
                        sw.ShowDialog();
                        EquipmentTab.UpdateSource();
                    }
                    else {
                        StatusHandler.Default.Status = new ErrorStatus() {
                            Title = "ERRO_RedeInvalida", Description = "ERRO_IdentificacaoComunicacaoNaoSuportada", Severity = ErrorStatus.ErrorSeverity.Alarming, InnerException = null,
                            ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.NetworkList, ErrorCodes.Operations.LocalizeEquip, ErrorCodes.Error.CommunicationNotSuported, ErrorStatus.ErrorSeverity.Expected)
                        };
                    }
                }
                catch (Exception x) {
                    // Any exception from the window or the refresh becomes an error status that
                    // carries the exception.
                    StatusHandler.Default.Status = new ErrorStatus() { Title = "ERRO_RedeInvalida", Description = "ERRO_IdentificacaoInvalida", Severity = ErrorStatus.ErrorSeverity.Expected, InnerException = x,
                        ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.NetworkList, ErrorCodes.Operations.LocalizeEquip, ErrorCodes.Error.ElementNull, ErrorStatus.ErrorSeverity.Expected)
                    };
                }
                finally {
                    // Resets the cursor on the scan, unsupported-network and exception paths
                    // alike.
                    Utils.SetCursor(Utils.Ponteiro.Arrow);
                }
                return;
            }
            // Reached only when nothing is selected in the combo box.
            StatusHandler.Default.Status = new ErrorStatus() { Title = "ERRO_RedeInvalida", Description = "ERRO_IdentificacaoComunicacaoNaoSuportada", Severity = ErrorStatus.ErrorSeverity.Expected, InnerException = null,
                ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.NetworkList, ErrorCodes.Operations.LocalizeEquip, ErrorCodes.Error.ElementNull, ErrorStatus.ErrorSeverity.Expected)
            };
            Utils.SetCursor(Utils.Ponteiro.Arrow);
        }
        /// <summary>
        /// Probes Address on SelectedNetwork with each generic protocol until one identifies
        /// equipment, then adds that equipment to the default list.
        /// </summary>
        private void btnLocalizarEquipamento_Click(object sender, RoutedEventArgs e) {
            StatusHandler.Default.Status = new ActivityStatus("Localizar Equipamento Clicked");
            Utils.SetCursor(Utils.Ponteiro.Wait);
            
            if (SelectedNetwork != null) {
                // Tenta identificar o equipamento de forma automática no endereço fornecido
                EquipmentData newEquip = null;
                try {
                    // For example, if the first of three protocols throws and the second
                    // identifies equipment, the loop breaks after the second and the third is
                    // never tried.
                    foreach (ProtocolBase p in ConnectionUtils.CreateGenericProtocol(SelectedNetwork, Address)) {
                        try {
                            newEquip = ConnectionUtils.IdentifyEquipmentDataFromProtocol(SelectedNetwork, Address, p, true);
                            if (newEquip != null) break;
                        }
                        catch {
                            // A failure with one protocol just moves on to the next.
                            continue;
                        }
                        finally {
                            // Runs on success, failure and break alike, so each protocol is
                            // disposed before the next is tried or the loop ends.
                            p.Dispose();
                        }
                    }
                    if (newEquip != null) {
                        // A blank name keeps the description that identification produced.
                        if (!string.IsNullOrEmpty(EquipmentName)) {
                            newEquip.Description = EquipmentName;
                        }
                        EquipmentList.Default.Equipments.Add(newEquip);
                        EquipmentTab.UpdateSource();
                    }
                }
                catch { }
                StatusHandler.Default.Status = newEquip != null ? new SuccessStatus("INFO_AddEquipSuccess", "DESCOBERTA_EquipamentoAdicionadoComSucesso") :
                    (StatusInfo)new WarningStatus("INFO_EquipNotFound", "INFO_Desc_EquipNotFound");
            }
            else {
                // Without a network the handler reports an error, restores the cursor and returns
                // before any probing.
                StatusHandler.Default.Status = new ErrorStatus() { Title = "IDENTIFICACAO_SelecioneRede", Description = "IDENTIFICACAO_SelecioneRede", Severity = ErrorStatus.ErrorSeverity.Expected, InnerException = null,
                    ErrorCode = ErrorStatus.GetErrorCode(ErrorCodes.Modules.NetworkList, ErrorCodes.Operations.LocalizeEquip, ErrorCodes.Error.ElementNull, ErrorStatus.ErrorSeverity.Expected)};
                Utils.SetCursor(Utils.Ponteiro.Arrow);
                return;
            }
            Utils.SetCursor(Utils.Ponteiro.Arrow);
        }
        #endregion


        internal void UpdateProperties() {
            NotifyPropertyChanged("SelectedEquipment");
        }
    }

    /// <summary>
    /// Selection model for choosing an equipment definition step by step; each level's list is
    /// filtered by the selections above it.
    /// </summary>
    public class EquipmentSettings : System.ComponentModel.INotifyPropertyChanged {
        string _EquipmentName;
        string _SelectedVendor;
        string _SelectedEquipment;
        string _SelectedModel;
        string _SelectedFirmware;
        NetworkData _SelectedNetwork;

        #region Construction and Getting
        /// <summary>
        /// The update action must be non-null, because every setter invokes it directly.
        /// </summary>
        public EquipmentSettings(Action update) {
            UpdateLists = update;
        }

        public EquipInfo GetEquipment() {
            // Resolves the four current selections against all definitions; which definition
            // counts as the best match is decided by GetBestMatch.
            return Utils.GetAllEquipmentDefinitions().GetBestMatch(SelectedVendor, SelectedEquipment, SelectedModel, SelectedFirmware);
        }
        #endregion

        public Action UpdateLists { get; private set; }

        /// <summary>
        /// Nome do Equipamento
        /// </summary>
        public string EquipmentName {
            get { return _EquipmentName; }
            set {
                if (value != _EquipmentName) {
                    _EquipmentName = value;
                    NotifyPropertyChanged("EquipmentName");
                }
            }
        }

        /// <summary>
        /// Fabricante do Equipamento Selecionado
        /// </summary>
        public string SelectedVendor {
            get { return _SelectedVendor; }
            set {
                // A vendor change invalidates everything below it: the category, model and
                // firmware lists are re-announced so bound controls re-query them, then
                // UpdateLists runs. The earlier lower-level selections are kept, not cleared.
                if (value != _SelectedVendor) {
                    _SelectedVendor = value;
                    NotifyPropertyChanged("SelectedVendor");
                    NotifyPropertyChanged("ValidEquipmentList");
                    NotifyPropertyChanged("ModelList");
                    NotifyPropertyChanged("FirmwareList");
                    UpdateLists();
                }
            }
        }

        /// <summary>
        /// Categoria Selecionada de Equipamento
        /// </summary>
        public string SelectedEquipment {
            get { return _SelectedEquipment; }
            set {
                // A category change refreshes only the model and firmware lists.
                if (value != _SelectedEquipment) {
                    _SelectedEquipment = value;
                    NotifyPropertyChanged("SelectedEquipment");
                    NotifyPropertyChanged("ModelList");
                    NotifyPropertyChanged("FirmwareList");
                    UpdateLists();
                }
            }
        }

        /// <summary>
        /// Modelo Selecionado
        /// </summary>
        public string SelectedModel {
            get { return _SelectedModel; }
            set {
                // A model change refreshes only the firmware list.
                if (value != _SelectedModel) {
                    _SelectedModel = value;
                    NotifyPropertyChanged("SelectedModel");
                    NotifyPropertyChanged("FirmwareList");
                    UpdateLists();
                }
            }
        }

        /// <summary>
        /// Versão de Firmware 
        /// </summary>
        public string SelectedFirmware {
            get { return _SelectedFirmware; }
            set {
                if (value != _SelectedFirmware) {
                    // Firmware is the last level, so only its own name is raised.
                    _SelectedFirmware = value;
                    NotifyPropertyChanged("SelectedFirmware");
                    UpdateLists();
                }
            }
        }

        /// <summary>
        /// Rede Selecionada
        /// </summary>
        public NetworkData SelectedNetwork {
            get { return _SelectedNetwork; }
            set {
                if (value != _SelectedNetwork) {
                    // The network affects none of the definition lists; it only triggers
                    // UpdateLists.
                    _SelectedNetwork = value;
                    NotifyPropertyChanged("SelectedNetwork");
                    UpdateLists();
                }
            }
        }

        /// <summary>
        /// Lista de todos os fabricantes disponíveis
        /// </summary>
        public IEnumerable<string> VendorList {
            get {
                // Depends on no selection, and no setter here raises its name.
                return Utils.GetAllEquipmentDefinitions().GetAvailFabricantes();
            }
        }

        /// <summary>
        /// Lista de equipamentos disponíveis
        /// </summary>
        public IEnumerable<string> ValidEquipmentList {
            get {
                // Each list getter queries the definitions anew with the current selections, which
                // may still be null.
                return Utils.GetAllEquipmentDefinitions().GetAvailEquip(SelectedVendor);
            }
        }

        /// <summary>
        /// Lista de modelos disponíveis para essa configuração
        /// </summary>
        public IEnumerable<string> ModelList {
            get {
                return Utils.GetAllEquipmentDefinitions().GetAvailModel(SelectedVendor, SelectedEquipment);
            }
        }

        /// <summary>
        /// Lista de firmwares
        /// </summary>
        public IEnumerable<string> FirmwareList {
            get {
                return Utils.GetAllEquipmentDefinitions().GetAvailFirmware(SelectedVendor, SelectedEquipment, SelectedModel);
            }
        }

        /// <summary>
        /// Verifica se a configuração foi bem sucedida
        /// </summary>
        public bool IsValidEquipment() {
            // Only the four definition selections are checked; EquipmentName and SelectedNetwork
            // play no part.
            return !string.IsNullOrEmpty(SelectedEquipment) && !string.IsNullOrEmpty(SelectedFirmware) && !string.IsNullOrEmpty(SelectedModel) && !string.IsNullOrEmpty(SelectedVendor);
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String name) {
            System.ComponentModel.PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null) {
                changed(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

    }

}
