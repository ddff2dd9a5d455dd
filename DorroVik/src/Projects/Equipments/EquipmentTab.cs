/*
 * Ribbon tab that lists the project's equipment and edits it through a configuration panel chosen
 * by the network type. Start must run first: it builds the list view held in a static property,
 * fills it from EquipmentList.Default, attaches the connect context menu and passes the view to
 * GridBuilder. Selecting a row looks up the matching list entry and loads it into the panel. The
 * add, modify and delete buttons check the panel's equipment, change
 * EquipmentList.Default.Equipments and rebuild the list items, and every change to that collection
 * re-links network references and saves the project.
 */
namespace DorroVik.Projects.Equipments
{
    #region usings
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using Fluent;


    using Microsoft.Win32;

    using PnPAL;
    using PnPAL.Physical;
    using PnPAL.Protocol;
    using PnPAL.Protocol.Modbus;

    using DorroVik.Controls;
    using DorroVik.Core;
    using DorroVik.DefEquipamentos;
    using DorroVik.Projects.Networks;
    using DorroVik.StatusServices;
    using static DorroVik.StatusServices.ErrorCodes;
    #endregion

    /// <summary>
    /// Interação lógica para EquipmentTab.xaml
    /// </summary>
    public partial class EquipmentTab : RibbonTabItem, INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// The close action.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// The grid builder for xaml.
        /// </summary>
        public Action<CustomListView> GridBuilder { get; set; }

        /// <summary>
        /// The list list view.
        /// </summary>
        internal static CustomListView ListView { get; set; }

        #region ListView 
        /// <summary>
        /// On update.
        /// </summary>
        public Action ListViewSelectionChanged
        {
            // Invoked without arguments after a row is loaded into the panel and after
            // ClearSettings, so the host can refresh its own state.
            get;
            set;
        }
        #endregion
        /// <summary>
        /// Gets or sets the configuration item.
        /// </summary>
        public EquipmentSettings EquipmentSettings { get; set; }

        /// <summary>
        /// Gets or sets the Data Changed event on parent window.
        /// </summary>
        public Action DataChanged { get; set; }

        /// <summary>
        /// Gets the Equipment Item.
        /// </summary>
        /// <value>
        /// The Equipment Item.
        /// </value>
        internal static EquipmentData EquipmentItem
        {
            // Goes from the selected row's Tag back to the entry in EquipmentList.Default that has
            // the same Network and Address. The result is the instance held in the collection,
            // which is what IndexOf and Remove in the modify and delete handlers need. It is null
            // when Start has not run, nothing is selected or no entry matches.
            get
            {
                if (ListView == null)
                {
                    return null;
                }

                if (ListView.SelectedItem != null)
                {
                    EquipmentData equip = (EquipmentData)((CustomListViewItem)ListView.SelectedItem).Tag;
                    return EquipmentList.Default.Equipments.FirstOrDefault(x => x.Network == equip.Network && x.Address == equip.Address);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the selected equipment.
        /// </summary>
        /// <value>
        /// The selected equipment.
        /// </value>
        public EquipmentData SelectedEquipment
        {
            get
            {
                return EquipmentItem;
            }
        }
        /// <summary>
        /// The panel currently in configEquipmentGrid, or null when no panel is shown or the
        /// content does not implement IProtocolConfiguration.
        /// </summary>
        public IProtocolConfiguration ContentConfig
        {
            get
            {
                return configEquipmentGrid.Content as IProtocolConfiguration;
            }
        }
        #endregion

        public EquipmentTab()
        {
            // Created before InitializeComponent so it already exists while the markup loads;
            // UpdateLists is handed in as its callback so settings changes reach the current
            // panel.
            EquipmentSettings = new EquipmentSettings(UpdateLists);
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the Click event of the btnCloseNetworkList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnCloseNetworkList_Click(object sender, RoutedEventArgs e)
        {
            CloseAction();
        }

        /// <summary>
        /// Replaces the whole configuration panel whenever the network choice changes, then loads
        /// the selected equipment into the new panel; with no network the panel is removed.
        /// </summary>
        private void NetworkType_Changed(object sender, RoutedEventArgs e)
        {
            if (EquipmentSettings.SelectedNetwork != null)
            {
                configEquipmentGrid.Content = GetConfigurationGrid(EquipmentSettings.SelectedNetwork.Type);
                if (this.SelectedEquipment != null)
                {
                    ContentConfig.SetEquipment(this.SelectedEquipment);
                }
            }
            else
            {
                configEquipmentGrid.Content = null;
            }
        }

        /// <summary>
        /// Ethernet networks get an EthernetConfiguration, while Serial, SerialOverEthernet and
        /// PVCommunication all get a ModbusConfiguration; any other type leaves protocol null, so
        /// no panel is shown. Both kinds are built from the equipment currently picked in
        /// EquipmentSettings and share that settings object.
        /// </summary>
        private UIElement GetConfigurationGrid(NetworkDataType Type)
        {
            EquipInfo eqInfo = EquipmentSettings.GetEquipment();
            IProtocolConfiguration protocol = null;
            switch (Type)
            {
                case NetworkDataType.Ethernet:
                    protocol = new EthernetConfiguration(eqInfo);
                    break;
                case NetworkDataType.Serial:
                    protocol = new ModbusConfiguration(eqInfo);
                    break;
                case NetworkDataType.SerialOverEthernet:
                    protocol = new ModbusConfiguration(eqInfo);
                    break;
                case NetworkDataType.PVCommunication:
                    protocol = new ModbusConfiguration(eqInfo);
                    break;
            }

            if (protocol != null)
            {
                protocol.CommonEquipmentSettings = EquipmentSettings;
            }

            return protocol as UIElement;
        }

        internal void Start(MainWindow.ConnectToEquipmentCommand.ICommandOnExecute action)
        {
            // A new list view replaces the shared one on every call; single selection is required
            // because EquipmentItem reads only SelectedItem.
            ListView = new CustomListView() { SelectionMode = SelectionMode.Single };

            UpdateSource();

            ListView.ContextMenu = ContextMenuInitialization(action);

            // Unsubscribing before subscribing keeps one handler even when Start runs more than
            // once, which matters for the collection on the shared EquipmentList.Default.
            ListView.SelectionChanged -= ListView_SelectionChanged;
            ListView.SelectionChanged += ListView_SelectionChanged;

            EquipmentList.Default.Equipments.CollectionChanged -= Equipments_CollectionChanged;
            EquipmentList.Default.Equipments.CollectionChanged += Equipments_CollectionChanged;

            // GridBuilder is called without a null check, so it must be set before Start;
            // ClearSettings then starts the tab with no equipment selected.
            GridBuilder(ListView);
            ClearSettings();
        }

        /// <summary>
        /// Runs on every add, remove or replace in the equipment collection, including additions
        /// made by ScanningWindow, so each change re-links network references and is saved to disk
        /// at once.
        /// </summary>
        private void Equipments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            EquipmentList.Default.AddNetworkReferences(NetworkList.Default);
            EquipmentList.Default.ProjectPointer.SaveProject();
        }

        /// <summary>
        /// With no selection the settings are cleared, unless there is no panel, in which case
        /// nothing is done. With a selection the network is found by the equipment's NetworkID; if
        /// no network has that ID, the panel and listeners are left unchanged.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedEquipment == null)
            {
                if (ContentConfig == null)
                {
                    return;
                }

                ClearSettings();
                return;
            }

            EquipmentSettings.SelectedNetwork = NetworkList.Default.Networks.FirstOrDefault(x => x.ID == SelectedEquipment.NetworkID);

            if (EquipmentSettings.SelectedNetwork != null)
            {
                ContentConfig.SetEquipment(SelectedEquipment);
                NotifyPropertyChanged(nameof(SelectedEquipment));
                if (ListViewSelectionChanged != null)
                {
                    ListViewSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Resets every pick in EquipmentSettings to an empty string and the network to null, then
        /// tells bindings and the host that the selection changed.
        /// </summary>
        private void ClearSettings()
        {
            EquipmentSettings.EquipmentName = string.Empty;
            EquipmentSettings.SelectedEquipment = string.Empty;
            EquipmentSettings.SelectedFirmware = string.Empty;
            EquipmentSettings.SelectedModel = string.Empty;
            EquipmentSettings.SelectedVendor = string.Empty;
            EquipmentSettings.SelectedNetwork = null;
            NotifyPropertyChanged(nameof(SelectedEquipment));
            if (ListViewSelectionChanged != null)
            {
                ListViewSelectionChanged();
            }
        }

        /// <summary>
        /// Builds a new collection of list items by converting each EquipmentData to a
        /// CustomListViewItem, so the view does not follow the collection on its own; every change
        /// to Equipments is followed by a call here. It needs Start to have created ListView first.
        /// </summary>
        internal static void UpdateSource()
        {
            ListView.ItemsSource = EquipmentList.Default.Equipments.Select<EquipmentData, CustomListViewItem>(o => (CustomListViewItem)o).ToObservableCollection();
        }

        /// <summary>
        /// Contexts the menu initialization.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>ContextMenu.</returns>
        private static Fluent.ContextMenu ContextMenuInitialization(MainWindow.ConnectToEquipmentCommand.ICommandOnExecute action)
        {
            // The single menu item runs ConnectToEquipmentCommand with the host's action, and its
            // label comes from the localized string table.
            Fluent.ContextMenu menu = new Fluent.ContextMenu();
            Fluent.MenuItem item = new Fluent.MenuItem
            {
                Header = Utils.StringLocalizavel("EQUIPAMENTO_Conectar")
            };
            item.Command = new MainWindow.ConnectToEquipmentCommand() { ExecuteAction = action };
            // The command receives the selected item of the control the menu opened on, a
            // CustomListViewItem, and hands on its Tag, the EquipmentData.
            item.SetBinding(System.Windows.Controls.MenuItem.CommandParameterProperty, new Binding("PlacementTarget.SelectedItem") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Fluent.ContextMenu), 1) });

            menu.Items.Add(item);
            return menu;
        }

        /// <summary>
        /// Handles the Click event of the equip_addBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnAddEquip_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Adicionar Novo Equipamento Clicked");
            using (StackedCursorOverride cursor = new StackedCursorOverride())
            {

                // Checks run in a fixed order: a panel must exist, the panel must return an
                // equipment that no entry already uses on the same Network and Address, and the
                // panel's own validation must pass. A null equipment gets the same duplicate
                // message.
                if (ContentConfig == null)
                {
                    StatusHandler.Default.Status = new ErrorStatus("ERROR_TodosCamposSelecionados", "ERROR_TodosCamposSelecionados");
                    return;
                }

                EquipmentData equip = ContentConfig.GetEquipment();
                bool alreadyRegistered = equip != null && EquipmentList.Default.Equipments.FirstOrDefault(x => x.Network == equip.Network && x.Address == equip.Address) != null;

                if (equip == null || alreadyRegistered)
                {
                    StatusHandler.Default.Status = new ErrorStatus("ERRO_RedeJaCadastrada", "ERRO_RedeJaCadastradaDesc");
                    return;
                }

                if (!ContentConfig.IsValidEquipment())
                {
                    StatusHandler.Default.Status = new ErrorStatus("ERROR_TodosCamposSelecionados", "ERROR_TodosCamposSelecionados");
                    return;
                }

                // Adding fires Equipments_CollectionChanged, which saves the project before the
                // list items are rebuilt.
                EquipmentList.Default.Equipments.Add(equip);

                UpdateSource();
                StatusHandler.Default.Status = new SuccessStatus("INFO_AddEquipSuccess", "INFO_AddEquipSuccess");
            }
        }

        /// <summary>
        /// Handles the Click event of the equip_modBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnModfEquip_Click(object sender, RoutedEventArgs e)
        {
            StatusHandler.Default.Status = new ActivityStatus("Modificar Equipamento Clicked");
            using (StackedCursorOverride cursor = new StackedCursorOverride())
            {
                if (ContentConfig == null || this.SelectedEquipment == null)
                {
                    throw new NotImplementedException("Type class not implemented");
                }

                // The index is taken from the collection instance that EquipmentItem returns, so
                // the replacement goes in the same slot.
                int index = EquipmentList.Default.Equipments.IndexOf(this.SelectedEquipment);
                EquipmentData equip = ContentConfig.GetEquipment();
                // The duplicate search runs only when the address or network ID has changed, so
                // saving an entry with its own key does not match itself. For example, moving an
                // entry from address 5 to 6 looks for another entry at address 6 on the new
                // equipment's network.
                bool alreadyRegistered = equip != null && (this.SelectedEquipment.Address != equip.Address || this.SelectedEquipment.NetworkID != equip.NetworkID) && EquipmentList.Default.Equipments.FirstOrDefault(x => x.Network == equip.Network && x.Address == equip.Address) != null;
                if (equip == null || alreadyRegistered)
                {
                    StatusHandler.Default.Status = new ErrorStatus("ERRO_RedeJaCadastrada", "ERRO_RedeJaCadastradaDesc");
                    return;
                }

                if (!ContentConfig.IsValidEquipment())
                {
                    StatusHandler.Default.Status = new ErrorStatus("ERROR_TodosCamposSelecionados", "ERROR_TodosCamposSelecionados");
                    return;
                }

                // Replacing the slot fires a Replace change, which saves the project through
                // Equipments_CollectionChanged.
                EquipmentList.Default.Equipments[index] = equip;
                ListView.SelectedIndex = index;

                UpdateSource();
                DataChanged();
                StatusHandler.Default.Status = new SuccessStatus("INFO_ModEquipSuccess", "INFO_ModEquipSuccess");
            }
        }

        /// <summary>
        /// Handles the Click event of the equip_delBtn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void btnDelEquip_Click(object sender, RoutedEventArgs e)
        {
            if (this.SelectedEquipment == null)
            {
                return;
            }

            // The host is told of the change before the entry is removed.
            DataChanged();
            RemoveSelectedEquipment(this.SelectedEquipment);
        }

        /// <summary>
        /// Static, so callers outside this tab can remove an entry; removal fires
        /// Equipments_CollectionChanged, which saves the project, and the list items are then
        /// rebuilt.
        /// </summary>
        internal static void RemoveSelectedEquipment(EquipmentData equip)
        {
            StatusHandler.Default.Status = new ActivityStatus("Remover Equipamento Clicked");
            using (StackedCursorOverride cursor = new StackedCursorOverride())
            {
                if (equip == null)
                {
                    throw new NotImplementedException("Type class not implemented");
                }

                EquipmentList.Default.Equipments.Remove(equip);

                UpdateSource();
                StatusHandler.Default.Status = new SuccessStatus("INFO_DelEquipSuccess", "INFO_DelEquipSuccess");
            }
        }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region NetworkList
        /// <summary>
        /// Read by bindings for the network choices; it is null when no NetworkList.Default exists.
        /// </summary>
        public IEnumerable<NetworkData> ValidNetworkList
        {
            get
            {
                if (NetworkList.Default != null)
                {
                    return NetworkList.Default.GetNetworks();
                }

                return null;
            }
        }

        /// <summary>
        /// Raises a change for ValidNetworkList so bindings read the network list again after
        /// networks are added or removed.
        /// </summary>
        internal void UpdateNetworkList()
        {
            NotifyPropertyChanged(nameof(ValidNetworkList));
        }
        #endregion

        /// <summary>
        /// Called back by EquipmentSettings; it passes the current equipment pick to the panel so
        /// its lists can refresh, and does nothing when no panel is shown.
        /// </summary>
        internal void UpdateLists()
        {
            if (configEquipmentGrid.Content as IProtocolConfiguration != null)
            {
                ((IProtocolConfiguration)configEquipmentGrid.Content).UpdateLists(EquipmentSettings.GetEquipment());
            }
        }
    }
}
